using Torritix.Services.SupportAssist.ApplicationSettings;

namespace Torritix.Services.SupportAssist.SupportAssistBrowserHelper
{
    public class ConsumerBrowserHelper : IBrowserHelper
    {
        public string LogPath { get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\SupportAssist\\Client\\Agent\\logs\\ApplicationLogs\\SupportAssistAgent"; } }
    }
}
