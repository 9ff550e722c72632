using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistWebServer;
using Torritix.Services.SupportAssist.UtilityFiles;
using Microsoft.Owin.StaticFiles;
using Microsoft.Owin.StaticFiles.ContentTypes;
using Unity;
using Owin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SupportAssistWebServer
{
    /// <summary>
    /// Configuration for Owin web app
    /// </summary>
    public class Startup
    {
        #region Private Member variables
        /// <summary>
        /// Logger object of Startup class.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(Startup));

        /// <summary>
        /// Holds instance of IServiceWindowLauncher interface
        /// </summary>
        private IServiceWindowLauncher ServiceWindowLauncher { get; set; }
        #endregion

        #region Public member methods

        /// <summary>
        /// Configure auth buider to serve support assist local services
        /// </summary>
        /// <param name="app">The instance of IAppBuilder</param>
        public void Configuration(IAppBuilder app)
        {
            ServiceWindowLauncher = SupportAssistWebServerUnityResolver.UnityContainer.Resolve<IServiceWindowLauncher>();
            // OWIN supplies a list of address dictionaries, and only the first entry is read. An
            // empty list or an unexpected type throws here, outside the try below.
            dynamic hostAddresses = app.Properties["host.Addresses"];
            Dictionary<string, object> dictionary = (Dictionary<string, object>)hostAddresses[0];
            Dictionary<string, object> addresses = dictionary;
            try
            {
                // A missing "port" key throws, and the catch logs it.
                object port = addresses["port"];
                Logger.Debug(string.Format("Inside Configuration port is {0}", port));
                int portNumber;
                if (port != null && int.TryParse(port.ToString(), out portNumber))
                {
                    // Any SSL binding and URL reservation already held on this port are removed
                    // through netsh. A port that is not numeric skips this.
                    ServiceWindowLauncher.StartProcess(Environment.SystemDirectory, "netsh.exe", "http delete sslcert ipport=0.0.0.0:" + portNumber, true, null);
                    ServiceWindowLauncher.StartProcess(Environment.SystemDirectory, "netsh.exe", "http delete urlacl url=https://+:" + portNumber + "/", true, null);
                }
            }
            catch(Exception ex)
            {
                Logger.Error(string.Format("Error occurred in Configuration method: {0}", ex));
            }
            // The pipeline is built even when the cleanup above failed.
            ConfigureAuth(app);
        }
        #endregion

        #region Worker methods

        /// <summary>
        /// Configure auth extension for model app.
        /// </summary>
        /// <param name="appBuilder">The instance of IAppBuilder</param> 
        private void ConfigureAuth(IAppBuilder appBuilder)
        {
            // This is registered first, so it sees every request before the file server does.
            appBuilder.Use(typeof(KatanaMiddleware));
            FileServerOptions fileServerOption = new FileServerOptions
            {
                EnableDefaultFiles = true,
                StaticFileOptions =
                {
                    ContentTypeProvider = new CustomContentTypeProvider()
                }
            };
            // Files of unknown type are not served, so the custom provider is what lets .json and
            // .less through.
            appBuilder.UseFileServer(fileServerOption);
            // The App folder is resolved from the assembly location, not the working directory.
            var rootDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "App");
            appBuilder.UseStaticFiles(rootDir.ToString());
        }
        #endregion
    }


    /// <summary>
    /// This class provide additional support when the request comes for .less extension
    /// </summary>
    public class CustomContentTypeProvider : FileExtensionContentTypeProvider
    {
        /// <summary>
        /// Ctor to add additional "Mapping" entry for `.less` and `.json` extension file request
        /// </summary>
        public CustomContentTypeProvider()
        {
            // Add throws on an extension that is already mapped.
            Mappings.Add(".json", "application/json");
            Mappings.Add(".less", "application/less");
        }
    }
}
