using System;
using MessageRouting;

namespace CalvaDexController
{
    /// <summary>
    /// Carries the CDM's status messages (JSON) to the battery worker, which sends them to the
    /// client, and follows pairing for this machine's network events.
    /// </summary>
    public class NetworkWatcher
    {
        public static event Action<string> CdmPnetUiControllerStatus;

        public static void SendMessage(string statusJson)
        {
            CdmPnetUiControllerStatus?.Invoke(statusJson);
        }

        /// <summary>Once paired, the core link stops following this machine's network events.</summary>
        public void OnLifeCycleChange(bool isDevicePaired)
        {
            if (isDevicePaired)
            {
                ConnectionStatusNotifier.Instance.Stop();
            }
        }
    }

    /// <summary>The timers pairing starts again: the core link's status timer.</summary>
    public static class TimeoutDurationManager
    {
        public static void RestartTimers()
        {
            ConnectionStatusNotifier.Instance.RestartStatusTimer();
        }
    }
}
