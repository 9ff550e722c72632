using Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Telemetry;

namespace Installer
{
    /// <summary>
    /// Main configuration controlling the behavior of the Telemetry reporting system
    /// </summary>
    internal class TelemetryConfiguration : IConfiguration
    {
        /// <summary>
        /// The minimum amount of time that must pass before an incremental attempt to store the cached records in the database is made.
        /// This is the maximum amount of time that can pass while information continuously pushed to telemetry does not get stored to disk
        /// </summary>
        /// <returns>An optional indicating the time that must have elapsed since the last attempt in order to begin another attempt.</returns>
        public override optionalChronoMilliseconds storeCachedThresholdTime()
        {
            // A zero threshold means every cached record may be stored without waiting.
            return optionalChronoMilliseconds.makeOptional(TimeSpan.FromSeconds(0));
        }

        /// <summary>
        /// The minimum amount of time that must pass before an attempt to send analytics records to the server.  This applies between successful
        /// and unsuccessful attempts.
        /// </summary>
        /// <returns>An optional indicating the time that must have elapsed since the last attempt in order to begin another attempt.</returns>
        public override optionalChronoMilliseconds uploadCachedThresholdTime()
        {
            // With zero here and zero retries below, one failed upload is not tried again.
            return optionalChronoMilliseconds.makeOptional(TimeSpan.FromSeconds(0));
        }

        /// <summary>
        /// The minimum amount of time that must pass before an incremental attempt to send the rolling analytics database to the server.
        /// This is the maximum amount of time for which analytics data may be lost.
        /// This is the maximum amount of time that can pass while information continuously pushed to telemetry does not get uploaded to the back-end
        /// </summary>
        /// <returns>An optional indicating the time that must have elapsed since the last attempt in order to begin another attempt.</returns>
        public override optionalChronoMilliseconds uploadDatabaseThresholdTime()
        {
            return optionalChronoMilliseconds.makeOptional(TimeSpan.FromSeconds(0));
        }

        /// <summary>
        /// The number of times the telemetry upload will retry failed attempts to upload records before ultimately giving up.
        /// </summary>
        /// <returns></returns>
        public override uint uploadFailureRetryCount()
        { return 0; }

        /// <summary>
        /// The amount of time to wait before aborting an upload attempt.  This value must be non-negative or empty.
        /// </summary>
        /// <returns></returns>
        public override optionalChronoMilliseconds uploadTimeout()
        {
            // An upload that runs longer than 5 seconds is abandoned.
            return optionalChronoMilliseconds.makeOptional(TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// True if records that exceed the throttle limits should be marked as "more" records.  Records marked as "more" may be cleaned up
        /// in a telemetry server directory to remove duplicate reports about high volume incidents that we don't care much about
        ///
        /// True if records that exceed the throttle limits should be stored in the local database, otherwise these throttled records will not be in the
        /// database for this session.  False does not make it impossible for some throttled records to make it into the database -- for example records
        /// that are outside of the throttle limit check will still be added to the database.
        /// </summary>
        public override bool storeThrottledRecords()
        {
            // Throttled records are left out of the local database for this session.
            return false;
        }
    }

    /// <summary>
    /// This class provides information to be used to generate OOB (out of band) requests.  OOB requests belong to one
    /// of 4 families (unassigned, not-established, no-data-storage, storage-only) and have specific sets of provided inputs.  Belonging
    /// to one of the families is necessary for OOB requests to be sent by the ingestion server.  Because of this distinction each product has one
    /// and only one family that its OOB requests must belong to.
    ///
    /// Please see the `outOfBandProvider.h` file for a full explanation of the parameters used in OOB requests and the families
    /// to which they are applied.
    /// </summary>
    internal class OutOfBandEmptyParameters : IOutOfBandProductParameterProvider
    {
        /// <summary>
        /// Please see the `outOfBandProvider.h` file for a full explanation of the parameters used in OOB requests and the families
        /// to which they are applied.
        /// </summary>
        /// <returns>A map from the characters ['a', ..., 'd'] (inclusive) to strings, which are provided for OOB requests.</returns>
        public override MapStringString parameters()
        {
            // The empty map gives the out-of-band provider no product parameters.
            return new MapStringString();
        }
    }

    /// <summary>
    /// Static holder for the process's telemetry objects; initializeTelemetry must run before
    /// records are pushed, and records pushed while Telemetry is null are dropped.
    /// </summary>
    internal static class TelemetryHelper
    {
        /// <summary>
        /// Retrieve Version info
        /// Like: [A].[B].[C].[D]
        /// A - This should be a three-digit number that correlates to a major major implementation in code. This could be anything, but it should NEVER change unless you want to break upgrades.
        /// B - This should be a three-digit number that correlates to some major event, with a "B" change will typically appear more urgent from a user perspective.
        /// C - This should be a three-digit number that corresponds to one installer for the product.
        /// D - This should be automatically assigned by the build system to correspond to a build.
        /// </summary>
	    private static uint[] GetVersion()
        {
            // FileVersion must have exactly four dot-separated parts; any other count gives null.
            FileVersionInfo finfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            string[] versions = finfo.FileVersion.Split('.');
            NLog.LogManager.GetCurrentClassLogger().Info("Attempting to acquire BDID from FileVersion: " + finfo.FileVersion);

            if (versions.Length != 4)
            {
                NLog.LogManager.GetCurrentClassLogger().Error("Could not get assembly version for FileVersion of: " + finfo.FileVersion);
                return null;
            }

            uint[] verint = new uint[4];

            for (int i = 0; i < 4; i++)
            {
                // A part that does not parse is left at 0 and does not fail the call, so "1.x.3.4"
                // gives 1.0.3.4.
                UInt32.TryParse(versions[i], out verint[i]);
            }

            return verint;
        }

        /// <summary>
        /// This runs during static initialization; if it yields null, buildBaseAppDir tries once
        /// more.
        /// </summary>
        private static uint[] Version = GetVersion();

        public static string buildBaseAppDir()
        {
            if (Version == null)
            {
                Version = GetVersion();

                if (Version == null)
                {
                    NLog.LogManager.GetCurrentClassLogger().Error("Version was null, cannot build application directory");
                    return null;
                }
            }

            string appMajorVersion = Version[2].ToString();
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MelvaTo", appMajorVersion);
        }

        public static string appDataDirectory()
        {
            string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); //%programdata%
            // Unlike buildBaseAppDir, this does not retry when Version is null and throws
            // NullReferenceException instead.
            string appMajorVersion = Version[2].ToString();
            return Path.Combine(commonAppData, "MelvaTo", appMajorVersion);
        }

        public static string buildDatastorePath()
        {
            // If buildBaseAppDir returns null, Path.Combine throws ArgumentNullException.
            string path = Path.Combine(TelemetryHelper.buildBaseAppDir(), "datastore");
            NLog.LogManager.GetCurrentClassLogger().Info("Created datastore path: '" + path + "'");
            return path;
        }

        /// <summary>
        /// Push an install action record, this should contain details about what succeeded, did not, timed out, etc.
        /// </summary>
        /// <param name="evt"></param>
        /// <param name="description"></param>
        public static void pushTelemetryInstallRecord(string evt, optionalString description)
        {
            Logging.Log.Trace("pushTelemetryInstallRecord");
            // The record is disposed when the using block ends, so telemetry must be done with it
            // by then.
            using (var r = new InstallUninstall("install", evt, description))
            {
                ITelemetry telemetry = Telemetry;
                if (telemetry != null)
                    telemetry.pushRecord(r);
            }
        }

        /// <summary>
        /// Push an install action record, this should contain details about what succeeded, did not, timed out, etc.
        /// </summary>
        /// <param name="evt"></param>
        /// <param name="description"></param>
        public static void pushTelemetryInstallRecord(string evt, string description)
        {
            pushTelemetryInstallRecord(evt, optionalString.makeOptional(description));
        }

        /// <summary>
        /// Push an install action record, this should contain details about what succeeded, did not, timed out, etc.
        /// </summary>
        /// <param name="evt"></param>
        public static void pushTelemetryInstallRecord(string evt)
        {
            pushTelemetryInstallRecord(evt, optionalString.none());
        }

        /// <summary>
        /// Push an exception to telemetry
        /// </summary>
        /// <param name="exception"></param>
        public static void pushTelemetryExceptionRecord(Exception e, optionalString sourceDetails)
        {
            Logging.Log.Trace("pushTelemetryExceptionRecord");
            // StackTrace is null for an exception that was never thrown, and the Split would then
            // throw.
            using (var frames = new String_Vector(e.StackTrace.Split('\n')))
            using (var r = new ExceptionRecord(e.Message, optionalString.makeOptional(e.Source), frames, optionalString.makeOptional("process_installer"), sourceDetails))
            {
                ITelemetry telemetry = Telemetry;
                if (telemetry != null)
                    telemetry.pushRecord(r);
            }
        }

        /// <summary>
        /// Initialized the telemetry library
        /// </summary>
        public static void initializeTelemetry(bool overrideAlwaysAllowOOBRequests)
        {
            Logging.Log.Info("initializeTelemetry");
            Logging.Log.Info("Initializing telemetry base logging directory: {0}", appDataDirectory());

            // must be called on main thread
            TelemetryDotNetStatic.enableLogging(appDataDirectory());

            // NOTE: must create an instance of IConfiguration that respects the IConfiguration interface
            TelemetryConfiguration = new TelemetryConfiguration();

            // NOTE: you can replace this with your own implementation in case you don't want to upload using Firehose upload mechanisms
            TelemetryUploadProvider = new FirehoseUploadProvider();

            // Reusing the previous build's GUID keeps the same identity across installs;
            // Guid.Empty means none was found and becomes none().
            Guid previousGuid = ExtractTonopahGuidFromPreviousBuild();
            optionalString guid = previousGuid == Guid.Empty ? optionalString.none() : optionalString.makeOptional(previousGuid.ToString());

            // The same SQLite object serves as both the database provider and the record buffer
            // provider.
            var bigData = SQLiteDatabaseAndRecordBufferProvider.create(Path.Combine(buildDatastorePath(), "telemetry.db"), guid, Constants.Codegen_Telemetry_Default_Optin);

            TelemetryDatabaseProvider = bigData;
            TelemetryRecordBufferProvider = bigData;

            TelemetryGlobalDataProvider = DefaultGlobalDataProvider.create(TelemetryDatabaseProvider);

            TelemetryOutOfBandParameterProvider = new OutOfBandEmptyParameters();

            TelemetryOutOfBandProvider = OutOfBandProvider.create(TelemetryOutOfBandParameterProvider, TelemetryDatabaseProvider, TelemetryGlobalDataProvider, overrideAlwaysAllowOOBRequests);

            // NOTE: This is the main telemetry object, at least one should exist per process
            // be aware, you will need to shutdown this telemetry object before your program exits
            Telemetry = TelemetryDotNetStatic.createTelemetry(TelemetryConfiguration, TelemetryOutOfBandProvider, TelemetryGlobalDataProvider, TelemetryUploadProvider, TelemetryDatabaseProvider, TelemetryRecordBufferProvider);
        }

        /// <summary>
        /// Shutdown the telemetry library
        /// </summary>
        public static void shutdownTelemetry()
        {
            Logging.Log.Info("shutdownTelemetry");
            // Shutdown comes before the configuration is disposed, since the telemetry object
            // still holds that configuration.
            Telemetry?.shutdown();
            Telemetry = null;

            TelemetryUploadProvider = null;

            TelemetryConfiguration?.Dispose();
            TelemetryConfiguration = null;
            Logging.Log.Info("Telemetry has been shutdown");
        }

        /// <summary>
        /// Enable or disable the upload setting on the current machine
        /// NOTE: make sure this returns true unless this data is cleared by a user
        /// This setting should reset back to "true" only when a user enables it
        /// explicitly in the UI
        /// </summary>
        /// <param name="uploadEnabled"></param>
        public static void setDataUploadEnabled(bool uploadEnabled)
        {
            Logging.Log.Info("setDataUploadEnabled");
            try
            {
                // This does nothing before initialization, and errors are only logged.
                TelemetryDatabaseProvider?.setDataUploadEnabled(uploadEnabled);
            }
            catch (Exception ex)
            {
                Logging.Log.Error(ex, "Failed to set the data upload setting for Telemetry");
            }
            Logging.Log.Info("The data upload setting has been changed.");
        }

        /// <summary>
        /// Reads the GUID left behind by a previous build, if there is one
        /// </summary>
        /// <returns>The stored GUID, or Guid.Empty when it is missing or unreadable</returns>
        private static Guid ExtractTonopahGuidFromPreviousBuild()
        {
            try
            {
                string guidFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MelvaTo", "Tonopah", "guid.txt");
                Logging.Log.Info(string.Format("Attempting to extract tonopah guid from file: {0}", guidFile));
                if (File.Exists(guidFile))
                {
                    // Guid.Parse throws on bad content; the catch turns this into Guid.Empty.
                    Guid guid = Guid.Parse(File.ReadAllText(guidFile));
                    Logging.Log.Info(string.Format("Parsed tonopah guid: '{0}'", guid));
                    return guid;
                }
                return Guid.Empty;
            }
            catch (Exception ex)
            {
                Logging.Log.Error(ex, "Exception occurred while attempt to extract tonopah GUID");
                return Guid.Empty;
            }
        }

        private static IConfiguration TelemetryConfiguration = null;
        private static IOutOfBandProductParameterProvider TelemetryOutOfBandParameterProvider = null;
        private static IOutOfBandProvider TelemetryOutOfBandProvider = null;
        private static IGlobalDataProvider TelemetryGlobalDataProvider = null;

        private static IRecordBufferProvider TelemetryRecordBufferProvider = null;
        private static IUploadProvider TelemetryUploadProvider = null;
        private static IDatabaseProvider TelemetryDatabaseProvider = null;

        private static ITelemetry Telemetry = null;
    }
}
