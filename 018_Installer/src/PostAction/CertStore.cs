/*
 * Adds four certificate files from the install directory to a store with a custom name under the
 * local machine, and reports the start and the outcome to telemetry. A failure while loading or
 * adding any file ends the action with false. Success returns true only after the store has been
 * closed.
 */
using Common;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Installer.PostAction
{
    static class CertStore
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        [PostInstallAction(8)]
        public static bool ActionCertStore(string installDirectory)
        {
            Log.Trace("ActionCertStore");
            try
            {
                TelemetryHelper.pushTelemetryInstallRecord("post_install_action_cert_store", "Started");

                List<string> certFilePaths = new List<string>();

                // Add the cert file path to the list
                certFilePaths.Add(Path.Combine(installDirectory, "meldanixTorritixCert0d84.cer"));
                certFilePaths.Add(Path.Combine(installDirectory, "meldanixTorritixCert76c0.cer"));
                certFilePaths.Add(Path.Combine(installDirectory, "meldanixTorritixCert2236.cer"));
                certFilePaths.Add(Path.Combine(installDirectory, "meldanixTorritixCert2f4f.cer"));

                // The custom store name is opened under LocalMachine, and ReadWrite is required
                // for Add to work.
                X509Store store = new X509Store("PelviMex, Inc.", StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);

                // Loop certFilePaths and add each cert to the store.
                foreach (string cert in certFilePaths)
                {
                    Log.Info("Installing certificate from: {0}", cert);
                    // Building the certificate from a path reads the file, so a missing or
                    // unreadable file throws here. The catch then returns false, and any
                    // certificates added before it stay in the store.
                    X509Certificate2 certToAdd = new X509Certificate2(cert);
                    store.Add(certToAdd);
                }

                store.Close();
            }
            catch (Exception ex)
            {
                var msg = "Failed to install certificate into store";
                Log.Error(ex, msg);
                TelemetryHelper.pushTelemetryExceptionRecord(ex, optionalString.makeOptional(msg));
                return false;
            }
            Log.Info("Certificate installation completed successfully");
            TelemetryHelper.pushTelemetryInstallRecord("post_install_action_cert_store", "Completed successfully");

            return true;
        }
    }
}
