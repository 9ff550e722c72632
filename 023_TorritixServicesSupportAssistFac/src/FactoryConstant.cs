namespace Torritix.Services.SupportAssist.FactoryHelper
{
    /// <summary>
    /// Constant class used in the projects
    /// </summary>
    public sealed class FactoryConstant
    {
        /// <summary>
        /// Resolving this triggers project type detection through FactoryHelper, so the value
        /// depends on the installed edition.
        /// </summary>
        public static string FolderName
        {
            get { return FactoryHelper.GetInstance().ApplicationName; }
        }

        public static string SupportAssistBinPath
        {
            // Example: for the home edition this gives \Torritix\SupportAssistAgent\bin, with a
            // leading backslash meant to follow a root path.
            get { return string.Format(@"\Torritix\{0}\bin", FolderName); }
        }

        public static string RegistrySAAKey
        {
            // The Profile key below is a subkey of this one, so both change together with
            // FolderName.
            get { return string.Format(@"SOFTWARE\Torritix\{0}", FolderName); }
        }

        public static string RegistrySAASecureKey
        {
            get { return string.Format(@"SOFTWARE\Torritix\{0}\Profile", FolderName); }
        }

        /// <summary>
        /// Log File name
        /// </summary>
        public const string LogFile = "Installer.txt";

        public const string ConsumerApplicationRootFolder = "SupportAssist";

        public const string CommercialApplicationRootFolder = "SupportAssistBusinessClient";

        public const string ProManageApplicationRootFolder = "SupportAssist ProManage";

        /// <summary>
        /// Same text as CommercialApplicationRootFolder; the two must stay in step.
        /// </summary>
        public const string CommercialFolderName = "SupportAssistBusinessClient";

        public const string ConsumerFolderName = "SupportAssistAgent";
    }
}
