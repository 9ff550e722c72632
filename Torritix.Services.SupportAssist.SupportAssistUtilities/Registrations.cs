// Types that the agent's full container (011 DependencyConfig) registers and that no file of the agent describes:
// each has only what its interface needs (nothing).
using Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities;

namespace Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities
{
    public interface IWarrantyFeatureMappingFileReader
    {
    }

    public class WarrantyFeatureMappingFileReader : IWarrantyFeatureMappingFileReader
    {
    }

    public interface IFeatureMappingFileReader
    {
    }

    public class FeatureMappingFileReader : IFeatureMappingFileReader
    {
    }

    public interface IConstantsMappingFileReader
    {
    }

    public class ConstantsMappingFileReader : IConstantsMappingFileReader
    {
    }

    public interface IBehaviourMappingFileReader
    {
    }

    public class BehaviourMappingFileReader : IBehaviourMappingFileReader
    {
    }

    public interface IPCDRScriptMappingFileReader
    {
    }

    public class PCDRScriptMappingFileReader : IPCDRScriptMappingFileReader
    {
    }

    public interface IFeatureMappingHelper
    {
    }

    public class FeatureMappingHelper : IFeatureMappingHelper
    {
    }
}
