namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using Torritix.Services.SupportAssist.SecurityUtility;
    using Torritix.Services.SupportAssist.UtilityFiles;
    using Logger;

    /// <summary>
    /// Holds one initial response and one output file for a single download, then fetches byte
    /// ranges of the same url into that file.
    /// </summary>
    internal class DownLoader : IDisposable
    {
        /// <summary>
        /// Static instance of Logger to use.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DownLoader), string.Empty);

        /// <summary>
        /// Static instance of stop locker.
        /// </summary>
        private static readonly object StopLock = new object();

        /// <summary>
        /// The target stream.
        /// </summary>
        private readonly FileStream _fileStream;

        /// <summary>
        /// The url of the file to be downloaded.
        /// </summary>
        private readonly string _url;

        /// <summary>
        /// Instance of HttpWebRequest.
        /// </summary>
        private readonly HttpWebRequest _req;

        /// <summary>
        /// Instance of HttpWebResponse.
        /// </summary>
        private readonly HttpWebResponse _res;

        /// <summary>
        /// Whether the operation has been canceled.
        /// </summary>
        private bool _stop;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownLoader"/> class.
        /// </summary>
        /// <param name="url">The input parameter url.</param>
        /// <param name="outputFile">The input parameter output file.</param>
        internal DownLoader(string url, string outputFile)
        {
            this._url = url;

            //// Create and send the web request.
            this._req = (HttpWebRequest)WebRequest.Create(url);
            // Timeout is in milliseconds, so 300000 gives five minutes for the first response.
            this._req.Timeout = 300000;
            this._req.UserAgent = ApplicationConstant.UserAgentValue;
            // Accepts the server certificate only if the helper approves it for the given domain
            // suffix; the ranged requests add the same check.
            this._req.ServerCertificateValidationCallback +=
            (sender, certificate, chain, sslPolicyErrors) => CertificateUtility.ValidateCertificate(certificate, sslPolicyErrors, ".torritix.com");

            if (ApplicationConstant.ProxyType != EProxyType.none)
            {
                // Choosing a proxy clears the no-network flag, so a later failure must set it
                // again.
                ApplicationConstant.IsNoNetworkAvailable = false;
                this._req.Proxy = ApplicationConstant.Proxy;
            }

            //// Get response from the server and save it to the local __res variable.
            this._res = (HttpWebResponse)this._req.GetResponse();
            // Created after GetResponse succeeds, so an unreachable server leaves no empty output
            // file behind.
            this._fileStream = new FileStream(outputFile, FileMode.Create);
        }
        /// <summary>
        /// Gets or sets a value indicating whether this download is canceled.
        /// </summary>
        internal bool Stop
        {
            //// Ensure that it is thread-safe.
            get
            {
                // The lock object is static, so every instance shares it; it orders flag reads and
                // writes between the download thread and StopDownload.
                lock (StopLock)
                {
                    return this._stop;
                }
            }

            set
            {
                lock (StopLock)
                {
                    this._stop = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the destination file is support chunk downloading or not.
        /// </summary>
        internal bool IsChunkDownloadSupported
        {
            //// Determine the status of whether the end file is supported in chunked downloads.
            get
            {
                string acceptRange = Convert.ToString(this._res.Headers["Accept-Ranges"]);

                // Only the exact value "bytes" enables ranged segments; a missing header or "none"
                // falls back to one whole-file request.
                if (!(acceptRange == "bytes"))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets the size of the to be downloaded file.
        /// </summary>
        internal int ContentLength
        {
            //// Get the size of the end - file given by the server.
            get { return Convert.ToInt32(this._res.ContentLength); }
        }

        /// <summary>
        /// Stream the specified part of the file.
        /// </summary>
        /// <param name="segment">The input of whether the segment can be sent as a stream.</param>
        internal void DownloadStream(Segment segment)
        {
            //// Building HTTP -Request.
            try
            {
                // The check runs before the request, so a segment is tried at most three times in
                // total (Retry 0, 1 and 2) before giving up with its last failure state.
                if (segment.Retry > 2)
                {
                    Logger.Error("DownLoad Retry Count exceeded, hence returning");
                    return;
                }

                var req = (HttpWebRequest)WebRequest.Create(this._url);
                // Allows up to five concurrent connections to this host for this service point.
                req.ServicePoint.ConnectionLimit = 5;
                req.UserAgent = ApplicationConstant.UserAgentValue;

                ////:Since request.AddRange treats firstBytePos and lastBytePos as inclusive values__
                ////: This operation will not result any overlapping parts

                req.AddRange(segment.StartPosition, segment.EndPosition);

                req.ServerCertificateValidationCallback +=
                (sender, certificate, chain, sslPolicyErrors) => CertificateUtility.ValidateCertificate(certificate, sslPolicyErrors, ".torritix.com");

                if (ApplicationConstant.ProxyType != EProxyType.none)
                {
                    ApplicationConstant.IsNoNetworkAvailable = false;
                    req.Proxy = ApplicationConstant.Proxy;
                }

                ////: Build response and to store the stream in segment object  WriteToFile(segment);
                var res = (HttpWebResponse)req.GetResponse();
                // The response stream is stored on the segment so WriteToFile can read it.
                segment.SegmentStream = res.GetResponseStream();

                WriteToFile(segment);
                // Set only after WriteToFile returns, which also happens when the stop flag ended
                // the copy early.
                segment.State = WebExceptionStatus.Success;

                ////: Close Http_Response
                res.Close();
            }
            catch (WebException ex)
            {
                Logger.Error("DownLoad not successful. Status: " + ex.Status + " Message: " + ex.Message);
                segment.State = ex.Status;
                //// Added the Retry for timeout as a part of Roaming bug.
                if (ex.Status == WebExceptionStatus.ConnectFailure ||
                    ex.Status == WebExceptionStatus.Timeout ||
                    ex.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    // Only connection, timeout and name resolution failures are retried; any other
                    // web status is left on the segment and ends the download in the caller.
                    ApplicationConstant.IsNoNetworkAvailable = true;
                    if (ApplicationConstant.ProxyType == EProxyType.userproxy)
                    {
                        // A failing user proxy is dropped so the retry goes direct; a manual proxy
                        // stays in use.
                        ApplicationConstant.ProxyType = EProxyType.none;
                        ApplicationConstant.Proxy = null;
                    }

                    segment.Retry++;
                    // Caps the logged count at 2 even though Retry may reach 3 on the last
                    // failure.
                    Logger.Error(string.Format("Timeout error for download. Retrying: {0}", segment.Retry > 2 ? 2 : segment.Retry));
                    // Retries by recursion; the Retry check at the top bounds the depth to three
                    // calls.
                    this.DownloadStream(segment);
                }
            }
            catch (Exception ex)
            {
                segment.State = WebExceptionStatus.UnknownError;
                Logger.Error("DownLoad not successful", ex);
            }
        }

        /// <summary>
        /// Close Http_Response.
        /// </summary>
        public void Dispose()
        {
            // Response before file, and both tolerate a constructor that threw before they were
            // set.
            this._res?.Close();
            this._fileStream?.Close();
        }

        /// <summary>
        /// The function will write data to the local file.
        /// </summary>
        /// <param name="segment">The input file which needs to be updated in the local file.</param>
        private void WriteToFile(Segment segment)
        {
            // Copies through a 100 KB buffer (102400 bytes) straight into the shared file stream,
            // so segments must be written in order.
            var buffer = new byte[102400];

            int bytes;
            while ((bytes = segment.SegmentStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                // The stop flag is checked only after each read, so cancelling waits for the
                // current read to return.
                if (this.Stop)
                {
                    Logger.Error("Stopping Download");
                    return;
                }

                this._fileStream.Write(buffer, 0, bytes);
            }
        }
    }
}
