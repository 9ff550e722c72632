/*
 * Lists the outcomes the deployment methods return; Unknown is their starting value.
 */
namespace Torritix.Services.SupportAssist.AppxPackageUtilities
{
    public enum DeploymentStatus
    {
        Succeeded = 0,
        Failed = 1,
        Unknown = 2
    }
}
