/*
 * Event data for a scheduled disable, holding a settable Cancel flag that stays false when the
 * parameterless constructor is used.
 */
using System;

namespace Torritix.Obviria.ServiceShell.Manager
{
    [Serializable()]
    public sealed class DisableScheduledEventArgs : EventArgs
    {
        public bool Cancel { get; set; }

        public DisableScheduledEventArgs()
        {
        }

        public DisableScheduledEventArgs(bool cancel)
        {
            this.Cancel = cancel;
        }
    }
}
