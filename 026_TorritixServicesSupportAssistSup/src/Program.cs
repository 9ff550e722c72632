/*
 * Runs the download manager as a console process. It exits if another process with the same name
 * is running. Given exactly two arguments, the source URL and the destination file, it reads one
 * console line of proxy settings, stores them in Constants for the downloader, and downloads.
 * Every exit that prints writes two fields: a status, then a comma, then the no-network flag.
 */
namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Security;
    using System.Web.Script.Serialization;
    using Torritix.Services.SupportAssist.SecurityUtility;
    using Torritix.Services.SupportAssist.UtilityFiles;

    internal class Program
    {
        [Serializable]
        public class Proxy
        {
            public string ProxyAddress { get; set; }

            public string ProxyDomain { get; set; }

            public string ProxyUserName { get; set; }

            public string ProxySecretCode { get; set; }

            public int ProxyPort { get; set; }
        }

        /// <summary>
        /// Entry point of the application.
        /// </summary>
        /// <param name="args">The input from the console.</param>
        public static void Main(string[] args)
        {
            ////Arguments: sourcepath destinationFile
            ////Proxy information is read from the console, "null" when there is none.

            // Subscribing to the global exception handler
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Reset first so that the second field printed on every path starts as false.
            Constants.IsNoNetworkAvailable = false;

            IsFirstInstance();

            if (args != null)
            { 
                // With any other argument count, nothing is read or downloaded and the process
                // ends without printing.
                if (args.Length == 2) //// Direct download
                {
                    // Expected to be either the literal "null" or a JSON proxy object, optionally
                    // followed by '|' and more text; only the part before the first '|' is parsed.
                    string proxyArgs = Console.ReadLine();
                    if (proxyArgs != "null")
                    {
                        var proxyAddress = proxyArgs.Split('|');
                        SetProxy(proxyAddress[0]);
                        // Any '|' marks a user proxy: for example, {...}|x gives userproxy, while
                        // a bare JSON object gives manual.
                        if (proxyArgs.Split('|').Count() > 1)
                        {
                            Constants.IsUserProxy = true;
                        }

                        // On a connect, timeout or name-resolution failure, the downloader drops a
                        // userproxy and retries without it, but keeps a manual proxy.
                        Constants.ProxyType = Constants.IsUserProxy ? Constants.EProxyType.userproxy : Constants.EProxyType.manual;
                    }

                    DownloadManager downloadManager = new DownloadManager();
                    // Set before DownLoad so that every request it creates uses TLS 1.2.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // Prints, for example, Success,False, or ConnectFailure,True when a network
                    // failure raised the flag.
                    Console.WriteLine(downloadManager.DownLoad(args[0], args[1]) + "," + Constants.IsNoNetworkAvailable);
                }
            }
        }

        /// <summary>
        /// To get Unhandled exception issues in Event viewer.
        /// </summary>
        /// <param name="sender">Parameter of type Object.</param>
        /// <param name="e">Parameter of type UnhandledExceptionEventArgs.</param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ApplicationEventLogger.LogInfo("UnHandled Exception Occured " + e);
            Console.WriteLine("UnHandled Exception Occured," + Constants.IsNoNetworkAvailable);
            Environment.Exit(0); // Consider 0 as success
        }

        /// <summary>
        /// To Handle when multiple DownloadManager are running.
        /// </summary>
        private static void IsFirstInstance()
        {
            // The current process is also in this list; comparing Ids skips it, so only another
            // process with this name causes the exit.
            Process[] processes = Process.GetProcessesByName("SupportAssistDownloadManager");
            Process current = Process.GetCurrentProcess();
            foreach (var process in processes)
            {
                if (process.Id != current.Id)
                {
                    ApplicationEventLogger.LogInfo("Multiple Instance of Download Manager Running");
                    Console.WriteLine("Multiple instance running," + Constants.IsNoNetworkAvailable);
                    Environment.Exit(0); // Consider 0 as success
                }
            }
        }

        /// <summary>
        ///  Set the proxy for the download manager instance.
        /// </summary>
        /// <param name="proxy">The input of proxy infomation.</param>
        private static void SetProxy(string proxy)
        {
            Proxy ProxyList = new Proxy();
            JavaScriptSerializer ser = new JavaScriptSerializer();
            // Properties are filled from matching JSON keys; a missing ProxyPort stays 0.
            ProxyList = ser.Deserialize<Proxy>(proxy);
            var proxyAddress = ProxyList.ProxyAddress;
            var proxyPort = Convert.ToInt32(ProxyList.ProxyPort);
            var domain = ExtensionUtility.GetProxyDomain(ProxyList.ProxyUserName);

            var userName = ExtensionUtility.GetProxyUserName(ProxyList.ProxyUserName);
            var password = !string.IsNullOrEmpty(ProxyList.ProxySecretCode) ? ExtensionUtility.ToSecureString(ProxyList.ProxySecretCode) : ExtensionUtility.ToSecureString(string.Empty);

            NetworkCredential credentials = null;
            // Credentials are attached only when both the user name and the secret are non-empty;
            // otherwise the proxy has no credentials.
            if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(ExtensionUtility.SecureStrToString(password)))
            {
                credentials = string.IsNullOrEmpty(domain)
                               ? new NetworkCredential(userName, ExtensionUtility.SecureStrToString(password))
                               : new NetworkCredential(userName, ExtensionUtility.SecureStrToString(password), domain);
            }

            if (!proxyAddress.StartsWith("http://"))
            {
                proxyAddress = "http://" + ExtensionUtility.ToDecodedString(proxyAddress);
            }

            // Local bypass is off and the bypass list is null, so every request goes through this
            // proxy.
            Constants.Proxy = new WebProxy(string.Format("{0}:{1}", proxyAddress, proxyPort), false, null, credentials);
        }
    }
}
