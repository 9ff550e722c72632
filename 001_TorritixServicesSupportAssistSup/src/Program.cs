using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.Logger;
using log4net.Config;
using Microsoft.Win32.SafeHandles;

namespace Torritix.Services.SupportAssist.SupportAssistBrowserHelper
{
    public class Program
    {
        #region Variables

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(Program), System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
        private static SignalRPersistentClient _srcInstance;
        #endregion

        #region AutoResets
        private static readonly AutoResetEvent inactivityEvent = new AutoResetEvent(false);
        private static readonly AutoResetEvent parentExitEvent = new AutoResetEvent(false);
        #endregion

        #region WaitHandles
        private static readonly List<WaitHandle> WaitHandle = new List<WaitHandle>();
        #endregion

        #region Process handles
        private static ProcessUtil processUtil = null;
        #endregion

        #region Timers
        // Kept here so the collector does not drop the idle check while Main waits.
        private static Timer inactivityTimer;
        #endregion

        #region Main
        /// <summary>
        /// Reads the id and the listening port passed by the agent and keeps a SignalR connection open until it is idle or the parent process exits.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                log4net.GlobalContext.Properties["LogFileName"] = BrowserHelperFactory.GetInstance().LogPath;
                XmlConfigurator.Configure();
                if (args.Length != 0)
                {
                    var argsDictionary = args.Select(a => a.Split(new[] { '=' }, 2))
                          .GroupBy(a => a[0].ToLower(), a =>
                          {
                              if (a.Length == 2)
                              {
                                  return a[1];
                              }

                              return null;
                          }).ToDictionary(g => g.Key, g => g.FirstOrDefault());

                    WaitHandle.Add(inactivityEvent);
                    try
                    {
                        processUtil = new ProcessUtil();
                        var parentProcess = processUtil.GetParentProcess(System.Diagnostics.Process.GetCurrentProcess().Handle);
                        parentExitEvent.SafeWaitHandle = new SafeWaitHandle(parentProcess.Handle, false);
                        WaitHandle.Add(parentExitEvent);
                    }
                    catch(Exception exception)
                    {
                        Logger.Error($"An error occurred while putting the wait handle:{exception}");
                    }

                    _srcInstance = SignalRPersistentClient.Instance;
                    _srcInstance.LastActivityTimeStamp = DateTime.Now;
                    _srcInstance.Initialize(argsDictionary);

                    inactivityTimer = new Timer(e => CheckToHoldForInactivity(), null, TimeSpan.Zero, TimeSpan.FromMinutes(1));
                    System.Threading.WaitHandle.WaitAny(WaitHandle.ToArray());
                    _srcInstance.StopSignalRConnection();
                }
            }
            catch (Exception exception)
            {
                Logger.Error($"An error occurred while initializing SignalR persistent connection:{exception}");
            }
        }

        private static void CheckToHoldForInactivity()
        {
            if ((DateTime.Now - _srcInstance.LastActivityTimeStamp).TotalMinutes > 60)
            {
                inactivityEvent.Set();
            }
        }
        #endregion
    }
}
