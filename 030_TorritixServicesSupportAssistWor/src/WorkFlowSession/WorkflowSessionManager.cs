/*
 * Keeps one SessionInfo per ClientSource value in a concurrent dictionary, each filled with a
 * fresh GUID signature when the object is built. External clients present that signature, and
 * ValidateSession checks it and attaches or replaces the client's WebSocket session. The other
 * lookups then map between sources, socket IDs, signatures and sequence numbers. Terminating a
 * source closes its socket and rotates its signature and counter, so the old signature stops
 * validating. CreateSession disposes every entry, closing its sockets, before it rebuilds the map.
 */
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using SuperSocket.WebSocket;

namespace Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession
{
    /// <summary>
    /// This class will handle all the session related activities 
    /// </summary>
    public class WorkflowSessionManager : IWorkflowSessionManager
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(WorkflowSessionManager));

        /// <summary>
        /// The initial capacity equals the number of enum values. Most methods read this map with
        /// the indexer, which throws KeyNotFoundException for a source with no entry, so they rely
        /// on CreateSession having filled every value.
        /// </summary>
        private ConcurrentDictionary<ClientSource, SessionInfo> SessionQueue = new ConcurrentDictionary<ClientSource, SessionInfo>(100, Enum.GetValues(typeof(ClientSource)).Length);

        public WorkflowSessionManager() => CreateSession();
                
        public void CreateSession()
        {
            try
            {
                // Old sockets are closed and their entries removed before the new signatures are
                // issued.
                DisposeAllSession();
                                
                StringBuilder sessionMessage = new StringBuilder();
                foreach (var source in Enum.GetValues(typeof(ClientSource)))
                {
                    SessionInfo socketInfo = new SessionInfo()
                    {
                        SessionSignature = Guid.NewGuid().ToString(),
                        Source = (ClientSource)Enum.Parse(typeof(ClientSource), source.ToString())
                    };

                    // DisposeAllSession has already removed every key, so an entry can only remain
                    // here if that call stopped part-way through an exception.
                    if (SessionQueue.Keys.Contains(socketInfo.Source))
                    {
                        SessionInfo dummy;
                        SessionQueue.TryRemove(socketInfo.Source, out dummy);
                    }

                    SessionQueue[socketInfo.Source] = socketInfo;

                    sessionMessage.Append(socketInfo.Source.ToString() + ", ");
                }
                Logger.Debug("Assigned session signature to clients: " + sessionMessage.ToString());
                sessionMessage = null;

            }
            catch(Exception ex)
            {
                Logger.Error("Error occurred while initializing session for clients. Details:" + ex.Message + ".");
            }
        }

        /// <summary>
        /// Scans the entries in turn and returns the source's name, or an empty string when no
        /// attached socket has this ID.
        /// </summary>
        public string GetClientByWebSocketSessionID(string webSocketSessionId)
        {
            foreach (var session in SessionQueue)
            {
                if (session.Value.Session != null && session.Value.Session.SessionID == webSocketSessionId)
                {
                    return session.Key.ToString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Method to update web socket information
        /// </summary>
        public void UpdateSessionInfo(SessionInfo session)
        {
            // Only the socket is copied across; the stored signature and counter stay as they are.
            // A source with no entry throws.
            SessionQueue[session.Source].Session = session.Session;
        }

        /// <summary>
        /// Terminate a given session
        /// </summary>
        /// <param name="source"></param>
        public void TerminateSession(ClientSource source)
        {
            // This indexer read sits outside the try, so a missing source throws to the caller;
            // WorkflowEngineManager.TerminateSession catches and logs it.
            var socketInfo = SessionQueue[source];

            try
            {
                if(socketInfo != null && socketInfo.Session != null)
                {
                    socketInfo.Session.Close();
                    socketInfo.Session = null;
                }                
            }
            catch(Exception ex)
            {
                Logger.Error(string.Format("Error occurred in TerminateSession method: {0}", ex));
            }
            // Whether Close succeeded or threw, the entry is cleared and given a new signature and
            // counter.
            if (socketInfo != null)
            {
                socketInfo.Session = null;
                RefreshSession(socketInfo.Source);
            }
        }
        
        /// <summary>
        /// Extracts the Webocket session object based on session id
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public SessionInfo FindSessionByWebSocketSessionId(WebSocketSession session)
        {
            if (SessionQueue == null || SessionQueue.Values == null || SessionQueue.Values.Count() <= 0)
            {
                return null;
            }

            // Returns null when no entry's socket has the given ID. The argument must be non-null
            // whenever any entry has a socket attached.
            return SessionQueue.Values.FirstOrDefault<SessionInfo>(item => item.Session != null && item.Session.SessionID == session.SessionID);
        }

        /// <summary>
        /// Next sequence number of corresponding source
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public int GetSequenceNumer(ClientSource source)
        {
            // Each call consumes the source's next number; see SessionInfo.NextSequenceNumber.
            return SessionQueue[source].NextSequenceNumber;
        }
        
        /// <summary>
        /// Returns Session Signature
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public string GetSessionSignature(ClientSource source)
        {
            if (SessionQueue.ContainsKey(source))
            {
                return SessionQueue[source].SessionSignature;
            }
            else
            {
                Logger.Error(string.Format("Given key {0} is not present in SessionQueue. This might be caused due to service not being ready", source));

                // An empty signature goes back to the caller; SendResponse stamps it on the
                // outgoing message as it is.
                return string.Empty;
            }
        }

        public string GetWebSocketSessionId(ClientSource source)
        {
            // The null returned below is what makes ResolveHandler skip external items whose
            // client has no socket.
            if (SessionQueue[source] != null && SessionQueue[source].Session != null)
            {
                return SessionQueue[source].Session.SessionID;
            }

            return null;
        }
        
        /// <summary>
        /// Validate signature for a given source
        /// </summary>
        /// <param name="source"></param>
        /// <param name="sessionSignature"></param>
        /// <param name="webSocketSession"></param>
        /// <returns></returns>
        public bool ValidateSession(ClientSource source, string sessionSignature, WebSocketSession webSocketSession)
        {
            // A source with no entry throws here, outside the try, instead of returning false.
            SessionInfo mSession = SessionQueue[source];
            try
            {
                if (mSession.SessionSignature != sessionSignature)
                {
                    return false;
                }

                // A matching signature is not enough on its own: a socket must be either recorded
                // already or supplied with the message.
                if (mSession.Session == null && webSocketSession == null)
                {
                    return false;
                }

                // No recorded socket plus a supplied one attaches it. A recorded socket plus a
                // supplied one with a different ID replaces it; for example, a recorded ID "A" and
                // a message arriving on "B" leave "B" stored and return true. A null or same-ID
                // socket keeps the recorded one.
                if (mSession.Session == null && webSocketSession != null || (mSession.Session != null && webSocketSession != null && mSession.Session.SessionID != webSocketSession.SessionID))
                {
                    mSession.Session = webSocketSession;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception occurred at ValidateSession : {0}", ex.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gives the source a new GUID signature and restarts its numbering at 1; a missing source
        /// throws.
        /// </summary>
        private void RefreshSession(ClientSource source)
        {
            var sessionInfo = SessionQueue[source];

            sessionInfo.Session = null;
            sessionInfo.SessionSignature = Guid.NewGuid().ToString();
            sessionInfo.ResetSequenceNo();
        }

        public void DisposeAllSession()
        {
            try
            {
                foreach (var source in Enum.GetValues(typeof(ClientSource)))
                {
                    SessionInfo session = null;
                    // The entries are removed as well as closed, so CreateSession must run again
                    // before any method that uses the indexer.
                    SessionQueue.TryRemove((ClientSource)source, out session);
                    if (session != null && session.Session != null)
                    {
                        Logger.Info("Session closed for :" + session.Session.SessionID);

                        // The underlying socket session is closed first, then the WebSocket
                        // session, both with the ServerShutdown reason.
                        if(session.Session.SocketSession != null)
                            session.Session.SocketSession.Close(SuperSocket.SocketBase.CloseReason.ServerShutdown);

                        session.Session.Close(SuperSocket.SocketBase.CloseReason.ServerShutdown);
                        session.Session = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while closing socket session by SessionManager. Details: " + ex.Message);
            }
        }

        public bool IsClientConnected(ClientSource source)
        {
            // This read is outside the try, so a missing source throws to the caller instead of
            // returning false.
            SessionInfo mSession = SessionQueue[source];
            try
            {
                if(mSession == null)
                {
                    return false;
                }

                if(string.IsNullOrEmpty(mSession.SessionSignature))
                {
                    return false;
                }

                if(mSession.Session == null)
                {
                    return false;
                }               
            }
            catch(Exception ex)
            {
                Logger.Error(string.Format("Exception occurred at IsClientConnected : {0}", ex.Message));
                return false;
            }

            // A socket that is attached but no longer connected returns false.
            return mSession.Session.Connected;
        }                
    }
}
