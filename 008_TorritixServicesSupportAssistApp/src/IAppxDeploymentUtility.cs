using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torritix.Services.SupportAssist.AppxPackageUtilities
{
    /// <summary>
    /// Appx Deployment Utilities
    /// </summary>
    public interface IAppxDeploymentUtility
    {
        /// <summary>
        /// Install Appx package
        /// </summary>
        /// <param name="appxPath"></param>
        /// <param name="isUpdate"></param>
        /// <returns></returns>
        Task<DeploymentStatus> InstallAppxPackage(string appxPath, 
            bool isUpdate = false, bool isRetry = true);

        /// <summary>
        /// Uninstall Appx package
        /// </summary>
        /// <returns></returns>
        Task<DeploymentStatus> UnInstallAppxPackage();

        /// <summary>
        /// Appx Installed version for Current User
        /// </summary>
        /// <returns></returns>
        List<Version> GetAppxInstalledVersionsForCurrentUser();

        /// <summary>
        /// Check Appx Installed for all users
        /// </summary>
        /// <returns></returns>
        bool IsAppxPackageInstalled();
    }
}
