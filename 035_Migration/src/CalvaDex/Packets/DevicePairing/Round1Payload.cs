/*
 * Holds the data of four packet types derived from PairingPacket: a wait length in seconds, a
 * group of strings and two ports, and two sets of string values with string-array proofs. Each
 * member is a plain field behind a get/set property with no checks, so null, empty or out-of-range
 * values pass through unchanged. Only GoAwayPacket overrides ToString, and it lists its own value
 * between the inherited fields.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalvaDex.Packets.DevicePairing
{
    [ExcludeFromCodeCoverage]
    public class GoAwayPacket : PairingPacket
    {
        /// <summary>
        /// Defaults to 0 and accepts any long, negatives included.
        /// </summary>
        long comeBackAfterSeconds;

        public GoAwayPacket()
        { }

        public long ComeBackAfterSeconds
        {
            get { return comeBackAfterSeconds; }
            set { comeBackAfterSeconds = value; }
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append("Command: ").Append(this.Command).Append(", ");
            sb.Append("PayloadType: ").Append(this.PayloadType).Append(", ");
            sb.Append("Module: ").Append(this.Module).Append(", ");
            // AppendFormat places the number among the inherited fields, e.g. 30 gives
            // "ComeBackAfterSeconds: 30, " just before the IdempotencyToken part.
            sb.AppendFormat("ComeBackAfterSeconds: {0}, ", this.ComeBackAfterSeconds);
            sb.Append("IdempotencyToken: ").Append(this.IdempotencyToken).Append(", ");
            sb.AppendFormat("Time: {0}", this.Time);

            return sb.ToString();
        }
    }

    [ExcludeFromCodeCoverage]
    public class Round4PayloadPacket : PairingPacket
    {
        string certificateHash;

        string pcDateTime;

        /// <summary>
        /// Both ports default to 0 and are stored with no check against the 0–65535 range of
        /// network ports.
        /// </summary>
        int controlChannelPort;

        int fileChannelPort;

        public Round4PayloadPacket()
        { }

        public string CertificateHash
        {
            get { return certificateHash; }
            set { certificateHash = value; }
        }

        public string PCDateTime
        {
            get { return pcDateTime; }
            set { pcDateTime = value; }
        }

        public int ControlChannelPort
        {
            get { return controlChannelPort; }
            set { controlChannelPort = value; }
        }

        public int FileChannelPort
        {
            get { return fileChannelPort; }
            set { fileChannelPort = value; }
        }
    }

    [ExcludeFromCodeCoverage]
    public class Round1PayloadPacket : PairingPacket
    {
        string deviceId;

        string gx1;

        string gx2;

        /// <summary>
        /// Arrays are kept by reference: the setter does not copy, so later edits to the caller's
        /// array are seen through the property, and the field stays null until assigned.
        /// </summary>
        string[] knowledgeProofForX1;

        string[] knowledgeProofForX2;

        public Round1PayloadPacket()
        { }

        public string DeviceId
        {
            get { return deviceId; }
            set { deviceId = value; }
        }

        public string Gx1
        {
            get { return gx1; }
            set { gx1 = value; }
        }

        public string Gx2
        {
            get { return gx2; }
            set { gx2 = value; }
        }

        public string[] KnowledgeProofForX1
        {
            get { return knowledgeProofForX1; }
            set { knowledgeProofForX1 = value; }
        }

        public string[] KnowledgeProofForX2
        {
            get { return knowledgeProofForX2; }
            set { knowledgeProofForX2 = value; }
        }
    }

    [ExcludeFromCodeCoverage]
    public class Round2PayloadPacket : PairingPacket
    {
        string deviceId;
        string proofValue;
        /// <summary>
        /// Kept by reference like the Round1 arrays; DeviceId and ProofValue are likewise unchecked
        /// strings.
        /// </summary>
        string[] knowledgeProofForX2s;

        public Round2PayloadPacket()
        { }

        public string DeviceId
        {
            get { return deviceId; }
            set { deviceId = value; }
        }

        public string ProofValue
        {
            get { return proofValue; }
            set { proofValue = value; }
        }

        public string[] KnowledgeProofForX2s
        {
            get { return knowledgeProofForX2s; }
            set { knowledgeProofForX2s = value; }
        }
    }
}
