using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.DataTransfer;
using CdmController.Client.Validators;
using CdmController.Server.Validators;

namespace MessageRouting
{
    /// <summary>The components a message names (MessageHeader.Message.Component) or a reply is sent as.</summary>
    public enum ComponentType
    {
        None,
        Controller,
        Cdm,
        Device,
        Network,
        Default,
        Bpm,
        Migration
    }

    /// <summary>Outcome a response is sent with (025).</summary>
    public enum ResponseCode
    {
        Fail,
        LAUNCHED
    }

    /// <summary>Sends a response with its outcome (025).</summary>
    public interface IResponseSender
    {
        void SendResponse(MessageBase message, ErrorInfo errorInfo, ResponseCode code, RoutingContext context, List<ErrorDetail> details);
    }

    /// <summary>Ack processor: checks an incoming ack and gives the reason when it is refused.</summary>
    public delegate bool MessageValidator(MessageBase message, out string reason);

    /// <summary>Takes a decoded message from a transport.</summary>
    public interface IRequestHandler
    {
        void Handle(Dictionary<object, object> msg);
    }

    /// <summary>A web-socket host that forwards UI events.</summary>
    public interface IWebSocketHost : ISocketOperations
    {
        void Broadcast(object viewModelEventArgs);
    }

    /// <summary>Marks a worker method whose request gets no ack from the router.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class NoAckAttribute : Attribute
    {
    }

    /// <summary>A worker failure that carries the error code sent back in Error.Details.</summary>
    public class RouterException : Exception
    {
        public RouterException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }

    /// <summary>Routing information sent with a message (none is set by the CDM itself).</summary>
    public sealed class RoutingContext
    {
    }

    /// <summary>
    /// The one name map between a message's component and the names built from it: the assembly and
    /// namespace of its message classes and the prefix its workers, validators and ack processors are
    /// registered under (first namespace segment of the registering class minus "Cdm"/"Controller").
    /// </summary>
    public static class MessageNames
    {
        private static readonly Dictionary<string, string[]> Map = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            { "", new[] { "CdmMessaging", "" } },
            { "Controller", new[] { "CdmMessaging", "" } },
            { "Migration", new[] { "MimeLio", "CalvaDex" } },
        };

        public const string AckTypeName = "CdmMessaging.AckMessage, CdmMessaging";

        private static string[] Entry(string component)
        {
            string[] entry;
            return Map.TryGetValue(component ?? "", out entry) ? entry : new[] { "CdmMessaging", component };
        }

        /// <summary>Assembly-qualified name of a message class, e.g. "MimeLio.Pairing.In.Start, MimeLio".</summary>
        public static string TypeName(string component, string messageId, string direction, string command)
        {
            var assembly = Entry(component)[0];
            return string.Concat(assembly, ".", messageId, ".", direction, ".", command, ", ", assembly);
        }

        /// <summary>Registry key of a worker/validator/ack processor, e.g. ".CDMJobStatus.Get".</summary>
        public static string Key(string component, string messageId, string command)
        {
            return string.Concat(Entry(component)[1], ".", messageId, ".", command);
        }
    }

    /// <summary>Path reads over a decoded message (dotted keys); a missing path gives null.</summary>
    public static class DictionaryExtensions
    {
        public static object GetValue(this Dictionary<object, object> dictionary, string path)
        {
            var value = dictionary.GetByPath(path);
            var map = value as Dictionary<object, object>;
            return map != null && map.Count == 0 ? null : value;
        }

        public static string ToJson(Dictionary<object, object> dictionary)
        {
            return StringExtensions.ToJson((Dictionary<object, object>)WithArrays(dictionary));
        }

        /// <summary>031's decoder keeps an array of objects as a map keyed "Array0".."ArrayN": each such map is a list again.</summary>
        private static object WithArrays(object value)
        {
            var map = value as Dictionary<object, object>;
            if (map == null)
            {
                return value;
            }
            if (map.Count > 0 && map.Keys.All(k => k is string && System.Text.RegularExpressions.Regex.IsMatch((string)k, "^Array[0-9]+$")))
            {
                return map.OrderBy(e => int.Parse(((string)e.Key).Substring("Array".Length))).Select(e => WithArrays(e.Value)).ToList();
            }
            return map.ToDictionary(e => e.Key, e => WithArrays(e.Value));
        }
    }

    /// <summary>Entry checks of a received message before it is routed.</summary>
    public static class MessageReceiver
    {
        /// <summary>The server side (web-socket bridge) and the client side (link to the core) validate alike, each with its own validator.</summary>
        public static bool IsValidRequest(Dictionary<object, object> msg)
        {
            return MigrationState.Instance.IsServer ? ServerMessageValidator.ValidateRequest(msg) : ClientMessageValidator.ValidateRequest(msg);
        }

        /// <summary>A CDM object has a header with message id and command and a meta data block.</summary>
        public static bool IsValidCdmObject(Dictionary<object, object> msg)
        {
            return msg != null && msg.GetValue("MetaData") is Dictionary<object, object>
                && msg.GetValue("MessageHeader.MessageID") is string && msg.GetValue("MessageHeader.Command") is string;
        }
    }

    /// <summary>
    /// Sets the database context (043's per-thread MigrationInfo) for the message being worked on:
    /// its session and the migration recorded for that session; a "Migration" message of a session
    /// without one records it (as the old or new PC).
    /// </summary>
    public static class DbContext
    {
        public static void SetDbContext(string component, string tenantId)
        {
            MigrationInfo.Current.SessionId = tenantId;
            var entry = MigrationStatusHelper.GetMigrationStatusBySessionId(tenantId ?? string.Empty);
            MigrationInfo.Current.MigrationId = entry == null ? 0 : entry.Id;
            if (entry == null && component == "Migration")
            {
                MigrationStatusHelper.AddMigrationStatus(MigrationState.Instance.IsNewPC ? "NewPC" : "OldPC", tenantId ?? string.Empty);
            }
        }
    }

    /// <summary>Closes the database connections of this thread's context.</summary>
    public static class CdmDataProvider
    {
        public static void Close()
        {
            MigrationInfo.Current.SessionId = null;
            MigrationInfo.Current.MigrationId = 0;
        }
    }

    /// <summary>Hidden label of the CDM logger and sender; its value is not in the source and stays unset.</summary>
    internal static class ComponentName
    {
        internal static readonly string Label;
    }

    /// <summary>Hidden "no error" instance; its value is not in the source and stays unset.</summary>
    internal static class NoErrorInfo
    {
        internal static readonly ErrorInfo Content;
    }

    /// <summary>Hidden command loaders handed to the web-socket server; not in the source, stays unset.</summary>
    internal static class CommandLoaderHolder
    {
        internal static readonly System.Collections.IEnumerable CommandLoaders;
    }

    /// <summary>The log entries sent with each status message.</summary>
    public static class EntryListHolder
    {
        public static readonly List<ErrorDetail> Entries = new List<ErrorDetail>();
    }

    /// <summary>Keeps the session secret the core signs its messages with.</summary>
    public static class ConfigReader
    {
        public static void UpdateSecretGuid(string secretGuid)
        {
            MigrationState.Instance.SecretGuid = secretGuid;
        }
    }
}
