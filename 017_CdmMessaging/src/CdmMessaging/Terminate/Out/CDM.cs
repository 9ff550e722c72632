/*
 * Defines an outgoing Terminate message, a MessageBase subclass whose identifier and command are
 * fixed in code and which carries a free-text Reason. Its ToString lists those values together
 * with the inherited Component, NewPC and JobID.
 */
using System;
using System.Text;
using System.Linq;
using CdmMessages;
using System.Diagnostics.CodeAnalysis;

namespace CdmMessaging.Terminate.Out
{
    /// <summary>
    /// The constant MessageID and Command identify this message as a Terminate command; Reason carries
    /// the explanation to the processor instances.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CDM : MessageBase
    {
        public CDM()
        {
        }
        
        #region Properties

        public override string MessageID
        {
            get { return "Terminate"; }
        }
        
        public override string Command
        {
            get { return "CDM"; }
        }
        
        public string Reason { get; set; }
                
        #endregion

	        #region ToString
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("MessageID: ").Append(MessageID).Append(", ");
            stringBuilder.Append("Command: ").Append(Command).Append(", ");
            // The inherited SessionId and IsValid are not part of this text.
            stringBuilder.Append("Reason: ").Append(Reason).Append(", ");
            stringBuilder.Append("Component: ").Append(Component).Append(", ");
            // NewPC is nullable, so an unset value prints as "NewPC: , " rather than False.
            stringBuilder.Append(string.Format("NewPC: {0}, ",NewPC ));
            // JobID ends the string, with no trailing separator.
            stringBuilder.Append("JobID: ").Append(JobID);
            return stringBuilder.ToString();
        }
        #endregion
    }    
}
