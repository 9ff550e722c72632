/*
 * Declares P/Invoke entry points into user32 for system colors, system metrics, caret blink time
 * and SystemParametersInfo. It also declares the structs that are passed by reference to
 * SystemParametersInfo. The many SystemParametersInfo overloads all bind to that one export. They
 * differ only in how uiParam and pvParam are marshalled, so a caller picks the overload whose
 * types match what the chosen action expects. The structs use the default sequential layout, so
 * fields reach native code in their declared order.
 */
using System;
using System.Runtime.InteropServices;

namespace Migration
{
    /// <summary>
    /// Native methods of user32.
    /// </summary>
    internal static class UserNativeMethods
    {
        /// <summary>
        /// Returns the color as an int in COLORREF form, with red in the low byte.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetSysColor")]
        internal static extern int GetSysColor(int index);

        /// <summary>
        /// The elements and colors arrays are parallel, and count says how many leading entries of
        /// each are used, so both need at least count items.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetSysColors")]
        internal static extern bool SetSysColors(int count, int[] elements, uint[] colors);

        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics", CharSet = CharSet.Ansi)]
        internal static extern int GetSystemMetrics(int index);

        /// <summary>
        /// Passes pvParam by value, for actions that take their setting from pvParam itself rather
        /// than through a pointer.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SystemParametersInfo")]
        internal static extern bool SystemParametersInfo(uint uiAction, uint uiParam, bool pvParam, uint fWinIni);

        /// <summary>
        /// Passes a pointer to a 4-byte BOOL, so get actions can write the current value back into
        /// the caller's variable.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SystemParametersInfo")]
        internal static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref bool pvParam, uint fWinIni);

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Ansi)]
        internal static extern bool SystemParametersInfo(uint uiAction, bool uiParam, uint pvParam, uint fWinIni);

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Ansi)]
        internal static extern bool SystemParametersInfo(uint uiAction, int uiParam, uint pvParam, uint fWinIni);

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Ansi)]
        internal static extern bool SystemParametersInfo(uint uiAction, uint uiParam, uint pvParam, uint fWinIni);

        /// <summary>
        /// Passes a pointer to a 32-bit value, so a get action can return a number through pvParam.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Ansi)]
        internal static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref uint pvParam, uint fWinIni);

        /// <summary>
        /// The only declaration with SetLastError, so only after a false return from this overload
        /// does Marshal.GetLastWin32Error give the native error. The array is passed as a pointer
        /// to its first element.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo", SetLastError = true)]
        public static extern bool SystemParametersInfo(uint uiAction, uint uiParam, int[] pvParam, uint fWinIni);

        [DllImport("user32.dll", EntryPoint = "GetCaretBlinkTime")]
        internal static extern uint GetCaretBlinkTime();

        [DllImport("user32", EntryPoint = "SetCaretBlinkTime")]
        internal static extern bool SetCaretBlinkTime(uint milliseconds);

        /// <summary>
        /// With CharSet.Unicode the runtime binds to SystemParametersInfoW and passes the string as
        /// UTF-16.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Unicode)]
        internal static extern bool SystemParametersInfo(uint uiAction, int uiParam, string pvParam, uint fWinIni);

        /// <summary>
        /// Passes the struct's address, so the native call can read and fill its fields in place.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Ansi)]
        internal static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref HandleBlock pvParam, uint fWinIni);

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Ansi)]
        internal static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref ColorBlock pvParam, uint fWinIni);

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Ansi)]
        internal static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref TimeBlock pvParam, uint fWinIni);

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Ansi)]
        internal static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref MetricsBlock pvParam, uint fWinIni);

        /// <summary>
        /// Parameter block with size, flags and a rectangle.
        /// </summary>
        internal struct MetricsBlock
        {
            /// <summary>
            /// Six 4-byte fields give 24 bytes in all.
            /// </summary>
            internal uint Size;
            internal int Flags;
            internal int Left;
            internal int Top;
            internal int Right;
            internal int Bottom;
        }

        /// <summary>
        /// Parameter block with size and flags.
        /// </summary>
        internal struct ColorBlock
        {
            /// <summary>
            /// Two 4-byte fields give 8 bytes.
            /// </summary>
            internal uint Size;
            internal int Flags;
        }

        /// <summary>
        /// Parameter block with size and flags.
        /// </summary>
        internal struct TimeBlock
        {
            internal uint Size;
            internal int Flags;
        }

        /// <summary>
        /// Parameter block with size, flags and a handle.
        /// </summary>
        internal struct HandleBlock
        {
            internal uint Size;
            internal int Flags;
            /// <summary>
            /// IntPtr follows the process bitness, so the struct is 12 bytes in a 32-bit process
            /// (4+4+4) and 16 bytes in a 64-bit one (4+4+8).
            /// </summary>
            internal IntPtr Handle;
        }
    }
}
