/*
 * Hosts a local HTTP service for the diagnostics. Main installs a resolver that loads referenced
 * assemblies from embedded resources, removes candidate ports that already have a TCP listener,
 * and then tries the remaining ports in order. StartListener serves requests in an endless loop,
 * so Main moves to the next port only after a listener throws, such as when Start fails. Each
 * request goes to RequestManager on the thread pool.
 */
using System;
using System.Net;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;
using SolveZa.Manager;
using System.Collections.Generic;
using Newtonsoft.Json;
using MelleTro;
using System.Net.NetworkInformation;

namespace SolveZa {
    class Program {
        private const string className = nameof(Program);
        static List<int> availablePorts = new List<int> { 24830, 24831, 24832 };
        static void Main(string[] args) {
            AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;
            FindAvailablePort(); // check if the port is available
            foreach (int port in availablePorts) {
                StartListener(port);
            }
        }

        static Assembly OnResolveAssembly(object sender, ResolveEventArgs args) {
            String dllName = new AssemblyName(args.Name).Name + ".dll";
            var assem = Assembly.GetExecutingAssembly();
            // Matches a resource whose name ends in the simple name plus ".dll". Returning null
            // lets the runtime's normal load failure go on.
            String resourceName = assem.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith(dllName));
            if (resourceName == null) {
                return null;
            }

            using (var stream = assem.GetManifestResourceStream(resourceName)) {
                if (stream == null) {
                    return null;
                }

                var assemblyData = new Byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                return Assembly.Load(assemblyData);
            }
        }

        /// <summary>
        /// For example, if port 24830 is already being listened on, the list becomes 24831 and
        /// 24832. If all three are taken, Main starts nothing and exits.
        /// </summary>
        private static void FindAvailablePort() {
            var ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            var listeners = ipGlobalProperties.GetActiveTcpListeners();
            foreach (var listener in listeners) {
                int port = listener.Port;
                if (availablePorts.Contains(port)) {
                    LogManager.WriteLine(className, $"Remove port: [{port}]");
                    availablePorts.Remove(port);
                }
            }
        }

        static void StartListener(int port) {
            // setup http service
            try {
                using (HttpListener listener = new HttpListener()) {
                    LogManager.WriteLine(className, $"Try port: [{port}]");
                    listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                    listener.Start();
                    LogManager.WriteLine(className, "Listening ...");
                    while (true) {
                        // GetContext blocks until a request arrives. The handler task is not
                        // awaited, so the loop accepts the next request at once and requests can
                        // run at the same time.
                        var context = listener.GetContext();
                        _ = Task.Run(() => {
                            try {
                                RequestManager.Instance.ProcessRequest(context);
                            } catch (Exception ex) {
                                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
                            }
                        });
                    }
                }
            } catch (Exception ex) {
                // Logging here, rather than throwing, returns control to Main's loop so that the
                // next port is tried.
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }
    }
}
