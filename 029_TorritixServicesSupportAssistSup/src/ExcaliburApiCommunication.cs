/*
 * Runs one request against the ServiceOS snapshot service and reports the outcome back over the
 * web socket. InitializeExcaliburApiCommunication builds the request and response models, starts a
 * two-minute timer, seeds the response with default values and turns the command into a queue of
 * API contexts. ExcaliburApiCall issues only the call at the head of the queue. ResultCallback and
 * ExceptionCallback route each reply by its context string to a Process method, which writes into
 * the response and calls StepForward to pop the head and go on, or to clear the queue. An empty
 * queue, or the timer firing first, sends the response as it stands.
 */
using Torritix.ServiceOS;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.UtilityFiles;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
namespace Torritix.Services.SupportAssist.SupportAssistExcalibur
{
    /// <summary>
    /// Every field is static, so one request is handled at a time; calling
    /// InitializeExcaliburApiCommunication again replaces the models, timer and queue of any
    /// request still running.
    /// </summary>
    public static class ExcaliburApiCommunication
    {
        // Define Logger object
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ExcaliburApiCommunication), "");

        // ServiceOSSvc object
        private static IServiceOSSvc serviceOSSvc;

        // BaseModel request and response model
        private static BaseModel requestModel;
        /// <summary>
        /// Created by FormBaseResponseModel, seeded by FormResponseAsPerTheFlow, then overwritten
        /// key by key by the Process methods; SendMessageToCore serializes it exactly as it stands
        /// at that moment, defaults included.
        /// </summary>
        private static BaseModel responseModel;

        // list to hold API call 
        private static List<ExcaliburApiContext> contextList = new List<ExcaliburApiContext>();

        // Timer to send message to core if there is no response after 2min
        static System.Timers.Timer excaliburTimer;

        // Message mapping to form response
        private static Dictionary<string, string> MessageMapping = new Dictionary<string, string>()
        {
            { ExcaliburApiContext.IsInstantRestoreEnabled.ToString(), EExcaliburMessage.IsInstantRestoreEnabled.ToString() },
            { ExcaliburApiContext.GetMinimumSnapshotsSpaceQuota.ToString(), EExcaliburMessage.MinimumSnapshotsSpaceQuota.ToString() },
            { ExcaliburApiContext.GetRecommendedSnapshotsSpaceQuota.ToString(), EExcaliburMessage.RecommendedSnapshotsSpaceQuota.ToString() },
            { ExcaliburApiContext.GetMaximumSnapshotsSpaceQuota.ToString(), EExcaliburMessage.MaximumSnapshotsSpaceQuota.ToString() },
            { ExcaliburApiContext.GetSnapshotsUsedSpace.ToString(), EExcaliburMessage.SnapshotsUsedSpace.ToString() },
            { ExcaliburApiContext.GetSnapshotsCount.ToString(), EExcaliburMessage.SnapshotsCount.ToString() },
            { ExcaliburApiContext.GetSnapshotsSpaceQuota.ToString(), EExcaliburMessage.SnapshotsSpaceQuota.ToString() }
        };

        /// <summary>
        /// These signatures match ResultCallback and ExceptionCallback, whose first argument is the
        /// context string passed when the service call was issued.
        /// </summary>
        public delegate void ServiceOSResultCallback(object context, object response);
        public delegate void ServiceOSExceptionCallback(object context, object exception);
        /// <summary>
        /// The steps must run in this order: FormBaseResponseModel needs the request model, the
        /// response defaults must exist before any reply arrives, and Initialization comes last
        /// because it issues the first service call. Any exception ends in ExceptionErrorHandling,
        /// which marks the response failed and sends it.
        /// </summary>
        public static void InitializeExcaliburApiCommunication(BaseModel model)
        {
            try
            {
                // Drops contexts left over from an earlier request, since the queue is shared
                // static state.
                contextList.Clear();

                // A fresh service object per request; every queued call in ExcaliburApiCall goes
                // through this instance.
                serviceOSSvc = new Torritix.ServiceOS.ServiceOSSvc();


                // With no model, a default ExcaliburHandShake request is used, and Initialization
                // turns it into IsInstantRestoreEnabled followed by GetServiceVersion.
                requestModel = model != null ? model : FormBaseRequestModel();


                // Started before anything is queued, so even a call that never answers ends with a
                // response after 120 seconds.
                SetTimer();

                // Needs requestModel from above and ApplicationInfo.SupportAssistLaunchArguments
                // set beforehand, because it copies the session signature from there.
                FormBaseResponseModel();
                if (responseModel == null)
                {
                    Logger.Error($"Error Occured while processing InitializeExcaliburApiCommunication. Cannot process further");
                    return;
                }

                // The reply echoes the MessageID entry from the request's Message dictionary;
                // without one, the fixed default below is used.
                if (requestModel.MessageHeader.Message != null && requestModel.MessageHeader.Message.ContainsKey(EExcaliburMessage.MessageID.ToString()))
                {
                    responseModel.MessageHeader.Message[EExcaliburMessage.MessageID.ToString()] = requestModel.MessageHeader.Message[EExcaliburMessage.MessageID.ToString()];
                }
                else
                {
                    // Sending Default Message ID as Excalibur_Service_1
                    responseModel.MessageHeader.Message[EExcaliburMessage.MessageID.ToString()] = "Excalibur_Service_1";
                }

                // Must precede Initialization: the defaults are inserted with Add, which throws on
                // a key already present, while the Process methods later write through the indexer
                // and overwrite them.
                FormResponseAsPerTheFlow();
                Initialization();
            }
            catch (System.Exception ex)
            {
                Logger.Error($"Error Occured while processing InitializeExcaliburApiCommunication: {ex}");
                // Passes the exception on, which sets Status false and, through StepForward, sends
                // the response at once.
                ExceptionErrorHandling(ex);
            }
        }


        //callback to handle the response form service os
        public static void ResultCallback(object context, object response)
        {

            try
            {
                if (response != null)
                {
                    Logger.Debug($"Context Recevied: {context} with response {response}");
                }
                // The context is the string literal passed with each service call in
                // ExcaliburApiCall, equal to the enum name. A context with no case here does
                // nothing, so no next call is made and only the timer will send the response.
                switch ((string)context)
                {

                    //callback for enablinstantrestore and isinstantrestore
                    case "IsInstantRestoreEnabled":
                    case "EnableInstantRestore":
                    case "ResetInstantRestore":
                        // Boolean replies: IsInstantRestoreEnabled only records the value, while
                        // the other two decide whether the queue goes on.
                        ProcessInstanceResponse(context, response);
                        break;


                    //callback for getting various quota traversal
                    case "GetSnapshotsCount":
                    case "GetSnapshotsUsedSpace":
                    case "GetSnapshotsSpaceQuota":
                    case "GetMinimumSnapshotsSpaceQuota":
                    case "GetRecommendedSnapshotsSpaceQuota":
                    case "GetMaximumSnapshotsSpaceQuota":
                        // Integer replies, each stored under the response key that MessageMapping
                        // gives for its context.
                        ProcessSpaceResponse(context, response);
                        break;


                    //callback for SetSnapshotsSpaceQuota,ApplySnapshot and ApplyOSReset
                    case "SetSnapshotsSpaceQuota":
                    case "ApplySnapshot":
                    case "ApplyOSReset":
                        // Text replies, judged by whether they contain success or true.
                        ProcessSnapshotResponse(context, response);
                        break;


                    //callback to getsnapshotresult
                    case "GetApplySnapshotResult":
                        ProcessGetApplySnapshotResultResponse(response);
                        break;

                    // callback to Get Service version
                    case "GetServiceVersion":
                        ProcessGetServiceVersionResponse(response);
                        break;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error($"Error Occured while processing ResultCallback Context: {context} with error {ex}");
                // Any failure while handling a reply, such as a cast or parse error, ends the
                // request with Status false.
                ExceptionErrorHandling(ex);
            }
        }

        //callback method to handle what to do because of error
        public static void ExceptionCallback(object context, object response)
        {

            try
            {
                Logger.Info($"ExceptionCallback Occured while processing Context: {context}");
                // The reply is cast to Exception; a reply of any other type makes the cast throw,
                // and the catch below handles it.
                Logger.Debug($"Context Recevied: {context} with response {Convert.ToString((System.Exception)response)}");
                // Set before the null check, so even an exception callback with no payload reports
                // failure.
                responseModel.MessageHeader.Status = false;
                if (response != null)
                {
                    // Convert.ToString on an Exception gives its full ToString text, type name
                    // included, which is why the type name can be matched below.
                    string errorNumber = Convert.ToString((System.Exception)response);
                    responseModel.MessageHeader.ErrorDetails = new ErrorDetails
                    {
                        ErrorNumber = errorNumber
                    };

                    if (errorNumber.Contains("ServiceNotAvailableException"))
                    {
                        // Recorded in the shared ApplicationInfo flag, which outlives this
                        // request.
                        ApplicationInfo.isExcaliburSupported = false;
                    }
                }
                // Clears the rest of the queue, so the failed response is sent immediately.
                StepForward(false);
            }
            catch (System.Exception ex)
            {
                Logger.Error($"Error Occured while processing ExceptionCallback Context: {context} with error {ex}");
                ExceptionErrorHandling(ex);
            }
        }


        //forming base request model from request model
        private static BaseModel FormBaseRequestModel()
        {
            // Default request used when none is given; its Command drives both the response
            // defaults and the queue, and its empty Message means the response gets the default
            // MessageID.
            return new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.Excalibur,
                    Target = ClientSource.Core,
                    AckRequired = false,
                    MessageType = MessageType.Response
                },
                MessageHeader = new MessageHeader
                {
                    Command = "ExcaliburHandShake",
                    MessageID = "Excalibur",
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
        }

        //forming response model
        private static void FormBaseResponseModel()
        {
            // Source and target are the reverse of the request's, and Command and MessageID are
            // copied from it, so the reply carries the same command that chose the queue.
            responseModel = new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = ClientSource.Core,
                    Target = ClientSource.Excalibur,
                    SessionSignature = ApplicationInfo.SupportAssistLaunchArguments.SessionSignature,
                    AckRequired = false,
                    MessageType = MessageType.Response
                },

                MessageHeader = new MessageHeader
                {
                    Command = requestModel.MessageHeader.Command,
                    MessageID = requestModel.MessageHeader.MessageID,
                    Status = true,
                    Message = new Dictionary<string, object>()
                }
            };
        }

        //initialization based on the API call
        private static void Initialization()
        {
            // Maps the command to an ordered list of service calls; they run one after another,
            // each started only after the previous reply has been processed.
            switch (requestModel.MessageHeader.Command)
            {
                case "ExcaliburInitialization":
                    // GetServiceVersion comes first here, so an unsupported service version clears
                    // the queue before any quota is queried.
                    contextList.Add(ExcaliburApiContext.GetServiceVersion);
                    contextList.Add(ExcaliburApiContext.IsInstantRestoreEnabled);
                    contextList.Add(ExcaliburApiContext.GetSnapshotsSpaceQuota);
                    contextList.Add(ExcaliburApiContext.GetRecommendedSnapshotsSpaceQuota);
                    contextList.Add(ExcaliburApiContext.GetMaximumSnapshotsSpaceQuota);
                    // With more than 20 GB free on the system drive, ProcessSpaceResponse stops
                    // after this call, so GetSnapshotsUsedSpace after it is never called and its
                    // default of 0 is sent.
                    contextList.Add(ExcaliburApiContext.GetMinimumSnapshotsSpaceQuota);
                    contextList.Add(ExcaliburApiContext.GetSnapshotsUsedSpace);
                    break;
                case "ExcaliburSaveSettings":
                    // EnableInstantRestore may append ResetInstantRestore to this list when the
                    // request disables the feature.
                    contextList.Add(ExcaliburApiContext.EnableInstantRestore);
                    contextList.Add(ExcaliburApiContext.SetSnapshotsSpaceQuota);
                    break;
                case "ExcaliburApplySnapshot":
                    contextList.Add(ExcaliburApiContext.ApplySnapshot);
                    break;
                case "ExcaliburGetSnapshotResult":
                    contextList.Add(ExcaliburApiContext.GetApplySnapshotResult);
                    break;
                case "ExcaliburHasBackupCreated":
                    contextList.Add(ExcaliburApiContext.IsInstantRestoreEnabled);
                    contextList.Add(ExcaliburApiContext.GetSnapshotsCount);
                    break;
                case "ExcaliburHandShake":
                    contextList.Add(ExcaliburApiContext.IsInstantRestoreEnabled);
                    contextList.Add(ExcaliburApiContext.GetServiceVersion);
                    break;
                case "ExcaliburTroubleShoot":
                    contextList.Add(ExcaliburApiContext.GetServiceVersion);
                    contextList.Add(ExcaliburApiContext.IsInstantRestoreEnabled);
                    contextList.Add(ExcaliburApiContext.GetSnapshotsCount);
                    // The same free-space early exit applies here: with more than 20 GB free,
                    // GetSnapshotsUsedSpace is skipped and its default of 0 is sent.
                    contextList.Add(ExcaliburApiContext.GetMinimumSnapshotsSpaceQuota);
                    contextList.Add(ExcaliburApiContext.GetSnapshotsUsedSpace);
                    break;
                case "ExcaliburFreeBackUpSpace":
                    contextList.Add(ExcaliburApiContext.GetSnapshotsUsedSpace);
                    // Last in its list, so the free-space early exit skips nothing here.
                    contextList.Add(ExcaliburApiContext.GetMinimumSnapshotsSpaceQuota);
                    break;
                default:
                    // Any other command is tried as a single ExcaliburApiContext name, for example
                    // ApplyOSReset queues just that call; a command that parses as none leaves the
                    // queue empty, and the defaults are sent straight away.
                    if (System.Enum.TryParse(requestModel.MessageHeader.Command, out ExcaliburApiContext apiContext))
                    {
                        contextList.Add(apiContext);
                    }
                    break;
            }

            // Issues the head of the queue, or sends the response if the queue is empty.
            ExcaliburApiCall();
        }

        //Method to set timer
        private static void SetTimer()
        {
            excaliburTimer = new System.Timers.Timer();
            // OnTimedEvent sends the response as it stands, so calls that have finished by then
            // are reported and defaults are sent for the rest.
            excaliburTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            excaliburTimer.Interval = 120000; //This time is 2min - 120sec - set to send timeout response to core before core timeout
            excaliburTimer.Enabled = true;
            excaliburTimer.Start();
        }
        //timer event to handle send default response to core instead of timeout
        private static void OnTimedEvent(System.Object source, ElapsedEventArgs e)
        {
            // Sending also disposes the timer, so this event leads to at most one timed send per
            // timer.
            SendMessageToCore();
        }
        //gracefully dispose timer
        private static void DisposeTimer()
        {
            if (excaliburTimer != null)
            {
                excaliburTimer.Dispose();
                // Nulling the field makes a second call a no-op.
                excaliburTimer = null;
            }
        }

        //space quota response form
        private static void FormSpaceQuotaResponse()
        {
            // Placeholder values reported if the matching call never completes;
            // ProcessSpaceResponse overwrites them with integers.
            responseModel.MessageHeader.Message.Add(EExcaliburMessage.SnapshotsSpaceQuota.ToString(), false);
            responseModel.MessageHeader.Message.Add(EExcaliburMessage.SnapshotsUsedSpace.ToString(), "0");
            responseModel.MessageHeader.Message.Add(EExcaliburMessage.MinimumSnapshotsSpaceQuota.ToString(), "0");
            responseModel.MessageHeader.Message.Add(EExcaliburMessage.RecommendedSnapshotsSpaceQuota.ToString(), "0");
            responseModel.MessageHeader.Message.Add(EExcaliburMessage.MaximumSnapshotsSpaceQuota.ToString(), "0");
        }

        //forming response based on commands
        private static void FormResponseAsPerTheFlow()
        {
            // default value of is excalibur supported
            responseModel.MessageHeader.Message.Add(EExcaliburMessage.IsInstantRestoreEnabled.ToString(), false);
            // Both flags start false and are turned true only by the IsInstantRestoreEnabled and
            // GetServiceVersion replies.
            responseModel.MessageHeader.Message.Add(EExcaliburMessage.IsExcaliburSupported.ToString(), false);

            // Adds the keys that each command's replies will fill; a command not listed here, such
            // as ExcaliburSaveSettings, gets only the two flags above.
            switch (responseModel.MessageHeader.Command)
            {
                case "ExcaliburInitialization":
                    FormSpaceQuotaResponse();
                    break;
                case "ExcaliburApplySnapshot":
                    responseModel.MessageHeader.Message.Add(EExcaliburMessage.SnapshotAppliedWithError.ToString(), false);
                    break;
                case "ExcaliburHasBackupCreated":
                case "ExcaliburTroubleShoot":
                    responseModel.MessageHeader.Message.Add(EExcaliburMessage.IsSnapshotAvailable.ToString(), false);
                    responseModel.MessageHeader.Message.Add(EExcaliburMessage.SnapshotsUsedSpace.ToString(), "0");
                    responseModel.MessageHeader.Message.Add(EExcaliburMessage.MinimumSnapshotsSpaceQuota.ToString(), "0");
                    break;
                case "ExcaliburGetSnapshotResult":
                    responseModel.MessageHeader.Message.Add(EExcaliburMessage.ApplySnapshotResult.ToString(), false);
                    responseModel.MessageHeader.Message.Add(EExcaliburMessage.ApplySnapshotId.ToString(), string.Empty);
                    break;
                case "ExcaliburFreeBackUpSpace":
                    responseModel.MessageHeader.Message.Add(EExcaliburMessage.SnapshotsUsedSpace.ToString(), false);
                    responseModel.MessageHeader.Message.Add(EExcaliburMessage.MinimumSnapshotsSpaceQuota.ToString(), false);
                    break;
            }
        }

        // Api call process
        private static void ExcaliburApiCall()
        {
            // Only the head of the queue is issued, and it stays there until its reply is
            // processed and StepForward removes it; an empty queue means the request is finished.
            if (contextList != null && contextList.Count > 0 && requestModel != null)
            {
                Logger.Info($"Processing Api Call to Excalibur of Context {contextList[0].ToString()}");
                switch (contextList[0])
                {
                    // IsInstantRestoreEnabled call
                    case ExcaliburApiContext.IsInstantRestoreEnabled:
                        {
                            // The context string doubles as the route key in ResultCallback and as
                            // the MessageMapping key, so it has to equal the enum name.
                            serviceOSSvc.IsInstantRestoreEnabled("IsInstantRestoreEnabled", ResultCallback, ExceptionCallback);
                            break;
                        }
                    // EnableInstantRestore call
                    case ExcaliburApiContext.EnableInstantRestore:
                        {
                            // This case and the SetSnapshotsSpaceQuota and ApplySnapshot cases
                            // first read parameters from the request and fail the request if they
                            // are missing.
                            EnableInstantRestore();
                            break;
                        }
                    // GetMinimumSnapshotsSpaceQuota call
                    case ExcaliburApiContext.GetMinimumSnapshotsSpaceQuota:
                        {
                            serviceOSSvc.GetMinimumSnapshotsSpaceQuota("GetMinimumSnapshotsSpaceQuota", ResultCallback, ExceptionCallback);
                            break;
                        }
                    // GetRecommendedSnapshotsSpaceQuota call
                    case ExcaliburApiContext.GetRecommendedSnapshotsSpaceQuota:
                        {
                            serviceOSSvc.GetRecommendedSnapshotsSpaceQuota("GetRecommendedSnapshotsSpaceQuota", ResultCallback, ExceptionCallback);
                            break;
                        }
                    // GetMaximumSnapshotsSpaceQuota call
                    case ExcaliburApiContext.GetMaximumSnapshotsSpaceQuota:
                        {
                            serviceOSSvc.GetMaximumSnapshotsSpaceQuota("GetMaximumSnapshotsSpaceQuota", ResultCallback, ExceptionCallback);
                            break;
                        }
                    // GetSnapshotsUsedSpace call
                    case ExcaliburApiContext.GetSnapshotsUsedSpace:
                        {
                            serviceOSSvc.GetSnapshotsUsedSpace("GetSnapshotsUsedSpace", ResultCallback, ExceptionCallback);
                            break;
                        }
                    // GetSnapshotsCount call
                    case ExcaliburApiContext.GetSnapshotsCount:

                        {
                            serviceOSSvc.GetSnapshotsCount("GetSnapshotsCount", ResultCallback, ExceptionCallback);
                            break;
                        }
                    // GetSnapshotsSpaceQuota call
                    case ExcaliburApiContext.GetSnapshotsSpaceQuota:
                        {
                            serviceOSSvc.GetSnapshotsSpaceQuota("GetSnapshotsSpaceQuota", ResultCallback, ExceptionCallback);
                            break;
                        }
                    // SetSnapshotsSpaceQuota call
                    case ExcaliburApiContext.SetSnapshotsSpaceQuota:
                        {
                            SetSnapshotsSpaceQuota();
                            break;
                        }
                    // ApplySnapshot call
                    case ExcaliburApiContext.ApplySnapshot:
                        {
                            ApplySnapShot();
                            break;
                        }
                    // GetApplySnapshotResult call
                    case ExcaliburApiContext.GetApplySnapshotResult:
                        {
                            serviceOSSvc.GetApplySnapshotResult("GetApplySnapshotResult", ResultCallback, ExceptionCallback);
                            break;
                        }
                    // ApplyOSReset call
                    case ExcaliburApiContext.ApplyOSReset:
                        {
                            serviceOSSvc.ApplyOSReset("ApplyOSReset", ResultCallback, ExceptionCallback);
                            break;
                        }
                    // GetServiceVersion call
                    case ExcaliburApiContext.GetServiceVersion:
                        {
                            serviceOSSvc.GetServiceVersion("GetServiceVersion", ResultCallback, ExceptionCallback);
                            break;
                        }
                    // ResetInstantRestore call
                    case ExcaliburApiContext.ResetInstantRestore:
                        {
                            serviceOSSvc.ResetInstantRestore("ResetInstantRestore", ResultCallback, ExceptionCallback);
                            break;
                        }
                }
            }
            else
            {
                // Reached when every queued call has been processed or the queue was cleared after
                // an error.
                SendMessageToCore();
            }
        }

        //Applying snapshot on repair or reset cases
        private static void ApplySnapShot()
        {
            // Apply snapshot restore when request is repair
            if (requestModel.MessageHeader.Message != null
                && requestModel.MessageHeader.Message.ContainsKey("Action")
                && requestModel.MessageHeader.Message["Action"].ToString().ToUpper() == "REPAIR")
            {
                // Action is compared in upper case, so repair, Repair and REPAIR all choose this
                // branch.
                serviceOSSvc.ApplySnapshot(0, "ApplySnapshot", ResultCallback, ExceptionCallback);
            }
            // Apply OS Reset when request is Reset
            else if (requestModel.MessageHeader.Message != null
                 && requestModel.MessageHeader.Message.ContainsKey("Action")
                 && requestModel.MessageHeader.Message["Action"].ToString().ToUpper() == "RESET")
            {
                // A RESET action runs ApplyOSReset instead, and its reply gets the same handling
                // as ApplySnapshot in ProcessSnapshotResponse.
                serviceOSSvc.ApplyOSReset("ApplyOSReset", ResultCallback, ExceptionCallback);
            }
            else
            {
                // Any other or missing Action fails the request and sends it with this text as
                // ErrorNumber.
                ExceptionErrorHandling(null, "Action key not Sent or invalid");
            }
        }

        //Enable or disable instant restore
        private static void EnableInstantRestore()
        {
            if (requestModel.MessageHeader.Message != null && requestModel.MessageHeader.Message.ContainsKey("IsEnable"))
            {
                // IsEnable goes through Convert.ToBoolean, so a bool or the strings true and false
                // are accepted, and other text throws FormatException.
                serviceOSSvc.EnableInstantRestore(System.Convert.ToBoolean((object)requestModel.MessageHeader.Message["IsEnable"]), "EnableInstantRestore", ResultCallback, ExceptionCallback);
                if (!System.Convert.ToBoolean(requestModel.MessageHeader.Message["IsEnable"]))
                {
                    // Disabling appends ResetInstantRestore to the tail of the queue, so it is
                    // issued after the calls queued ahead of it.
                    contextList.Add(ExcaliburApiContext.ResetInstantRestore);
                }
            }
            else
            {
                // Without IsEnable, nothing is called and the request fails with this message.
                ExceptionErrorHandling(null, "IsEnable key not found");
            }
        }

        //Applying space quota values
        private static void SetSnapshotsSpaceQuota()
        {
            if (requestModel.MessageHeader.Message != null && requestModel.MessageHeader.Message.ContainsKey("UserOptedSpace"))
            {
                // UserOptedSpace is converted with Convert.ToInt32, so "25" becomes 25;
                // non-numeric text throws and ends up in the caller's catch.
                serviceOSSvc.SetSnapshotsSpaceQuota(Convert.ToInt32((object)requestModel.MessageHeader.Message["UserOptedSpace"]), "SetSnapshotsSpaceQuota", ResultCallback, ExceptionCallback);
            }
            else
            {
                ExceptionErrorHandling(null, "UserOptedSpace key not found");
            }
        }

        //Send message to core
        private static void SendMessageToCore()
        {
            // Serializes the whole response model, defaults and error details included.
            string responseModelString = JsonConvert.SerializeObject(responseModel);
            // With no socket set in ApplicationInfo the message is dropped, but the timer is still
            // disposed and the event below is still set.
            if (ApplicationInfo.WebSocketClient != null)
            {
                ApplicationInfo.WebSocketClient.SendMessage(responseModelString);
                Logger.Debug($"Response Sent to Core from Excalibur:{responseModelString}");
            }
            DisposeTimer();

            // Only these three commands signal the shared event; Contains matches the name
            // anywhere in the command string.
            if (responseModel.MessageHeader.Command.Contains("ExcaliburHasBackupCreated") || responseModel.MessageHeader.Command.Contains("ExcaliburGetSnapshotResult") || responseModel.MessageHeader.Command.Contains("ExcaliburFreeBackUpSpace"))
            {
                // The closed-handle check keeps Set off a disposed event, and clearing the field
                // afterwards means each event instance is set at most once here.
                if (ApplicationInfo.excaliburResetEvent != null && !ApplicationInfo.excaliburResetEvent.SafeWaitHandle.IsClosed)
                {
                    ApplicationInfo.excaliburResetEvent.Set();
                    ApplicationInfo.excaliburResetEvent = null;
                }
            }
        }

        // stepping back to recall API call or stepping back to send response to core
        private static void StepForward(bool isContinue)
        {
            // Passing true pops the finished call and goes on to the next one; passing false, or
            // true on an empty queue, clears everything so ExcaliburApiCall sends the response.
            if (isContinue && contextList.Count > 0)
            {
                contextList.RemoveAt(0);
            }
            else
            {
                contextList.Clear();
            }
            ExcaliburApiCall();
        }

        // common exception error handling
        private static void ExceptionErrorHandling(System.Exception ex, string Error = null)
        {
            Logger.Error($"Exception Error Handling with exception {ex} and Error {Error}");
            // Before the response model exists there is nothing to mark, so the error is only
            // logged and nothing is sent.
            if (responseModel != null)
            {
                // The explicit message wins over the exception's; every caller passes one of the
                // two.
                string errorNumber = Error == null ? ex.Message : Error;

                responseModel.MessageHeader.ErrorDetails = new ErrorDetails
                {
                    ErrorNumber = errorNumber
                };

                responseModel.MessageHeader.Status = false;
                // The remaining queued calls are dropped and the response goes out now.
                StepForward(false);
            }
        }

        // Process Enable and Isinstant restore Response
        private static void ProcessInstanceResponse(object context, object response)
        {
            bool responseValue = false;
            if (response != null)
            {
                // A null reply counts as false; otherwise the text is parsed, so True and false
                // work and other text throws into ResultCallback's catch.
                responseValue = Convert.ToBoolean(response.ToString());
            }

            // Handle response for InstantRestore
            if ((string)context == "IsInstantRestoreEnabled")
            {
                // The reading is recorded and the queue always continues, whether restore is on or
                // off.
                responseModel.MessageHeader.Message[EExcaliburMessage.IsInstantRestoreEnabled.ToString()] = responseValue;
                StepForward(true);
            }
            // Set Status of response using Enable Or DisableInstantRestore 
            else
            {
                // For EnableInstantRestore and ResetInstantRestore the reply becomes the overall
                // Status, and false stops the queue and sends a failed response.
                responseModel.MessageHeader.Status = responseValue;
                StepForward(responseValue);
            }
        }

        // Process Space Quota Response
        private static void ProcessSpaceResponse(object context, object response)
        {
            string contextString = context.ToString();
            int intValue = 0;
            if (response != null)
            {
                // A null reply is recorded as 0.
                intValue = Convert.ToInt32(response);
            }

            // Check free Space if > 20GB then skip further service OS calls and send response to core
            if (contextString == ExcaliburApiContext.GetMinimumSnapshotsSpaceQuota.ToString())
            {
                // Checking how much of space is available in the disk
                const double DiskSpaceRequiredForExcalibur = 20.00;
                const double BytesInGb = 1073741824.00;
                // Only the drive letter of the system directory's root is kept, so a root of C:\
                // gives C, and DriveInfo is built from that letter.
                string systemPath = Path.GetPathRoot(Environment.SystemDirectory);

                // Getting the free space of the path where the operating system is installed
                DriveInfo driverInfo = new DriveInfo(systemPath.Substring(0, 1));

                // Rounding off the freespace available of the drive
                if (Math.Round((driverInfo.TotalFreeSpace / BytesInGb)) > DiskSpaceRequiredForExcalibur)
                {
                    // Math.Round rounds halves to even, so 20.5 GB free rounds to 20 and
                    // continues, while 21.4 rounds to 21 and takes this path: the minimum quota is
                    // stored and the rest of the queue is dropped.
                    responseModel.MessageHeader.Message[MessageMapping[contextString]] = intValue;
                    StepForward(false);
                    return;
                }
            }
            // Original Flow follows
            Logger.Info(MessageMapping[contextString]);
            Logger.Info(intValue);
            // A positive count only sets IsSnapshotAvailable, and the count itself is not stored;
            // a count of 0 is stored under SnapshotsCount, and IsSnapshotAvailable keeps its false
            // default.
            if (contextString == ExcaliburApiContext.GetSnapshotsCount.ToString() && intValue > 0)
            {
                responseModel.MessageHeader.Message[EExcaliburMessage.IsSnapshotAvailable.ToString()] = true;
            }
            else
            {
                // MessageMapping has an entry for every space context routed here, so this lookup
                // finds a key.
                responseModel.MessageHeader.Message[MessageMapping[contextString]] = intValue;
            }
            StepForward(true);
        }

        //Process Snapshot Response
        private static void ProcessSnapshotResponse(object context, object response)
        {
            if (response != null)
            {
                if ((string)context == ExcaliburApiContext.ApplySnapshot.ToString() || (string)context == ExcaliburApiContext.ApplyOSReset.ToString())
                {
                    // For the two apply calls, the raw reply text is kept in
                    // SnapshotAppliedWithError whether it signals success or not.
                    responseModel.MessageHeader.Message[EExcaliburMessage.SnapshotAppliedWithError.ToString()] = response.ToString();
                }

                // Success is a case-insensitive substring test: True or Operation successful pass,
                // and anything else becomes the ErrorNumber and stops the queue.
                if (response.ToString().ToLower().Contains("success") || response.ToString().ToLower().Contains("true"))
                {
                    StepForward(true);
                }
                else
                {
                    ExceptionErrorHandling(null, response.ToString());
                }
            }
            else
            {
                ExceptionErrorHandling(null, "Received Response is Empty");
            }
        }

        // Process ApplysnapshotResult Response
        private static void ProcessGetApplySnapshotResultResponse(object response)
        {
            if (response != null)
            {
                // The reply must be a ServiceOS ApplySnapshotResult; any other type throws on the
                // cast and is handled in ResultCallback's catch.
                var SnapshotResult = (Torritix.ServiceOS.ApplySnapshotResult)response;
                responseModel.MessageHeader.Message[EExcaliburMessage.ApplySnapshotResult.ToString()] = SnapshotResult.Result;
                // With no applied snapshot, the ID is sent as an empty string, the same as the
                // default.
                responseModel.MessageHeader.Message[EExcaliburMessage.ApplySnapshotId.ToString()] = SnapshotResult.AppliedSnapshot != null ? SnapshotResult.AppliedSnapshot.ID.ToString() : string.Empty;
                StepForward(true);
            }
            else
            {
                ExceptionErrorHandling(null, "GetApplySnapshotResult Received Response is Empty");
            }
        }

        /// <summary>
        /// Decides IsExcaliburSupported from the service version string; an unsupported or missing
        /// version stops the queue.
        /// </summary>
        private static void ProcessGetServiceVersionResponse(object response)
        {
            if (response != null)
            {
                // The Version constructor throws on text it cannot parse, and ResultCallback turns
                // that into a failed response.
                Version serviceVersion = new Version(response.ToString());
                if (serviceVersion > new Version("5.1") || serviceVersion == new Version("1.0.0"))
                {
                    responseModel.MessageHeader.Message[EExcaliburMessage.IsExcaliburSupported.ToString()] = true;
                    StepForward(true);
                }
                else
                {
                    responseModel.MessageHeader.Message[EExcaliburMessage.IsExcaliburSupported.ToString()] = false;
                    // An old version stops the queue but leaves Status true; only a null reply
                    // marks the response failed.
                    StepForward(false);
                }
            }
            else
            {
                responseModel.MessageHeader.Status = false;
                StepForward(false);
            }
        }
    }
}
