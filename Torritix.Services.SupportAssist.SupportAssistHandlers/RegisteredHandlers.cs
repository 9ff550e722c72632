using Torritix.Services.SupportAssist.WorkflowEngine.Handler;

// Handlers the agent's container registers; no message of the first commit reaches them, so they have only
// what IRequestHandler needs.
namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    public class CleanFilesHandler : IRequestHandler { }

    public class TorritixConnectHandler : IRequestHandler { }

    public class DIY1Handler : IRequestHandler { }

    public class DIY13Handler : IRequestHandler { }

    public class DIY3Handler : IRequestHandler { }

    public class DIY4Handler : IRequestHandler { }

    public class DIY5Handler : IRequestHandler { }

    public class DIY6Handler : IRequestHandler { }

    public class UIHomePageHandler : IRequestHandler { }

    public class HwRemediationHandler : IRequestHandler { }

    public class InternetHandler : IRequestHandler { }

    public class LaunchPcDrHandler : IRequestHandler { }

    public class OptimizeNetworkHandler : IRequestHandler { }

    public class PrepStepHandler : IRequestHandler { }

    public class RegistrationHandler : IRequestHandler { }

    public class SettingsHandler : IRequestHandler { }

    public class SoftwareScanHandler : IRequestHandler { }

    public class TunePerformanceHandler : IRequestHandler { }

    public class UIInstanceHandler : IRequestHandler { }

    public class SetupMyPCHandler : IRequestHandler { }

    public class SAASettingsHandler : IRequestHandler { }

    public class SystemHistoryHandler : IRequestHandler { }

}
