/*
 * Checks whether a port number has an active local UDP or TCP listener, and draws random ports
 * from a range until it finds one with no listener. FindFreePort calls IsPortInUse for each
 * candidate, so its result reflects only the listener tables at the moment of that check.
 */
using System;
using System.Net.NetworkInformation;

namespace Shared
{
    /// <summary>
    /// Class to store common utility methods
    /// </summary>
    public static class PortUtility
    {
        private static readonly ILogger Logger = LogManager.Instance.GetLogger(LoggerName.Label);
        private static readonly Type LoggerType = typeof (PortUtility);

        /// <summary>
        /// Check if a specific port is being used
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public static bool IsPortInUse(int port)
        {
            // Set to true only when a listener with the requested port is found; the method
            // returns on the first match, so false means neither table held the port.
            bool isAvailable = false;
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            // UDP listeners are scanned first, then the same variable is reused for TCP listeners;
            // only the port number is compared, so a listener bound to any local address counts.
            var tcpConnInfoArray = ipGlobalProperties.GetActiveUdpListeners();

            for (int index = 0; index < tcpConnInfoArray.Length; index++)
            {
                if (tcpConnInfoArray[index].Port == port)
                {
                    isAvailable = true;
                    return isAvailable;
                }
            }

            tcpConnInfoArray = ipGlobalProperties.GetActiveTcpListeners();

            for (int index = 0; index < tcpConnInfoArray.Length; index++)
            {
                if (tcpConnInfoArray[index].Port == port)
                {
                    isAvailable = true;
                    return isAvailable;
                }
            }

            return isAvailable;
        }

        /// <summary>
        /// method to get a random port between the range provided
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static int FindFreePort(int min, int max)
        {
            int port;
            bool isPortInUse;

            do
            {
                // Random.Next excludes its upper bound, so FindFreePort(5000, 5010) yields ports
                // 5000 through 5009; the loop repeats until a drawn port has no listener.
                port = (new Random()).Next(min, max);
                isPortInUse = IsPortInUse(port);
            } while (isPortInUse == true);

            Logger.LogError(LoggerType, string.Format("<#{0}#> is free.", port));
            return port;
        }
    }
}
