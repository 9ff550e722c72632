// Namespaces the agent's container (011) imports whose types no file of the first commit describes.
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.CDM.API { }
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr { }
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.PcDrHandlers { }
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.ScanManager { }
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.PcDr.Settings { }
namespace Torritix.Services.SupportAssist.SupportAssistHandlers.TechDirectScan.FlowRunners { }
