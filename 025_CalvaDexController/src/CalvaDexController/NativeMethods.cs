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

        /// <summary>Whether the settings migration of the current run has finished (the old PC reported its end).</summary>
        internal static bool m_blnFinishFound => Migration.SettingsMigrationController.IsCompleted;

        /// <summary>Whether the current migration has finished; cleared when a migration starts.</summary>
        internal static bool IsMigrationFinished;

        /// <summary>Whether the migration was aborted on this computer; cleared when a stop is processed.</summary>
        internal static bool IsAbortedComputer;
    }
}
