// Stand-in for the vendor's SignalR server, run by hand: `mono SignalRServer.exe [port]` (default
// 8090) serves http://127.0.0.1:{port}/signalr. Each stdin line "<uid> <text>" is sent to the client
// connected with that uid; what clients send back is printed as "<uid>: <text>".
using System;
using System.Threading;

namespace Stubs.SignalRServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            using (var server = SignalRServer.Start(port))
            {
                Console.WriteLine("SignalR stand-in at " + server.Url);
                new Thread(() => { foreach (var m in server.ReceivedFromClients.GetConsumingEnumerable()) Console.WriteLine(m); }) { IsBackground = true }.Start();
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    int space = line.IndexOf(' ');
                    if (space <= 0) { Console.WriteLine("usage: <uid> <text>"); continue; }
                    if (!server.SendToClient(line.Substring(0, space), line.Substring(space + 1)))
                        Console.WriteLine("no client connected with uid " + line.Substring(0, space));
                }
                Thread.Sleep(Timeout.Infinite); // stdin closed: keep serving
            }
        }
    }
}
