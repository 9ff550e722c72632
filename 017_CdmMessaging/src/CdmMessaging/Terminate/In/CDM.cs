using System;
using System.Text;
using CdmMessages;
using System.Diagnostics.CodeAnalysis;

namespace CdmMessaging.Terminate.In
{
    /// <summary>
    /// Defines the <see cref="CDM" />
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CDM : MessageBase
    {
        /// <summary>
        /// Defines the _Reason
        /// </summary>
        private string _Reason;

        /// <summary>
        /// Gets the MessageID
        /// </summary>
        public override String MessageID { get => "Terminate"; }

        /// <summary>
        /// Gets the Command
        /// </summary>
        public override String Command { get => "CDM"; }

        /// <summary>
        /// Gets or sets the Reason
        /// </summary>
        public string Reason { get => _Reason; set => _Reason = value; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Fields are listed MessageID first here, while the other messages start with Command;
            // both labels carry the same MessageID and Command values, so only the order differs.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("MessageID: " + MessageID + ", ");
            stringBuilder.Append("Command: " + Command + ", ");
            // Concatenating a null Reason yields an empty value after the label, so a null and an
            // empty Reason print the same.
            stringBuilder.Append("Reason: " + Reason + ", ");
            stringBuilder.Append("Component: " + Component + ", ");
            stringBuilder.Append($"NewPC: {NewPC}, ");
            stringBuilder.Append("JobID: " + JobID);

            return stringBuilder.ToString();
        }
    }
}
