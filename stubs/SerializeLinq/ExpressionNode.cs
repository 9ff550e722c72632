// Stands in for the Serialize.Linq package (serializable LINQ expression trees), which NuGet does
// not serve here. The update service only takes an ExpressionNode as an optional filter parameter
// of its WCF contract; this stand-in carries no expression and is passed as null by the callers.
using System.Runtime.Serialization;

namespace Serialize.Linq.Nodes
{
    [DataContract]
    public class ExpressionNode
    {
    }
}
