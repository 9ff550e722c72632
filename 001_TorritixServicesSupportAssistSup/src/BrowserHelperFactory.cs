using Torritix.Services.SupportAssist.ApplicationSettings;

namespace Torritix.Services.SupportAssist.SupportAssistBrowserHelper
{
    public class BrowserHelperFactory
    {
        public static IBrowserHelper GetInstance()
        {
            if (ApplicationConfiguration.AppSettings.IsCommercial)
            {
                return new CommercialBrowserHelper();
            }

            if (ApplicationConfiguration.AppSettings.IsPromanage)
            {
                return new PromanageBrowserHelper();
            }

            return new ConsumerBrowserHelper();
        }
    }
}
