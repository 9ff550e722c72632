using IxviDex;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace MessageRouting
{
    /// <summary>Utility class for triggering events.</summary>
    [ExcludeFromCodeCoverage]
    public static class HostEventHub
    {
        /// <summary>
        /// Runs on first use of the class. Until then, network changes are not turned into Faulted
        /// notifications.
        /// </summary>
        static HostEventHub()
        {
            CdmClient.NetworkChanged += new CdmClient.NetworkChangedHandler(OnNetworkChanged);
        }

        #region Events

        /// <summary>Event fired when the host has started.</summary>
        public static event ConnectedHandler Started;

        /// <summary>Event fired when the host has stopped.</summary>
        public static event SignalHandler Stopped;

        /// <summary>Event fired when the network connection changes.</summary>
        public static event NotifyHandler Faulted;

        #endregion

        #region Static Methods

        /// <summary>Notifies a fault when the network connection changes.</summary>
        private static void OnNetworkChanged(object sender, EventArgs e)
        {
            // Handlers run on the thread pool, so the network event source is not blocked.
            // Exceptions are logged because nothing observes the task.
            Task.Run(() =>
            {
                try
                {
                    // Copying the delegate to a local keeps an unsubscribe between the null check
                    // and the call from causing a null reference.
                    NotifyHandler evt = Faulted;
                    if (evt == null)
                        return;
                    // If one handler throws, the handlers after it in the invocation list are not
                    // called.
                    evt();
                }
                catch (Exception ex)
                {
                    LogManager.Instance.GetLogger(null).LogError(typeof(HostEventHub), ex.Message, ex);
                }
            });
        }

        /// <summary>Notifies asynchronously that the host has started.</summary>
        internal static void ScheduleStartedNotification()
        {
            // The caller returns before any Started handler has run.
            Task.Run(() =>
            {
                try
                {
                    ConnectedHandler evt = Started;
                    if (evt == null)
                        return;
                    evt();
                }
                catch (Exception ex)
                {
                    LogManager.Instance.GetLogger(null).LogError(typeof(HostEventHub), ex.Message, ex);
                }
            });
        }

        /// <summary>Notifies that the host has stopped.</summary>
        internal static void RaiseStopped()
        {
            // Unlike Started and Faulted, this runs on the caller's thread. Handlers have finished
            // when it returns.
            try
            {
                SignalHandler evt = Stopped;
                if (evt == null)
                    return;
                evt();
            }
            catch (Exception ex)
            {
                LogManager.Instance.GetLogger(null).LogError(typeof(HostEventHub), ex.Message, ex);
            }
        }
        #endregion
    }
}
