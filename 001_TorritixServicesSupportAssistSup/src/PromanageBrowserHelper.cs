using Torritix.Services.SupportAssist.ApplicationSettings;

namespace Torritix.Services.SupportAssist.SupportAssistBrowserHelper
{
    public class PromanageBrowserHelper : IBrowserHelper
    {
        public string LogPath { get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\SupportAssist ProManage\\Client\\Agent\\logs\\ApplicationLogs\\SupportAssistAgent"; } }
    }
}
