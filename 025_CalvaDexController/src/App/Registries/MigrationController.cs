using System.Collections.Generic;

namespace App.Registries
{
    /// <summary>
    /// Holds the migration service in use.
    /// </summary>
    internal sealed class ReportRegistry
    {
        /// <summary>
        /// One static slot shared across the application domain; every reader sees the last
        /// assignment, and nothing here synchronizes access between threads.
        /// </summary>
        internal static IMigrationService Value;
    }

    /// <summary>
    /// Holds the latest space recalculation response.
    /// </summary>
    internal sealed class AssetRegistry
    {
        /// <summary>
        /// Null until a recalculation result is stored; each later store replaces it.
        /// </summary>
        internal static MimeLio.MigrationInfo.Out.RecalculateSpaceInformationResponse SpaceInformationResponse;
    }

    /// <summary>
    /// Holds a type reference.
    /// </summary>
    internal sealed class ShippingRegistry
    {
        internal static System.Type ValueType;
    }

    /// <summary>
    /// Holds the migration details.
    /// </summary>
    internal sealed class ChartRegistry
    {
        internal static MimeLio.MigrationInfo.Out.Details Details;
    }

    /// <summary>
    /// Holds a list of names.
    /// </summary>
    internal sealed class BulletinRegistry
    {
        /// <summary>
        /// Starts as null, not an empty list, until some code assigns it, so readers must check for
        /// null before enumerating.
        /// </summary>
        internal static List<string> Names;
    }

    /// <summary>
    /// Holds the pre check response.
    /// </summary>
    internal sealed class EpisodeRegistry
    {
        internal static MimeLio.PreCheck.Out.MigrationResponse PreCheckResponse;
    }
}
