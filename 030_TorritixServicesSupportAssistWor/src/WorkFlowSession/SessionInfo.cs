/*
 * Holds the state of one client source: its signature, its source value, the attached WebSocket
 * session and a sequence counter. Reading NextSequenceNumber hands out 1, 2, 3 and so on under a
 * lock, so concurrent callers never get the same number. ResetSequenceNo starts the count again at
 * 1.
 */
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using SuperSocket.WebSocket;

namespace Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession
{
    /// <summary>
    /// This class will handle all the session related activities 
    /// </summary>
    public class SessionInfo
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SessionInfo));

        #region Sequence Number Handling

        private int nextSequenceNumber = 1;
        private readonly object numlock = new object();
        #endregion

        #region properties

        public string SessionSignature
        {
            get;
            set;
        }

        public ClientSource Source
        {
            get;
            set;
        }

        public WebSocketSession Session
        {
            get;
            set;
        }

        /// <summary>
        /// Every read consumes a number, including reads made only for logging or inspection.
        /// </summary>
        public int NextSequenceNumber
        {
            get
            {
                lock (numlock)
                {
                    // The counter wraps before it can overflow. After int.MaxValue - 1 is returned
                    // it holds int.MaxValue, so the next read resets it and returns 1;
                    // int.MaxValue itself is never handed out.
                    if (nextSequenceNumber >= int.MaxValue)
                    {
                        nextSequenceNumber = 1;
                    }
                    Logger.Debug(string.Format("Returning sequence for {0} = {1}", this.Source.ToString(), nextSequenceNumber.ToString()));
                    return nextSequenceNumber++;
                }
            }
        }
        #endregion

        public void ResetSequenceNo()
        {
            lock(numlock)
            {
                nextSequenceNumber = 1;
            }
        }
    }
}
