/*
 * Runs one side of a J-PAKE password-authenticated exchange for pairing two devices, using the
 * BouncyCastle JPakeParticipant. Each round has a Build method and a Verify method. Build turns
 * our payload into a JSON packet, writing big integers as hex strings. Verify parses the peer's
 * packet back and hands it to the shared participant. Rounds must be validated in J-PAKE order on
 * that one participant, and round 3 also needs sessionSecret. Round 4 then exchanges the PC clock
 * reading and port numbers in plain JSON.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using CalvaDex.Packets.DevicePairing;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement.JPake;
using Org.BouncyCastle.Math;

namespace Migration
{

    public sealed partial class PairingSession : IMessageSender, IDisposable
    {
        private CancellationTokenSource cancellationSource;

        private PairingRequestHandler eventSource;

        /// <summary>
        /// Radix for every BigInteger carried in packets. Build and Verify both use it, so values
        /// round-trip exactly: 255 is written as "ff" and parsed back to 255.
        /// </summary>
        private const int HexRadix = 16;

        private const int DefaultTimeoutMs = 60000;

        /// <summary>
        /// Both devices must use the same prime-order group, or the proofs of knowledge cannot
        /// verify.
        /// </summary>
        private readonly JPakePrimeOrderGroup primeGroup;

        private readonly IvGenerator ivGenerator;

        private readonly HashDigest hashDigest;

        private readonly MacProvider cipher;

        private string localParticipantId;
        private string deviceId;

        // The PAKE participant in our conversation for device pairing.
        private JPakeParticipant participant;

        private CancellationToken cancellationToken;

        // The keying material used to validate the third round.
        private BigInteger sessionSecret;

        //  This governs our role in the conversation
        private PairingRole role;

        private PairingPhase state;

        private IConnectionSettings transport;

        private IChannel packetEncoder;

        private bool isRoundComplete;

        private IRouteResolver options;

        private string peerDeviceName;
        private string sessionToken;

        private bool isCompleted;

        private string localDeviceName;

        private bool isCancelled;

        private DateTime? lastPairAttempt;

        private long backoffSeconds;

        private bool disposed;
        private int peerControlChannelPort;

        [DllImport("kernel32.dll", EntryPoint = "SetSystemTime", SetLastError = true)]
        private static extern void SetSystemTime(ref NativeSystemTime time);

        private ITimeProvider timeProvider = new SelfSignedCertificateGenerator();

        private DateTime minimumTime = DateTime.Now;

        /// <summary>
        /// Initial and maximum count of one, so at most one caller holds it at a time.
        /// </summary>
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

        // Constructor
        public PairingSession()
        {
            primeGroup = JPakePrimeOrderGroups.NIST_2048;
            ivGenerator = new IvGenerator();
            hashDigest = new DefaultHashDigest();
            cipher = new DefaultMacProvider();
        }

        private static readonly ILogger log = LogManager.Instance.GetLogger(StringHolder.Text);
        /// <summary>
        /// Passed with every log call so that entries are tagged with this class.
        /// </summary>
        private static readonly Type LogSource = typeof(PairingSession);

        /// <summary>
        /// Fills the out values from the peer's round 4 packet: its certificate hash string, its
        /// parsed clock time and the number in its FileChannelPort field. The control channel port
        /// is kept in a field. The method returns true whenever deserialization and parsing
        /// succeed; any exception from them propagates instead.
        /// </summary>
        private bool VerifyRound4Payload(string serializedPayload, out string timeOnOtherPC, out DateTime timeDelta, out int timeOffsetMilliseconds)
        {
            var payload = JsonHelper.Deserialize<Round4PayloadPacket>(serializedPayload);

            timeOnOtherPC = payload.CertificateHash;
            log.DebugFormat(LogSource, "VerifyRound4Payload - timeOnOtherPC string {0}", payload.PCDateTime);

            // Parse the time.
            timeDelta = DateTime.Parse(payload.PCDateTime, CultureInfo.InvariantCulture);
            log.DebugFormat(LogSource, "VerifyRound4Payload - timeOnOtherPC {0}", timeDelta);

            // Get the time offset.
            timeOffsetMilliseconds = payload.FileChannelPort;
            peerControlChannelPort = payload.ControlChannelPort;

            log.Debug(LogSource, "VerifyRound4Payload - Round 4 payload valid");
            return true;
        }

        /// <summary>
        /// Constructs the fourth round packet that will be sent to the client.
        /// </summary>
        /// <returns></returns>
        private string BuildRound4Packet(string serializedPayload)
        {
            // The PayloadType label is chosen from our role. Any role other than On is labelled
            // Initiator, and On is labelled Responder. This same rule is used in every Build
            // method.
            log.Debug(LogSource, "ConstructPacketWithHashOfPublicKey");
            // Create a new packet for round 4.
            var round4Packet = new Round4PayloadPacket
            {
                PayloadType = role != PairingRole.On ? "InitiatorPhase4Payload" : "ResponderPhase4Payload",
                CertificateHash = serializedPayload,
                PCDateTime = DateTime.Now.ToString(CultureInfo.InvariantCulture),
                ControlChannelPort = GetTlsPort(),
                FileChannelPort = ConfigReader.GetInt("FileChannelPort")
            };

            // Return the string representation.
            return JsonHelper.Stringify(round4Packet);
        }

        /// <summary>
        /// Validates the third round payload received from the other device.
        /// </summary>
        /// <returns></returns>
        private bool VerifyRound3Payload(string serializedPayload)
        {
            var round3Payload = JsonHelper.Deserialize<Round3PayloadPacket>(serializedPayload);

            log.Debug(LogSource, "VerifyRound3Payload - fetching mac tag");

            // The MAC tag arrives as hex. A string with non-hex digits throws out of this method
            // instead of returning false.
            var key = new BigInteger(round3Payload.MacTag, HexRadix);
            log.Debug(LogSource, "VerifyRound3Payload - constructing round 3 payload");
            var round3Payload2 = new JPakeRound3Payload(round3Payload.DeviceId, key);
            // Now validate their zero knowledge proof.
            try
            {
                log.Debug(LogSource, "VerifyRound3Payload - validating round 3 payload");
                // The library recomputes the expected tag from sessionSecret and the participant's
                // state. A mismatch raises CryptoException, which is turned into false below. Only
                // CryptoException is caught, so other exceptions still reach the caller.
                participant.ValidateRound3PayloadReceived(round3Payload2, sessionSecret);
            }
            catch (CryptoException ex)
            {
                log.Error(LogSource, "VerifyRound3Payload - caught crypto exception", ex);
                return false;
            }

            log.Debug(LogSource, "VerifyRound3Payload - Round 3 payload valid");
            return true;
        }

        /// <summary>
        /// Constructs the third round packet that will be sent to the client.
        /// </summary>
        /// <param name="round3Payload"></param>
        /// <returns></returns>
        private string BuildRound3Packet(JPakeRound3Payload round3Payload)
        {
            log.Debug(LogSource, "ConstructPacketForRound3");
            var round3Packet = new Round3PayloadPacket
            {
                PayloadType = role != PairingRole.On ? "InitiatorPhase3Payload" : "ResponderPhase3Payload",
                DeviceId = deviceId,
                MacTag = round3Payload.MacTag.ToString(HexRadix)
            };
            return JsonHelper.Stringify(round3Packet);
        }

        /// <summary>
        /// Validates the second round payload received from the other device.
        /// </summary>
        /// <returns></returns>
        private bool VerifyRound2Payload(string serializedPayload)
        {
            var round2Packet = JsonHelper.Deserialize<Round2PayloadPacket>(serializedPayload);
            log.Debug(LogSource, "VerifyRound2Payload - fetching device a");
            // The peer's A value and each element of its proof for x2·s are converted from hex.
            // The proof array keeps the packet's length and order, because the proof is checked
            // element by element.
            var a = new BigInteger(round2Packet.ProofValue, HexRadix);
            var knowledgeProof = new BigInteger[round2Packet.KnowledgeProofForX2s.Length];
            for (int i = 0; i < round2Packet.KnowledgeProofForX2s.Length; i++)
            {
                knowledgeProof[i] = new BigInteger(round2Packet.KnowledgeProofForX2s[i], HexRadix);
            }
            log.Debug(LogSource, "VerifyRound2Payload - constructing round 2 payload");
            var round2Payload = new JPakeRound2Payload(round2Packet.DeviceId, a, knowledgeProof);
            try
            {
                log.Debug(LogSource, "VerifyRound2Payload - validating round 2 payload");
                // The participant checks the peer id and the zero-knowledge proof against the
                // round 1 data it already holds. A failed check throws CryptoException, which is
                // turned into false.
                participant.ValidateRound2PayloadReceived(round2Payload);
            }
            catch (CryptoException ex)
            {
                log.Error(LogSource, "VerifyRound2Payload - caught crypto exception", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Constructs the Round 2 packet that will be sent to the client.
        /// </summary>
        /// <param name="round2Payload"></param>
        /// <returns></returns>
        private string BuildRound2Packet(JPakeRound2Payload round2Payload)
        {
            log.Debug(LogSource, "ConstructPacketForRound2");
            var round2Packet = new Round2PayloadPacket
            {
                PayloadType = role != PairingRole.On ? "InitiatorPhase2Payload" : "ResponderPhase2Payload",
                DeviceId = deviceId,
                ProofValue = round2Payload.A.ToString(HexRadix),
                KnowledgeProofForX2s = new string[round2Payload.KnowledgeProofForX2s.Length]
            };
            for (int i = 0; i < round2Payload.KnowledgeProofForX2s.Length; i++)
            {
                log.Debug(LogSource, "ConstructPacketForRound2 - adding KnowledgeProofForX2s[" + i + "]");
                round2Packet.KnowledgeProofForX2s[i] = round2Payload.KnowledgeProofForX2s[i].ToString(HexRadix);
            }
            return JsonHelper.Stringify(round2Packet);
        }
    }
}
