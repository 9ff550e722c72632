using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.UtilityFiles
{
    /// <summary>
    /// Shared slots for the last reply handed over outside the workflow engine and the web-socket server state.
    /// </summary>
    public static class ResponseEventHandler
    {
        public static BaseModel Response { get; set; }

        public static bool WebsocketStarted { get; set; }
    }
}
