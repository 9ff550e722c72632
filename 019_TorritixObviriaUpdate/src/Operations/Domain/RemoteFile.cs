using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Proxy;

namespace Torritix.Obviria.Update.Operations.Domain
{
    [Serializable]
    public class RemoteDownloadException : Exception
    {
        public RemoteDownloadException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>
    /// Downloads files and unpacks cabinet files.
    /// </summary>
    public static class RemoteFile
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(RemoteFile));

        /// <summary>
        /// Downloads the file to the local path. False when the server does not have it; a
        /// download that breaks off or cannot reach the server throws RemoteDownloadException.
        /// </summary>
        public static bool Download(string appName, Uri source, string localPath, ProxyInfo proxyInfo,
            CancellationToken cancellationToken, Action<long, long> progress = null)
        {
            Updates.AbortIfCanceled(appName, cancellationToken);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localPath)));
            if (source.IsFile)
            {
                if (!File.Exists(source.LocalPath))
                    return false;
                File.Copy(source.LocalPath, localPath, true);
                return true;
            }

            var request = WebRequest.Create(source);
            request.Proxy = ProxySelector.GetAutoSelectedWebProxy(source, proxyInfo);
            var temporary = localPath + ".part";
            try
            {
                using (cancellationToken.Register(request.Abort))
                using (var response = request.GetResponse())
                using (var input = response.GetResponseStream())
                using (var output = File.Create(temporary))
                {
                    var buffer = new byte[81920];
                    long total = response.ContentLength, done = 0;
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        Updates.AbortIfCanceled(appName, cancellationToken);
                        output.Write(buffer, 0, read);
                        done += read;
                        progress?.Invoke(done, total);
                    }
                }
                // An aborted response can end as if it were complete: a canceled download is not kept.
                Updates.AbortIfCanceled(appName, cancellationToken);
                File.Delete(localPath);
                File.Move(temporary, localPath);
                return true;
            }
            catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                _Logger.Warn($"{source} was not found");
                return false;
            }
            catch (WebException e)
            {
                Updates.AbortIfCanceled(appName, cancellationToken);
                throw new RemoteDownloadException($"Downloading {source} failed: {e.Message}", e);
            }
            finally
            {
                if (File.Exists(temporary))
                    File.Delete(temporary);
            }
        }

        /// <summary>
        /// Extracts the one file a cabinet holds to the given path (by the cabinet tool gcab where
        /// Windows' cabinet API is not there).
        /// </summary>
        public static bool ExtractSingleFileFromCab(string cabPath, string destinationPath)
        {
            var folder = Path.Combine(Path.GetTempPath(), "cab-" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(folder);
                var start = new ProcessStartInfo("gcab", $"-x -C \"{folder}\" \"{cabPath}\"")
                {
                    UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true
                };
                using (var process = Process.Start(start))
                {
                    process.StandardOutput.ReadToEnd();
                    var error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        _Logger.Warn($"Extracting {cabPath} failed: {error}");
                        return false;
                    }
                }
                var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
                if (files.Length != 1)
                {
                    _Logger.Warn($"{cabPath} holds {files.Length} files, not one");
                    return false;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destinationPath)));
                File.Copy(files.Single(), destinationPath, true);
                return true;
            }
            catch (Exception e)
            {
                _Logger.Warn($"Extracting {cabPath} failed: {e.Message}");
                return false;
            }
            finally
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        /// <summary>The access protocol of a location: HTTP, HTTPS, FTP or FILE.</summary>
        public static string GetDefaultProtocol(string location)
        {
            if (Uri.TryCreate(location, UriKind.Absolute, out var uri))
                return uri.IsFile ? "FILE" : uri.Scheme.ToUpperInvariant();
            return location != null && location.StartsWith(@"\\") ? "FILE" : "HTTPS";
        }

        public static bool IsValidUri(string location) =>
            Uri.TryCreate(location, UriKind.Absolute, out var uri) && !uri.IsFile
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFtp);
    }

    public static class Updates
    {
        /// <summary>Ends the operation of the application when its cancellation was requested.</summary>
        public static void AbortIfCanceled(string appName, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                LogManager.GetLogger(typeof(Updates)).Info($"Operation of {appName} canceled");
                cancellationToken.ThrowIfCancellationRequested();
            }
        }
    }
}
