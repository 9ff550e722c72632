/*
 * Contract checking whether a data string is valid, returning true or false.
 */
namespace Torritix.Services.SupportAssist.WorkflowEngine.Model
{
    public interface ISchemaValidator
    {
        bool IsValidData(string data);
    }
}
