/*
 * Inbound initialization acknowledgment built on MessageBase, holding the session context, locale,
 * proxy settings, upload and download flags, service tag, entitlement and signing secret. Each
 * setting is a plain get/set property over its own field, the secret being auto-implemented, and
 * the constant Command and MessageID identify the message type. ToString prints a subset of these
 * values followed by the inherited Component, NewPC and JobID.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using CdmMessages;

namespace CdmMessaging.Init.In
{
    /// <summary>
    /// Initialization acknowledgment from the service, carrying context, locale, proxy, transfer
    /// and entitlement settings. Its Command is always "CDM" and its MessageID always "Init".
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CDMAck : MessageBase
    {
        private System.String a_Context;

        private System.String a_Locale;

        private System.String a_ProxyType;

        private System.String a_ProxyURL;

        /// <summary>
        /// ProxyPort is 0 and Upload and Download are false until set, so a reader cannot tell an
        /// unset value from a received 0 or false.
        /// </summary>
        private System.Int32  a_ProxyPort;

        private System.String a_ProxyUser;

        private System.String a_ProxyPassword;

        private System.Boolean a_Upload;

        private System.Boolean a_Download;

        private System.String a_ServiceTag;

        private System.String a_Entitlement;

        /// <summary>
        /// The constructor adds nothing to the base constructor; every string setting stays null
        /// until assigned.
        /// </summary>
        public CDMAck()
            : base()
        {

        }

        public System.String Context
        {
            get { return this.a_Context; }
            set { this.a_Context = value; }
        }

        public System.String Locale
        {
            get { return this.a_Locale; }
            set { this.a_Locale = value; }
        }

        public System.String ProxyType
        {
            get { return this.a_ProxyType; }
            set { this.a_ProxyType = value; }
        }

        public System.String ProxyURL
        {
            get { return this.a_ProxyURL; }
            set { this.a_ProxyURL = value; }
        }

        public System.Int32 ProxyPort
        {
            get { return this.a_ProxyPort; }
            set { this.a_ProxyPort = value; }
        }

        public System.String ProxyUser
        {
            get { return this.a_ProxyUser; }
            set { this.a_ProxyUser = value; }
        }

        public System.String ProxyPassword
        {
            get { return this.a_ProxyPassword; }
            set { this.a_ProxyPassword = value; }
        }

        public System.Boolean Upload
        {
            get { return this.a_Upload; }
            set { this.a_Upload = value; }
        }

        public System.Boolean Download
        {
            get { return this.a_Download; }
            set { this.a_Download = value; }
        }

        public System.String ServiceTag
        {
            get { return this.a_ServiceTag; }
            set { this.a_ServiceTag = value; }
        }

        public System.String Entitlement
        {
            get { return this.a_Entitlement; }
            set { this.a_Entitlement = value; }
        }

        /// <summary>
        /// The secret the core signs its messages with (MetaData.SessionSignature). Like the proxy
        /// password it stays out of ToString.
        /// </summary>
        public System.String CDMSecretGuid { get; set; }

        public override System.String Command { get { return "CDM"; } }
    
        public override System.String MessageID { get { return "Init"; } }

        /// <summary>
        /// Besides the password and secret, Locale, ProxyPort and ProxyUser are also left out, so
        /// the text does not show the full proxy setup.
        /// </summary>
        public override System.String ToString()
        {
            var buf = new StringBuilder();

            buf.Append("Command: ").Append(this.Command).Append(", ");
            // The MessageID label carries MessageID, not JobID; JobID is written separately at the
            // end.
            buf.Append("MessageID: ").Append(this.MessageID).Append(", ");
            // Null strings append nothing, so an unset field prints as its label followed directly
            // by ", ".
            buf.Append("Context: ").Append(this.Context).Append(", ");
            buf.Append("ProxyType: ").Append(this.ProxyType).Append(", ");
            buf.Append("ProxyURL: ").Append(this.ProxyURL).Append(", ");
            // Boolean.ToString writes "True" or "False", giving for example "Upload: True, ".
            buf.Append(string.Format("Upload: {0}, ", this.Upload.ToString()));
            buf.Append(string.Format("Download: {0}, ", this.Download.ToString()));
            buf.Append("ServiceTag: ").Append(this.ServiceTag).Append(", ");
            buf.Append("Entitlement: ").Append(this.Entitlement).Append(", ");
            buf.Append("Component: ").Append(this.Component).Append(", ");
            buf.Append(string.Format("NewPC: {0}, ", this.NewPC.ToString()));
            // The output ends with a trailing ", " after JobID.
            buf.Append("JobID: ").Append(this.JobID).Append(", ");

            return buf.ToString();
        }
    }
}
