namespace Torritix.Services.SupportAssist.SupportAssistAgent
{
    using System;
    using System.ServiceProcess;
    using System.Windows.Forms;

    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main()
        {
            try
            {
                // %Temp% is read by the agent's files (state-management backup); Linux does not set it.
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("Temp")))
                {
                    Environment.SetEnvironmentVariable("Temp", System.IO.Path.GetTempPath());
                }

                log4net.Config.XmlConfigurator.Configure();
                DoWork();
            }
            catch (Exception ex)
            {
                // Any exception that escapes service startup is written to the Application event
                // log under the SupportAssistAgent source, and then the process exits.
                ApplicationEventLogger.LogError("SupportAssistAgent Service Process Failed", ex);
            }
        }

        /// <summary>
        /// The service process work.
        /// </summary>
        private static void DoWork()
        {
            StartSupportAssistAgentService();
        }

        /// <summary>
        /// Debug mode for SupportAssist service.
        /// This will help to debug the service as a actual interactive service.
        /// </summary>
        private static void DebugSupportAssistAgentService()
        {
            SupportAssistAgent supportAssistAgentService = new SupportAssistAgent();
            supportAssistAgentService.StartDebugMode();
            DialogResult dr = MessageBox.Show("SupportAssist Service is running in Debug Mode", "SupportAssist", MessageBoxButtons.OK, MessageBoxIcon.Information);
            if (dr == DialogResult.OK)
            {
                supportAssistAgentService.StopDebugMode();
            }
        }

        private static void StartSupportAssistAgentService()
        {
            // ServiceBase.Run must be started by the Service Control Manager. It blocks until the
            // service stops.
            ServiceBase[] servicesToRun = new ServiceBase[] { new SupportAssistAgent() };
            ServiceBase.Run(servicesToRun);
        }
    }
}
