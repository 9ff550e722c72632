using SolveZa.Interface;
using SolveZa.Manager;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;

namespace SolveZa.DiagnosisService
{
    /// <summary>
    /// Runs one diagnosis action (GetScenarios, StartTest, StopTest, GetTestResult). POST with a
    /// verified token. Waits for the DiagnosisManager semaphore; past RequestTimeOut it throws
    /// TimeoutException, which becomes a 503.
    /// </summary>
    public class CmdInspect
        : ISupportCommand
    {
        private const string className = "CmdInspect";

        public CmdInspect()
        {
            try
            {
                this.ValidMethod = HttpMethod.Post.Method;
                this.RequiresToken = true;
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        public string ValidMethod
        {
            get;
        }

        public bool RequiresToken { get; }

        public void RunCommand(HttpListenerRequest request, out JObject resultJObject)
        {
            if (DiagnosisManager.Instance.semaphoreDiagnosisServiceRequest.Wait(DiagnosisManager.Instance.RequestTimeOut))
            {
                try
                {
                    resultJObject = new JObject();
                    DiagnosisManager.Instance.HandleCommand(request, ref resultJObject);
                }
                finally
                {
                    DiagnosisManager.Instance.semaphoreDiagnosisServiceRequest.Release();
                }
            }
            else
            {
                throw new TimeoutException(string.Format("{0} TotalSeconds", DiagnosisManager.Instance.RequestTimeOut.TotalSeconds));
            }
        }
    }
}
