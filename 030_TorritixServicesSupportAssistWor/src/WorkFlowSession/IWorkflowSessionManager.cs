using Torritix.Services.SupportAssist.UtilityFiles;
using SuperSocket.WebSocket;

namespace Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession
{
    /// <summary>
    /// Tracks one session per client source and links it to its socket session ID, which callers
    /// use to choose the connection when sending.
    /// </summary>
    public interface IWorkflowSessionManager
    {
        /// <summary>
        /// Create a session
        /// </summary>
        void CreateSession();

        /// <summary>
        /// Returns the session sequence number
        /// </summary>
        /// <returns>Session Sequence Nummber</returns>
        int GetSequenceNumer(ClientSource source);

        /// <summary>
        /// Update the session information
        /// </summary>
        /// <param name="session">Session</param>
        void UpdateSessionInfo(SessionInfo session);

        /// <summary>
        /// Returns the session signature of the client
        /// </summary>
        /// <param name="source">Client source</param>
        /// <returns>Session signature</returns>
        string GetSessionSignature(ClientSource source);

        /// <summary>
        /// Returns the webocket session which holds the websocket instance
        /// </summary>
        /// <returns>Web Socket Session</returns>
        string GetWebSocketSessionId(ClientSource source);

        /// <summary>
        /// Validate a session
        /// </summary>
        /// <param name="source">client source</param>
        /// <returns>Returns bool value to specify thevalidation status</returns>
        bool ValidateSession(ClientSource source, string sessionSignature, WebSocketSession webSocketsession);

        /// <summary>
        /// Destroy an existing session
        /// </summary>
        /// <param name="session">client source</param>
        void TerminateSession(ClientSource session);

        /// <summary>
        /// Destroy all the sessions
        /// </summary>
        void DisposeAllSession();

        /// <summary>
        /// Find the session information based on web socket instance
        /// </summary>
        /// <param name="session">websocket session</param>
        /// <returns>Session</returns>
        SessionInfo FindSessionByWebSocketSessionId(WebSocketSession session);

        /// <summary>
        /// Check whether the client is still connected
        /// </summary>
        /// <param name="source">Client which needs to be checked</param>
        /// <returns>Returns the connectivity status of the client</returns>
        bool IsClientConnected(ClientSource source);

        /// <summary>
        /// Return the sessionId based on websocket sessionid
        /// </summary>
        /// <param name="webSocketSessionId">web sockets sessionid</param>
        /// <returns>Client Source</returns>
        string GetClientByWebSocketSessionID(string webSocketSessionId);
    }
}
