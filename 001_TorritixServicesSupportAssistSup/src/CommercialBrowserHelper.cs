using Torritix.Services.SupportAssist.ApplicationSettings;

namespace Torritix.Services.SupportAssist.SupportAssistBrowserHelper
{
    public class CommercialBrowserHelper : IBrowserHelper
    {
        public string LogPath { get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\SupportAssistBusinessClient\\Client\\Agent\\logs\\ApplicationLogs\\SupportAssistAgent"; } }
    }
}
