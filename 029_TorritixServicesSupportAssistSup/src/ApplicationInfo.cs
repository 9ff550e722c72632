/*
 * Holds process-wide state shared by the Excalibur request handling: the socket used to reply to
 * core, the launch arguments whose session signature stamps each response, a support flag and an
 * event that other code can wait on. Only the two properties are read and written under
 * _syncObject; the public fields are used without the lock.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;
using System.Threading;
namespace Torritix.Services.SupportAssist.SupportAssistExcalibur
{
    public static class ApplicationInfo
    {
        private static object _syncObject = new object();
        private static IWebSocketClient webSocketClient;
        private static LaunchArgs supportAssistLaunchArguments;
        /// <summary>
        /// Starts true and is set to false by ExceptionCallback when a service error's text
        /// contains ServiceNotAvailableException.
        /// </summary>
        public static bool isExcaliburSupported = true;
        /// <summary>
        /// SendMessageToCore sets this event and then clears the field to null, so each event
        /// instance is set at most once there.
        /// </summary>
        public static AutoResetEvent excaliburResetEvent;
        public static IWebSocketClient WebSocketClient
        {
            get
            {
                lock (_syncObject)
                {
                    return webSocketClient;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    webSocketClient = value;
                }
            }
        }
        public static LaunchArgs SupportAssistLaunchArguments
        {
            get
            {
                lock (_syncObject)
                {
                    return supportAssistLaunchArguments;
                }
            }
            set
            {
                lock (_syncObject)
                {
                    supportAssistLaunchArguments = value;
                }
            }
        }
    }
}
