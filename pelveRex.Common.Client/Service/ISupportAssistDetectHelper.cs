namespace pelveRex.Common.Client.Service
{
    /// <summary>
    /// The business line's detect helper, registered by the agent's containers. No caller asks
    /// anything of it yet, so it declares no members.
    /// </summary>
    public interface ISupportAssistDetectHelper
    {
    }
}
