/*
 * Mutable holder for transfer progress figures: a ProgressCounter, current and average speed,
 * remaining seconds, transferred and total data sizes, elapsed time and files processed. Its
 * ToString renders most of them as one line of text. The setters apply no rules between the
 * values, so nothing here checks that the transferred size stays within the total. ToString reads
 * the properties rather than the fields, so it reflects whatever callers last set.
 */
using System.Text;

namespace App.Markers
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class TransferProgressInfo
    {
        /// <summary>
        /// May stay null; ToString then prints the word null in its place.
        /// </summary>
        private ProgressCounter progress;
        private long currentTransferSpeed;
        private long averageTransferSpeed;
        private long remainingTimeInSeconds;
        private long currentDataTransferredSize;
        private long totalDataTransferSize;

        public TransferProgressInfo() { }

        public ProgressCounter Progress
        {
            get
            {
                return progress;
            }

            set
            {
                progress = value;
            }
        }

        public long CurrentTransferSpeed
        {
            get
            {
                return currentTransferSpeed;
            }

            set
            {
                currentTransferSpeed = value;
            }
        }

        public long AverageTransferSpeed
        {
            get
            {
                return averageTransferSpeed;
            }

            set
            {
                averageTransferSpeed = value;
            }
        }

        public long RemainingTimeInSeconds
        {
            get
            {
                return remainingTimeInSeconds;
            }

            set
            {
                remainingTimeInSeconds = value;
            }
        }

        public long CurrentDataTransferredSize
        {
            get
            {
                return currentDataTransferredSize;
            }

            set
            {
                currentDataTransferredSize = value;
            }
        }

        public long TotalDataTransferSize
        {
            get
            {
                return totalDataTransferSize;
            }

            set
            {
                totalDataTransferSize = value;
            }
        }

        public long ElapsedTime { get; set; }

        public long FilesProcessed { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            string prefix = "Progress: ";
            string progressText;
            if (Progress == null)
            {
                progressText = null;
            }
            else
            {
                progressText = Progress.ToString();
            }
            // Catches both a null Progress and a Progress whose ToString returns null, so the text
            // always shows something after the prefix.
            if (progressText == null)
            {
                progressText = "null";
            }
            sb.Append(prefix + progressText);
            // Fields are appended with no separator between them, so speeds 5 and 3 read
            // "...TransferSpeed: 5AverageTransferSpeed: 3...".
            sb.Append(string.Format("TransferSpeed: {0}", CurrentTransferSpeed));
            sb.Append(string.Format("AverageTransferSpeed: {0}", AverageTransferSpeed));
            sb.Append(string.Format("RemainingTimeInSeconds: {0}", RemainingTimeInSeconds));
            sb.Append(string.Format("CurrentDataTransferredSize: {0}", CurrentDataTransferredSize));
            sb.Append(string.Format("TotalDataTransferSize: {0}", TotalDataTransferSize));
            // ElapsedTime and FilesProcessed never appear in this text.
            return sb.ToString();
        }
    }
}
