/*
 * Status codes returned by the named-pipe signature checks; Success is zero.
 */
namespace Torritix.Services.SupportAssist.CommunicationPipe
{
    public enum EReturnCode
    {
        Unknown = -1,
        SignFailed = 1,
        AccessDenied = 5,
        Success = 0
    }
}
