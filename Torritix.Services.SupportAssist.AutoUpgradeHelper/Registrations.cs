// Types that the agent's full container (011 DependencyConfig) registers and that no file of the agent describes:
// each has only what its interface needs (nothing).
using Torritix.Services.SupportAssist.AutoUpgradeHelper;

namespace Torritix.Services.SupportAssist.AutoUpgradeHelper
{
    public interface ISupportAssistAgentCatalogFileReader
    {
    }

    public class SupportAssistAgentCatalogFileReader : ISupportAssistAgentCatalogFileReader
    {
    }

    public interface ISupportAssistInstallerPackage
    {
    }

    public class SupportAssistInstallerPackage : ISupportAssistInstallerPackage
    {
    }

    public interface ISupportAssistAgentHashDbFileReader
    {
    }

    public class SupportAssistAgentHashDbFileReader : ISupportAssistAgentHashDbFileReader
    {
    }

    public interface ISupportAssistAgentCommonConfigurationReader
    {
    }

    public class SupportAssistAgentCommonConfigurationReader : ISupportAssistAgentCommonConfigurationReader
    {
    }

    public interface IAutoUpdate
    {
    }

    public class AutoUpdate : IAutoUpdate
    {
    }

    public interface IAutoUpdatePeriodicConfig
    {
    }

    public class AutoUpdatePeriodicConfig : IAutoUpdatePeriodicConfig
    {
    }
}
