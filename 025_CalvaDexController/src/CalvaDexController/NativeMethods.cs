namespace CalvaDexController
{
    /// <summary>State the migration worker shares with the other workers.</summary>
    internal static class NativeMethods
    {
        /// <summary>Whether a stop of the current migration was sent.</summary>
        internal static class CurrentStatus
        {
            internal static bool Status;
        }
    }
}
