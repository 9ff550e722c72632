namespace pelveRex.Common.Client.Service.Consumer
{
    /// <summary>
    /// Detect helper of the Consumer line (registered by the agent's container).
    /// </summary>
    public class ConsumerSupportAssistDetectHelper : ISupportAssistDetectHelper
    {
    }
}
