/*
 * Dispatches a queued message to a handler object chosen by reflection. The constructor gathers
 * every type in the loaded assembly named "SupportAssistHandlers" that implements IRequestHandler.
 * Execute picks the type whose name is the message ID plus "Handler", resolves an instance from
 * the Unity container, and invokes its public method named after the command, or "Ack" for
 * acknowledgements, passing the message. Items from sources other than SAClient are skipped when
 * that source has no WebSocket attached. Failures while finding the handler send an error request
 * through WorkflowEngineManager and terminate the source's session; failures inside the handler
 * are only logged.
 */
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkflowQueue;
using Torritix.Services.SupportAssist.WorkflowEngine.WorkFlowSession;
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Torritix.Services.SupportAssist.WorkflowEngine.Handler
{
    public class ResolveHandler : IResolveHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ResolveHandler));

        /// <summary>
        /// The type array is fetched once, but the Where filter is deferred, so each lookup in
        /// Execute re-runs it over that array.
        /// </summary>
        private IEnumerable<Type> _handlerType;
        private IUnityContainer _container;

        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IWorkflowSessionManager WorkflowSessionManager { get; set; }

        public ResolveHandler(IUnityContainer container)
        {
            _handlerType = AppDomain.CurrentDomain.GetAssemblies()
                .SingleOrDefault(assembly => assembly.GetName().Name == "SupportAssistHandlers")
                .GetTypes()
                .Where(p => typeof(IRequestHandler).IsAssignableFrom(p));

            _container = container;

        }

        /// <summary>
        /// Execute hander for a given queue item
        /// </summary>
        /// <param name="request"></param>
        public void Execute(BaseQueueItem request)
        {
            try
            {
                if (request == null)
                {
                    return;
                }

                // Returns null when the source has no socket attached; a source missing from the
                // session map throws instead, which lands in the outer catch.
                var websocketId = WorkflowSessionManager.GetWebSocketSessionId(request.Source);
                //if request is not internal request and session info is null, then it will return with invalid operation
                if (request.Source != ClientSource.SAClient && websocketId == null)
                {
                    Logger.Info(string.Format("execution skipped, Session id not found for {0}, ", request.Source));
                    return;
                }

                QueueItem item = request as QueueItem;
                // For example, a MessageID of "Login" selects the type named "LoginHandler". First
                // throws when no type matches, which sends the outer catch's error message and
                // terminates the session.
                Type _type = _handlerType.First<Type>((Type t) => t.Name == item.Message.MessageHeader.MessageID + "Handler");
                object _obj = _container.Resolve(_type);

                // An Ack goes to the handler's "Ack" method whatever its command; any other
                // message goes to the method whose name equals the command, such as "Start".
                string methodName = (item.Message.MetaData.MessageType == MessageType.Ack) ? MessageType.Ack.ToString() : item.Message.MessageHeader.Command.ToString();
                // This lookup sits outside the inner try, so an ambiguous match on an overloaded
                // name is handled by the outer catch and ends the session.
                MethodInfo methodInfo = _type.GetMethod(methodName);
                try
                {
                    if (methodInfo != null)
                    {
                        // An exception thrown by the handler reaches the catch below wrapped in
                        // TargetInvocationException, and it does not terminate the session.
                        methodInfo.Invoke(_obj, new object[] { item.Message });
                    }
                    else
                    {
                        Logger.Info(string.Format("{0}Handler does not have the {1} method implementation", item.Message.MessageHeader.MessageID, methodName));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error occured during " + item.Message.MessageHeader.MessageID + "Handler processing. " + Environment.NewLine + "Details: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Error occured while resolving handler name and method for MessageID-{0} and Command-{1}. Error message : {2}",
                    (request as QueueItem).Message.MessageHeader.MessageID, (request as QueueItem).Message.MessageHeader.Command, ex.Message));
                // The error goes to the chat UI first; the source's queued items and session are
                // torn down afterwards.
                HandleError(ex.Message);
                this.WorkflowEngineManager.TerminateSession((request as QueueItem).Message);
            }
        }

        /// <summary>
        /// Sends an internal error message to the chat UI client.
        /// </summary>
        /// <param name="ErrorMessage"></param>
        private void HandleError(string ErrorMessage)
        {
            // The error is sent as an internal request from SAClient to ChatUIClient with
            // MessageID "Error" and Command "HandleError". It is queued like any other request, so
            // this class later resolves "ErrorHandler" and calls its "HandleError" method.
            BaseModel retryModel = new BaseModel()
            {
                MetaData = new MetaData()
                {
                    Source = ClientSource.SAClient,
                    Target = ClientSource.ChatUIClient,
                    Version = "1.0.0",
                    MessageType = MessageType.Request,
                    AckRequired = true
                },
                MessageHeader = new MessageHeader()
                {
                    Command = "HandleError",
                    MessageID = "Error",
                    Message = new Dictionary<string, object>()
                }
            };

            retryModel.MessageHeader.Message.Add("ErrorNo", "Unexpected");
            retryModel.MessageHeader.Message.Add("ErrorMessage", ErrorMessage);

            this.WorkflowEngineManager.Execute(retryModel);
        }
    }
}
