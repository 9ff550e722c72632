/*
 * Applies a CDMInit acknowledgement to the client. It copies the ack's context, locale, proxy,
 * transfer, service and entitlement values into the shared ClientSettings singleton. It then picks
 * the secret GUID that ConfigReader should use and schedules the started notification through
 * HostEventHub. With device pairing enabled in MigrationState, that GUID comes from a file beside
 * the application rather than from the ack, so it stays the same across runs; otherwise the ack's
 * CDMSecretGuid is used.
 */
using System;
using System.IO;
using MessageRouting;

namespace CdmController.AckProcessors
{
    /// <summary>
    /// This class used to process Ack
    /// </summary>
    public class InitAckProcessor : ExecutorRegistrarBase
    {
        #region Public methods(s)
        /// <summary>
        /// Process CDMInit Ack for component for which CDMInit Requests were sent. 
        /// </summary>
        /// <param name="message"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public bool ProcessCDM(MessageBase message, out string reason)
        {
            // The dynamic cast converts at run time; a null message gives a null ack, which takes
            // the failure path at the end.
            CdmMessaging.Init.In.CDMAck ack = (dynamic)message;
            if (ack != null)
            {
                // The client settings 017's Init.In.CDMAck carries (it has no global/test-mode
                // secrets, pairing or response timeouts, vendor, model or console log mask).
                ClientSettings.Instance.Context = ack.Context;
                ClientSettings.Instance.Locale = ack.Locale;
                ClientSettings.Instance.ProxyType = ack.ProxyType;
                ClientSettings.Instance.ProxyURL = ack.ProxyURL;
                ClientSettings.Instance.ProxyPort = ack.ProxyPort;
                ClientSettings.Instance.ProxyUser = ack.ProxyUser;
                ClientSettings.Instance.ProxyPassword = ack.ProxyPassword;
                ClientSettings.Instance.Upload = ack.Upload;
                ClientSettings.Instance.Download = ack.Download;
                ClientSettings.Instance.ServiceTag = ack.ServiceTag;
                ClientSettings.Instance.Entitlement = ack.Entitlement;
                ClientSettings.Instance.SecretGuid = ack.CDMSecretGuid;

                // ClientSettings.SecretGuid above always takes the ack's value; only the GUID
                // handed to ConfigReader depends on this branch.
                if (MigrationState.Instance.DevicePairingEnabled)
                {
                    // Device Pairing
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DevicePairing");
                    var directoryInfo = new DirectoryInfo(path);
                    if (!directoryInfo.Exists)
                    {
                        directoryInfo.Create();
                    }
                    var fullPath = Path.Combine(path, "tag.bin");
                    string secretGuid;
                    // The first run writes a new GUID to DevicePairing/tag.bin under the base
                    // directory, and later runs read it back, so the value survives restarts.
                    if (!File.Exists(fullPath))
                    {
                        secretGuid = Guid.NewGuid().ToString();
                        File.WriteAllText(fullPath, secretGuid);
                    }
                    else
                    {
                        var savedSecretGuid = File.ReadAllText(fullPath);
                        Guid parsedGuid;
                        // Trim drops a trailing newline or spaces, and ToString rewrites a braced
                        // or upper-case GUID in the default hyphenated lower-case form. Content
                        // that does not parse is overwritten with a fresh GUID.
                        if (Guid.TryParse(savedSecretGuid.Trim(), out parsedGuid))
                            secretGuid = parsedGuid.ToString();
                        else
                        {
                            secretGuid = Guid.NewGuid().ToString();
                            File.WriteAllText(fullPath, secretGuid);
                        }
                    }
                    ConfigReader.UpdateSecretGuid(secretGuid);
                }
                else
                {
                    ConfigReader.UpdateSecretGuid(ack.CDMSecretGuid);
                }
                // Reached only on success, after ConfigReader holds the chosen GUID.
                HostEventHub.ScheduleStartedNotification();
                reason = null;
                return true;
            }
            reason = "Ack can not be null";
            return false;
        }
        #endregion
    }
}
