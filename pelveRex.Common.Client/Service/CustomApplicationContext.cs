using System.Windows.Forms;

namespace pelveRex.Common.Client.Service
{
    /// <summary>
    /// The application context of the user's DSD session: one at a time. The agent disposes it
    /// before it starts the DSD for another user.
    /// </summary>
    public class CustomApplicationContext : ApplicationContext
    {
        private static readonly object Sync = new object();
        private static CustomApplicationContext _instance;

        /// <summary>
        /// The live context, created on first use.
        /// </summary>
        public static CustomApplicationContext Instance
        {
            get
            {
                lock (Sync)
                {
                    return _instance ?? (_instance = new CustomApplicationContext());
                }
            }
        }

        /// <summary>
        /// True when no context is live (none was created, or the last one was disposed).
        /// </summary>
        public static bool IsDisposed
        {
            get
            {
                lock (Sync)
                {
                    return _instance == null;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (Sync)
            {
                if (_instance == this)
                    _instance = null;
            }
            base.Dispose(disposing);
        }
    }
}
