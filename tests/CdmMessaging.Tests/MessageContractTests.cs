using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CdmMessages;
using CdmMessaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CdmMessaging.Tests
{
    public class MessageContractTests
    {
        private static readonly Assembly[] Contracts =
        {
            typeof(MessageBase).Assembly,
            typeof(MimeLio.Pairing.Out.Confirmation).Assembly
        };

        public static IEnumerable<object[]> MessageTypes()
        {
            return Contracts.SelectMany(a => a.GetTypes())
                .Where(t => typeof(MessageBase).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(UnsupportedMessage))
                .OrderBy(t => t.FullName)
                .Select(t => new object[] { t.FullName + ", " + t.Assembly.GetName().Name });
        }

        // The routers find a message class from the envelope alone:
        // "{assembly}.{MessageHeader.MessageID}.In|Out.{MessageHeader.Command}[Ack]".
        private static Type Resolve(string root, string messageId, string direction, string command)
        {
            if (root == "CdmMessaging" && messageId == "Error" && command == "Details")
            {
                return Type.GetType("CdmMessaging.Error.Details, CdmMessaging", true);
            }
            return Type.GetType(root + "." + messageId + "." + direction + "." + command + ", " + root, false)
                ?? Type.GetType(root + "." + messageId + "." + direction + "." + command + "Ack, " + root, true);
        }

        private static string Direction(Type t)
        {
            return t.Namespace.EndsWith(".In") ? "In" : t.Namespace.EndsWith(".Out") ? "Out" : "";
        }

        [Theory]
        [MemberData(nameof(MessageTypes))]
        public void Message_goes_through_the_envelope_and_back(string typeName)
        {
            var type = Type.GetType(typeName, true);
            if (type == typeof(AckMessage))
            {
                return; // acks are read by their own type, not by header names (see Ack_envelope test)
            }
            var message = (MessageBase)Fill(type, 0);
            message.Component = "Migration";
            message.NewPC = true;
            message.JobID = "CDM_" + message.MessageID + "_7";
            message.SessionId = "session-1";

            var envelope = new MessageEnvelope
            {
                MetaData = new MetaDataHeader
                {
                    SequenceNumber = 7, Source = "Core", Target = "CDM", Version = "1.0", MessageType = "New",
                    AckRequired = true, SessionSignature = "sig"
                },
                MessageHeader = new ResponseEnvelope
                {
                    MessageID = message.MessageID, Command = message.Command, Message = message, Status = true,
                    ErrorDetails = new ErrorInfo { Description = "none", ErrorNumber = 0 },
                    Progress = new ProgressInfo { CurrValue = 5 }
                },
                MessageDetails = new List<LogRecord> { new LogRecord { LineNumber = 1, Level = "INFO", LogEntry = "x" } }
            };
            var json = JsonConvert.SerializeObject(envelope);

            // Read back the way the routers do: header values by path, the message by the type they name.
            var wire = JObject.Parse(json);
            Assert.Equal("New", (string)wire.SelectToken("MetaData.MessageType"));
            Assert.Equal(7L, (long)wire.SelectToken("MetaData.SequenceNumber"));
            Assert.True((bool)wire.SelectToken("MetaData.AckRequired"));
            Assert.Equal("Migration", (string)wire.SelectToken("MessageHeader.Message.Component"));
            Assert.Equal(message.JobID, (string)wire.SelectToken("MessageHeader.Message.JobID"));
            Assert.True((bool)wire.SelectToken("MessageHeader.Message.NewPC"));
            // The fixed names travel in the header only.
            Assert.Null(wire.SelectToken("MessageHeader.Message.Command"));
            Assert.Null(wire.SelectToken("MessageHeader.Message.MessageID"));

            var root = type.Assembly.GetName().Name;
            var found = Resolve(root, (string)wire.SelectToken("MessageHeader.MessageID"), Direction(type),
                (string)wire.SelectToken("MessageHeader.Command"));
            Assert.Equal(type, found);

            var inner = (JObject)wire["MessageHeader"]["Message"];
            ((JObject)wire["MessageHeader"]).Remove("Message");
            var parsed = wire.ToObject<MessageEnvelope>();
            parsed.MessageHeader.Message = (MessageBase)inner.ToObject(found);

            Assert.Equal(json, JsonConvert.SerializeObject(parsed));
            Assert.Equal(message.ToString(), parsed.MessageHeader.Message.ToString());
        }

        [Fact]
        public void Ack_envelope_carries_the_acknowledged_names_and_parses_to_the_ack_type()
        {
            var envelope = new MessageEnvelope
            {
                MetaData = new MetaDataHeader { SequenceNumber = 3, MessageType = "Ack", Source = "CDM", Target = "Core" },
                MessageHeader = new ResponseEnvelope { MessageID = "Pairing", Command = "Init", Status = true, Message = new AckMessage { Component = "Migration" } }
            };
            var wire = JObject.Parse(JsonConvert.SerializeObject(envelope));
            Assert.Equal("Ack", (string)wire.SelectToken("MetaData.MessageType"));
            Assert.Equal("Pairing", (string)wire.SelectToken("MessageHeader.MessageID"));
            var ack = wire.SelectToken("MessageHeader.Message").ToObject(Type.GetType("CdmMessaging.AckMessage, CdmMessaging", true));
            Assert.Equal("Migration", ((MessageBase)ack).Component);

            // The core's answer to the CDM init is read as Init.In.CDMAck ("{Command}Ack").
            Assert.Equal(typeof(CdmMessaging.Init.In.CDMAck), Resolve("CdmMessaging", "Init", "In", new CdmMessaging.Init.Out.CDM().Command));
        }

        private static object Fill(Type type, int depth)
        {
            if (type == typeof(string)) return "s" + depth;
            var nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null) return Fill(nullable, depth);
            if (type == typeof(bool)) return true;
            if (type.IsEnum) return Enum.GetValues(type).Cast<object>().Last();
            if (type == typeof(DateTime)) return new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            if (type == typeof(Guid)) return new Guid("11111111-2222-3333-4444-555555555555");
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(7, type);
            if (type.IsArray)
            {
                var array = Array.CreateInstance(type.GetElementType(), depth > 2 ? 0 : 1);
                if (array.Length > 0) array.SetValue(Fill(type.GetElementType(), depth + 1), 0);
                return array;
            }
            var instance = Activator.CreateInstance(type);
            if (instance is IDictionary dictionary)
            {
                var args = type.GetGenericArguments();
                if (depth <= 2) dictionary.Add(Fill(args[0], depth + 1), Fill(args[1], depth + 1));
                return instance;
            }
            if (instance is IList list)
            {
                if (depth <= 2) list.Add(Fill(type.GetGenericArguments()[0], depth + 1));
                return instance;
            }
            if (depth > 3) return null;
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                {
                    var value = Fill(p.PropertyType, depth + 1);
                    if (value != null) p.SetValue(instance, value);
                }
            }
            return instance;
        }
    }
}
