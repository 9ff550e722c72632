/*
 * Defines a packet that pairs a parent directory path with a list of FileRecord entries, both held
 * as plain settable members with no checks. ToString builds one comma-separated line: the path
 * wrapped in <! !> markers, only the size of the list, then the inherited header values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Migration;





namespace CalvaDex.Packets.MigrationInfo
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class FileNavigationInfoPacket : PacketBase
    {

        #region Fields

        private string parentDirectory;
        /// <summary>
        /// Nothing here creates the list, so it stays null until a caller assigns one.
        /// </summary>
        private List<FileRecord> fileSystemEntryDataTransferObjects;


        #endregion

        #region Properties

        public string ParentDirectory
        {
            get => parentDirectory;
            set => parentDirectory = value;
        }

        public List<FileRecord> FileSystemEntryDataTransferObjects
        {
            get => fileSystemEntryDataTransferObjects;
            set => fileSystemEntryDataTransferObjects = value;
        }


        #endregion

        #region Constructor

        public FileNavigationInfoPacket()
        {
            return;
        }

        #endregion

        public override string ToString()
        {
            var builder = new StringBuilder();

            // A null path prints the word null; the <! !> markers show exactly where the path
            // starts and ends, so "/tmp " appears as <!/tmp !>.
            builder.Append(string.Concat("ParentDirectory: <!",
                ParentDirectory ?? "null", "!>, "));
            // Only the count is printed, never the entries: a null list makes the ?. chain yield
            // null, which ?? turns into "null", while an empty list prints "0".
            builder.Append(string.Concat("FileSystemEntryDataTransferObjects: ",
                FileSystemEntryDataTransferObjects?.Count.ToString() ?? "null", ", "));
            builder.Append(string.Concat("Module: ", Module, ", "));
            builder.Append(string.Concat("Command: ", Command, ", "));
            builder.Append(string.Concat("IdempotencyToken: ", IdempotencyToken, ", "));
            builder.Append(string.Format("Time: {0}", Time));

            return builder.ToString();

        }

    }
}
