// Stand-in for the ServiceOS Windows service process: `mono ServiceOS.StandIn.exe [port] [hostVersion]`
// serves until Enter is pressed (or forever when stdin is closed).
using System;
using System.Threading;

namespace Stubs.ServiceOS
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8735;
            string version = args.Length > 1 ? args[1] : "5.2.0.0";
            using (var host = new ServiceOSStandInHost(port, version))
            {
                Console.WriteLine("ServiceOS stand-in listening at " + host.Address);
                if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
