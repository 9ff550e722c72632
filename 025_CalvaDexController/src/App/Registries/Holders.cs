using System.Collections.Generic;

namespace App.Registries
{
    /// <summary>
    /// Holds a text that stands for lost literals (logger names, fallbacks). Never assigned.
    /// </summary>
    internal sealed class TextHolder
    {
        internal static string Text;
    }

    /// <summary>Holds the error details of an accepted stop. Never assigned.</summary>
    internal sealed class PayloadHolder
    {
        internal static CdmMessages.ErrorInfo Payload;
    }

    /// <summary>Holds a close applications response. Never assigned.</summary>
    internal sealed class ResponseHolder
    {
        internal static MimeLio.PreCheck.Out.CloseApplicationsResponse Response;
    }

    /// <summary>Holds the job entries sent with a message. Never assigned.</summary>
    internal sealed class MigrationItemHolder
    {
        internal static List<CdmMessages.LogRecord> Items;
    }

    /// <summary>Tells whether a stop of the current migration was requested.</summary>
    internal static class MilestoneRegistry
    {
        /// <summary>True once a stop was sent (the migration worker sets the flag, pairing and a new start clear it).</summary>
        internal static bool IsMigrationToBeStopped()
        {
            return CalvaDexController.NativeMethods.CurrentStatus.Status;
        }
    }

    /// <summary>Marks a worker method whose calls are traced.</summary>
    [System.AttributeUsage(System.AttributeTargets.Method)]
    internal sealed class TraceMethodAttribute : System.Attribute
    {
    }
}

namespace App.Registries
{
    /// <summary>The logged-in user's settings list of the migration info.</summary>
    internal static class SettingsLocation
    {
        /// <summary>
        /// The list comes from 035's SettingsInfoProvider, which reads the encrypted settings
        /// definitions; it is left out of the build (their keys are not in the tree), so there is
        /// no list and RunInit answers a request for UserSettings with 2600.
        /// </summary>
        internal static System.Collections.Generic.List<App.Markers.ProfileSetting> GetPath()
        {
            return null;
        }
    }
}
