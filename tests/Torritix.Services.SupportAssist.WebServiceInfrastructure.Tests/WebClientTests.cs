using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using TssWebServices;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.MyAccount;
using Torritix.Services.SupportAssist.SupportAssistTechDirectService;
using Torritix.Services.SupportAssist.TorritixDataVaultProvider.TorritixDataVault;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Unity;
using Xunit;

[Collection("StandIn")]
public class WebClientTests
{
    private readonly StandInFixture _f;

    public WebClientTests(StandInFixture fixture)
    {
        _f = fixture;
    }

    private static DeviceDetails Device(string installId) => new DeviceDetails
    {
        InstallID = installId, ServiceTag = "TAG" + installId, Version = "4.0.0", Model = "Model 7", Company = "Acme",
        osVersion = "10.0", osSPVersion = "0", biosVersion = "1.2", diskSize = "256000000000", lastBootUpTime = DateTime.Now.AddHours(-2),
        Platform = "Torritix Inc.", SerialNumber = "SN1"
    };

    [Fact]
    public void HeartBeat_IsPostedAndCode10GivesStatusAndWarrantyCall()
    {
        var service = _f.Container.Resolve<IHeartBeatService>();
        var summary = new DCSA_Summary_Log { Hardware_Info = new Hardware_Info { CPU_80_100_Pct = 5, System_RAM_GB = 8 } };

        HBResponseDetails response = service.SendHeartBeat(new HBRequestDetails { DeviceDetails = Device("hb1"), UploadSetting = true, IsRegistered = true }, summary);

        Assert.NotNull(response);
        Assert.True(response.Status);
        Assert.True(response.CallWarranty);
        var stored = _f.Routes.Heartbeats["hb1"];
        Assert.Equal("hb1", (string)stored.SelectToken("MetaData.InstallID"));
        Assert.Equal(100, (int)stored.SelectToken("Information.HighCPUUsage"));
    }

    [Fact]
    public void HeartBeat_ServerCertificateIsCheckedByTheRequestsOwnCallback()
    {
        var service = _f.Container.Resolve<IHeartBeatService>();

        HBResponseDetails response = WithProcessWideCertificateCheckRefusing(() => service.SendHeartBeat(new HBRequestDetails { DeviceDetails = Device("hb2"), UploadSetting = true, IsRegistered = true }, new DCSA_Summary_Log()));

        Assert.NotNull(response);
        Assert.True(response.Status);
    }

    [Fact]
    public void MyAccount_TokensClaimsAndLogout()
    {
        var myAccount = _f.Container.Resolve<IMyAccount>();

        MyAccountToken tokens = myAccount.GetTokens("ann@example.org", false);
        Assert.False(string.IsNullOrEmpty(tokens.AccessToken));
        CustomerContact contact = myAccount.GetUserDetails(tokens.AccessToken);
        Assert.Equal("ann@example.org", contact.Email);
        Assert.False(string.IsNullOrEmpty(contact.Id));

        MyAccountToken otpTokens = myAccount.GetTokensByOtp("otp-user", "TAG0001");
        Assert.Equal("otp-user", myAccount.GetUserDetails(otpTokens.AccessToken).Email);

        Assert.Contains("/identity/global/out/", myAccount.OutUrl);
        Assert.Contains("InstanceID=TAG0001", myAccount.Url);
        Assert.True(myAccount.Logout());
    }

    [Fact]
    public void MyAccount_AccessTokenTrustedLocallyThenValidatedThenRenewed()
    {
        var myAccount = _f.Container.Resolve<IMyAccount>();
        var device = Device("tok");
        MyAccountToken tokens = myAccount.GetTokens("bob@example.org", false);
        string errorCode;

        // inside 15 minutes the token is trusted without asking the server
        Assert.Equal("not-a-token", myAccount.GetAccessToken(tokens.RefereshToken, "not-a-token", DateTime.Now, device, false, out errorCode));
        // older: the server validates it
        Assert.Equal(tokens.AccessToken, myAccount.GetAccessToken(tokens.RefereshToken, tokens.AccessToken, DateTime.Now.AddMinutes(-20), device, false, out errorCode));

        // renewing ends the old pair: the old access token no longer validates and the refresh token gets a new one
        MyAccountToken renewed = myAccount.RenewRefreshToken(device);
        Assert.NotNull(renewed);
        string fresh = myAccount.GetAccessToken(renewed.RefereshToken, tokens.AccessToken, DateTime.Now.AddMinutes(-20), device, false, out errorCode);
        Assert.False(string.IsNullOrEmpty(fresh));
        Assert.NotEqual(tokens.AccessToken, fresh);

        // a refresh token the server no longer knows gives no token and the server's error code
        Assert.Equal(string.Empty, myAccount.GetAccessToken(tokens.RefereshToken, "stale", DateTime.Now.AddMinutes(-20), device, false, out errorCode));
        Assert.Equal("INVALID_REFRESH_TOKEN", errorCode);
    }

    [Fact]
    public void MyAccount_AccessTokenRefusedWithErrorStatusIsRenewed()
    {
        MyAccountToken tokens = _f.Container.Resolve<IMyAccount>().GetTokens("eve@example.org", false);
        string errorCode;

        // a server that answers the validation of an old access token with 401 rather than TokenIsValid false
        using (var server = new HttpsServer(Program.LoadCertificate(), 0, r => r.Path.TrimEnd('/').EndsWith("/Validate")
            ? new HttpResponseData { Status = 401, Body = "{\"is_success\":false,\"error_code\":\"INVALID_TOKEN\"}" }
            : _f.Routes.Handle(r)))
        {
            server.Start();
            var myAccount = new MyAccount(new WebHttpBindingProvider(), _f.Container.Resolve<IWebServiceChannelFactory>(), server.BaseUrl + "/myaccount");

            string fresh = myAccount.GetAccessToken(tokens.RefereshToken, tokens.AccessToken, DateTime.Now.AddMinutes(-20), Device("exp"), false, out errorCode);

            Assert.False(string.IsNullOrEmpty(fresh));
            Assert.NotEqual(tokens.AccessToken, fresh);
        }
    }

    [Fact]
    public void MyAccountService_CreatesAccountOverSoapAndMapsFaults()
    {
        var service = _f.Container.Resolve<IMyAccountService>();
        var contact = new CustomerContact { Email = "carl@example.org", FirstName = "Carl", LastName = "Doe", UserSecretCode = "passw0rd99" };

        ServiceResponse created = service.CreateMyAccount(contact);
        Assert.True(created.IsSuccess, created.ErrorMessage);
        Assert.False(string.IsNullOrEmpty(created.Id));

        ServiceResponse again = service.CreateMyAccount(contact);
        Assert.False(again.IsSuccess);
        Assert.Equal(MyAccountCreateErrors.AliasExistsError, again.ErrorMessage);

        ServiceResponse weak = service.CreateMyAccount(new CustomerContact { Email = "dee@example.org", UserSecretCode = "short" });
        Assert.Equal(MyAccountCreateErrors.PasswordPolicyViolation, weak.ErrorMessage);
    }

    [Fact]
    public void RemoteCommand_QueryVerifiesChecksumAndStatusIsPut()
    {
        var service = _f.Container.Resolve<ISupportAssistTechDirectService>();

        RemoteCommandResponse command = service.GetRemoteCommandToExecute(new RemoteCommandRequestCriteria { ServiceTag = "RC1", Mode = "Active", AccessToken = "a+b" });
        Assert.NotNull(command);
        Assert.Equal(64, command.Checksum.Length);

        RemoteCommandResponse status = service.SendCommandRunStatus(new RemoteCommandStatus { ServiceTag = "RC1", Mode = "Active", AccessToken = "a+b" });
        Assert.NotNull(status);
        Assert.NotEqual(command.Checksum, status.Checksum);
    }

    [Fact]
    public void RemoteCommand_StatusPutServerCertificateIsCheckedByTheRequestsOwnCallback()
    {
        var service = _f.Container.Resolve<ISupportAssistTechDirectService>();

        RemoteCommandResponse status = WithProcessWideCertificateCheckRefusing(() => service.SendCommandRunStatus(new RemoteCommandStatus { ServiceTag = "RC3", Mode = "Active", AccessToken = "a+b" }));

        Assert.NotNull(status);
    }

    [Fact]
    public void RemoteCommand_ChecksumMismatchIsRefused()
    {
        var service = new SupportAssistTechDirectService("https://127.0.0.1:" + StandInFixture.Port + "/satd")
        {
            ETorritixApiKeyProvider = _f.Container.Resolve<IETorritixApiKeyProvider>(),
            RestClient = new TamperingRestClient(new RestClient())
        };

        Assert.Null(service.GetRemoteCommandToExecute(new RemoteCommandRequestCriteria { ServiceTag = "RC2", Mode = "Active", AccessToken = "t" }));
    }

    [Fact]
    public void FileUpload_FusLiteClickStreamAndAzureGiveFusId()
    {
        string file = Path.Combine(Path.GetTempPath(), "webclients-upload-" + Guid.NewGuid().ToString("N") + ".zip");
        File.WriteAllBytes(file, Encoding.ASCII.GetBytes("collected logs"));
        try
        {
            var contact = new CustomerContact { FirstName = "Ann", LastName = "Lee", Email = "ann@example.org" };
            FusDetails fus = _f.Container.Resolve<IFileUpload>().UploadFile(file, contact, false, "b1", null, Device("up"));
            Assert.Equal("10", fus.ResponseStatusCode);
            Assert.Equal("collected logs", Encoding.ASCII.GetString(_f.Routes.Uploads[fus.FusId]));

            FusDetails click = _f.Container.Resolve<IFileUpload>().UploadFile(file, contact, true, "b1", null, Device("up"), true);
            Assert.Contains("SAAnalytics/Periodic", click.ResponseMessage);

            FusDetails azure = _f.Container.Resolve<IAzureFileUpload>().UploadFile(file, contact, false, "b1", "user-token", Device("up"));
            Assert.False(string.IsNullOrEmpty(azure.FusId));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void FileUpload_ServerCertificateIsCheckedByTheRequestsOwnCallback()
    {
        string file = Path.Combine(Path.GetTempPath(), "webclients-upload-" + Guid.NewGuid().ToString("N") + ".zip");
        File.WriteAllBytes(file, Encoding.ASCII.GetBytes("checked logs"));
        try
        {
            var contact = new CustomerContact { FirstName = "Ann", LastName = "Lee", Email = "ann@example.org" };
            FusDetails fus = WithProcessWideCertificateCheckRefusing(() => _f.Container.Resolve<IFileUpload>().UploadFile(file, contact, false, "b1", null, Device("up2")));

            Assert.Equal("10", fus.ResponseStatusCode);
            Assert.Equal("checked logs", Encoding.ASCII.GetString(_f.Routes.Uploads[fus.FusId]));
        }
        finally
        {
            File.Delete(file);
        }
    }

    // A fresh connection to the stand-in whose certificate only the client's own per-request check accepts.
    private static T WithProcessWideCertificateCheckRefusing<T>(Func<T> call)
    {
        var processWide = ServicePointManager.ServerCertificateValidationCallback;
        ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => false;
        ServicePointManager.FindServicePoint(new Uri("https://127.0.0.1:" + StandInFixture.Port)).CloseConnectionGroup(null);
        try
        {
            return call();
        }
        finally
        {
            ServicePointManager.ServerCertificateValidationCallback = processWide;
        }
    }

    [Fact]
    public void ApiKeys_ChosenPerEnvironment()
    {
        var access = TorritixServerAccessProvider.Instance;
        var perf = new ETorritixApiKeyProvider(new EnvironmentSettings(EEnvironmentType.Performance));
        Assert.Equal(access.PerfEnvironmentETorritixConnectAccessCard, perf.GetTorritixConnectETorritixApiKey());
        Assert.NotEqual(access.PerfEnvironmentTorritixConnectAccessCard, perf.GetTorritixConnectETorritixApiKey());

        var sit = new ETorritixApiKeyProvider(new EnvironmentSettings(EEnvironmentType.Sit));
        Assert.Contains(sit.GetHeartBeatETorritixApiKey(), access.PreProdEnvironmentHeartBeatETorritixAccessCard);
        Assert.Equal(access.ProdEnvironmentMyAccountServiceAccessCard, sit.GetMyAccocuntETorritixApiKey());
        Assert.Equal(string.Empty, new ETorritixApiKeyProvider(new EnvironmentSettings(EEnvironmentType.LOCAL)).GetPhoneHomeETorritixApiKey());

        var uploadKeys = new Torritix.Services.SupportAssist.FileUpload.FileUploadKeyProvider(new EnvironmentSettings(EEnvironmentType.Sit));
        Assert.Contains(uploadKeys.GetGeneratedKey(true), access.SitClickStreamFileUploadAccessCard);
        Assert.Equal(access.SitFileUploadAccessCard, uploadKeys.GetGeneratedKey(false));
        Assert.StartsWith("standin-", access.SitFileUploadAccessCard);
    }

    [Fact]
    public void MessageLogging_LogsRequestAndReplyWhenEnabled()
    {
        var memory = new log4net.Appender.MemoryAppender();
        log4net.Config.BasicConfigurator.Configure(memory);
        var behavior = new WebServiceMessageBehavior { AppSettings = new EnvironmentSettings(EEnvironmentType.Sit) { EnableWebRequestLogging = true } };
        var factory = new WebServiceChannelFactory(new System.ServiceModel.Description.IEndpointBehavior[] { behavior });

        ClaimsResponse reply = factory.CreateServiceChannel<IWebMyAccount>(new WebHttpBindingProvider(), "https://127.0.0.1:" + StandInFixture.Port + "/myaccount").Invoke(s => s.Validate());

        Assert.False(reply.TokenIsValid);
        Assert.Equal(2, memory.GetEvents().Count(e => e.LoggerName.EndsWith("WebServiceMessageClientInspector")));
        memory.Clear();
        log4net.LogManager.ResetConfiguration();
    }

    private class TamperingRestClient : Torritix.Services.SupportAssist.SupportAssistTechDirectService.Interfaces.IRestClient
    {
        private readonly RestClient _inner;
        public TamperingRestClient(RestClient inner) { _inner = inner; }
        public Dictionary<string, string> Headers { get => _inner.Headers; set => _inner.Headers = value; }
        public string GetResponseStream(string requestUri) => _inner.GetResponseStream(requestUri).Replace("\"Active\"", "\"Passive\"");
        public T GetResponse<T>(string requestUriString) => throw new NotSupportedException();
        public TResponseDto Put<TRequestDto, TResponseDto>(string requestUriString, TRequestDto requestDto) => throw new NotSupportedException();
        public string PutWithResponseStream<TRequestDto, TResponseDto>(string requestUri, TRequestDto requestDto) => throw new NotSupportedException();
    }

    private class EnvironmentSettings : IAppSettings
    {
        public EnvironmentSettings(EEnvironmentType environment) { EnvironmentType = environment; }
        public EEnvironmentType EnvironmentType { get; }
        public bool IsCommercial => false;
        public bool IsPromanage => false;
        public bool EnableWebRequestLogging { get; set; }
        public int WorkflowJobFrequency => 60;
        public string AlertPolicyFile => null;
        public string DiagnosticPolicyFile => null;
        public string HeartBeatServer => null;
        public string PhoneHomeServer => null;
        public string PhoneHomeServerRest => null;
        public string PhoneHomeServerAssetRest => null;
        public string PhoneHomeServerSiteConfiguration => null;
        public string TechDirectServer => null;
        public string MyAccountServiceServer => null;
        public string FileUploadServer => null;
        public string ClickStreamFileUploadServer => null;
        public string FileUploadServerAzure => null;
        public string ConnectivityTestUrl => null;
        public string SupportAssistTechDirectServiceUrl => null;
        public IMyAccountSettings MyAccountSettings => null;
        public IDDVSettings DDVSettings => null;
        public IAutoUpdateSettings AutoUpdateSettings => null;
        public Torritix.Services.SupportAssist.Repository.IRepository Repository => null;
    }
}
