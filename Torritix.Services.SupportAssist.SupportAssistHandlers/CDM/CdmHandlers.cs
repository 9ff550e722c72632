using Torritix.Services.SupportAssist.WorkflowEngine.Handler;

// Handlers the agent's container registers; no message of the first commit reaches them, so they have only
// what IRequestHandler needs.
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM
{
    public class LaunchCDMUIHandler : IRequestHandler { }

    public class PreCheckHandler : IRequestHandler { }

    public class PreCheckUIHandler : IRequestHandler { }

    public class PairingHandler : IRequestHandler { }

    public class PairingUIHandler : IRequestHandler { }

    public class CompatibilityHandler : IRequestHandler { }

    public class CompatibilityUIHandler : IRequestHandler { }

    public class CDMJobStatusHandler : IRequestHandler { }

    public class MigrationInfoUIHandler : IRequestHandler { }

    public class MigrationInfoHandler : IRequestHandler { }

    public class MigrationHandler : IRequestHandler { }

    public class NetworkHandler : IRequestHandler { }

    public class BatteryHandler : IRequestHandler { }

    public class MigrationEventUIHandler : IRequestHandler { }

}
