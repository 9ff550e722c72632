using Unity;


namespace Torritix.Services.SupportAssist.Notification
{
    /// <summary>
    /// Holds the container that the command classes use to resolve objects that are not injected.
    /// </summary>
    public class NotificationUnityResolver
    {
        /// <summary>
        /// Gets or sets the unity container.
        /// </summary>
        public static IUnityContainer UnityContainer { get; set; }
    }
}
