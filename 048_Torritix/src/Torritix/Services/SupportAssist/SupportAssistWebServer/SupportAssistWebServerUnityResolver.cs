using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistWebServer
{
    /// <summary>
    /// This static container is read on each request to resolve the remote command processor.
    /// </summary>
    public class SupportAssistWebServerUnityResolver
    {
        /// <summary>
        /// The Unity container instance
        /// </summary>
        public static IUnityContainer UnityContainer { get; set; }
    }
}
