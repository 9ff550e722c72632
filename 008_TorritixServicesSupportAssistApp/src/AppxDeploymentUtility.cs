/*
 * Installs, updates, removes and queries one Windows app package through PackageManager, running
 * as a service that sometimes impersonates the signed-in user. Installation follows a fixed order:
 * collect the main .appx and its dependency URIs, check their signatures, stage the package
 * machine-wide, provision it for all users, then add or update it for the impersonated user. Every
 * deployment call goes through DeploymentResultProgress, which blocks until the operation finishes
 * or times out. That method stores its outcome in the shared DeploymentResult property, which each
 * step clears first and the install flow reads afterwards. Failures are logged and returned as
 * DeploymentStatus values rather than thrown.
 */
using Torritix.Services.SupportAssist.SecurityUtility;
using Torritix.Services.SupportAssist.UtilityFiles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Management.Deployment;

namespace Torritix.Services.SupportAssist.AppxPackageUtilities
{
    public class AppxDeploymentUtility : IAppxDeploymentUtility
    {
        private static readonly Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(AppxDeploymentUtility));
        /// <summary>
        /// One PackageManager instance per utility object, shared by every lookup, deployment and
        /// removal call below.
        /// </summary>
        private PackageManager PackageManager { get; set; } = new PackageManager();

        /// <summary>
        /// Result of the most recent operation awaited by DeploymentResultProgress. Each step sets
        /// it to null first, so a stale result from an earlier step is never read as the current
        /// one.
        /// </summary>
        private DeploymentResult DeploymentResult { get; set; }

        private DeploymentOptions _deploymentOption;
        /// <summary>
        /// Deployment options passed only to StagePackageAsync; adding and updating use
        /// ForceApplicationShutdown instead.
        /// </summary>
        private DeploymentOptions DeploymentOption
        {
            get
            {
               return _deploymentOption;
            } 
            set
            {
                _deploymentOption = value;
            }
        }

        /// <summary>
        /// Install appx package
        /// </summary>
        /// <param name="appxPath"></param>
        /// <param name="isUpdate"></param>
        /// <returns></returns>
        public async Task<DeploymentStatus> InstallAppxPackage(string appxPath, bool isUpdate = false, bool isRetry = true)
        {
            // Runs synchronously despite the Task return type. The status only ends as Succeeded
            // if staging, provisioning and the per-user step all succeed, or if staging and
            // provisioning succeed and no impersonated identity is available. The isRetry argument
            // is not read here; each private step retries once on its own.
            DeploymentStatus deployStatus = DeploymentStatus.Unknown;
            try
            {
                Logger.Debug("Install Appx Package Started");
                var appxPackageUris = GetAppxAndDependencyPackageUris(appxPath);
                // A null tuple means the main package or its dependencies could not be found. Both
                // that case and a failed signature check skip all deployment and report Failed.
                if (appxPackageUris != null && ValidateAppxCertificate(appxPackageUris))
                {
                    //Staging process
                    deployStatus = StageAppxPackage(appxPackageUris);
                    // A Succeeded status alone is not enough: the stored DeploymentResult must
                    // also report IsRegistered before provisioning is attempted.
                    if (deployStatus == DeploymentStatus.Succeeded && 
                        DeploymentResult != null && DeploymentResult.IsRegistered)
                    {
                        //Provisioning for users on this machine
                        deployStatus = ProvisionAppxPackageForAllUsers();
                        //Check if Provisioning has success or not
                        if (deployStatus == DeploymentStatus.Succeeded &&
                            DeploymentResult != null && DeploymentResult.IsRegistered)
                        {
                            Logger.Info("Appx Package provisioning success");
                        }
                        else
                        {
                            Logger.Error("Appx Package provisioning failed");
                            deployStatus = DeploymentStatus.Failed;
                        }
                    }
                    else
                    {
                        Logger.Error("Appx Package staging failed");
                        deployStatus = DeploymentStatus.Failed;
                    }

                    //Process when launched as a service
                    bool stagingFailed = deployStatus == DeploymentStatus.Failed;
                    // The staging and provisioning outcome is captured before the per-user step
                    // overwrites deployStatus. The per-user add or update still runs under the
                    // signed-in user's identity even when staging failed.
                    WindowsIdentity identity = new ServiceWindowLauncher().GetImpersonatedIdentity();
                    // With no impersonated identity the per-user step is skipped, and the status
                    // from staging and provisioning is returned unchanged.
                    if (identity != null)
                    {
                        using (WindowsImpersonationContext context = identity.Impersonate())
                        {
                            //Add/Reset package for current  user
                            if (isUpdate)
                            {
                                deployStatus = UpdateAppxPackageForCurrentUser(appxPackageUris);
                            }
                            else
                            {
                                deployStatus = AddAppxPackageForCurrentUser(appxPackageUris);
                            }
                            // Impersonation is reverted here before the using block disposes the
                            // context, so later logging and returns run under the service's own
                            // identity.
                            context.Undo();
                        }
                        // A successful per-user add cannot hide an earlier staging or provisioning
                        // failure. For example, staging Failed followed by add Succeeded still
                        // returns Failed.
                        if (stagingFailed)
                        {
                            deployStatus = DeploymentStatus.Failed;
                        }
                    }
                }
                else
                {
                    Logger.Error("Appx Dependency Validation or certificate validation failed");
                    deployStatus = DeploymentStatus.Failed;
                }
            }
            catch (Exception ex)
            {
                // Any unexpected exception, such as a null identity user or a failed
                // impersonation, is reported as Failed instead of propagating to the caller.
                deployStatus = DeploymentStatus.Failed;
                Logger.Error("Error while Installing  Appx package ", ex);
            }

            Logger.Info($"Install Appx Package Ended : {deployStatus}");

            return deployStatus;
        }

        /// <summary>
        /// UnInstall Appx Package
        /// </summary>
        /// <returns></returns>
        public async Task<DeploymentStatus> UnInstallAppxPackage()
        {
            Logger.Debug("UnInstall Appx Package Started");
            // The returned status reflects only the last operation run for the last package found.
            // Failures on earlier packages or earlier steps are logged but overwritten.
            DeploymentStatus deployStatus = DeploymentStatus.Unknown;
            try
            {
                // Looks up every installed package whose family matches the constant; several
                // versions can be returned.
                var packages = PackageManager.FindPackages(AppxConstants.PackageName);
                if (packages != null && packages.Count() > 0)
                {
                    // Reflection checks whether this PackageManager exposes
                    // DeprovisionPackageForAllUsersAsync(string). Deprovisioning is attempted only
                    // when that method is present, so removal still proceeds on systems without
                    // it.
                    MethodInfo methodForProvision = PackageManager.GetType()
                                     .GetMethod("DeprovisionPackageForAllUsersAsync", new[] { typeof(string) });
                    foreach (var package in packages)
                    {
                        string id = package.Id.FullName;
                        //Dynamic package deployement method support
                        if (methodForProvision != null)
                        {
                            Logger.Debug("Package family Name: " + package.Id.FamilyName);
                            // The family name, not the full name, is passed, so provisioning is
                            // removed for the whole package family.
                            deployStatus = DeprovisionAppxPackageForAllUsers(package.Id.FamilyName);
                        }

                        //Checking whether "RemoveForAllUsers" has support on this system
                        FieldInfo removeForAllUsersField = typeof(RemovalOptions).GetField("RemoveForAllUsers");

                        //UnInstalling process for all users
                        var operation = PackageManager.RemovePackageAsync
                            (id, removeForAllUsersField != null ? RemovalOptions.RemoveForAllUsers : RemovalOptions.None);
                        // The RemoveForAllUsers enum member is also detected by reflection. When
                        // it is absent, removal falls back to RemovalOptions.None here, plus a
                        // second per-user removal below.
                        deployStatus = DeploymentResultProgress(operation);
                        Logger.Debug($"UnInstall Package completed with the status : {deployStatus}" +
                            $" Version: {package.Id.Version.Major}.{package.Id.Version.Minor}" +
                            $".{package.Id.Version.Build}.{package.Id.Version.Revision }");

                        //Current User uninstall when "RemoveForAllUsers" has no support
                        if (removeForAllUsersField == null)
                        {
                            // Without RemoveForAllUsers, the first removal only affects the
                            // service account. The same full name is therefore removed again while
                            // impersonating the signed-in user.
                            WindowsIdentity identity = new ServiceWindowLauncher().GetImpersonatedIdentity();
                            if (identity != null)
                            {
                                using (WindowsImpersonationContext context = identity.Impersonate())
                                {
                                    var operation2 = PackageManager.RemovePackageAsync(id, RemovalOptions.None);
                                    deployStatus = DeploymentResultProgress(operation2);
                                    Logger.Debug($"UnInstall Package completed with the status : {deployStatus} " +
                                        $"Version: {package.Id.Version.Major}.{package.Id.Version.Minor}" +
                                        $".{package.Id.Version.Build}.{package.Id.Version.Revision } User: {identity.Name}");
                                    context.Undo();
                                }
                            }
                        }
                    }
                    
                }
                else
                {
                    // Finding no package counts as Failed, so callers can tell that nothing was
                    // removed.
                    deployStatus = DeploymentStatus.Failed;
                    Logger.Error("Appx package not found, Canceling Appx UnInstall Operation");
                }

            }
            catch (Exception ex)
            {
                deployStatus = DeploymentStatus.Failed;
                Logger.Error("Error while UnInstall Appx package ", ex);
            }

            Logger.Info($"UnInstall Appx Package Ended : {deployStatus}");

            return deployStatus;
        }

        /// <summary>
        /// Appx Installed version for Current User
        /// </summary> 
        /// <returns></returns>
        public List<Version> GetAppxInstalledVersionsForCurrentUser()
        {
            try
            {
                // Returns null when no package is found or an exception occurs. Returns a possibly
                // empty list when packages exist but none matches the user.
                var packages = PackageManager.FindPackages(AppxConstants.PackageName);
                if (packages != null && packages.Count() > 0)
                {
                    WindowsIdentity identity = new ServiceWindowLauncher().GetImpersonatedIdentity();
                    // The impersonated user's SID scopes the lookup to that user. Without an
                    // identity userSID stays null and no per-user lookup runs.
                    string userSID = identity != null ? identity.User.ToString() : null;
                    Package UserInstalledPackages = null;
                    List<Version> versions = new List<Version>();
                    foreach (var package in packages)
                    {
                        if (userSID != null && package.Id.FullName != null)
                        {
                            // FindPackageForUser returns the package only if this user has it
                            // registered.
                            UserInstalledPackages = PackageManager.FindPackageForUser(userSID, package.Id.FullName);
                        }

                        if (UserInstalledPackages != null)
                        {
                            Version installedVersion = new Version(string.Format($"{package.Id.Version.Major}.{package.Id.Version.Minor}" +
                                $".{package.Id.Version.Build}.{package.Id.Version.Revision }"));
                            versions.Add(installedVersion);
                            Logger.Info($"Installed Version for Current User : {installedVersion}");
                        }
                    }
                    return versions;
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Error while getting Appx installed version", ex);
            }
            // Reached on an empty lookup or after an exception, giving callers null rather than an
            // empty list.
            return null;
        }


        /// <summary>
        /// Check Appx Installed for all users
        /// </summary>
        /// <returns></returns>
        public bool IsAppxPackageInstalled()
        {
            // Only the first package found is examined. When the lookup returns nothing, the
            // dereference throws, the catch logs it, and false is returned.
            bool isAppxInstalled = false;
            try
            {
                var packages = PackageManager.FindPackages(AppxConstants.PackageName);
                if (packages.FirstOrDefault().Id.FullName == null)
                    return false;
                var users = PackageManager.FindUsers(packages.FirstOrDefault().Id.FullName);

                // No registered users leaves the result false.
                if (users == null || users.Count() == 0)
                {
                    Logger.Info("Appx package count is 0");
                }
                else if (users.Count() == 1)
                {
                    Logger.Info($"Appx package installed state is {users.FirstOrDefault().InstallState}");
                    // With exactly one user, the package counts as installed only if that user's
                    // InstallState is Installed; states such as Staged return false.
                    if (users.FirstOrDefault().InstallState == PackageInstallState.Installed)
                        return true;
                    return false;
                }
                else
                {
                    // Two or more users count as installed without checking any of their install
                    // states.
                    isAppxInstalled = true;
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Error while checking Appx installed in the system", ex);
            }
            return isAppxInstalled;
        }

        /// <summary>
        /// Add appx package
        /// </summary>
        /// <param name="appxPackageUris"></param>
        /// <returns></returns>
        private DeploymentStatus AddAppxPackageForCurrentUser
            (Tuple<Uri, IEnumerable<Uri>> appxPackageUris, bool isRetry = true)
        {
            // One Add attempt plus at most one retry. The recursive call passes isRetry false, so
            // a second failure is returned as Failed.
            DeploymentStatus deployStatus = DeploymentStatus.Unknown;
            try
            {
                Logger.Info("Adding AppxPackage Started");

                DeploymentResult = null;

                // ForceApplicationShutdown lets the add proceed while the app is running by
                // shutting down its processes.
                var operation = PackageManager.AddPackageAsync(appxPackageUris.Item1, appxPackageUris.Item2,
                                            DeploymentOptions.ForceApplicationShutdown);
                deployStatus = DeploymentResultProgress(operation);

                //If any error then retry for one more times
                if (deployStatus == DeploymentStatus.Failed)
                {
                    if (isRetry)
                    {
                        deployStatus = AddAppxPackageForCurrentUser(appxPackageUris, isRetry: false);
                    }
                }
            }
            catch (Exception ex)
            {
                deployStatus = DeploymentStatus.Failed;
                Logger.Error("Error while adding AppxPackage", ex);
            }

            Logger.Info($"Adding AppxPackage Ended with the status {deployStatus}");

            return deployStatus;
        }

        /// <summary>
        /// Stage Appx Pacakage
        /// </summary>
        /// <param name="appxPackageUris"></param>
        /// <param name="isRetry"></param>
        /// <returns></returns>
        private DeploymentStatus StageAppxPackage
            (Tuple<Uri, IEnumerable<Uri>> appxPackageUris, bool isRetry = true)
        {
            // Stages the package and its dependencies without registering them for any user. Like
            // the other steps, it retries once through a recursive call with isRetry false.
            DeploymentStatus deployStatus = DeploymentStatus.Unknown;
            try
            {
                Logger.Debug("Stage AppxPackage Started");

                DeploymentResult = null;

                // Staging must come first: provisioning afterwards refers to the package only by
                // the family name in AppxConstants.PackageName.
                var operation = PackageManager.StagePackageAsync(appxPackageUris.Item1, appxPackageUris.Item2,
                                            DeploymentOption);
                deployStatus = DeploymentResultProgress(operation);

                //If any error then retry for one more times
                if (deployStatus == DeploymentStatus.Failed)
                {
                    if (isRetry)
                    {
                        deployStatus = StageAppxPackage(appxPackageUris, isRetry: false);
                    }
                }
            }
            catch (Exception ex)
            {
                deployStatus = DeploymentStatus.Failed;
                Logger.Error("Error while staging AppxPackage", ex);
            }

            Logger.Debug($"Stage AppxPackage Ended with the status {deployStatus}");

            return deployStatus;
        }

        /// <summary>
        /// Deployment Result and Status
        /// </summary>
        /// <param name="deploymentResultProgress"></param>
        /// <returns></returns>
        private DeploymentStatus DeploymentResultProgress
            (IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> deploymentResultProgress)
        {
            // Turns an asynchronous deployment operation into a blocking call and a
            // DeploymentStatus. A null operation returns Unknown without touching
            // DeploymentResult.
            DeploymentStatus deployResult = DeploymentStatus.Unknown;
            try
            {
                // 120000 ms is a two-minute upper bound on each wait.
                const int OPERATION_TIMEOUT = 120000;
                ManualResetEvent opCompletedEvent = new ManualResetEvent(false);

                if (deploymentResultProgress != null)
                {
                    // The Completed handler only signals the event; the result itself is read on
                    // the waiting thread.
                    deploymentResultProgress.Completed = (depProgress, status) =>
                    {
                        opCompletedEvent.Set();
                    };
                    // The wait's return value is ignored. After a timeout, GetResults runs on an
                    // operation that may not have finished, and any exception it raises is caught
                    // below and reported as Failed.
                    opCompletedEvent.WaitOne(OPERATION_TIMEOUT);
                    DeploymentResult = deploymentResultProgress.GetResults();

                    // A non-null ExtendedErrorCode is treated as failure, and both the code and
                    // the error text are logged.
                    if (DeploymentResult.ExtendedErrorCode != null)
                    {
                        Logger.Error($"Error code: {DeploymentResult.ExtendedErrorCode}");
                        Logger.Error($"Error text: {DeploymentResult.ErrorText}");
                        deployResult = DeploymentStatus.Failed;
                    }
                    else
                    {
                        deployResult = DeploymentStatus.Succeeded;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occured during deployment result : {ex}, and deply state is {deployResult}");
                deployResult = DeploymentStatus.Failed;
            }
            return deployResult;
        }

        /// <summary>
        /// Provosion Appx package
        /// </summary>
        /// <param name="isRetry"></param>
        /// <returns></returns>
        private DeploymentStatus ProvisionAppxPackageForAllUsers(bool isRetry = true)
        {
            // Provisions the already staged package so that user accounts on the machine receive
            // it. Retries once, and leaves its outcome in DeploymentResult for InstallAppxPackage
            // to check.
            DeploymentStatus deployStatus = DeploymentStatus.Unknown;
            try
            {
                Logger.Debug("Provision AppxPackage For AllUsers Started");

                DeploymentResult = null;

                var operation2 = PackageManager.ProvisionPackageForAllUsersAsync(AppxConstants.PackageName);
                deployStatus = DeploymentResultProgress(operation2);

                //If any error then retry for one more times
                if (deployStatus == DeploymentStatus.Failed)
                {
                    if (isRetry)
                    {
                        deployStatus = ProvisionAppxPackageForAllUsers(isRetry: false);
                    }
                }

                Logger.Debug("Provisioning AppxPackage For AllUsers Ended");
            }
            catch (Exception ex)
            {
                deployStatus = DeploymentStatus.Failed;
                Logger.Error("Error while Provision AppxPackage For AllUsers ", ex);
            }
            return deployStatus;
        }

        /// <summary>
        /// Update appx Package
        /// </summary>
        /// <param name="appxPackageUris"></param>
        /// <returns></returns>
        private DeploymentStatus UpdateAppxPackageForCurrentUser
           (Tuple<Uri, IEnumerable<Uri>> appxPackageUris, bool isRetry = true)
        {
            // Same shape as the add step, but upgrades an existing registration. It is used when
            // InstallAppxPackage receives isUpdate true.
            DeploymentStatus deployStatus = DeploymentStatus.Unknown;
            try
            {
                Logger.Info("Update AppxPackage Started");
                DeploymentResult = null;

                var operation = PackageManager.UpdatePackageAsync(appxPackageUris.Item1, appxPackageUris.Item2, DeploymentOptions.ForceApplicationShutdown);
                deployStatus = DeploymentResultProgress(operation);

                //If any error then retry for one more times
                if (deployStatus == DeploymentStatus.Failed)
                {
                    if (isRetry)
                    {
                        deployStatus = UpdateAppxPackageForCurrentUser(appxPackageUris, isRetry: false);
                    }
                }
                Logger.Info("Update AppxPackage Ended");
            }
            catch (Exception ex)
            {
                deployStatus = DeploymentStatus.Failed;
                Logger.Error("Error while update AppxPackage", ex);
            }
            return deployStatus;
        }

        /// <summary>
        /// DeProvision Appx package
        /// </summary>
        /// <param name="packageFullName"></param>
        /// <returns></returns>
        private DeploymentStatus DeprovisionAppxPackageForAllUsers(string packageFullName)
        {
            // Runs once with no retry. Its status is overwritten by the removal that follows in
            // UnInstallAppxPackage.
            DeploymentStatus deployStatus = DeploymentStatus.Unknown;

            try
            {
                DeploymentResult = null;

                Logger.Info("DeProvision AppxPackage For AllUsers Started");

                var operation = PackageManager.DeprovisionPackageForAllUsersAsync(packageFullName);
                deployStatus = DeploymentResultProgress(operation);

                Logger.Info("DeProvision AppxPackage For AllUsers Ended");
            }
            catch (Exception ex)
            {
                deployStatus = DeploymentStatus.Failed;
                Logger.Error("Error while DeProvision AppxPackage For AllUsers ", ex);
            }

            return deployStatus;
        }

        /// <summary>
        /// Get Appx package and Dependency URI
        /// </summary>
        /// <param name="appxPath"></param>
        /// <returns></returns>
        private Tuple<Uri, IEnumerable<Uri>> GetAppxAndDependencyPackageUris(string appxPath)
        {
            // Expects appxPath to hold the main .appx at top level and a Dependencies subfolder.
            // For example, "C:\pkg" gives the main package from C:\pkg and dependencies from
            // C:\pkg\Dependencies, searched recursively. A missing folder or missing main package
            // throws inside the try, and the method returns null.
            const string APPX_EXTENTION = "*.appx";
            const string APPX_PACKAGE_SCOPE = "Dependencies";
            try
            {
                var dependenciesFolder = Path.Combine(appxPath, APPX_PACKAGE_SCOPE);

                Logger.Info("Appx and Dependency packages are available");
                //Searching for the dependency .appx packages in the local appx directory
                var fileEntries = Directory.EnumerateFiles(dependenciesFolder, APPX_EXTENTION, SearchOption.AllDirectories);
                // The Select is lazy, so the dependency URIs are built from the files each time
                // the sequence is enumerated.
                IEnumerable<Uri> dependencyUri = fileEntries.Select(x => new Uri(Path.GetFullPath(x.ToString()))).AsEnumerable();
                //Searching for the appx package in the local appx directory
                Uri appxUri = new Uri(Directory.GetFiles(appxPath, APPX_EXTENTION, SearchOption.TopDirectoryOnly)[0]);

                // The tuple is returned only when at least one dependency exists. A main package
                // with no dependencies yields null, and installation then fails.
                if (fileEntries.Count() > 0)
                {
                    int i = 0;
                    fileEntries.ToList().ForEach(uri =>
                    {
                        Logger.Info($"Dependency File {++i} -  { Path.GetFileName(uri)}");
                    });

                    // Item1 is the main package URI and Item2 the dependency URIs; the deployment
                    // methods take them in that order.
                    return Tuple.Create(appxUri, dependencyUri);
                }
                else
                {
                    Logger.Info("Appx or its dependency files are not found");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while getting Appx package ", ex);
            }
            return null;
        }

        /// <summary>
        /// Validation of Appx package certificate signer
        /// </summary>
        /// <param name="appxPackageUris"></param>
        /// <returns></returns>
        private bool ValidateAppxCertificate(Tuple<Uri, IEnumerable<Uri>> appxPackageUris)
        {
            // Returns true only when the main package passes IsExecutableFileTrusted and every
            // dependency passes ValidateCertificateSignatureAndSubject. An exception leaves the
            // result false.
            bool isValid = false;
            try
            {
                if (CertificateUtility.IsExecutableFileTrusted
                    (appxPackageUris.Item1.LocalPath))
                {
                    // With no dependencies isValid would stay false, so at least one dependency is
                    // required for a pass.
                    foreach (var item in appxPackageUris.Item2.AsEnumerable())
                    {
                        if (CertificateUtility.ValidateCertificateSignatureAndSubject(item.LocalPath))
                        {
                            isValid = true;
                        }
                        else
                        {
                            // The first failing dependency ends the loop, so a later pass cannot
                            // turn the result back to true.
                            isValid = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while validating Appx package certificate", ex);
            }
            return isValid;
        }
    }
}
