using System;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.SupportAssistInfrastructure
{
    /// <summary>
    /// Start and stop of the full package (resolved by the Bootstrapper on every service start).
    /// </summary>
    public interface IServiceStart : IDisposable
    {
        void SaveMappings();

        void Initialization();
    }

    /// <summary>
    /// First service start of the minimal agent (before the full package is loaded).
    /// </summary>
    public interface IFirstServiceConfigurationMin
    {
        void Initialization();

        bool CanEnableDsdPort();
    }

    /// <summary>
    /// First service start after an upgrade, minimal agent.
    /// </summary>
    public interface IUpgradeServiceConfigurationMin
    {
        void Initialization();
    }

    /// <summary>
    /// First service start of the full package.
    /// </summary>
    public interface IFirstServiceConfiguration
    {
        void Initialization();
    }

    /// <summary>
    /// First service start of the full package after an upgrade.
    /// </summary>
    public interface IUpgradeServiceConfiguration
    {
        void Initialization();
    }
}
