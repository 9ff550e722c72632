using Torritix.Services.SupportAssist.DataAccessLayer;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.ProManage
{
    public class PromanageFirstServiceConfigurationMin : FirstServiceConfigurationMin
    {
        public PromanageFirstServiceConfigurationMin(IDataAccess dataAccess) : base(dataAccess)
        {
        }
    }

    public class PromanageUpgradeServiceConfigurationMin : UpgradeServiceConfigurationMin
    {
        public PromanageUpgradeServiceConfigurationMin(IDataAccess dataAccess) : base(dataAccess)
        {
        }
    }
}
