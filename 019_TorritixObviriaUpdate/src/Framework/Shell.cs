using System;

namespace Torritix.Obviria.Interop
{
    /// <summary>
    /// The Windows shell's path tests (PathIsNetworkPath, PathIsURL), done in managed code.
    /// </summary>
    public static class Shell
    {
        public static bool PathIsNetworkPath(string path) =>
            !string.IsNullOrEmpty(path) && (path.StartsWith(@"\\") || path.StartsWith("//"));

        public static bool PathIsURL(string path) =>
            Uri.TryCreate(path, UriKind.Absolute, out var uri) && uri.Scheme.Length > 1 && !uri.IsUnc
            && path.Contains(":");
    }
}
