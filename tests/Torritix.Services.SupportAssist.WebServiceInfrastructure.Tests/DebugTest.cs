using Xunit; using Xunit.Abstractions; using Unity;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
using Torritix.Services.SupportAssist.MyAccount.MyAccountServiceProxy;
[Collection("StandIn")]
public class DebugTest
{
    private readonly StandInFixture _f; private readonly ITestOutputHelper _o;
    public DebugTest(StandInFixture f, ITestOutputHelper o) { _f = f; _o = o; }
    [Fact]
    public void Dbg()
    {
        var fac = _f.Container.Resolve<IWebServiceChannelFactory>();
        var ch = fac.CreateServiceChannel<AccountService_SOAP11HTTPS_client_Interface>(new SecureBasicHttpBindingProvider(), "https://127.0.0.1:44361/x");
        for (int i = 0; i < 2; i++)
        try { var r = ch.Invoke(s => s.CreateAccount(new CreateAccountRequest(new AccountDetails { UserName = "z@x", Password = "abcdefgh1" }))); _o.WriteLine("ok " + r.CreateAccountResult.ID); }
        catch (System.Exception e) { _o.WriteLine(e.GetType() + " " + e.Message + " " + (e as System.ServiceModel.FaultException)?.CreateMessageFault().HasDetail); }
    }
}
