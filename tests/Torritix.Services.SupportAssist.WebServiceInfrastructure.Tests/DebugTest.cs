using System.Configuration;
using Xunit;
using Xunit.Abstractions;
using Unity;
using Torritix.Services.SupportAssist.WebServiceInfrastructure;
[Collection("StandIn")]
public class DebugTest
{
    private readonly StandInFixture _f; private readonly ITestOutputHelper _o;
    public DebugTest(StandInFixture f, ITestOutputHelper o) { _f = f; _o = o; }
    [Fact]
    public void Dbg()
    {
        _o.WriteLine("TD=" + ConfigurationManager.AppSettings["TrustedDomains"] + " url=" + ConfigurationManager.AppSettings["MyAccountUrl"]);
        _o.WriteLine("V1=" + Torritix.Services.SupportAssist.SecurityUtility.SecurityHelper.ValidateDomain("https://127.0.0.1:44361/myaccount"));
        var m = _f.Container.Resolve<IMyAccountService>();
        var sa = _f.Container.Resolve<ISupportAssistTechDirectService>();
        _o.WriteLine("U=" + sa.GetType().GetField("_supportAssistTechDirectServiceBaseUrl", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(sa));
        _o.WriteLine("U2=" + m.GetType().GetField("_url", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(m));
        _o.WriteLine("TD2=" + ConfigurationManager.AppSettings["TrustedDomains"]);
        _o.WriteLine("V2=" + Torritix.Services.SupportAssist.SecurityUtility.SecurityHelper.ValidateDomain("https://127.0.0.1:44361/myaccount"));
    }
}
