#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace MessageRouting
{
    /// <summary>
    /// The message dispatcher.
    /// </summary>
    public sealed class MessageDispatcher : MessageRouterBase
    {
        #region Constructors and Destructors

        /// <summary>
        /// Private constructor to make this class singleton.
        /// </summary>
        private MessageDispatcher()
        {
            // this is a singleton class - no public constructor
        }
        #endregion

        #region Fields

        /// <summary>
        /// Logger object used to log messages for the class.
        /// </summary>
        private static readonly ILogger logger = LogManager.Instance.GetLogger(typeof(MessageDispatcher).FullName);

        /// <summary>
        /// The type passed to the logger with every message.
        /// </summary>
        private static readonly Type loggerType = typeof(MessageDispatcher);

        /// <summary>
        /// The lazy constructor instance in a thread safe way
        /// This is declared readonly to ensure that only one instance is ever initialized
        /// </summary>
        private static readonly Lazy<MessageDispatcher> lazy = new Lazy<MessageDispatcher>(() => new MessageDispatcher());
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the sender used to respond to messages.
        /// </summary>
        protected override MessageSenderBase Responder
        {
            // Replies, including error replies, go out through the ConnectionStatusNotifier
            // singleton.
            get { return ConnectionStatusNotifier.Instance; }
        }

        /// <summary>
        /// Gets the reference to the singleton instance of the command processing class.
        /// </summary>
        public static MessageDispatcher Instance
        {
            // Lazy<T> with its default mode builds the instance once, thread safe, on first
            // access.
            get { return lazy.Value; }
        }
        #endregion


        #region Methods
        /// <summary>
        /// Generic method to process any command that is sent to the controller via a queue
        /// </summary>
        /// <param name="messageId">The controller message id.</param>
        /// <param name="command">The command that needs to be processed in this method.</param>
        /// <param name="componentType">The component type of the message.</param>
        /// <param name="message">The message to process.</param>
        /// <param name="additionalData">The message meta data.</param>
        protected override void RunWorker(string messageId, string command, string componentType,
            MessageBase message, Dictionary<object, object> additionalData)
        {

            Tuple<MessageCallback, List<Type>> messageWorker;
            if (message != null)
            {
                logger.Info(loggerType, "Setting database context");
                // set database context.
                try
                {
                    DbContext.SetDbContext(componentType, message.SessionId);
                }
                catch
                {
                    // Only a Terminate command, or a Stop command for the Bpm component, may go
                    // ahead after the context could not be set; every other command rethrows, so
                    // the worker never runs against an unset context. The && binds tighter than
                    // ||, so Terminate is let through for any component type.
                    if (string.Equals(command, "Terminate", StringComparison.InvariantCultureIgnoreCase) ||
                        string.Equals(componentType, ComponentType.Bpm.ToString(), StringComparison.InvariantCultureIgnoreCase) &&
                        string.Equals(command, "Stop", StringComparison.InvariantCultureIgnoreCase))
                    {
                        logger.WarnFormat(loggerType, "Not setting DB context for {0} message as DB exception occured", command);
                    }
                    else
                    {
                        throw;
                    }
                }
                // The key is the registry key of the component (MessageNames), e.g. component ""
                // gives ".CDMJobStatus.Get" and "Migration" gives "CalvaDex.Pairing.Start", as
                // WorkerRunRegistrar registers them. GetWorkerAttributes and ProcessAck use the same key.
                var workerClassFullName = MessageNames.Key(componentType, messageId, command);

                logger.DebugFormat(loggerType, "Looking for worker with name {0}", workerClassFullName);

                if (!MigrationState.Instance.Workers.TryGetValue(workerClassFullName, out messageWorker))
                {
                    logger.ErrorFormat(loggerType, "No worker found for {0}.{1}", messageId, command);
                    // The unknown-worker case replies with an error and returns before any job is
                    // registered.
                    SendError("No worker found");
                    return;
                }

                logger.Debug(loggerType, "Parsing component type");
                ComponentType inComponentType;
                // An unknown or empty component type falls back to Controller for the reply
                // routing. The raw string is still used in the worker key and the DB context.
                if (!Enum.TryParse(componentType, out inComponentType))
                {
                    inComponentType = ComponentType.Controller;
                }

                logger.DebugFormat(loggerType, "Found component type {0}", inComponentType);

                // Properties are set on the shared target object of the registered callback, so
                // values from this message stay on that object until the next message overwrites
                // them. This runs outside the try below, so an injection failure sends no error
                // reply and leaves the exception to the caller.
                InjectPropertyValues(messageWorker.Item1.Target.GetType(), messageWorker.Item1.Target, additionalData);
                try
                {
                    logger.Debug(loggerType, "Registering job");
                    //Register execution of a background worker in case the process terminates durning the run.
                    message.JobID = JobManager.Instance.RegisterJob(additionalData);

                    logger.Debug(loggerType, "Executing worker");
                    var responseModel = messageWorker.Item1(message);
                    // A null response means the worker sends nothing back, and no reply goes out.
                    if (responseModel != null)
                    {
                        responseModel.JobID = message.JobID;
                        logger.Debug(loggerType, "Sending response message");
                        MessageDispatcherSend(responseModel, inComponentType);
                    }
                    logger.Debug(loggerType, "Execution of worker completed");
                }
                catch (CdmException c)
                {
                    logger.Warn(loggerType, "Caught cdm error in run worker", c);
                    // The return type of the worker gives the type of the error message.
                    var t = messageWorker.Item1.Method.ReturnParameter.ParameterType;

                    logger.Debug(loggerType, "Creating instance of return type");
                    var errorMsg = Activator.CreateInstance(t) as MessageBase;

                    logger.Debug(loggerType, "Sending error");
                    // A CdmException carries its own error id, text and type into the reply
                    // header. Any other exception is sent below with fixed id 2468, the built
                    // exception text and false in the same position.
                    ConnectionStatusNotifier.Instance.SendWithHeader(errorMsg, c.ErrorCode, c.Message, c.Recovery, inComponentType);
                }
                catch (Exception e)
                {
                    logger.Warn(loggerType, "Caught exception in run worker", e);
                    // The return type of the worker gives the type of the error message.
                    var t = messageWorker.Item1.Method.ReturnParameter.ParameterType;

                    logger.Debug(loggerType, "Creating instance of return type");
                    var errorMsg = Activator.CreateInstance(t) as MessageBase;

                    logger.Debug(loggerType, "Sending error");
                    ConnectionStatusNotifier.Instance.SendWithHeader(errorMsg, 2468, BuildExceptionText(e), false, inComponentType);
                }
            }
            else
            {
                // A null message is only logged. There is no error reply and no job registration.
                logger.Warn(loggerType, "Message model is null");
            }
        }

        /// <summary>
        /// Sends the worker response message.
        /// </summary>
        /// <param name="responseModel">The response message.</param>
        /// <param name="inComponentType">The component type of the message.</param>
        private static void MessageDispatcherSend(MessageBase responseModel, ComponentType inComponentType)
        {
            ConnectionStatusNotifier.Instance.SendMessage(responseModel, null, inComponentType, null, EntryListHolder.Entries);
        }

        /// <summary>
        /// This method sets every property of the given type on the given instance to the value stored in the
        /// dictionary under the key 'MetaData.' followed by the property name.
        /// </summary>
        /// <param name="t">The type whose properties are set.</param>
        /// <param name="o">The instance on which the properties are set.</param>
        /// <param name="meta">The dictionary of values.</param>
        private void InjectPropertyValues(Type t, object o, Dictionary<object, object> meta)
        {
            logger.Debug(loggerType, "Injecting properties");

            var properties = t.GetProperties();
            foreach (var property in properties)
            {
                logger.DebugFormat(loggerType, "Processing property {0}", property.Name);
                var value = String.Concat("MetaData.", property.Name);
                // The value is read by path (e.g. 'MetaData.SequenceNumber') as invariant text; a
                // missing entry gives an empty string.
                var val = Convert.ToString(meta.GetValue(value), System.Globalization.CultureInfo.InvariantCulture);
                logger.TraceFormat(loggerType, "Found value {0}", val);
                logger.Debug(loggerType, "Setting value");
                property.SetValue(o, val);
            }

            logger.Debug(loggerType, "Injecting properties completed");
        }
        #region ProcessAckMethods

        /// <summary>
        /// Gets the worker for the message and if found returns the list of its types.
        /// </summary>
        /// <param name="messageId">The message id of the worker class to be found.</param>
        /// <param name="command">The command of the worker class to be found.</param>
        /// <param name="componentType">The component type of the worker class to be found.</param>
        /// <returns>If the worker class is found returns a list of the classes, else null.</returns>
        protected override List<Type> GetWorkerAttributes(string messageId, string command, string componentType)
        {
            string workerClassFullName = MessageNames.Key(componentType, messageId, command);

            logger.DebugFormat(loggerType, "Looking for worker with name {0}", workerClassFullName);
            Tuple<MessageCallback, List<Type>> messageWorker;
            if (MigrationState.Instance.Workers.TryGetValue(workerClassFullName, out messageWorker))
            {
                logger.Debug(loggerType, "Worker found");
                // This returns the worker's registered type list, or null when no worker exists
                // under the key.
                return messageWorker.Item2;
            }
            logger.Debug(loggerType, "No worker found");
            return null;
        }

        /// <summary>
        /// Gets the message type for the corresponding command.
        /// </summary>
        /// <param name="messageId">The message id of the message to be found.</param>
        /// <param name="command">The command of the message to be found.</param>
        /// <param name="inComponentType">The component type of the message to be found.</param>
        /// <returns>The message type for the command.</returns>
        protected override Type GetComponentType(string messageId, string command, string inComponentType)
        {
            // Assembly-qualified name from the name map, e.g. component "Migration", messageId
            // "Pairing", command "Start" gives "MimeLio.Pairing.In.Start, MimeLio". Passing true makes
            // Type.GetType throw when the type or assembly cannot be found, instead of returning null.
            string messageName = MessageNames.TypeName(inComponentType, messageId, "In", command);
            logger.DebugFormat(loggerType, "Looking for message type {0}", messageName);
            return Type.GetType(messageName, true);
        }

        /// <summary>
        /// Gets the ack message for the corresponding command.
        /// </summary>
        /// <param name="messageId">The message id of the message to be found.</param>
        /// <param name="command">The command of the message to be found.</param>
        /// <param name="inComponentType">The component type of the message to be found.</param>
        /// <returns>The ack message type for the command.</returns>
        protected override Type GetAckType(string messageId, string command, string inComponentType)
        {
            // The same name as the message type with "Ack" added to the command. It also throws
            // when the type cannot be resolved.
            string messageName = MessageNames.TypeName(inComponentType, messageId, "In", command + "Ack");
            logger.DebugFormat(loggerType, "Looking for ack {0}", messageName);
            return Type.GetType(messageName, true);
        }

        /// <summary>
        /// Runs the custom ack processor registered for the message, if any, and sends an error
        /// when the ack processing fails.
        /// </summary>
        /// <param name="additionalData">The message meta data.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="command">The command.</param>
        /// <param name="componentType">The component type.</param>
        protected override void ProcessAck(Dictionary<object, object> additionalData, string messageId, string command, string componentType)
        {
            logger.Info(loggerType, "Fetching ack processor");
            
            MessageValidator ackProcessor;
            // A missing ack processor is not an error. The ack model is only built when a
            // processor exists.
            if (MigrationState.Instance.AckProcessors.TryGetValue(MessageNames.Key(componentType, messageId, command), out ackProcessor))
            {
                logger.Info(loggerType, "Ack processor found. Constructing ack message model");
                var model = GetMessage(additionalData, messageId, command, componentType);
                logger.Info(loggerType, "Invoking the ack processor");

                string ackProcessingErrMessage;
                // The error text comes from the validator and is sent as is. Success only logs and
                // sends nothing.
                if (ackProcessor(model, out ackProcessingErrMessage))
                {
                    logger.Info(loggerType, "Ack processor completed");
                }
                else
                {
                    logger.WarnFormat(loggerType, "Sending error message. Reason - {2} for messageId: {0}, command: {1}", messageId, command, ackProcessingErrMessage);
                    SendError(ackProcessingErrMessage);
                }
            }
            else
            {
                logger.TraceFormat(loggerType, "Custom ack processor not found for messageId: {0}, command: {1}. Ack processing complete", messageId, command);
            } // If not present then nothing to run.
        }
        #endregion ProcessAckMethods
        #endregion
    }
}
