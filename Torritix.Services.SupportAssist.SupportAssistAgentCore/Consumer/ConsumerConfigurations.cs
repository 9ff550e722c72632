using Torritix.Services.SupportAssist.DataAccessLayer;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore.Consumer
{
    public class ConsumerFirstServiceConfigurationMin : FirstServiceConfigurationMin
    {
        public ConsumerFirstServiceConfigurationMin(IDataAccess dataAccess) : base(dataAccess)
        {
        }
    }

    public class ConsumerUpgradeServiceConfigurationMin : UpgradeServiceConfigurationMin
    {
        public ConsumerUpgradeServiceConfigurationMin(IDataAccess dataAccess) : base(dataAccess)
        {
        }
    }

    public class ConsumerFirstServiceConfiguration : FirstServiceConfiguration
    {
        public ConsumerFirstServiceConfiguration(IDataAccess dataAccess) : base(dataAccess)
        {
        }
    }

    public class ConsumerUpgradeServiceConfiguration : UpgradeServiceConfiguration
    {
        public ConsumerUpgradeServiceConfiguration(IDataAccess dataAccess) : base(dataAccess)
        {
        }
    }

    public class ConsumerServiceStart : ServiceStart
    {
        public ConsumerServiceStart(IUnityContainer container) : base(container)
        {
        }
    }
}
