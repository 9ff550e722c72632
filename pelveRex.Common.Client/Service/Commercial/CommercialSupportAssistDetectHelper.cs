namespace pelveRex.Common.Client.Service.Commercial
{
    /// <summary>
    /// Detect helper of the Commercial line (registered by the agent's container).
    /// </summary>
    public class CommercialSupportAssistDetectHelper : ISupportAssistDetectHelper
    {
    }
}
