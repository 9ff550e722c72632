/*
 * Hosts the agent as a Windows service. It creates a BootStrapperMinimized on start, whose Start
 * returns at once because the setup runs on a background thread, and stops it on stop. On each
 * session change it restarts the DSD thread under the active console user when that user differs
 * from the bootstrapper's IdentityName, arms a one-shot retry if no user identity is available,
 * and then passes the change on to the bootstrapper. OnStart or StartDebugMode must run first,
 * since OnStop and OnSessionChange dereference _bootStrapper without a null check.
 */
namespace Torritix.Services.SupportAssist.SupportAssistAgent
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using System.Security.Principal;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Torritix.Services.SupportAssist.BaseUnityConfiguration;
    using System.Timers;
    using pelveRex.Common.Client.Service;

    public class SupportAssistAgent : ServiceBase
    {
        private BootStrapperMinimized _bootStrapper;

        private Timer timer;

        private IContainer components;

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        public SupportAssistAgent()
        {
            InitializeComponent();
        }

        #region Service Main Method Implementation

        protected override void OnStart(string[] args)
        {
            _bootStrapper = new BootStrapperMinimized();
            _bootStrapper.Start();
        }

        protected override void OnStop()
        {
            _bootStrapper.Stop();
        }

        #endregion

        #region Debug Mode
        public void StartDebugMode()
        {
            //Start the BootStrapperMinimized.
            _bootStrapper = new BootStrapperMinimized();
            _bootStrapper.Start();
        }

        public void StopDebugMode()
        {
            // Stop the Service Instance
            _bootStrapper.Stop();
        }

        #endregion

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            EventLog log = new EventLog { Log = "Application", Source = "SupportAssistAgent" };
            try
            {
                WindowsIdentity identity = this.InitializeDSD();
                // After InitializeDSD, IdentityName already matches any identity it returned, so
                // in practice this branch is taken when identity is null, such as when there is no
                // console session or no user identity can be impersonated yet.
                if (string.IsNullOrEmpty(_bootStrapper.IdentityName) ||
                    identity == null || !_bootStrapper.IdentityName.Equals(identity.Name))
                {
                    // Disposing the earlier timer means repeated session changes leave only one
                    // pending retry.
                    if (this.timer != null)
                    {
                        this.timer.Dispose();
                    }

                    this.timer = new Timer();
                    this.timer.AutoReset = false;
                    // With AutoReset false the retry fires once, after 300000 ms, which is five
                    // minutes.
                    this.timer.Interval = 300000;
                    this.timer.Elapsed += new ElapsedEventHandler(InitializeDSDOnTimerElapsed);
                    timer.Start();
                }

                // This is forwarded whatever the identity outcome; the bootstrapper acts on it
                // only when the full package is loaded and a service instance exists.
                _bootStrapper.SessionChangeAction(changeDescription);
            }
            catch (Exception ex)
            {
                // Errors are written to the Application event log and not rethrown to the service
                // controller.
                log.WriteEntry(string.Format("An exception occurred in session change of service start: {0}", ex), EventLogEntryType.Error);
            }
        }

        private WindowsIdentity InitializeDSD()
        {
            // If there is an active session, start the UI and create DSD for the user
            if (WTSGetActiveConsoleSessionId() != uint.MaxValue)
            {
                ServiceWindowLauncher launcher = new ServiceWindowLauncher();
                WindowsIdentity identity = launcher.GetImpersonatedIdentity(true);
                if (identity != null)
                {
                    // The DSD is relaunched only when no identity is recorded or the active user
                    // has changed; the existing application context is disposed before the new
                    // thread starts.
                    if (string.IsNullOrEmpty(_bootStrapper.IdentityName) || !_bootStrapper.IdentityName.Equals(identity.Name))
                    {
                        if (!CustomApplicationContext.IsDisposed)
                        {
                            CustomApplicationContext.Instance.Dispose();
                        }

                        if (_bootStrapper != null && _bootStrapper.ThDSD != null)
                        {
                            _bootStrapper.ThDSD = null;
                        }

                        _bootStrapper.ThDSD = new System.Threading.Thread(() => { pelveRex.Common.Client.Service.Master.Main(identity); });
                        _bootStrapper.ThDSD.Start();
                        _bootStrapper.IdentityName = identity.Name;
                    }

                    // The identity is returned even when unchanged, so OnSessionChange can compare
                    // it against IdentityName.
                    return identity;
                }
            }

            // WTSGetActiveConsoleSessionId returns uint.MaxValue when no session is attached to
            // the console.
            return null;
        }

        public void InitializeDSDOnTimerElapsed(object source, ElapsedEventArgs e)
        {
            this.InitializeDSD();
            // After this single retry no further attempt is scheduled until the next session
            // change.
            this.timer.Stop();
            this.timer.Dispose();
        }

        #region Component Designer generated code

        /// <summary>
        ///  Disposes the System.Diagnostics.EventLog.
        /// </summary>
        /// <param name="disposing">
        /// Indicates whether the managed resources should be released.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Setting CanHandleSessionChangeEvent is what makes the service controller deliver
        /// OnSessionChange calls.
        /// </summary>
        private void InitializeComponent()
        {
            // SupportAssistAgent
            this.CanHandleSessionChangeEvent = true;
        }

        #endregion
    }
}
