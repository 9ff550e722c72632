using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SystemDetailsProvider;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Torritix.Services.SupportAssist.WorkflowEngine;
using Torritix.Services.SupportAssist.WorkflowEngine.Handler;
using Unity;

namespace Torritix.Services.SupportAssist.SupportAssistHandlers
{
    /// <summary>
    /// MessageID "MyAccount": each Command is the IMyAccount member of that name, run through the agent's MyAccount
    /// client. Inputs come under Message["MyAccount"] (SessionHash, IsOldMyAccount, Otp), as the UI clients send a payload
    /// under its MessageID; the tokens are kept in the app-state store (IDataAccess.SaveTokens), and the reply carries its
    /// result under Message["MyAccount"].
    /// </summary>
    public class MyAccountHandler : IRequestHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(MyAccountHandler));

        // Tokens from an OTP sign-in renew through their own route.
        private bool _isFromOtp;

        [Dependency]
        public IWorkflowEngineManager WorkflowEngineManager { get; set; }

        [Dependency]
        public IMyAccount MyAccount { get; set; }

        [Dependency]
        public IDataAccess DataAccess { get; set; }

        [Dependency]
        public IDeviceDetailsProvider DeviceDetailsProvider { get; set; }

        public void GetTokens(BaseModel message)
        {
            Run(message, () => Save(MyAccount.GetTokens((string)Input(message)["SessionHash"], (bool?)Input(message)["IsOldMyAccount"] ?? false), false));
        }

        public void GetTokensByOtp(BaseModel message)
        {
            Run(message, () => Save(MyAccount.GetTokensByOtp((string)Input(message)["Otp"], Device().ServiceTag), true));
        }

        public void RenewRefreshToken(BaseModel message)
        {
            Run(message, () => Save(MyAccount.RenewRefreshToken(Device()), _isFromOtp));
        }

        /// <summary>
        /// The stored access token checked (and renewed when stale) by the client; a failure replies the server's error code.
        /// </summary>
        public void GetAccessToken(BaseModel message)
        {
            Run(message, () =>
            {
                AccessToken();
                return true;
            });
        }

        public void GetUserDetails(BaseModel message)
        {
            Run(message, () => MyAccount.GetUserDetails(AccessToken()));
        }

        public void Url(BaseModel message)
        {
            Run(message, () => MyAccount.Url);
        }

        public void OutUrl(BaseModel message)
        {
            Run(message, () => MyAccount.OutUrl);
        }

        public void Logout(BaseModel message)
        {
            Run(message, () =>
            {
                DataAccess.SaveTokens(null);
                return MyAccount.Logout();
            });
        }

        private static JObject Input(BaseModel message)
        {
            return JObject.FromObject(message.MessageHeader.Message["MyAccount"]);
        }

        private DeviceDetails Device()
        {
            return DataAccess.GetDeviceDetails() ?? DeviceDetailsProvider.GetDeviceDetails();
        }

        private object Save(MyAccountToken tokens, bool isFromOtp)
        {
            if (tokens == null || string.IsNullOrEmpty(tokens.AccessToken))
            {
                return false;
            }
            tokens.ModifiedTime = tokens.RefreshTokenModifiedTime = DateTime.Now;
            DataAccess.SaveTokens(tokens);
            _isFromOtp = isFromOtp;
            return true;
        }

        private string AccessToken()
        {
            MyAccountToken stored = DataAccess.GetTokens();
            if (stored == null)
            {
                throw new InvalidOperationException("not signed in");
            }
            string errorCode;
            string accessToken = MyAccount.GetAccessToken(stored.RefereshToken, stored.AccessToken, stored.ModifiedTime, Device(), _isFromOtp, out errorCode);
            if (accessToken != string.Empty && accessToken != stored.AccessToken)
            {
                stored.AccessToken = accessToken;
                stored.ModifiedTime = DateTime.Now;
                DataAccess.SaveTokens(stored);
            }
            if (accessToken == string.Empty)
            {
                throw new InvalidOperationException(errorCode);
            }
            return accessToken;
        }

        private void Run(BaseModel message, Func<object> job)
        {
            if (message.MetaData.AckRequired)
            {
                WorkflowEngineManager.SendAcknowledgementAsync(message);
            }
            bool status = true;
            object result;
            try
            {
                result = job();
                status = !(result is bool) || (bool)result;
            }
            catch (Exception ex)
            {
                Logger.Error("MyAccount " + message.MessageHeader.Command + " failed: " + ex.Message);
                status = false;
                result = "ERROR: " + ex.Message;
            }
            WorkflowEngineManager.SendResponse(new BaseModel
            {
                MetaData = new MetaData
                {
                    Source = message.MetaData.Target,
                    Target = message.MetaData.Source,
                    MessageType = MessageType.Response,
                    Version = message.MetaData.Version,
                    SequenceNumber = message.MetaData.SequenceNumber,
                    SessionSignature = message.MetaData.SessionSignature
                },
                MessageHeader = new MessageHeader
                {
                    MessageID = message.MessageHeader.MessageID,
                    Command = message.MessageHeader.Command,
                    Status = status,
                    Message = new Dictionary<string, object> { { "MyAccount", result } }
                }
            });
        }
    }
}
