namespace pelveRex.Common.Client.Service.ProManage
{
    /// <summary>
    /// Detect helper of the ProManage line (registered by the agent's container).
    /// </summary>
    public class ProManageSupportAssistDetectHelper : ISupportAssistDetectHelper
    {
    }
}
