namespace Torritix.Services.SupportAssist.SupportAssistDownloadManager
{
    using System.IO;
    using System.Net;

    /// <summary>
    /// One byte range of the file; both positions are inclusive and passed directly to AddRange.
    /// </summary>
    public class Segment
    {
        /// <summary>
        /// Gets or sets the Start position of the stream/segment.
        /// </summary>
        public int StartPosition { get; set; }

        /// <summary>
        /// Gets or sets the end position of the stream/segment.
        /// </summary>
        public int EndPosition { get; set; }

        /// <summary>
        /// Gets or sets the actual stream to be written to local file.
        /// </summary>
        public Stream SegmentStream { get; set; }

        /// <summary>
        /// Gets or sets the status of the downlaod.
        /// </summary>
        public WebExceptionStatus State { get; set; }

        /// <summary>
        /// Gets or sets the retry count for of the downlaod.
        /// </summary>
        public int Retry { get; set; }

        /// <summary>
        /// Gets or sets the message from the download process.
        /// </summary>
        public string Message { get; set; }
    }
}
