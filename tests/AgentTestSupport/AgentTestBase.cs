using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net.Appender;
using log4net.Config;
using Microsoft.Win32;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.BaseUnityConfiguration;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DataAccessLayer;
using Torritix.Services.SupportAssist.FactoryHelper;
using Torritix.Services.SupportAssist.Persistence.Helpers;
using Torritix.Services.SupportAssist.SupportAssistAgent;
using Unity;
using Xunit;

/// <summary>
/// Set-up shared by the agent start tests: a private machine registry, the agent's log in memory, the agent started
/// as mono-service starts it.
/// </summary>
public abstract class AgentTestBase : IDisposable
{
    protected const string Completed = "Thread Activities  for service Initialization Completed";
    protected readonly MemoryAppender _log = new MemoryAppender();

    static AgentTestBase()
    {
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "reg-agent-tests-" + Guid.NewGuid().ToString("N")));
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("Temp")))
        {
            Environment.SetEnvironmentVariable("Temp", Path.GetTempPath());
        }
    }

    protected AgentTestBase()
    {
        log4net.LogManager.ResetConfiguration();
        BasicConfigurator.Configure(_log);
        Registry.LocalMachine.DeleteSubKeyTree(FactoryConstant.RegistrySAAKey, false);
        // Each service process starts with the flag unset.
        Torritix.Services.SupportAssist.UtilityFiles.ApplicationConstant.IsFullPackageInstalled = false;
    }

    public virtual void Dispose()
    {
        Registry.LocalMachine.DeleteSubKeyTree(FactoryConstant.RegistrySAAKey, false);
    }

    protected static void SetAgentValue(string name, string value)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(FactoryConstant.RegistrySAAKey))
        {
            key.SetValue(name, value);
        }
    }

    protected static string GetAgentValue(string name)
    {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(FactoryConstant.RegistrySAAKey))
        {
            return key?.GetValue(name) as string;
        }
    }

    protected string Log()
    {
        return string.Join("\n", _log.GetEvents().Select(e => e.RenderedMessage));
    }

    protected SupportAssistAgent StartAgent()
    {
        var agent = new SupportAssistAgent();
        agent.StartDebugMode();
        for (int i = 0; i < 600 && !Log().Contains(Completed); i++)
        {
            Thread.Sleep(50);
        }
        Assert.Contains(Completed, Log());
        return agent;
    }

    protected static object BootStrapperOf(SupportAssistAgent agent)
    {
        return typeof(SupportAssistAgent).GetField("_bootStrapper", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(agent);
    }
}
