namespace Torritix.Services.SupportAssist.SupportAssistWebServer
{
    /// <summary>
    /// Provide end point to start, stop and restart websocket server. This communication will send to and from UI.
    /// </summary>
    public interface IWebSocketServerManager
    {
        /// <summary>
        /// Start web socket server 
        /// </summary>
        void StartServer();

        /// <summary>
        /// Stop web socket server
        /// </summary>
        /// <returns>If true then server is stopped properly else false</returns>
        bool StopServer();

        /// <summary>
        /// Restart socket server
        /// </summary>
        /// <param name="reason">reason for restat</param>
        /// <returns>If true then server started successfully else false</returns>
        bool Restart(string reason);
    }
}
