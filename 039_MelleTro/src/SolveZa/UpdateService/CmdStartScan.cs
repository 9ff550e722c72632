/*
 * Starts a scan through LiveUpdateManager for POST requests that pass the signed-token check.
 * RunCommand shares LiveUpdateManager's semaphore with the other update commands, waiting at most
 * RequestTimeOut for a slot and releasing it in finally so a failing StartScan does not keep it.
 * On timeout it throws TimeoutException, which RequestManager answers with 503.
 */
using SolveZa.Interface;
using SolveZa.Manager;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;

namespace SolveZa.UpdateService
{
    public class CmdStartScan
        : ISupportCommand
    {
        private const string className = "CmdStartScan";

        public CmdStartScan()
        {
            try
            {
                this.ValidMethod = HttpMethod.Post.Method;
                // The token check runs in ProcessRequest before RunCommand, using the expires and
                // signature query values.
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
                    resultJObject = new JObject();
                    // The ref object starts empty; LiveUpdateManager fills it, and it becomes the
                    // reply's Result field.
                    LiveUpdateManager.Instance.StartScan(request, ref resultJObject);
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
