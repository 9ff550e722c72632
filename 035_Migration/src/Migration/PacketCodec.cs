/*
 * Builds and parses plain-text handshake packets of the form COMMAND:version:{key:'value',...},
 * where the builders always send a single H entry holding the local DNS host name. The two parsers
 * use the same steps: they split the packet into a header and a brace payload, then return a
 * dictionary with command, version and one entry per payload key. Any error raised while parsing,
 * including a null packet, an index error or a substring error, reaches the caller as a
 * MalformedPacketException wrapping the original exception.
 */
using Shared;
using System;
using System.Collections.Generic;

namespace Migration
{
    static class PacketCodec
    {
        private const char FieldSeparator = ':';
        private static readonly ILogger TraceLog = LogManager.Instance.GetLogger(StringHolder.Text);
        /// <summary>
        /// Passed as the source type with every log call in this class.
        /// </summary>
        private static readonly Type logSourceType = typeof(PacketCodec);

        public static string ConstructHello(int version)
        {
            TraceLog.Debug(logSourceType, (object)"ConstructHelloPacket - constructing hello packet");
            // For version 3 on host box this yields HELLO:3:{H:'box'}; the parsers rely on the
            // quotes around the host name to extract the value.
            return "HELLO" + ':' + version + ':' + "{H" + ':' + "'" + System.Net.Dns.GetHostName() + "'}";
        }

        public static Dictionary<string, string> ParseWelcome(string packet)
        {
            TraceLog.DebugFormat(logSourceType, "DeconstructWelcomePacket - got packet = {0}", (object)packet);
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                TraceLog.Debug(logSourceType, (object)"DeconstructWelcomePacket - spliting on first brace");
                // The packet must contain exactly one '{'; if there is none, or more than one, the
                // part count is not 2 and the packet is rejected.
                string[] parts = packet.Split(new char[] { '{' });
                if (parts.Length == 2)
                {
                    TraceLog.Debug(logSourceType, (object)"DeconstructWelcomePacket - fetching command from packet");
                    // For HELLO:3:{H:'box'} the header is HELLO:3:, so field 0 is the command and
                    // field 1 is the version, kept as a string; a header with no colon throws on
                    // [1].
                    result.Add("command", parts[0].Split(new char[] { ':' })[0]);
                    TraceLog.Debug(logSourceType, (object)"DeconstructWelcomePacket - fetching version from packet");
                    result.Add("version", parts[0].Split(new char[] { ':' })[1]);
                    TraceLog.Debug(logSourceType, (object)"DeconstructWelcomePacket - processing payload");
                    // Entries are split on commas, and each pair is split on colons, so a value
                    // containing ',' or ':' is broken apart.
                    string[] entries = parts[1].Split(new char[] { ',' });
                    int index = 0;
                    while (index < entries.Length)
                    {
                        string entry = entries[index];
                        TraceLog.DebugFormat(logSourceType, "DeconstructWelcomePacket - processing data {0}", (object)entry);
                        string[] pair = entry.Split(new char[] { ':' });
                        TraceLog.Debug(logSourceType, (object)"DeconstructWelcomePacket - fetching key");
                        string key = pair[0];
                        TraceLog.Debug(logSourceType, (object)"DeconstructWelcomePacket - fetching value");
                        // Takes the text between the first and last single quote. For the entry
                        // H:'box'} the quotes sit at 0 and 4, which gives Substring(1, 3) = box
                        // and drops the closing brace. A value with no quote or with only one
                        // quote gives a negative length and throws.
                        string value = pair[1].Substring(pair[1].IndexOf('\'') + 1, pair[1].LastIndexOf('\'') - pair[1].IndexOf('\'') - 1);
                        TraceLog.InfoFormat(logSourceType, "DeconstructWelcomePacket - adding to dictionary {0}:{1}", (object)key, (object)value);
                        // A repeated key, or a payload key named command or version, makes Add
                        // throw, and the packet is then reported as malformed.
                        result.Add(key, value);
                        index++;
                    }
                }
                else
                {
                    TraceLog.Error(logSourceType, (object)"DeconstructWelcomePacket - split does not have length 2");
                    // This is thrown inside the try, so the catch below wraps it in a second
                    // MalformedPacketException.
                    throw new IxviDex.Exceptions.MalformedPacketException();
                }
            }
            catch (Exception ex)
            {
                TraceLog.Error(logSourceType, (object)"DeconstructWelcomePacket - caught exception. Throwing malformed packet.", ex);
                throw new IxviDex.Exceptions.MalformedPacketException("Malformed packet", ex);
            }
            return result;
        }

        /// <summary>
        /// Same layout as ConstructHello with WELCOME as the command, so the shared parsing steps
        /// read it the same way.
        /// </summary>
        public static string ConstructWelcome(int version)
        {
            TraceLog.Info(logSourceType, (object)"ConstructWelcomePacket - constructing welcome packet");
            return "WELCOME" + ':' + version + ':' + "{H" + ':' + "'" + System.Net.Dns.GetHostName() + "'}";
        }

        /// <summary>
        /// Same parsing steps as ParseWelcome; neither parser checks the command field against its
        /// own name, so either one accepts a HELLO or a WELCOME packet.
        /// </summary>
        public static Dictionary<string, string> ParseHello(string packet)
        {
            TraceLog.InfoFormat(logSourceType, "DeconstructHelloPacket - got packet = {0}", (object)packet);
            Dictionary<string, string> result = new Dictionary<string, string>();
            try
            {
                TraceLog.Debug(logSourceType, (object)"DeconstructHelloPacket - splitting on first brace");
                string[] parts = packet.Split(new char[] { '{' });
                if (parts.Length == 2)
                {
                    TraceLog.Debug(logSourceType, (object)"DeconstructHelloPacket - fetching command from packet");
                    result.Add("command", parts[0].Split(new char[] { ':' })[0]);
                    TraceLog.Debug(logSourceType, (object)"DeconstructHelloPacket - fetching version from packet");
                    result.Add("version", parts[0].Split(new char[] { ':' })[1]);
                    TraceLog.Debug(logSourceType, (object)"DeconstructHelloPacket - processing payload");
                    string[] entries = parts[1].Split(new char[] { ',' });
                    int index = 0;
                    while (index < entries.Length)
                    {
                        string entry = entries[index];
                        TraceLog.DebugFormat(logSourceType, "DeconstructHelloPacket - processing data {0}", (object)entry);
                        string[] pair = entry.Split(new char[] { ':' });
                        TraceLog.Debug(logSourceType, (object)"DeconstructHelloPacket - fetching key");
                        string key = pair[0];
                        TraceLog.Debug(logSourceType, (object)"DeconstructHelloPacket - fetching value");
                        string value = pair[1].Substring(pair[1].IndexOf('\'') + 1, pair[1].LastIndexOf('\'') - pair[1].IndexOf('\'') - 1);
                        TraceLog.DebugFormat(logSourceType, "DeconstructHelloPacket - adding to dictionary {0}:{1}", (object)key, (object)value);
                        result.Add(key, value);
                        index++;
                    }
                }
                else
                {
                    TraceLog.Error(logSourceType, (object)"DeconstructHelloPacket - split does not have length 2");
                    throw new IxviDex.Exceptions.MalformedPacketException();
                }
            }
            catch (Exception ex)
            {
                TraceLog.Error(logSourceType, (object)"DeconstructHelloPacket - caught exception. Throwing malformed packet.", ex);
                throw new IxviDex.Exceptions.MalformedPacketException("Malformed packet", ex);
            }
            // Reached only when every entry has parsed; the dictionary then holds command, version
            // and each payload key.
            return result;
        }
    }
}
