using Torritix.Services.SupportAssist.DataAccessLayer;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Commercial
{
    public class CommercialFirstServiceConfigurationMin : FirstServiceConfigurationMin
    {
        public CommercialFirstServiceConfigurationMin(IDataAccess dataAccess) : base(dataAccess)
        {
        }
    }

    public class CommercialUpgradeServiceConfigurationMin : UpgradeServiceConfigurationMin
    {
        public CommercialUpgradeServiceConfigurationMin(IDataAccess dataAccess) : base(dataAccess)
        {
        }
    }

    public class CommercialFirstServiceConfiguration : FirstServiceConfiguration
    {
        public CommercialFirstServiceConfiguration(IDataAccess dataAccess) : base(dataAccess)
        {
        }
    }

    public class CommercialServiceStart : ServiceStart
    {
        public CommercialServiceStart(IUnityContainer container) : base(container)
        {
        }
    }
}
