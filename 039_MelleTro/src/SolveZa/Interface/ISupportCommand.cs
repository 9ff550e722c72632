/*
 * ISupportService looks up commands by name and checks tokens. ISupportCommand declares its
 * expected HTTP method and whether it needs a token, and returns its output through an out
 * JObject.
 */
using SolveZa.Common;
using System.Net;
using Newtonsoft.Json.Linq;

namespace SolveZa.Interface
{
    public interface ISupportService
    {
        ISupportCommand GetCommand(string commandName);
        bool TokenVerified(bool isDev, string signature, string expires, string commandName, out SignatureErrorCode signatureErrorCode);
    }

    public interface ISupportCommand
    {
        string ValidMethod { get; }
        bool RequiresToken { get; }
        void RunCommand(System.Net.HttpListenerRequest request, out JObject resultJObject);
    }
}
