/*
 * Serves local HTTP requests by checking the caller, routing the path to a registered service and
 * command, and writing a JSON reply with CORS headers. ProcessRequest first runs PreCheckContext
 * (allowlisted Origin, loopback peer, signed peer process). It then splits the path into source,
 * service and command, checks machine availability and, for commands that need it, the signed
 * token, before running the command. Each outcome that reaches a reply ends in a HandleResponse
 * call, which sets the status and, only for 200, adds CORS headers and a body. The
 * CreateResponseOutputStream overloads turn service, signature or request codes into a
 * Status/Message/Result JSON object for that body.
 */
using SolveZa.Common;
using SolveZa.Helper;
using SolveZa.Interface;
using SolveZa.MachineStatus;
using SolveZa.UpdateService;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using SolveZa.DiagnosisService;

namespace SolveZa.Manager
{
    /// <summary>
    /// 要求管理員 - [單例模式]
    /// </summary>
    public class RequestManager
    {
        /// <summary>
        /// 類別名稱
        /// </summary>
        private const string className = "RequestManager";
        /// <summary>
        /// Lazy with no factory builds the instance through the parameterless constructor on the
        /// first read of Instance; its default thread-safety mode runs that constructor once even
        /// when first reads race.
        /// </summary>
        private static Lazy<RequestManager> lazyInstance = new Lazy<RequestManager>();
        /// <summary>
        /// 取得實體
        /// </summary>
        public static RequestManager Instance
        {
            get
            {
                return lazyInstance.Value;
            }
        }
        /// <summary>
        /// 功能列表
        /// </summary>
        private Dictionary<string, ISupportService> services = new Dictionary<string, ISupportService>();
        /// <summary>
        /// 白名單網域
        /// </summary>
        private List<string> allowedOrigins = new List<string>
        {
            "https://www.vendor.example",
            "https://gaming.vendor.example",
            "https://www.vendor-cn.example",
            "https://gaming.vendor-cn.example",
            "https://gamingportal.vendor.example",
            "https://stage-portal.vendor.example",
            "https://dev-portal.vendor.example",
            "https://dev-gamingportal.vendor.example",
            "https://stage-gamingportal.vendor.example",
            "https://shop.vendor.example",
            "https://gaming-shop.vendor.example",
            "https://stage-hub.vendor.example",
            "https://dev-hub.vendor.example",
            "https://viewer.vendor.example",
            "https://stage-gaming.vendor.example",
            "https://dev-gaming.vendor.example",
            "https://gamingstore.vendor.example"
        };

        /// <summary>
        /// 建構子
        /// </summary>
        public RequestManager()
        {
            try
            {
                // The service map is filled once here and only read afterwards, by ProcessRequest.
                RegisterService();
            }
            catch (Exception ex)
            {
                // Dictionary.Add throws on a duplicate key; the exception is logged, names after
                // the failing one stay unregistered, and requests for them get 400.
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// 註冊功能列表
        /// </summary>
        private void RegisterService()
        {
            // Keys are matched case-sensitively against the second path segment, so
            // "/src/Update/cmd" selects the Update service but "/src/update/cmd" gets 400.
            services.Add("MachineStatus", SvcMachineStatus.Instance);
            services.Add("Update", SvcUpdate.Instance);
            services.Add("Diagnosis", SvcDiagnosis.Instance);
        }

        /// <summary>
        /// 處理要求
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public void ProcessRequest(HttpListenerContext context)
        {
            // The outer catch only logs; a failure that escapes to it gets no further reply
            // attempt.
            try
            {
                HttpListenerRequest request = context.Request;

                // 預先檢查連線
                if (!PreCheckContext(context))
                {
                    // A failed pre-check answers 403 with no body and no CORS headers, before the
                    // method or path is logged.
                    HandleResponse(context, HttpStatusCode.Forbidden, null);
                    return;
                }

                // 本機應用程式處理要求
                try
                {
                    LogManager.WriteLine(className, string.Format("Request [{0}][{1}]", request.HttpMethod, request.Url));

                    // The verb strings are compared case-sensitively against upper-case names; any
                    // other verb, such as PUT, falls through to 403 below.
                    if (request.HttpMethod == "GET" || request.HttpMethod == "POST")
                    {
                        // RemoveEmptyEntries drops empty segments from leading, trailing or
                        // doubled slashes, so "/a//b/c/" still yields "a", "b", "c".
                        string[] sUrlParts = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                        // Exactly three segments are required; "/a/b" or "/a/b/c/d" answer 400.
                        // The query string is not part of AbsolutePath, so it never changes the
                        // count.
                        if (sUrlParts.Length == 3)
                        {
                            string sSrc = sUrlParts[0];
                            string serviceName = sUrlParts[1];
                            string commandName = sUrlParts[2];

                            // Both values are null when absent; they are only used by
                            // TokenVerified for commands whose RequiresToken is true.
                            string expires = request.QueryString?.Get("expires");
                            string signature = request.QueryString?.Get("signature");

                            SupportedSrc supportedSrc;
                            // TryParse also accepts numeric strings, so "7" parses even when no
                            // member has value 7; IsDefined rejects such values, giving 400. The
                            // parse is case-sensitive.
                            if (Enum.TryParse(sSrc, out supportedSrc) && Enum.IsDefined(typeof(SupportedSrc), supportedSrc))
                            {
                                ISupportService service;
                                if (services.TryGetValue(serviceName, out service))
                                {
                                    ServiceErrorCode serviceErrorCode;
                                    // Availability is checked after the service is found but
                                    // before the command name is looked up, so an unavailable
                                    // machine answers 200 with a FAIL body even for an unknown
                                    // command.
                                    if (!IsServiceAvailable(out serviceErrorCode))
                                    {
                                        // The HTTP status stays 200; the reason is only in the
                                        // JSON Message, for example NOTSUPPORTSMODE.
                                        HandleResponse(context, HttpStatusCode.OK, CreateResponseOutputStream(serviceErrorCode));
                                        return;
                                    }

                                    ISupportCommand cmd = null;
                                    // A null command means the service does not know this name,
                                    // answered below with 400.
                                    cmd = service.GetCommand(commandName);

                                    if (cmd != null)
                                    {
                                        // Compared case-insensitively, so a command built with
                                        // "GET" matches "get"; a mismatch answers 405 with no CORS
                                        // headers.
                                        if (cmd.ValidMethod.Equals(request.HttpMethod, StringComparison.OrdinalIgnoreCase))
                                        {
                                            SignatureErrorCode signatureErrorCode;
                                            // The Origin header is not null here because
                                            // PreCheckContext only passes allowlisted, non-blank
                                            // origins; dev- and stage- origins pass true as the
                                            // first argument to TokenVerified. A failed check
                                            // answers 200 with SIGNATUREEXPIRED or
                                            // SIGNATUREINVALID as the Message.
                                            if (cmd.RequiresToken && !service.TokenVerified(IsOriginDev(context.Request.Headers.Get("Origin")), signature, expires, commandName, out signatureErrorCode))
                                            {
                                                HandleResponse(context, HttpStatusCode.OK, CreateResponseOutputStream(signatureErrorCode));
                                                return;
                                            }

                                            JObject tempResultJObject;
                                            // RunCommand may throw; the catches below turn
                                            // TimeoutException into 503, ArgumentException into
                                            // 400 and anything else into 500.
                                            cmd.RunCommand(request, out tempResultJObject);

                                            // The command's out object becomes the Result field,
                                            // with Status and Message both "SUCCESS".
                                            HandleResponse(context, HttpStatusCode.OK, CreateResponseOutputStream(RequestErrorCode.SUCCESS, tempResultJObject));
                                        }
                                        else
                                        {
                                            HandleResponse(context, HttpStatusCode.MethodNotAllowed, null);
                                        }
                                    }
                                    else
                                    {
                                        HandleResponse(context, HttpStatusCode.BadRequest, null);
                                    }
                                }
                                else
                                {
                                    HandleResponse(context, HttpStatusCode.BadRequest, null);
                                }
                            }
                            else
                            {
                                HandleResponse(context, HttpStatusCode.BadRequest, null);
                            }
                        }
                        else
                        {
                            HandleResponse(context, HttpStatusCode.BadRequest, null);
                        }
                    }
                    else if (request.HttpMethod == "OPTIONS")
                    {
                        // A preflight gets 200 with the CORS headers and an empty body, but only
                        // after the same pre-check as GET and POST.
                        HandleResponse(context, HttpStatusCode.OK, null);
                    }
                    else
                    {
                        HandleResponse(context, HttpStatusCode.Forbidden, null);
                    }
                }
                catch (TimeoutException ex)
                {
                    LogManager.WriteLine(className, "[" + ex.GetType().Name + "] " + ex.Message, null);
                    // The update commands throw this when their semaphore wait exceeds
                    // RequestTimeOut.
                    HandleResponse(context, HttpStatusCode.ServiceUnavailable, null);
                }
                catch (ArgumentException ex)
                {
                    LogManager.WriteLine(className, "[" + ex.GetType().Name + "] " + ex.Message, null);
                    // Subclasses such as ArgumentNullException land here too, giving 400.
                    HandleResponse(context, HttpStatusCode.BadRequest, null);
                }
                catch (Exception ex)
                {
                    // This also catches AggregateException from the blocking Result in
                    // IsServiceAvailable and InvalidOperationException from an unmapped error
                    // code.
                    LogManager.WriteLine(className, ex.Message, ex.StackTrace);
                    HandleResponse(context, HttpStatusCode.InternalServerError, null);
                }

                // The early returns above skip this line, so those requests log no completion
                // entry.
                LogManager.WriteLine(className, "ProcessRequest completed");
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// 服務是否可用
        /// </summary>
        /// <param name="serviceErrorCode"></param>
        /// <returns></returns>
        private bool IsServiceAvailable(out ServiceErrorCode serviceErrorCode)
        {
            // GetCurrentVersion runs before the version properties below are read; its return
            // value is not used.
            ServiceVersionManager.Instance.GetCurrentVersion();

            // The checks run in this order and the first failure sets the code, so a machine in S
            // mode reports NotSupport_Smode even if its major version is also 0.
            if (SysInfoHelper.IsWindowsInSMode())
            {
                serviceErrorCode = ServiceErrorCode.NotSupport_Smode;
            }
            else if (ServiceVersionManager.Instance.MajorVersion == 0)
            {
                serviceErrorCode = ServiceErrorCode.ServiceNotAvailable;
            }
            else if (ServiceVersionManager.Instance.Is_ASCI_NotFound())
            {
                serviceErrorCode = ServiceErrorCode.AsciNotFound;
            }
            else if (ServiceVersionManager.Instance.Is_ASCI_NeedUpdate())
            {
                serviceErrorCode = ServiceErrorCode.ServiceNeedUpdate;
            }
            else if (!RpcCmdRequestManager.Instance.IsCdnEnable())
            {
                serviceErrorCode = ServiceErrorCode.NotSupport;
            }
            else if (!LiveUpdateManager.Instance.GetAutoInstall().Result)
            {
                serviceErrorCode = ServiceErrorCode.NotSupport_AutoInstall;
            }
            else
            {
                serviceErrorCode = ServiceErrorCode.Available;
            }

            // Every branch above sets the out code, so callers can always map it when this returns
            // false.
            return serviceErrorCode == ServiceErrorCode.Available;
        }

        /// <summary>
        /// 檢查此連線是否允許
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool PreCheckContext(HttpListenerContext context)
        {
            // Starts false so an exception in any check below leaves the connection refused.
            bool flag = false;

            try
            {
                HttpListenerRequest request = context.Request;

                // Both endpoints are logged before any check, so refused requests can still be
                // traced.
                LogManager.WriteLine(className, string.Format("RemoteEndPoint: [{0}][{1}]", request.RemoteEndPoint.Address, request.RemoteEndPoint.Port));
                LogManager.WriteLine(className, string.Format("LocalEndPoint: [{0}][{1}]", request.LocalEndPoint.Address, request.LocalEndPoint.Port));

                // 檢查來源網域是否在白名單內
                string origin = request.Headers.Get("Origin");

                LogManager.WriteLine(className, "origin: [" + origin + "]");

                // The checks run in order: Origin allowlist, loopback peer address, then the
                // owning-process check; the first failure stops the rest.
                if (!IsOriginAllowed(origin))
                {
                    LogManager.WriteLine(className, "IsOriginAllowed false");
                    flag = false;
                }
                else if (!IPAddress.IsLoopback(request.RemoteEndPoint.Address))
                {
                    LogManager.WriteLine(className, string.Format("IsLoopback false: {0}", request.RemoteEndPoint.Address));
                    flag = false;
                }
                else if (!IsValidProcess(request))
                {
                    LogManager.WriteLine(className, "IsValidProcess false");
                    flag = false;
                }
                else
                {
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }

            return flag;
        }

        /// <summary>
        /// Whether the peer request is valid
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private bool IsValidProcess(HttpListenerRequest request)
        {
            // No process ID found, or any exception, leaves this false.
            bool flag = false;

            try
            {
                // The process is found from the pair of endpoints of this TCP connection; null
                // means no match.
                uint? processId = SolveZa.Helper.TcpConnectionHelper.Instance.FindProcessID(request.RemoteEndPoint, request.LocalEndPoint);

                if (processId != null)
                {
                    // The uint ID is cast to int for ProcessHelper, and its signature result is
                    // the method's answer.
                    flag = ProcessHelper.VerifySignature((int)processId.Value);
                    LogManager.WriteLine(className, string.Format("VerifySignature on [{0}]: {1}", processId, flag));
                }
                else
                {
                    LogManager.WriteLine(className, "FindProcessID null");
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }

            return flag;
        }

        /// <summary>
        /// 來源網域是否在白名單內
        /// </summary>
        /// <param name="origin"></param>
        /// <returns></returns>
        private bool IsOriginAllowed(string origin)
        {
            // A missing Origin header, or an empty or whitespace-only one, is refused.
            if (String.IsNullOrWhiteSpace(origin))
            {
                return false;
            }

            // List.Contains uses exact, case-sensitive string equality, so an origin with a
            // trailing slash or different letter case does not match.
            return allowedOrigins.Contains(origin);
        }

        /// <summary>
        /// 來源網域是否從測試網域過來
        /// </summary>
        /// <param name="origin"></param>
        /// <returns></returns>
        private bool IsOriginDev(string origin)
        {
            return origin.Contains("https://dev-") || origin.Contains("https://stage-");
        }

        /// <summary>
        /// 取得結果狀態
        /// </summary>
        /// <param name="statusCode"></param>
        /// <returns></returns>
        private string GetResponseStatus(RequestErrorCode statusCode)
        {
            // Only SUCCESS maps to "SUCCESS"; every other code gives "FAIL".
            if (statusCode == RequestErrorCode.SUCCESS)
            {
                return ResponseStatus.SUCCESS.ToString();
            }
            return ResponseStatus.FAIL.ToString();
        }

        /// <summary>
        /// 取得結果訊息
        /// </summary>
        /// <param name="statusCode"></param>
        /// <returns></returns>
        private string GetResponseMessage(RequestErrorCode statusCode)
        {
            // The enum member name becomes the message, for example SERVICENEEDUPDATE gives
            // "SERVICENEEDUPDATE".
            return statusCode.ToString();
        }

        /// <summary>
        /// 建立輸出回傳
        /// </summary>
        /// <param name="serviceErrorCode"></param>
        /// <returns></returns>
        private byte[] CreateResponseOutputStream(ServiceErrorCode serviceErrorCode)
        {
            // Each failing service code maps to one RequestErrorCode, sent with a null Result.
            if (serviceErrorCode == ServiceErrorCode.NotSupport)
            {
                return CreateResponseOutputStream(RequestErrorCode.NOTSUPPORT, null);
            }

            if (serviceErrorCode == ServiceErrorCode.NotSupport_Smode)
            {
                return CreateResponseOutputStream(RequestErrorCode.NOTSUPPORTSMODE, null);
            }

            if (serviceErrorCode == ServiceErrorCode.NotSupport_AutoInstall)
            {
                return CreateResponseOutputStream(RequestErrorCode.NOTSUPPORTAUTOINSTALL, null);
            }

            if (serviceErrorCode == ServiceErrorCode.AsciNotFound)
            {
                return CreateResponseOutputStream(RequestErrorCode.ASCINOTFOUND, null);
            }

            if (serviceErrorCode == ServiceErrorCode.ServiceNotAvailable)
            {
                return CreateResponseOutputStream(RequestErrorCode.SERVICENOTAVAILABLE, null);
            }

            if (serviceErrorCode == ServiceErrorCode.ServiceNeedUpdate)
            {
                return CreateResponseOutputStream(RequestErrorCode.SERVICENEEDUPDATE, null);
            }

            // Available has no mapping; ProcessRequest only calls this after IsServiceAvailable
            // returned false. Any unmapped value throws and ProcessRequest answers 500.
            throw new InvalidOperationException("Unexpected ServiceErrorCode");
        }

        /// <summary>
        /// 建立輸出回傳
        /// </summary>
        /// <param name="signatureErrorCode"></param>
        /// <returns></returns>
        private byte[] CreateResponseOutputStream(SignatureErrorCode signatureErrorCode)
        {
            if (signatureErrorCode == SignatureErrorCode.Expired)
            {
                return CreateResponseOutputStream(RequestErrorCode.SIGNATUREEXPIRED, null);
            }

            if (signatureErrorCode == SignatureErrorCode.Invalid)
            {
                return CreateResponseOutputStream(RequestErrorCode.SIGNATUREINVALID, null);
            }

            // Only Expired and Invalid are mapped; any other value throws and becomes a 500.
            throw new InvalidOperationException("Unexpected SignatureErrorCode");
        }

        /// <summary>
        /// 建立輸出回傳
        /// </summary>
        /// <param name="statusCode"></param>
        /// <param name="resultJObject"></param>
        /// <returns></returns>
        private byte[] CreateResponseOutputStream(RequestErrorCode statusCode, JObject resultJObject)
        {
            byte[] buffer = null;
            try
            {
                // Example: SIGNATUREINVALID with a null object gives Status "FAIL", Message
                // "SIGNATUREINVALID" and an empty Result.
                JObject jObject = new JObject();
                jObject["Status"] = GetResponseStatus(statusCode);
                jObject["Message"] = GetResponseMessage(statusCode);
                jObject["Result"] = resultJObject;

                // UTF-8 bytes, matching the charset HandleResponse declares in Content-Type.
                buffer = Encoding.UTF8.GetBytes(jObject.ToString());
            }
            catch (Exception ex)
            {
                // On failure the returned buffer stays null, so HandleResponse sends 200 with an
                // empty body.
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }

            return buffer;
        }

        /// <summary>
        /// 回傳處理
        /// </summary>
        /// <param name="context"></param>
        /// <param name="statusCode"></param>
        /// <param name="buffer"></param>
        private void HandleResponse(HttpListenerContext context, HttpStatusCode statusCode, byte[] buffer)
        {
            try
            {
                // Disposing the response at the end of this block closes it and sends the reply;
                // statuses other than 200 go out with only the status code.
                using (HttpListenerResponse response = context.Response)
                {
                    context.Response.StatusCode = (int)statusCode;

                    // Only 200 replies carry CORS headers and a body; 400, 403, 405, 500 and 503
                    // are sent bare.
                    if (statusCode == HttpStatusCode.OK)
                    {
                        string origin = context.Request.Headers.Get("Origin");
                        // The request's own Origin is echoed only when allowlisted; on a 200 reply
                        // it always is, since PreCheckContext already required it.
                        if (IsOriginAllowed(origin))
                        {
                            response.AppendHeader("Access-Control-Allow-Origin", origin ?? "");
                        }
                        response.AppendHeader("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
                        response.AppendHeader("Access-Control-Allow-Headers", "Content-Type");
                        // A max age of 0 asks browsers not to cache the preflight result, so
                        // cross-origin calls are preflighted again each time.
                        response.AppendHeader("Access-Control-Max-Age", "0");

                        if (buffer != null)
                        {
                            LogManager.WriteLine(className, string.Format("buffer.Length: [{0}]", buffer.Length));

                            response.ContentType = "application/json; charset=utf-8";
                            // The length is set before OutputStream is opened, since HttpListener
                            // sends headers when the body starts.
                            response.ContentLength64 = buffer.Length;

                            using (Stream output = response.OutputStream)
                            {
                                output.Write(buffer, 0, buffer.Length);
                            }
                        }
                        else
                        {
                            LogManager.WriteLine(className, "buffer null");

                            // OPTIONS replies, and 200 replies whose JSON could not be built, get
                            // a zero-length body.
                            buffer = Encoding.UTF8.GetBytes(string.Empty);
                            response.ContentLength64 = buffer.Length;

                            using (Stream output = response.OutputStream)
                            {
                                output.Write(buffer, 0, buffer.Length);
                            }
                        }
                    }
                }

                // Runs after the using block, so the status is logged once the response is closed.
                LogManager.WriteLine(className, string.Format("Response [{0} ({1})]", (int)statusCode, statusCode.ToString()));
                LogManager.WriteBuffer(buffer);
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }
    }
}
