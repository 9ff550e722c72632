using Torritix.Services.SupportAssist.ApplicationSettings;

namespace Torritix.Services.SupportAssist.SupportAssistBrowserHelper
{
    public interface IBrowserHelper
    {
        string LogPath { get; }
    }
}
