/*
 * Holds fixed product values as static properties. App reads only the three payload directory
 * properties; the rest describe shortcuts, uninstall entries, scheduled task names and the
 * telemetry opt-in default.
 */
namespace Installer
{
    internal class Constants
    {
            /// <summary>
            /// Appended to the install directory for runs from the combined installer or updater,
            /// and for patches.
            /// </summary>
            public static string Codegen_Payload_DirectoryName { get { return @"SupportAssist"; } }
    /// <summary>
    /// Joined to a custom --installDirectory for a top-level run, with forward slashes turned into
    /// backslashes first.
    /// </summary>
    public static string Codegen_Payload_TopLevelDirectoryTail { get { return @"MelvaTo"; } }
    /// <summary>
    /// Used when no directory is given. Its %ProgramFiles% token and forward slashes are converted
    /// by App.SanitizePath only after the payload name is joined.
    /// </summary>
    public static string Codegen_Payload_FullTopLevelDirectory { get { return @"%ProgramFiles%/Torritix/SupportAssistAgent/MelvaTo"; } }
    public static string Codegen_Launch_ExecutableName { get { return @""; } }
    public static string Codegen_Shortcut_Startmenu_Name { get { return @"Torritix/SupportAssist/SupportAssist"; } }
    public static string Codegen_Shortcut_Startmenu_Executable { get { return @"pcdlauncher.exe"; } }
    public static string Codegen_Shortcut_Startmenu_Arguments { get { return @"-lloc dsc"; } }
    public static string Codegen_Uninstall_ProductName { get { return @"Torritix SupportAssist"; } }
    public static string Codegen_Uninstall_Comments { get { return @"Personal Computer Diagnostics Software"; } }
    public static string Codegen_Uninstall_DisplayIcon { get { return @"%INSTALLDIR%/Uninstaller.exe"; } }
    public static string Codegen_Uninstall_DisplayName { get { return @"Torritix SupportAssist"; } }
    public static string Codegen_Uninstall_DisplayVersion { get { return @"6.0.7193.611"; } }
    public static string Codegen_Uninstall_Publisher { get { return @"Torritix"; } }
    public static string Codegen_Uninstall_RegCompany { get { return @""; } }
    public static string Codegen_Uninstall_RegOwner { get { return @""; } }
    public static string Codegen_Uninstall_UninstallString { get { return @"%INSTALLDIR%/Uninstaller.exe"; } }
    public static string Codegen_Uninstall_URLInfoAbout { get { return @"http://www.vendor.example"; } }
    public static string Codegen_ScheduledTask_PCDDataUploadTask { get { return @"PCDDataUploadTask"; } }
    public static string Codegen_ScheduledTask_PCDEventLauncherTask { get { return @"PCDEventLauncherTask"; } }
    public static string Codegen_ScheduledTask_PelviMexBackgroundMonitorTask { get { return @"PelviMexBackgroundMonitorTask"; } }
    public static string Codegen_ScheduledTask_SystemToolsDailyTest { get { return @"SystemToolsDailyTest"; } }
    /// <summary>
    /// Unlike the other scheduled task names, this one is null.
    /// </summary>
    public static string Codegen_ScheduledTask_PCDUpdaterTask { get { return null; } }
    /// <summary>
    /// App's upload setting comes from --upload, not from this value.
    /// </summary>
    public static bool Codegen_Telemetry_Default_Optin { get { return true; } }
    }
}
