namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using Logger;
    using SecurityUtility;

    /// <summary>
    /// Downloads one file by splitting it into ranged segments fetched one after another through a
    /// shared DownLoader.
    /// </summary>
    public class DownloadManager : Torritix.Services.SupportAssist.DownloadManager.IDownloadManager
    {
        /// <summary>
        /// Static instance of log manager to use.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(DownloadManager), string.Empty);

        /// <summary>
        /// Static instance of stop locker.
        /// </summary>
        private static readonly object StopLock = new object();

        /// <summary>
        /// The list of segment.
        /// </summary>
        private List<Segment> _segments;

        /// <summary>
        /// Static instance of the downloader in use.
        /// </summary>
        private static DownLoader _downLoader;

        /// <summary>
        /// The starting point of operation.
        /// </summary>
        private int _startPosition;

        /// <summary>
        /// The end point of operation.
        /// </summary>
        private int _endPosition;

        /// <summary>
        /// The flag to indicate whether the download was stopped.
        /// </summary>
        private static bool _stop;

        /// <summary>
        /// Event handler to trigger progress bar event.
        /// </summary>
        /// <param name="percentage">Handler to determine percentage completed.</param>
        /// <param name="contentLength">Handler to determine content length.</param>
        /// <param name="extensionDownloaded">Handler to determine extension downloaded.</param>
        public delegate void Notify(int percentage, int contentLength, string extensionDownloaded);

        /// <summary>
        /// Gets or sets a value to notify progress bar.
        /// </summary>
        public static event Notify OnProgress;

        /// <summary>
        /// Gets or sets a value indicating whether the download has been stopped or not.
        /// </summary>
        private static bool stopDownload
        {
            get
            {
                lock (StopLock)
                {
                    return _stop;
                }
            }

            set
            {
                lock (StopLock)
                {
                    _stop = value;
                }
            }
        }

        /// <summary>
        /// The function to determine the staus of the file being downloaded.
        /// </summary>
        /// <param name="url">The input hosted path of the file.</param>
        /// <param name="outputFile">The file to be downloaded in the local repository.</param>
        /// <returns>The status of the file being downloaded.</returns>
        public WebExceptionStatus DownLoad(string url, string outputFile)
        {
            var result = WebExceptionStatus.Success;
            try
            {
                ////// Added for supporting roaming login
                try
                {
                    if (!SecurityHelper.ValidateDomain(url))
                    {
                        Logger.Error("Invalid Domain");
                        result = WebExceptionStatus.UnknownError;
                        return WebExceptionStatus.UnknownError;
                    }

                    // The constructor sends the first request, so network failures surface here as
                    // WebException.
                    _downLoader = new DownLoader(url, outputFile);
                }
                catch (WebException ex)
                {
                    Logger.Error("Network Failure Status in DownLoader method :" + ex.Status);
                    if (ex.Status == WebExceptionStatus.ConnectFailure ||
                        ex.Status == WebExceptionStatus.Timeout ||
                        ex.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        // One more attempt is made only when a user proxy was in use and has now
                        // been removed; otherwise the failure status is returned.
                        if (this.ProxyHandlingRetry())
                        {
                            _downLoader = null;
                            _downLoader = new DownLoader(url, outputFile);
                        }
                        else
                        {
                            return ex.Status;
                        }
                    }
                    else
                    {
                        return ex.Status;
                    }
                }

                ////// End of roaming login changes

                Logger.Info($"Starting Download of : " + url);

                if (_downLoader.ContentLength < 0)
                {
                    Logger.Error("Content length not available for : " + url);
                    result = WebExceptionStatus.UnknownError;
                    return WebExceptionStatus.UnknownError;
                }

                ////// Determine the number of segment for the given content.
                this.DetermineSegment();

                ////// Split the file and download each piece it.
                int startSegment = 1;
                // Share of the progress bar per segment, e.g. 4 segments give 25.0 each, reported
                // as 25, 50, 75, 100.
                double percentage = 100.0 / this._segments.Count;
                foreach (var segment in this._segments)
                {
                    // Checked between segments, so a stop request lets the current segment finish
                    // or break out of its copy first.
                    if (stopDownload)
                    {
                        Logger.Info("User Aborted Download.....");
                        result = WebExceptionStatus.RequestCanceled;
                        return WebExceptionStatus.RequestCanceled;
                    }

                    _downLoader.DownloadStream(segment);

                    if (segment.State != WebExceptionStatus.Success)
                    {
                        // The first failed segment ends the download; segments after it are not
                        // attempted and the partial file remains.
                        return segment.State;
                    }

                    //// Trigger the event to notify progress bar.
                    if (OnProgress != null)
                    {
                        OnProgress((int)Math.Ceiling(startSegment * percentage), _downLoader.ContentLength, outputFile);
                    }

                    ////// Handle the progress to determine next segment.
                    startSegment++;
                }
            }
            catch (WebException webEx)
            {
                result = this.WebExceptionHandling(webEx);
            }
            catch (Exception exception)
            {
                Logger.Error("Some error occured while downloading file : " + exception.Message);
                result = WebExceptionStatus.UnknownError;
            }
            finally
            {
                // Runs on every path, including early returns, so the response and file are always
                // closed.
                _downLoader?.Dispose();
            }

            return result;
        }

        /// <summary>
        /// This function will handle all the web exception for the application.
        /// </summary>
        /// <param name="ex">The input for Web exection.</param>
        /// <returns>The typo of Web exception status to the calling function.</returns>
        public WebExceptionStatus WebExceptionHandling(WebException ex)
        {
            // Response is null when no HTTP reply arrived, such as on connect or DNS failures.
            var errorResponse = (HttpWebResponse)ex.Response;

            if (errorResponse == null)
            {
                Logger.Error("Error occured while connecting : " + ex.Message);
            }
            else
            {
                if (errorResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    Logger.Error("File requested for download not found");
                }
                else
                {
                    Logger.Error("Some error occured while downloading file : " + ex.Message);
                }
            }

            // Network-type failures return their own status and drop a user proxy; every other
            // failure is reported as UnknownError.
            if (ex.Status == WebExceptionStatus.ConnectFailure ||
                ex.Status == WebExceptionStatus.Timeout ||
                ex.Status == WebExceptionStatus.NameResolutionFailure)
            {
                Logger.Info("Network Failure Status :" + ex.Status);
                this.ProxyHandlingRetry();
                return ex.Status;
            }

            return WebExceptionStatus.UnknownError;
        }

        /// <summary>
        /// The method sets Proxy type to None and nullifies proxy information for any failure due to wrong credential and failure.
        /// </summary>
        /// <returns>Returns a bool.</returns>
        public bool ProxyHandlingRetry()
        {
            // Sets the no-network flag on every call, whether or not a proxy is dropped; returns
            // true only if a user proxy was removed.
            Constants.IsNoNetworkAvailable = true;
            if (Constants.ProxyType == Constants.EProxyType.userproxy)
            {
                Constants.ProxyType = Constants.EProxyType.none;
                Constants.Proxy = null;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The method requests the running download to stop.
        /// </summary>
        public static void StopDownload()
        {
            // The manager flag stops before the next segment; the downloader flag stops inside the
            // current copy.
            stopDownload = true;

            if (_downLoader != null)
            {
                _downLoader.Stop = true;
            }
        }

        /// <summary>
        /// The method clears the stop request so the download may run again.
        /// </summary>
        public static void RetryDownload()
        {
            stopDownload = false;
            if (_downLoader != null)
            {
                _downLoader.Stop = false;
            }
        }

        /// <summary>
        /// The function will split the main file into child segments, set for chunk download.
        /// </summary>
        private void DetermineSegment()
        {
            // DetermineSegment needs the first response's Content-Length; DownLoad refuses a
            // missing length of -1 before calling it.
            Logger.Info($"Determining the number of segment. Content length is : {_downLoader.ContentLength} bytes");

            var segmentSize = this.DetermineSegmentDefaultSize(_downLoader.ContentLength);
            // E.g. 7 MB with 3 MB chunks gives 2 full segments plus a 1 MB remainder.
            var noOfIteration = _downLoader.ContentLength / segmentSize;
            var remSegment = _downLoader.ContentLength % segmentSize;
            this._startPosition = 0;
            // End is inclusive, so the first segment spans segmentSize + 1 bytes, and each
            // following start is previous end + 1.
            this._endPosition = segmentSize;

            this._segments = new List<Segment>();

            if (!_downLoader.IsChunkDownloadSupported)
            {
                Logger.Debug("Chunk download not supported");
                noOfIteration = 1;
                remSegment = 0;
                // One segment covering 0 to ContentLength inclusive, one byte past the end.
                this._endPosition = _downLoader.ContentLength;
            }

            for (long no = 0; no < noOfIteration; no++)
            {
                var segment = new Segment
                {
                    StartPosition = this._startPosition,
                    EndPosition = this._endPosition
                };
                this._segments.Add(segment);

                this._startPosition = this._endPosition + 1;
                this._endPosition += segmentSize;
            }

            // The first segment holds one byte more than segmentSize, so a remainder of one byte is already
            // fetched (a range starting at the length would be refused).
            if (remSegment > 0 && this._startPosition < _downLoader.ContentLength)
            {
                var segment = new Segment
                {
                    StartPosition = this._startPosition,
                    EndPosition = this._startPosition + remSegment
                };
                this._segments.Add(segment);
            }

            Logger.Debug("Number of segment : " + Convert.ToString(this._segments.Count));
        }

        /// <summary>
        /// Detrmine the segment default size pased on the content lenght.
        /// </summary>
        /// <param name="contentLength">The input of the file content lenth.</param>
        /// <returns>The value of how much size is the segment.</returns>
        private int DetermineSegmentDefaultSize(int contentLength)
        {
            // Thresholds: 50 MB and above use 10 MB chunks, 15 MB to under 50 MB use 5 MB chunks,
            // otherwise 3 MB.
            var segmentdefaultSize = 3072 * 1024; //  Min 3 * 1024 * 1024 = 3MB
            if (contentLength >= 52428800) // 50 MB = 52428800B
            {
                segmentdefaultSize = 10240 * 1024; //10485760 = 10 MB; Max default chunk size
            }
            else if (contentLength >= 15728640) // 15.0 MB = 15728640B
            {
                segmentdefaultSize = 5120 * 1024; // 5242880 =  5 MB; Mid default chunk size
            }
            else
            {
                // else way of Min segmentdefaultSize = 3MB
                segmentdefaultSize = 3072 * 1024;
            }
            Logger.Debug($"Segment Default Size -- Per Chunk Size {segmentdefaultSize} bytes...");
            return segmentdefaultSize;
        }
    }
}
