/*
 * Defines a packet that carries one requested path and turns it, with the inherited header values,
 * into a single comma-separated line of text.
 */
using System.Text;
using Migration;





namespace CalvaDex.Packets.MigrationInfo
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class FileNavigationRequestPacket : PacketBase
    {

        #region Fields

        /// <summary>
        /// Has no default, so it stays null until set.
        /// </summary>
        private string requestPath;


        #endregion

        #region Properties

        public string RequestPath
        {
            get => requestPath;
            set => requestPath = value;
        }


        #endregion

        #region Constructor

        public FileNavigationRequestPacket()
        {
            return;
        }

        #endregion

        public override string ToString()
        {
            var builder = new StringBuilder();

            // A null RequestPath is not replaced with "null" here; Concat treats it as empty,
            // giving "RequestPath: <!!>", which reads the same as an empty path.
            builder.Append(string.Concat("RequestPath: <!", RequestPath, "!>, "));
            builder.Append(string.Concat("Module: ", Module, ", "));
            builder.Append(string.Concat("Command: ", Command, ", "));
            builder.Append(string.Concat("IdempotencyToken: ", IdempotencyToken, ", "));
            builder.Append(string.Format("Time: {0}", Time));

            return builder.ToString();

        }
    }
}
