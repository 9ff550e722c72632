using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    /// <summary>
    /// Class to wrap around settings choices for addressing long paths on New PC
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class PathRewriteRecord
    {
        /// <summary>
        /// Every field is a plain string with no check, so null, empty or mixed-case drive names
        /// pass through unchanged.
        /// </summary>
        private string m_sOldPCDriveName;
        private string m_sOldPCSubdirectoryPath;
        private string m_sLogLine;
        /// <summary>
        /// Nothing here ties this path to OldPCSubdirectoryPath. A caller must set both for one
        /// record to describe a single rewrite.
        /// </summary>
        private string m_sNewPCSubdirectoryPath;
        private string m_sBackupDirectory;
        private string m_sNewPCDriveName;

        /// <summary>
        /// Stores the name of the drive on old PC to be used for new PC
        /// </summary>
        public string OldPCDriveName
        {
            get { return m_sOldPCDriveName; }
            set { m_sOldPCDriveName = value; }
        }

        /// <summary>
        /// Stores the original subdirectory path on User's old PC
        /// </summary>
        public string OldPCSubdirectoryPath
        {
            get { return m_sOldPCSubdirectoryPath; }
            set { m_sOldPCSubdirectoryPath = value; }
        }

        /// <summary>
        /// Stores the log line that contains the directory information
        /// </summary>
        public string LogLine
        {
            get { return m_sLogLine; }
            set { m_sLogLine = value; }
        }

        /// <summary>
        /// Stores the modified subdirectory path to be used on the New PC
        /// </summary>
        public string NewPCSubdirectoryPath
        {
            get { return m_sNewPCSubdirectoryPath; }
            set { m_sNewPCSubdirectoryPath = value; }
        }

        /// <summary>
        /// Stores the Backup Directory Path for Data on OldPC
        /// </summary>
        public string BackupDirectory
        {
            get { return m_sBackupDirectory; }
            set { m_sBackupDirectory = value; }
        }

        /// <summary>
        /// Stores the name of the drive on new PC to be used for storing the modified directories
        /// </summary>
        public string NewPCDriveName
        {
            get { return m_sNewPCDriveName; }
            set { m_sNewPCDriveName = value; }
        }
    }
}
