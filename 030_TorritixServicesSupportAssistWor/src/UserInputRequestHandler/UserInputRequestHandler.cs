// The namespace WorkflowEngineManager imports; none of its types is used by the files of this part.
namespace Torritix.Services.SupportAssist.WorkflowEngine.UserInputRequestHandler
{
}
