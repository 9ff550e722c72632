namespace IxviDex
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Machine helpers the CDM workers call.
    /// </summary>
    public static class Utility
    {
        private const uint EsContinuous = 0x80000000;

        private const uint EsSystemRequired = 0x00000001;

        /// <summary>
        /// Keeps the PC from sleeping while the CDM runs (kernel32, Windows only: elsewhere the
        /// call throws and the caller's handler logs it).
        /// </summary>
        public static void PreventSleep()
        {
            SetThreadExecutionState(EsContinuous | EsSystemRequired);
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint SetThreadExecutionState(uint flags);
    }
}
