/*
 * Asks LiveUpdateManager to start a reboot for GET requests that still need a valid signed token.
 * RunCommand waits at most RequestTimeOut for the update semaphore shared with the scan and
 * install commands, calls StartReboot and releases the slot in finally, even on an exception. A
 * wait that runs out throws TimeoutException, which ProcessRequest turns into 503.
 */
using SolveZa.Interface;
using SolveZa.Manager;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;

namespace SolveZa.UpdateService
{
    public class CmdStartReboot
        : ISupportCommand
    {
        private const string className = "CmdStartReboot";

        public CmdStartReboot()
        {
            try
            {
                // Unlike the other token-protected commands here, this one takes GET; a POST
                // answers 405 before any token check.
                this.ValidMethod = HttpMethod.Get.Method;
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
                    // The ref object filled here becomes the Result of a 200 SUCCESS reply; an
                    // exception instead reaches ProcessRequest's catches.
                    LiveUpdateManager.Instance.StartReboot(request, ref resultJObject);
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
