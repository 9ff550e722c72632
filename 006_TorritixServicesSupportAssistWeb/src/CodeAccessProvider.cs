using System.Text;
using Torritix.Services.SupportAssist.CommonUtilities;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// Key of the server access entries held with the program (its config): the same on every machine, taken from the
    /// provider's own type name, so the encrypted entries that ship with the program decrypt anywhere.
    /// </summary>
    public class CodeAccessProvider : IKeyProvider
    {
        public byte[] GetKey()
        {
            return Encoding.UTF8.GetBytes(GetType().FullName);
        }
    }

    /// <summary>
    /// Separate key of the ProManage access entries.
    /// </summary>
    public class ProManageKeyProvider : CodeAccessProvider
    {
    }
}
