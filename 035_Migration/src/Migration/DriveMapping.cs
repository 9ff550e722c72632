using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    /// <summary>
    /// Class to store the drives used for migration
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class DriveMapping
    {
        /// <summary>
        /// Drive letters are kept as free strings, so a value may be given with or without a colon
        /// and is never normalised here.
        /// </summary>
        private string m_sOldPCDriveLetter;
        private string m_sNewPCDriveLetter;
        /// <summary>
        /// This is a long with no range check, so a negative or zero value is stored as given and
        /// means whatever callers decide.
        /// </summary>
        private long m_lSpaceNeededForMigrationOnOldPC;

        /// <summary>
        /// Gets an set drive on old PC to be used for migration
        /// </summary>
        public string OldPCDriveLetter
        {
            get { return m_sOldPCDriveLetter; }
            set { m_sOldPCDriveLetter = value; }
        }

        /// <summary>
        /// Gets an set the drive on new PC to be used for migration
        /// </summary>
        public string NewPCDriveLetter
        {
            get { return m_sNewPCDriveLetter; }
            set { m_sNewPCDriveLetter = value; }
        }

        /// <summary>
        /// Gets an sets the space needed for migration on old PC
        /// </summary>
        public long SpaceNeededForMigrationOnOldPC
        {
            get { return m_lSpaceNeededForMigrationOnOldPC; }
            set { m_lSpaceNeededForMigrationOnOldPC = value; }
        }
    }
}
