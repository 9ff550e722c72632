/*
 * Converts J-PAKE round 1 values between BouncyCastle objects and JSON packets that carry numbers
 * as hex text, builds a go-away packet with a retry delay, and wraps or unwraps packets with
 * encrypt-then-MAC framing. ConstructPacketForRound1 serialises the local round 1 values, and
 * VerifyRound1Payload parses a peer's packet and hands it to the shared participant.
 * ConstructPacketForTerminate reads and updates lastPairAttempt, so each call sets when the next
 * attempt is allowed. EncryptPacket lays out IV, MAC and ciphertext, and DecryptPacket splits that
 * layout again, checking the MAC before decrypting with a key derived from sessionSecret.
 */
namespace Migration
{
    using System;
    using System.Linq;
    using System.Text;

    using CalvaDex.Packets.DevicePairing;

    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Crypto.Agreement.JPake;
    using Org.BouncyCastle.Math;

    public sealed partial class PairingSession : IMessageSender, IDisposable
    {
        /// <summary>
        /// Returns false only when the participant throws CryptoException; malformed JSON or a bad
        /// hex string throws out of this method instead.
        /// </summary>
        private bool VerifyRound1Payload (string payload)
        {
            var packet = JsonHelper.Deserialize <Round1PayloadPacket> (payload);

            log.Debug (LogSource, "VerifyRound1Payload - fetching GX1");
            var gx1 = new BigInteger (packet.Gx1, HexRadix);

            log.Debug (LogSource, "VerifyRound1Payload - fetching GX2");
            var gx2 = new BigInteger (packet.Gx2, HexRadix);

            // The proof arrays are sized from the packet, so their length is whatever the peer
            // sent; the participant's validation decides whether the values form a valid proof.
            var x1KnowledgeProofR = new BigInteger[(int) packet.KnowledgeProofForX1.Count()];
            var x2KnowledgeProofR = new BigInteger[(int) packet.KnowledgeProofForX2.Count()];

            for (int i = 0; i < packet.KnowledgeProofForX1.Count(); ++i)
                x1KnowledgeProofR[i] = new BigInteger (packet.KnowledgeProofForX1[i], HexRadix);

            for (int i = 0; i < packet.KnowledgeProofForX2.Count(); ++i)
                x2KnowledgeProofR[i] = new BigInteger (packet.KnowledgeProofForX2[i], HexRadix);

            log.Debug (LogSource, "VerifyRound1Payload - constructing round 1 payload");
            // The device id from the packet becomes the peer's participant id in the payload.
            var jPakeRound1Payload = new JPakeRound1Payload (packet.DeviceId, gx1, gx2, x1KnowledgeProofR, x2KnowledgeProofR);

            try
            {
                log.Debug (LogSource, "VerifyRound1Payload - verifiying round 1 payload");
                // Validation runs on the shared participant object, so a payload that passes also
                // feeds the participant's state for the following round.
                participant.ValidateRound1PayloadReceived(jPakeRound1Payload);
            }
            catch (CryptoException e)
            {
                log.Error (LogSource, "VerifyRound1Payload - caught crypto exception", e);
                return false;
            }

            return true;
        }

        private string ConstructPacketForRound1 (JPakeRound1Payload message)
        {
            log.Debug (LogSource, "ConstructPacketForRound1 - constructing packet for round 1");
            var returnVal = new Round1PayloadPacket();
            // Any role other than PairingRole.On is labelled initiator, which matches the
            // responder and initiator choice in ConstructPacketForTerminate.
            returnVal.PayloadType = role != PairingRole.On ? "InitiatorPhase1Payload" : "ResponderPhase1Payload";

            BigInteger gx1 = message.Gx1;
            BigInteger gx2 = message.Gx2;

            returnVal.DeviceId = deviceId;
            // Numbers are written with the same HexRadix that VerifyRound1Payload uses to parse
            // them on the receiving side.
            returnVal.Gx1 = gx1.ToString (HexRadix);
            returnVal.Gx2 = gx2.ToString (HexRadix);

            var knowledgeProofForX1 = message.KnowledgeProofForX1;
            var knowledgeProofForX2 = message.KnowledgeProofForX2;
            returnVal.KnowledgeProofForX1 = new string[knowledgeProofForX1.Length];
            returnVal.KnowledgeProofForX2 = new string[knowledgeProofForX2.Length];

            for (int i = 0; i < knowledgeProofForX1.Length; ++i)
            {
                log.Debug (LogSource, $"ConstructPacketForRound1 - adding KnowledgeProofForX1[{i}]");
                returnVal.KnowledgeProofForX1[i] = knowledgeProofForX1[i].ToString (HexRadix);
            }

            for (int i = 0; i < knowledgeProofForX2.Length; ++i)
            {
                log.Debug (LogSource, $"ConstructPacketForRound1 - adding KnowledgeProofForX2[{i}]");
                returnVal.KnowledgeProofForX2[i] = knowledgeProofForX2[i].ToString (HexRadix);
            }

            return JsonHelper.Stringify(returnVal);
        }

        private string ConstructPacketForTerminate()
        {
            log.Debug (LogSource, "ConstructPacketForTerminate");

            // Generate back off to return to user
            long backoff = -1;
            // While an earlier deadline is still in the future, the remaining time is sent instead
            // of the full backoff, truncated to whole seconds: a deadline 90.7 s away gives 90.
            if (lastPairAttempt != null && lastPairAttempt.Value > DateTime.Now)
            {
                log.Debug (LogSource, "ConstructPacketForTerminate - client is attempting to pair too soon");
                var end = lastPairAttempt.Value;
                var time = end.Subtract (DateTime.Now);
                backoff = (long) time.TotalSeconds;
            }
            else
                log.Info(LogSource, "ConstructPacketForTerminate - pairing failed. Sending backoff {0}", backoffSeconds);

            var returnVal = new GoAwayPacket();

            returnVal.PayloadType = role == PairingRole.On ? "ResponderGoAway" : "InitiatorGoAway";
            // -1 means there is no pending deadline; a remaining time that truncates to 0 is still
            // sent as 0.
            returnVal.ComeBackAfterSeconds = backoff != -1 ? backoff : backoffSeconds;

            // The deadline is reset from the value actually sent. Repeated early attempts
            // therefore keep roughly the same end point, moved earlier by the truncated fraction,
            // while a failure after the deadline starts a fresh backoffSeconds window.
            lastPairAttempt = DateTime.Now.AddSeconds(returnVal.ComeBackAfterSeconds);

            log.Info(LogSource, "ConstructPacketForTerminate - ComeBackAfterSeconds {0}", returnVal.ComeBackAfterSeconds);

            return JsonHelper.Stringify(returnVal);
        }

        private byte[] EncryptPacket (byte[] secret, string payload)
        {
            log.Debug (LogSource, "EncryptPacket - START: generate IV");
            // The IV length comes from HexRadix, the same constant DecryptPacket uses to cut the
            // IV off the front.
            byte[] ivByte = ivGenerator.GenerateRandomIV (HexRadix);
            log.Debug (LogSource, "EncryptPacket - END: generate IV");

            log.Debug (LogSource, "EncryptPacket - START: generate key");
            // The secret is used as both inputs of the derivation. DecryptPacket derives its key
            // the same way from sessionSecret, so a packet round-trips only if these bytes equal
            // sessionSecret.ToByteArray().
            byte[] key = hashDigest.DeriveKeyFromSecret (secret, secret, 32);
            log.Debug (LogSource, "EncryptPacket - END: generate key");

            log.Debug (LogSource, "EncryptPacket - START: encrypt packet");
            byte[] encryptedPayload = cipher.EncryptPacket (Encoding.Default.GetBytes (payload), key, ivByte);
            log.Debug (LogSource, "EncryptPacket - END: encrypt packet");

            log.Debug (LogSource, "EncryptPacket - START: HMAC packet");
            IMessageAuthenticator hmacSha256 = new HmacSha256 ();
            // The MAC covers the ciphertext rather than the plaintext and uses the same derived
            // key, so a receiver can reject an altered packet before decrypting it.
            byte[] mac = hmacSha256.ComputeHash (key, encryptedPayload);
            log.Debug (LogSource, "EncryptPacket - END: HMAC packet");

            log.Debug (LogSource, "EncryptPacket - START: concatinate IV to payload");
            // The wire layout is IV, then MAC, then ciphertext, with no length fields; the
            // receiver relies on the fixed IV size and the 32-byte MAC.
            byte[] network = new byte[ivByte.Length + mac.Length + encryptedPayload.Length];
            Buffer.BlockCopy (ivByte, 0, network, 0, ivByte.Length);
            Buffer.BlockCopy (mac, 0, network, ivByte.Length, mac.Length);
            Buffer.BlockCopy (encryptedPayload, 0, network, ivByte.Length + mac.Length, encryptedPayload.Length);
            log.Debug (LogSource, "EncryptPacket - END: concatinate IV to payload");

            return network;
        }

        private string DecryptPacket (byte[] payload)
        {
            // Retrieve iv from front of payload
            byte[] ivBytes = new byte[HexRadix];
            byte[] mac = new byte[32];
            // A payload shorter than the IV plus the MAC gives a negative size here and throws
            // before any MAC check.
            byte[] encryptedPayload = new byte[payload.Length - HexRadix - 32]; // magic number, actual size of mac signature

            log.Debug (LogSource, "DecryptPacket - Extracting IV from the packet");
            Buffer.BlockCopy (payload, 0, ivBytes, 0, HexRadix);
            log.Debug (LogSource, "DecryptPacket - Extracting mac from the packet");
            Buffer.BlockCopy (payload, HexRadix, mac, 0, 32);
            log.Debug (LogSource, "DecryptPacket - Extracting payload from the packet");
            Buffer.BlockCopy (payload, 48, encryptedPayload, 0, payload.Length - HexRadix - 32);

            log.Debug (LogSource, "DecryptPacket - START: GetKey");
            var key = hashDigest.DeriveKeyFromSecret (sessionSecret.ToByteArray (), sessionSecret.ToByteArray (), 32);
            log.Debug (LogSource, "DecryptPacket - END: GetKey");

            IMessageAuthenticator hmacSha256 = new HmacSha256 ();
            // The MAC is recomputed over the ciphertext and compared in constant time, and the
            // ciphertext is decrypted only when the two match.
            if (Org.BouncyCastle.Utilities.Arrays.ConstantTimeAreEqual (hmacSha256.ComputeHash (key, encryptedPayload), mac))
            {
                log.Debug (LogSource, "DecryptPacket - START: Decrypt");
                byte[] decryptedPayload = cipher.DecryptPacket (encryptedPayload, key, ivBytes);
                log.Debug (LogSource, "DecryptPacket - END: Decrypt");

                log.Debug (LogSource, "DecryptPacket - START: GetString");
                // Decodes with Encoding.Default, the same encoding EncryptPacket used to turn the
                // plaintext into bytes.
                string decryptedpayloadString = Encoding.Default.GetString (decryptedPayload);
                log.Debug (LogSource, "DecryptPacket - END: GetString");

                return decryptedpayloadString;
            }

            log.Error (LogSource, "DecryptPacket - HMAC verification failed");
            // A MAC mismatch throws instead of returning null, so callers must handle
            // PacketAuthenticationException.
            throw new PacketAuthenticationException ("HMAC check failed");
        }
    }
}
