/*
 * Opens a handle through NativeClient.CreateFile and turns its failure result into IntPtr.Zero.
 */
using System.Diagnostics.CodeAnalysis;

namespace Shared {
    [ExcludeFromCodeCoverage]
    public static class NativeHandles {
        public static System.IntPtr OpenHandle(string fileName, AccessFlags access, Capabilities share, ThreadPriority creation) {
            System.IntPtr handle = NativeClient.CreateFile(fileName, access, share, 0, creation, 0, System.IntPtr.Zero);
            // A handle of -1 is treated as failure, so callers need to test only for IntPtr.Zero.
            if (handle == new System.IntPtr(-1)) {
                return System.IntPtr.Zero;
            }
            return handle;
        }
    }
}
