using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using NLog;

namespace Installer
{
    /// <summary>
    /// Stores information about the current and prior BDIDs and BDBs
    /// of the product being distributed by this installer.  This is declared
    /// statically because the installer will ship as a single EXE with the
    /// product.
    /// </summary>
    public class BuildIds
    {
        /// <summary>
        /// We get the build info from the PE headers of the installer EXE.
        /// </summary>
        public static int Current
        {
            get
            {
                try
                {
                    // Current build ID is in the file version info
                    return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileBuildPart;
                }
                catch (Exception e)
                {
                    Log.Error(e, "Could not extract build version (BDID) from the installer.");
                    return 0;
                }
            }
        }

        public static int CurrentRevision
        {
            get
            {
                try
                {
                    // The fourth version part, e.g. 611 for 6.0.7193.611; 0 on failure.
                    return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FilePrivatePart;
                }
                catch (Exception e)
                {
                    Log.Error(e, "Could not extract build revision from the installer.");
                    return 0;
                }
            }
        }

        /// <summary>
        /// Wick is a non-Winton/Driscoll/Giddings extraction and enables patching.
        /// </summary>
        public static int FirstWickBuild
        {
            get
            {
                // Builds 6992 through 7193 share 6992 as their first Wick build; an unknown build
                // gives 0.
                switch (Current)
                {
                    case 6992:
                    case 7033:
                    case 7106:
                    case 7193:
                        return 6992;
                    case 7241:
                        return 7241;
                    default:
                        Log.Error("The first Wick build ID for this build has not been defined.  Please add it to BuildIds.cs");
                        return 0;
                }
            }
        }

        /// <summary>
        /// We assume we won't patch from older than the most recent build for which we have a BDB.
        /// This prevents us from having to maintain an ever-increasing list of BDIDs hard-coded into
        /// each build of the product.
        /// </summary>
        public static int[] Previous
        {
            get
            {
                // An unknown build returns an empty list, so there is no previous program-data
                // folder and no program-data cleanup.
                switch (Current)
                {
                    case 7193:
                        return new int[] { 7106, 7033, 6992, 6913, 6875 };
                    case 7033:
                        return new int[] { 6992, 6913, 6875 }; // Wick BDB
                    case 7241:
                        return new int[] { 7119, 7144, 6969, 6914, 6852, 6769, 6743, 6684, 6554, 6457, 6169 }; // Toucan, no further Wick BDBs
                    case 123:
                        return new int[] { 7164, 7069, 6993, 6925, 6920 }; // Toucan & by extension, Wick
                    case 1234:
                        return new int[] { 7168, 7166, 7105, 6741, 6701, 6683, 6677 }; // Aces, Driscoll, & by extension Winton
                    case 12345:
                        return new int[] { 7165, 6991, 6787, 6703, 6618 }; // Giddings & by extension Driscoll & Winton
                    default:
                        Log.Error("The current product's BDB is not defined in the installer - please add it to BuildIds.cs");
                        return new int[] { };
                }
            }
        }

        /// <summary>
        /// Static fields start before the properties are used, so this logger is set when the
        /// getters run.
        /// </summary>
        private static Logger Log = LogManager.GetCurrentClassLogger();
    }
}
