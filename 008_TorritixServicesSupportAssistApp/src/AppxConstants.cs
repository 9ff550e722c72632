/*
 * Holds the package identifier that the deployment code uses to find, provision and remove the
 * installed package.
 */
namespace Torritix.Services.SupportAssist.AppxPackageUtilities
{
    public sealed class AppxConstants
    {
        public const string PackageName = "TorritixInc.TorritixSupportAssistforPCs_htrsf667h5kn2";
    }
}
