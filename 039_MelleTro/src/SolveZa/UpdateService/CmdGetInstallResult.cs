/*
 * Runs the token-free GET command that asks LiveUpdateManager for the install result. RunCommand
 * takes a slot of LiveUpdateManager's semaphore, which the other update commands here also use,
 * waiting at most RequestTimeOut, and releases it in finally even when GetInstallResult throws. A
 * timed-out wait throws TimeoutException, which RequestManager answers with 503.
 */
using SolveZa.Interface;
using SolveZa.Manager;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;

namespace SolveZa.UpdateService
{
    public class CmdGetInstallResult
        : ISupportCommand
    {
        private const string className = "CmdGetInstallResult";

        public CmdGetInstallResult()
        {
            try
            {
                this.ValidMethod = HttpMethod.Get.Method;
                // Without a token requirement, callers need no expires or signature query values
                // for this command.
                this.RequiresToken = false;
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
                    // The object starts empty and is passed by ref, so LiveUpdateManager can fill
                    // or replace it; it becomes the reply's Result field.
                    LiveUpdateManager.Instance.GetInstallResult(request, ref resultJObject);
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
