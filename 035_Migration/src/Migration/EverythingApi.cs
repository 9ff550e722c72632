/*
 * Picks one IRecordStore for the whole process when the class is first used, checks that it
 * answers, and hands it out through GetInstance. The store field's initializer runs CreateStore,
 * which chooses a type from the SearchRecordStore setting or from the operating system's bitness.
 * VerifyStore then probes that store and, on a BadImageFormatException, swaps in ForwardingBridge.
 * If that retry also fails, the error is kept in loadException, and every GetInstance call throws
 * it instead of returning a store.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public static class EverythingApi
    {
        /// <summary>
        /// Status codes numbered 0 to 7; nothing in this class reads them.
        /// </summary>
        internal const int StatusOk = 0;
        internal const int StatusMemoryError = 1;
        internal const int StatusIpcError = 2;
        internal const int StatusRegisterClassError = 3;
        internal const int StatusCreateWindowError = 4;
        internal const int StatusCreateThreadError = 5;
        internal const int StatusInvalidIndex = 6;
        internal const int StatusInvalidCall = 7;

        /// <summary>
        /// Each FlagBitN equals 1 shifted left by N, so the flags sit in separate bits and can be
        /// OR-ed into one int, e.g. FlagBit0 | FlagBit3 gives 9.
        /// </summary>
        internal const int FlagBit0 = 1;
        internal const int FlagBit1 = 2;
        internal const int FlagBit2 = 4;
        internal const int FlagBit3 = 8;
        internal const int FlagBit4 = 16;
        internal const int FlagBit5 = 32;
        internal const int FlagBit6 = 64;
        internal const int FlagBit7 = 128;
        internal const int FlagBit8 = 256;
        internal const int FlagBit9 = 512;
        internal const int FlagBit10 = 1024;
        internal const int FlagBit11 = 2048;
        internal const int FlagBit12 = 4096;
        internal const int FlagBit13 = 8192;
        internal const int FlagBit14 = 16384;
        internal const int FlagBit15 = 32768;

        /// <summary>
        /// These are sequential values, not bits: Value3 equals FlagBit0 | FlagBit1, so combining
        /// them overlaps.
        /// </summary>
        internal const int Value1 = 1;
        internal const int Value2 = 2;
        internal const int Value3 = 3;
        internal const int Value4 = 4;
        internal const int Value5 = 5;
        internal const int Value6 = 6;
        internal const int Value7 = 7;
        internal const int Value8 = 8;
        internal const int Value9 = 9;
        internal const int Value10 = 10;
        internal const int Value11 = 11;
        internal const int Value12 = 12;
        internal const int Value13 = 13;
        internal const int Value14 = 14;
        internal const int Value15 = 15;
        internal const int Value16 = 16;
        internal const int Value17 = 17;
        internal const int Value18 = 18;
        internal const int Value19 = 19;
        internal const int Value20 = 20;
        internal const int Value21 = 21;
        internal const int Value22 = 22;
        internal const int Value23 = 23;
        internal const int Value24 = 24;
        internal const int Value25 = 25;
        internal const int Value26 = 26;

        internal const int Mode1 = 1;
        internal const int Mode2 = 2;
        internal const int Mode3 = 3;

        /// <summary>
        /// Set only when the 32-bit retry in VerifyStore fails; otherwise it stays null.
        /// </summary>
        private static Exception loadException;
        private static readonly ILogger logger = LogManager.Instance.GetLogger(StringHolder.Text);
        private static readonly Type logType = typeof(EverythingApi);
        /// <summary>
        /// Static fields initialize in the order written, so logger and logType exist before this
        /// initializer calls CreateStore. Moving this field above them would make the logging in
        /// CreateStore throw NullReferenceException.
        /// </summary>
        private static IRecordStore store = CreateStore();

        /// <summary>
        /// Assigns the static store field itself before calling VerifyStore, because VerifyStore
        /// reads that field and may replace it. The returned value, possibly the replacement, is
        /// then assigned again by the field initializer.
        /// </summary>
        private static IRecordStore CreateStore()
        {
            // The setting SearchRecordStore names another IRecordStore (the engine is a Windows program).
            string storeType = ConfigReader.GetValue(SettingScope.Defaults, "SearchRecordStore", false);
            if (!string.IsNullOrEmpty(storeType))
            {
                logger.Info(logType, "Using search record store " + storeType);
                // The type must resolve, since GetType is called with throwOnError true, and it
                // must have a public parameterless constructor. Any failure here is uncaught and
                // fails the type initializer, so every later use of the class throws
                // TypeInitializationException.
                store = (IRecordStore)Activator.CreateInstance(Type.GetType(storeType, true));
            }
            else if (Environment.Is64BitOperatingSystem)
            {
                logger.Info(logType, "Using Everything 64 bit");
                store = new NativeDeviceAdapter();
            }
            else
            {
                logger.Info(logType, "Using Everything 32 bit");
                store = new ForwardingBridge();
            }
            VerifyStore();
            return store;
        }

        private static void VerifyStore()
        {
            try
            {
                // The call is only a probe: any return proves the store answers, and its value is
                // logged as the build number.
                uint buildNumber = store.CountGroups();
                logger.InfoFormat(logType, "Found Everything build number: {0}", buildNumber.ToString(CultureInfo.InvariantCulture));
            }
            catch (BadImageFormatException ex)
            {
                // Only BadImageFormatException leads to the 32-bit retry, whichever store was
                // chosen first, including a configured one. .NET raises this exception when a
                // binary of the wrong format is loaded. Any other exception escapes and fails the
                // type initializer.
                logger.WarnFormat(logType, "Searching specific files failed with 64 bit lib due to Exception={0})", ex);
                logger.Info(logType, "Trying Everything 32 bit");
                store = new ForwardingBridge();
                try
                {
                    uint buildNumber = store.CountGroups();
                    logger.InfoFormat(logType, "Found Everything build number: {0}", buildNumber.ToString(CultureInfo.InvariantCulture));
                    logger.Warn(logType, "Falling back to using Everything 32 bit");
                }
                catch (Exception inner)
                {
                    logger.ErrorFormat(logType, "Could not load Everything with 32 bit either due to Exception={0})", inner);
                    // The failed ForwardingBridge stays in store, but GetInstance checks
                    // loadException first and so never returns it.
                    loadException = inner;
                }
            }
        }

        /// <summary>
        /// Throws the saved load error on every call if both bitness attempts failed; otherwise
        /// returns the working store.
        /// </summary>
        /// <summary>False when a record store other than the engine's DLL answers (no engine process is started).</summary>
        public static bool StartsEngineProcess => store is NativeDeviceAdapter || store is ForwardingBridge;

        public static IRecordStore GetInstance()
        {
            // Throwing the saved object again replaces its stack trace with this throw site.
            if (loadException != null)
            {
                throw loadException;
            }
            return store;
        }
    }
}
