/*
 * Mutable record of six transfer counters: succeeded, skipped and already existing files, files
 * backed up or replaced, bytes transferred and bytes already present. Callers fill it through
 * plain setters. ToString lists all six as "Name: value" pairs. Equals and GetHashCode both use
 * exactly these six values, so two summaries with matching counts compare equal and hash alike.
 * Changing a counter after the object is used as a dictionary or set key changes its hash.
 */
using System.Text;

namespace App.Markers
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class TransferSummary
    {
        private long successFileCount;
        private long skippedFileCount;
        private long dataTransferredInBytes;
        private long alreadyExistingDataInBytes;
        private long fileBackedUpOrReplacedCount;
        private long alreadyExistingFileCount;

        public TransferSummary() { }

        public long SuccessFileCount
        {
            get
            {
                return successFileCount;
            }

            set
            {
                successFileCount = value;
            }
        }

        public long SkippedFileCount
        {
            get
            {
                return skippedFileCount;
            }

            set
            {
                skippedFileCount = value;
            }
        }

        public long DataTransferredInBytes
        {
            get
            {
                return dataTransferredInBytes;
            }

            set
            {
                dataTransferredInBytes = value;
            }
        }

        public long AlreadyExistingDataInBytes
        {
            get
            {
                return alreadyExistingDataInBytes;
            }

            set
            {
                alreadyExistingDataInBytes = value;
            }
        }

        public long FileBackedUpOrReplacedCount
        {
            get
            {
                return fileBackedUpOrReplacedCount;
            }

            set
            {
                fileBackedUpOrReplacedCount = value;
            }
        }

        public long AlreadyExistingFileCount
        {
            get
            {
                return alreadyExistingFileCount;
            }

            set
            {
                alreadyExistingFileCount = value;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Each pair but the last ends in ", ", giving for example "SuccessFileCount: 3,
            // SkippedFileCount: 1, ... AlreadyExistingFileCount: 0".
            sb.Append(string.Format("SuccessFileCount: {0}, ", SuccessFileCount));
            sb.Append(string.Format("SkippedFileCount: {0}, ", SkippedFileCount));
            sb.Append(string.Format("DataTransferredInBytes: {0}, ", DataTransferredInBytes));
            sb.Append(string.Format("AlreadyExistingDataInBytes: {0}, ", AlreadyExistingDataInBytes));
            sb.Append(string.Format("FileBackedUpOrReplacedCount: {0}, ", FileBackedUpOrReplacedCount));
            sb.Append(string.Format("AlreadyExistingFileCount: {0}", AlreadyExistingFileCount));
            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            TransferSummary other;
            // The as-cast yields null for any other type, so a non-summary object is unequal; the
            // class is sealed, so no subclass can match.
            if ((other = obj as TransferSummary) != null)
            {
                // The nested checks stop at the first differing counter, and the order of
                // comparison does not change the result.
                if (DataTransferredInBytes == other.DataTransferredInBytes)
                {
                    if (AlreadyExistingDataInBytes == other.AlreadyExistingDataInBytes)
                    {
                        if (FileBackedUpOrReplacedCount == other.FileBackedUpOrReplacedCount)
                        {
                            if (SkippedFileCount == other.SkippedFileCount)
                            {
                                if (SuccessFileCount == other.SuccessFileCount)
                                {
                                    // Reached only when the first five counters all match.
                                    return AlreadyExistingFileCount == other.AlreadyExistingFileCount;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Starts from a fixed seed and, for each counter in turn, multiplies the running value
            // by a constant and adds the counter's long hash. Because of this, order matters:
            // swapping two different counts generally gives a different hash.
            int g1 = 989894598;
            long value = SuccessFileCount;
            // The int products may exceed the int range; in the default unchecked context they
            // wrap instead of throwing.
            int g2 = g1 * -1521134295 + value.GetHashCode();
            value = SkippedFileCount;
            int g3 = g2 * -1521134295 + value.GetHashCode();
            value = DataTransferredInBytes;
            int g4 = g3 * -1521134295 + value.GetHashCode();
            value = AlreadyExistingDataInBytes;
            int g5 = g4 * -1521134295 + value.GetHashCode();
            value = FileBackedUpOrReplacedCount;
            int g6 = g5 * -1521134295 + value.GetHashCode();
            value = AlreadyExistingFileCount;
            return g6 * -1521134295 + value.GetHashCode();
        }

    }
}
