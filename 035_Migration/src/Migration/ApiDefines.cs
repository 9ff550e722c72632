/*
 * Declares integer-backed enumerations that select a maintenance operation and a device transfer
 * direction.
 */
namespace Migration
{
    public enum enMaintenanceId : int
    {
        BACKUP = 1,
        /// <summary>
        /// Members without explicit values count up from BACKUP = 1, so REORGINDEX = 2, UPDATESTAT
        /// = 3 and CLEANFILE = 4.
        /// </summary>
        REORGINDEX,
        UPDATESTAT,
        CLEANFILE
    };

    public enum DeviceKind : int
    {
        /// <summary>
        /// EXPORT is pinned to 0, so IMPORT = 1.
        /// </summary>
        EXPORT = 0,
        IMPORT
    };
}
