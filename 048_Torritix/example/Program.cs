using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace SupportAssistUIClient
{
    /// <summary>
    /// Example UI client: SupportAssistUIClient [MessageID Command [payload-json]]. Without arguments it sends
    /// ClientRequest/GetApiResponse asking for the agent's troubleshoot page. The payload goes under
    /// Message[MessageID]. Prints every reply until the response, acknowledges it, and exits (1 on failure).
    /// With "-" as the only argument the session stays open: each line of standard input, "MessageID Command
    /// [message-json]" (the JSON is the whole Message, as the CDM's messages carry their fields there), is sent,
    /// and every reply prints as it comes, until the input ends.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string messageId = args.Length > 1 ? args[0] : "ClientRequest";
            string command = args.Length > 1 ? args[1] : "GetApiResponse";
            object payload = args.Length > 2 ? JToken.Parse(args[2])
                : (object)new ClientRequest { RequestType = "InvokeWebApiCall", RequestArguments = new List<Arguments> { new Arguments { Key = "SecondArgument", Value = "App/Troubleshoot/index.html" }, new Arguments { Key = "ThiredArgument", Value = "GET" } } };

            CommunicationPipeClientHelper pipe = null;
            string launch;
            try
            {
                pipe = new CommunicationPipeClientHelper();
                launch = pipe.SendRequest(JsonConvert.SerializeObject(new ClientRequest { RequestType = "GetLaunchArguments", RequestArguments = new List<Arguments> { new Arguments { Key = "ClientSource", Value = ClientSource.UIClient.ToString() } } }));
            }
            catch (Exception ex)
            {
                launch = "ERROR: " + ex.Message;
            }
            finally
            {
                pipe?.ClosePipe();
            }
            if (string.IsNullOrEmpty(launch) || launch.StartsWith("error", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("The agent gave no launch arguments (is it running?): " + launch);
                return 1;
            }
            var launchArgs = JsonConvert.DeserializeObject<LaunchArgs>(launch);

            var replies = new System.Collections.Concurrent.BlockingCollection<string>();
            var client = new Torritix.DordeTor.WebSocketClient.WebSocketClient();
            client.OnServerMessageReceived += (s, message) => replies.Add(message);
            client.Connect("wss://127.0.0.1:" + launchArgs.WSPort, "basic", launchArgs.CertificatePath, 30);
            if (client.ConnectionState != Torritix.Services.SupportAssist.SupportAssistInfrastructure.WsClientConnectionState.Open)
            {
                Console.Error.WriteLine("Could not connect to the agent's web socket on port " + launchArgs.WSPort);
                return 1;
            }
            if (args.Length == 1 && args[0] == "-")
            {
                client.OnServerMessageReceived += (s, message) => Console.WriteLine(message);
                string line;
                for (long sequence = 1; (line = Console.ReadLine()) != null; sequence++)
                {
                    var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                    client.SendMessage(JsonConvert.SerializeObject(new BaseModel
                    {
                        MetaData = new MetaData { Source = ClientSource.UIClient, Target = ClientSource.SupportAssistServer, MessageType = MessageType.Request, Version = "1.0.0", SequenceNumber = sequence, AckRequired = true, SessionSignature = launchArgs.SessionSignature },
                        MessageHeader = new MessageHeader { MessageID = parts[0], Command = parts[1], Status = true, Message = parts.Length > 2 ? JObject.Parse(parts[2]).ToObject<Dictionary<string, object>>() : new Dictionary<string, object>() }
                    }, new StringEnumConverter()));
                    Console.WriteLine("sent " + parts[0] + "/" + parts[1]);
                }
                client.Disconnect();
                return 0;
            }

            var request = new BaseModel
            {
                MetaData = new MetaData { Source = ClientSource.UIClient, Target = ClientSource.SupportAssistServer, MessageType = MessageType.Request, Version = "1.0.0", SequenceNumber = 1, AckRequired = true, SessionSignature = launchArgs.SessionSignature },
                MessageHeader = new MessageHeader { MessageID = messageId, Command = command, Status = true, Message = new Dictionary<string, object> { { messageId, payload } } }
            };
            client.SendMessage(JsonConvert.SerializeObject(request, new StringEnumConverter()));
            Console.WriteLine("sent " + messageId + "/" + command);

            string reply;
            int exitCode = 1;
            while (replies.TryTake(out reply, TimeSpan.FromSeconds(30)))
            {
                Console.WriteLine(reply);
                var model = JsonConvert.DeserializeObject<BaseModel>(reply);
                if (model?.MetaData?.MessageType == MessageType.Response)
                {
                    model.MetaData.MessageType = MessageType.Ack;
                    model.MetaData.Source = ClientSource.UIClient;
                    model.MetaData.Target = ClientSource.SupportAssistServer;
                    model.MetaData.SessionSignature = launchArgs.SessionSignature;
                    model.MessageHeader.Message = null;
                    client.SendMessage(JsonConvert.SerializeObject(model, new StringEnumConverter()));
                    exitCode = model.MessageHeader.Status ? 0 : 1;
                    Thread.Sleep(500);
                    break;
                }
            }
            client.Disconnect();
            return exitCode;
        }
    }
}
