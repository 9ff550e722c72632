using System.Configuration;

namespace Torritix.Services.SupportAssist.SupportAssistBrowserHelper
{
    public sealed class ApplicationConstant
    {
        #region Properties
        
        public const string LoopbackAddress = "http://127.0.0.1";

        #endregion

        public string SignalRServerUrl = ConfigurationManager.AppSettings["Environment"].Equals("PROD") ? ConfigurationManager.AppSettings["ProdSignalR"] : ConfigurationManager.AppSettings["NonProdSignalR"];
    }
}
