namespace Torritix.Services.SupportAssist.WorkflowEngine.Handler
{
    /// <summary>
    /// Marks a message handler of the assembly SupportAssistHandlers: ResolveHandler picks the class named
    /// &lt;MessageID&gt;Handler and calls its method named by the message's Command (or Ack) by reflection.
    /// </summary>
    public interface IRequestHandler
    {
    }
}
