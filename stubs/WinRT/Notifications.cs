// Stand-in for Windows.UI.Notifications toast history (WinRT is absent under Mono). No toast is
// ever shown here; the history keeps the removals and clears asked of it, in order.
using System.Collections.Generic;

namespace Windows.UI.Notifications
{
    public static class ToastNotificationManager
    {
        public static ToastNotificationHistory History { get; } = new ToastNotificationHistory();
    }

    public sealed class ToastNotificationHistory
    {
        private readonly List<string> removals = new List<string>();

        /// <summary>Each entry: "tag|group|applicationId" for Remove, "*|*|applicationId" for Clear.</summary>
        public IReadOnlyList<string> Removals { get { lock (removals) return removals.ToArray(); } }

        public void Remove(string tag, string group, string applicationId)
        {
            lock (removals) removals.Add(tag + "|" + group + "|" + applicationId);
        }

        public void Clear(string applicationId)
        {
            lock (removals) removals.Add("*|*|" + applicationId);
        }
    }
}
