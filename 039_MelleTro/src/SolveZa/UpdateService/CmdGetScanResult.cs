/*
 * Runs the token-free GET command that reads the scan result from LiveUpdateManager. The call
 * holds a slot of the semaphore shared with the other update commands, taken with a RequestTimeOut
 * limit and released in finally if GetScanResult throws. If the wait expires, a TimeoutException
 * reaches RequestManager.ProcessRequest, which sends 503.
 */
using SolveZa.Interface;
using SolveZa.Manager;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;

namespace SolveZa.UpdateService
{
    public class CmdGetScanResult
        : ISupportCommand
    {
        private const string className = "CmdGetScanResult";

        public CmdGetScanResult()
        {
            try
            {
                // "GET" is compared case-insensitively with the request verb in ProcessRequest; a
                // POST gets 405.
                this.ValidMethod = HttpMethod.Get.Method;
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
                    // Starts empty and is passed by ref; whatever LiveUpdateManager leaves in it
                    // becomes the Result field.
                    resultJObject = new JObject();
                    LiveUpdateManager.Instance.GetScanResult(request, ref resultJObject);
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
