/*
 * Starts an install through LiveUpdateManager for POST requests that carry a valid signed token.
 * RequestManager checks the verb and the expires and signature values before RunCommand runs.
 * RunCommand then waits up to RequestTimeOut for the shared update semaphore, calls StartInstall
 * and releases the slot in finally. A timed-out wait throws TimeoutException, answered with 503.
 */
using SolveZa.Interface;
using SolveZa.Manager;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;

namespace SolveZa.UpdateService
{
    public class CmdStartInstall
        : ISupportCommand
    {
        private const string className = "CmdStartInstall";

        public CmdStartInstall()
        {
            try
            {
                this.ValidMethod = HttpMethod.Post.Method;
                // Requests without a valid expires and signature pair get a 200 reply whose
                // Message is SIGNATUREEXPIRED or SIGNATUREINVALID, and StartInstall is never
                // reached.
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
            if (LiveUpdateManager.Instance.semaphoreUpdateServiceRequest.Wait(LiveUpdateManager.Instance.RequestTimeOut))
            {
                try
                {
                    // Assigned before the call so the out parameter is set, then filled through
                    // ref by LiveUpdateManager.
                    resultJObject = new JObject();
                    LiveUpdateManager.Instance.StartInstall(request, ref resultJObject);
                }
                finally
                {
                    LiveUpdateManager.Instance.semaphoreUpdateServiceRequest.Release();
                }
            }
            else
            {
                throw new TimeoutException(string.Format("{0} TotalSeconds", LiveUpdateManager.Instance.RequestTimeOut.TotalSeconds));
            }
        }
    }
}
