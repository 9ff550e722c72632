namespace Torritix.Services.SupportAssist.AutoUpgradeHelper
{
    // Registered by the agent's containers (040, 011); no file of the agent describes their work.
    public interface IScheduler
    {
    }

    public class Scheduler : IScheduler
    {
    }

    public interface IConfigurationReaderWriter
    {
    }

    public class ConfigurationReaderWriter : IConfigurationReaderWriter
    {
    }
}
