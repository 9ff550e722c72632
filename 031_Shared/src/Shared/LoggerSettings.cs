using System;

namespace Shared
{
    /// <summary>
    /// Settings for one named logger; every field starts at its type default except CreateFile,
    /// which starts true. ConfiguredLogger reads: LogName (logger name, default FileName),
    /// LogDirectory + FolderName + FileName (log path; config FileName + FolderName), CreateFile
    /// (open the log at all), MaskLog (mask through RemoteLogWriter), FormatMessage (prefix the
    /// type name), UnMaskedLoggerKey (logger that gets an unmasked copy of each line) and
    /// LogInNewPC + NewPCLoggerKey (raise each line on EventBus for that logger).
    /// </summary>
    public sealed class LoggerSettings
    {
        private String loggerName;

        private String appenderName;

        private String logPath;

        private String applicationFolderName;

        private bool isMaskLog;

        private bool isFormatMessage;

        private String unMaskedLoggerKey;

        private bool isLogInNewPlatform;

        private String newPlatformLoggerKey;

        /// <summary>
        /// Defaults to true, so a logger creates its file unless this is set to false.
        /// </summary>
        private bool isCreateFile=true;

        public string LogName
        {
            get { return loggerName; }
            set { loggerName = value; }
        }

        public string AppenderName
        {
            get { return appenderName; }
            set { appenderName = value; }
        }

        public string LogDirectory
        {
            get { return logPath; }
            set { logPath = value; }
        }

        public String FolderName
        {
            get { return applicationFolderName; }
            set { applicationFolderName = value; }
        }

        /// <summary>
        /// When true, FormatRemote routes the message through RemoteLogWriter instead of plain
        /// ToString.
        /// </summary>
        public bool MaskLog
        {
            get { return isMaskLog; }
            set { isMaskLog = value; }
        }

        /// <summary>
        /// When true, AppendTypeName prefixes messages with the calling type's name.
        /// </summary>
        public bool FormatMessage
        {
            get { return isFormatMessage; }
            set { isFormatMessage = value; }
        }

        public String UnMaskedLoggerKey
        {
            get { return unMaskedLoggerKey; }
            set { unMaskedLoggerKey = value; }
        }

        public bool LogInNewPC
        {
            get { return isLogInNewPlatform; }
            set { isLogInNewPlatform = value; }
        }

        public String NewPCLoggerKey
        {
            get { return newPlatformLoggerKey; }
            set { newPlatformLoggerKey = value; }
        }

        public bool CreateFile
        {
            get { return isCreateFile; }
            set { isCreateFile = value; }
        }

        /// <summary>
        /// Name of the log file; the logger name falls back to it and the log4net config read is
        /// FileName + FolderName + ".config".
        /// </summary>
        public String FileName { get; set; }

        public bool IsPrimary { get; set; }

        public bool IsRolling { get; set; }
    }
}
