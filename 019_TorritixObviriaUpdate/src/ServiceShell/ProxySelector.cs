using System;
using System.Net;
using Torritix.Obviria.Update;

namespace Torritix.Obviria.ServiceShell.Proxy
{
    public static class ProxySelector
    {
        /// <summary>
        /// The client's proxy when it names one, else the system proxy for the destination (null
        /// when the destination is reached directly).
        /// </summary>
        public static WebProxy GetAutoSelectedWebProxy(Uri destination, ProxyInfo proxyInfo)
        {
            if (!string.IsNullOrEmpty(proxyInfo?.Address))
            {
                var proxy = new WebProxy(proxyInfo.Address, true);
                if (!string.IsNullOrEmpty(proxyInfo.UserName))
                    proxy.Credentials = new NetworkCredential(proxyInfo.UserName, proxyInfo.Password);
                return proxy;
            }

            var system = WebRequest.GetSystemWebProxy();
            var address = system?.GetProxy(destination);
            return address == null || address == destination || system.IsBypassed(destination)
                ? null
                : new WebProxy(address, true) { UseDefaultCredentials = true };
        }
    }
}
