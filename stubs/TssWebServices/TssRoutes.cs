// Stand-in for the vendor's web services that the agent's clients call (heartbeat, MyAccount REST, account SOAP
// service, remote-command API, file upload, phone-home deregistration and warranty check). Every answer is computed
// from the request, from what earlier requests stored and from the warranties the run gives; keys are not checked
// against any value (the stand-in holds none), only required to be present.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TssWebServices
{
    public class TssRoutes
    {
        private class TokenGrant
        {
            public string User;
            public string RefreshToken;
        }

        private class Account
        {
            public long Id;
            public string UserName;
            public string FirstName;
            public string LastName;
        }

        private readonly ConcurrentDictionary<string, TokenGrant> _accessTokens = new ConcurrentDictionary<string, TokenGrant>();
        private readonly ConcurrentDictionary<string, string> _refreshTokens = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, Account> _accounts = new ConcurrentDictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, JObject> _commandStatus = new ConcurrentDictionary<string, JObject>();
        private long _nextId;

        /// <summary>Heartbeat bodies received, by install id.</summary>
        public ConcurrentDictionary<string, JObject> Heartbeats { get; } = new ConcurrentDictionary<string, JObject>();

        /// <summary>Devices known to the phone-home service: install id by the service tag a heartbeat carried.</summary>
        public ConcurrentDictionary<string, string> Devices { get; } = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Warranties by service tag ([{Status, ExpiryDate, DisplayName}]), as the run gives them.</summary>
        public ConcurrentDictionary<string, JArray> Warranties { get; } = new ConcurrentDictionary<string, JArray>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Uploaded files, by the file token handed back.</summary>
        public ConcurrentDictionary<string, byte[]> Uploads { get; } = new ConcurrentDictionary<string, byte[]>();

        public HttpResponseData Handle(HttpRequestData request)
        {
            string path = request.Path.TrimEnd('/');
            string[] segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string last = segments.LastOrDefault() ?? string.Empty;

            if (request.Header("SOAPAction") != null)
                return AccountService(request);
            if (request.Header("Filename") != null && request.Method == "POST")
                return Upload(request);
            int command = Array.IndexOf(segments, "command");
            if (command >= 0 && command == segments.Length - 2)
                return RemoteCommand(request, segments[command + 1]);
            if (request.Method == "POST" && last == "info" && segments.Length >= 2)
                return HeartBeat(request, segments[segments.Length - 2]);
            if (request.Method == "POST" && last == "DeRegister")
                return DeRegister(request);
            if (request.Method == "GET" && segments.Length >= 2 && segments[segments.Length - 2] == "Warranty")
                return Warranty(request, HttpUtility.UrlDecode(last));
            if (request.Method == "POST" && (last == "GetTokens" || last == "Tokens"))
                return IssueTokens(Form(request.BodyText), last == "Tokens");
            if (last == "Validate")
                return Validate(request);
            int renew = Array.IndexOf(segments, "Renew");
            if (renew >= 0)
                return Renew(request);
            if (segments.Contains("GetUserClaims"))
                return Claims(request);
            return new HttpResponseData { Status = 404, ContentType = "text/plain", Body = "No route for " + request.Method + " " + request.Path };
        }

        private static Dictionary<string, string> Form(string body)
        {
            var values = HttpUtility.ParseQueryString(body ?? string.Empty);
            return values.AllKeys.Where(k => k != null).ToDictionary(k => k, k => values[k]);
        }

        private static string Json(object value) => JsonConvert.SerializeObject(value);

        private static string NewToken() => Guid.NewGuid().ToString("N");

        private static string Sha256(string text)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        // POST {HeartBeatServer}{InstallID}/info with apikey and Token headers
        private HttpResponseData HeartBeat(HttpRequestData request, string installId)
        {
            JObject message;
            try { message = JObject.Parse(request.BodyText); }
            catch (Exception) { return new HttpResponseData { Body = Json(new { Code = 30, Message = "Body is not JSON" }) }; }
            if (string.IsNullOrEmpty(request.Header("apikey")) || string.IsNullOrEmpty(request.Header("Token")))
                return new HttpResponseData { Body = Json(new { Code = 40, Message = "apikey and Token headers are required" }) };
            string sentId = (string)message.SelectToken("MetaData.InstallID");
            if (!string.Equals(sentId, installId, StringComparison.OrdinalIgnoreCase))
                return new HttpResponseData { Body = Json(new { Code = 20, Message = "InstallID of the body (" + sentId + ") differs from the url (" + installId + ")" }) };
            bool known = Heartbeats.ContainsKey(installId);
            Heartbeats[installId] = message;
            string serviceTag = (string)message.SelectToken("MetaData.ServiceTag");
            if (!string.IsNullOrEmpty(serviceTag))
                Devices[serviceTag] = installId;
            // The entitlement is (re)computed on the first heartbeat of an install: its date is that day.
            return new HttpResponseData
            {
                Body = Json(new
                {
                    Code = 10,
                    Message = known ? "Heartbeat updated" : "Heartbeat registered",
                    EntitlementLastUpdatedDate = known ? null : DateTime.UtcNow.ToString("yyyy-MM-dd"),
                    Payload = new { }
                })
            };
        }

        // POST {PhoneHomeServerRest}DeRegister with apikey header, body {ServiceTag, InstallID, ProfileId, RegistrationId}:
        // a device known by its service tag leaves the service (and is unknown from then on)
        private HttpResponseData DeRegister(HttpRequestData request)
        {
            if (string.IsNullOrEmpty(request.Header("apikey")))
                return new HttpResponseData { Status = 401, Body = Json(new { IsSuccess = false, ErrorMessage = "apikey header is required" }) };
            string serviceTag = (string)JObject.Parse(request.BodyText)["ServiceTag"] ?? string.Empty;
            string installId;
            if (!Devices.TryRemove(serviceTag, out installId))
                return new HttpResponseData { Body = Json(new { IsSuccess = false, ErrorMessage = "Unknown service tag " + serviceTag }) };
            return new HttpResponseData { Body = Json(new { IsSuccess = true, Id = installId }) };
        }

        // GET {PhoneHomeServerRest}Warranty/{serviceTag} with apikey header: the warranties given for that service tag
        private HttpResponseData Warranty(HttpRequestData request, string serviceTag)
        {
            if (string.IsNullOrEmpty(request.Header("apikey")))
                return new HttpResponseData { Status = 401, Body = Json(new { Message = "apikey header is required" }) };
            JArray warranties;
            return new HttpResponseData { Body = Warranties.TryGetValue(serviceTag, out warranties) ? warranties.ToString(Formatting.None) : "[]" };
        }

        private HttpResponseData Grant(string user)
        {
            string access = NewToken(), refresh = NewToken();
            _accessTokens[access] = new TokenGrant { User = user, RefreshToken = refresh };
            _refreshTokens[refresh] = user;
            return new HttpResponseData { Body = Json(new { is_success = true, description = "Tokens issued", access_token = access, refresh_token = refresh }) };
        }

        // POST /GetTokens (SessionHash, Secret) and POST /Tokens (OtpToken, ConnectionId, Secret, InstanceId, Scope)
        private HttpResponseData IssueTokens(Dictionary<string, string> form, bool byOtp)
        {
            string user;
            form.TryGetValue(byOtp ? "OtpToken" : "SessionHash", out user);
            if (string.IsNullOrEmpty(user))
                return new HttpResponseData { Body = Json(new { is_success = false, error_code = "INVALID_GRANT", description = "No session" }) };
            return Grant(user);
        }

        private static string Authorization(HttpRequestData request, string type)
        {
            string value = request.Header("Authorization") ?? string.Empty;
            return value.StartsWith(type + ":") ? value.Substring(type.Length + 1) : null;
        }

        // GET /Validate/ with "access_token:<token>"
        private HttpResponseData Validate(HttpRequestData request)
        {
            string token = Authorization(request, "access_token");
            bool valid = token != null && _accessTokens.ContainsKey(token);
            return new HttpResponseData { Body = Json(new { is_success = true, TokenIsValid = valid, description = valid ? "Valid" : "Unknown or expired token" }) };
        }

        // GET /Renew/{serviceTag} or POST /Renew with "refresh_token:<token>": a new token pair; the old pair ends
        private HttpResponseData Renew(HttpRequestData request)
        {
            string refresh = Authorization(request, "refresh_token");
            string user;
            if (refresh == null || !_refreshTokens.TryRemove(refresh, out user))
                return new HttpResponseData { Body = Json(new { is_success = false, error_code = "INVALID_REFRESH_TOKEN", description = "Unknown refresh token" }) };
            foreach (var old in _accessTokens.Where(p => p.Value.RefreshToken == refresh).Select(p => p.Key).ToList())
            {
                TokenGrant removed;
                _accessTokens.TryRemove(old, out removed);
            }
            return Grant(user);
        }

        // GET /GetUserClaims/US?c=..&l=..&region=.. with "access_token:<token>"
        private HttpResponseData Claims(HttpRequestData request)
        {
            string token = Authorization(request, "access_token");
            TokenGrant grant;
            if (token == null || !_accessTokens.TryGetValue(token, out grant))
                return new HttpResponseData { Status = 401, Body = Json(new { is_success = false, error_code = "INVALID_TOKEN" }) };
            Account account;
            _accounts.TryGetValue(grant.User, out account);
            const string ns = "http://schemas.vendor.example/identity/claims/";
            var claims = new List<object>
            {
                new { ClaimType = ns + "id", ClaimValue = account != null ? account.Id.ToString() : Sha256(grant.User).Substring(0, 12) },
                new { ClaimType = ns + "username", ClaimValue = grant.User },
                new { ClaimType = ns + "firstname", ClaimValue = account?.FirstName ?? string.Empty },
                new { ClaimType = ns + "lastname", ClaimValue = account?.LastName ?? string.Empty }
            };
            return new HttpResponseData { Body = Json(new { is_success = true, Claims = claims }) };
        }

        // SOAP 1.1 account service: CreateAccount stores the account (refusing a taken user name or a short password)
        private HttpResponseData AccountService(HttpRequestData request)
        {
            string action = request.Header("SOAPAction").Trim('"');
            XDocument envelope = XDocument.Parse(request.BodyText);
            XElement Find(XElement parent, string name) => parent?.Descendants().FirstOrDefault(e => e.Name.LocalName == name);
            if (!action.EndsWith("/CreateAccount"))
                return Fault("System.NotSupportedException: " + action);
            XElement account = Find(envelope.Root, "account");
            string userName = (string)Find(account, "UserName");
            string password = (string)Find(account, "Password") ?? string.Empty;
            if (string.IsNullOrEmpty(userName))
                return Fault("System.ArgumentException: UserName is required");
            if (password.Length < 8 || !password.Any(char.IsDigit) || !password.Any(char.IsLetter))
                return Fault("Torritix.Security.Exceptions.PasswordPolicyViolationException: the password needs 8 characters with letters and digits");
            var created = new Account
            {
                Id = System.Threading.Interlocked.Increment(ref _nextId),
                UserName = userName,
                FirstName = (string)Find(account, "FirstName"),
                LastName = (string)Find(account, "LastName")
            };
            if (!_accounts.TryAdd(userName, created))
                return Fault("Torritix.Security.Exceptions.AliasExistsException: " + userName + " is taken");
            const string api = "http://api.torritix.com";
            XNamespace s = "http://schemas.xmlsoap.org/soap/envelope/", a = api;
            var reply = new XElement(s + "Envelope", new XAttribute(XNamespace.Xmlns + "s", s),
                new XElement(s + "Body",
                    new XElement(a + "CreateAccountResponse",
                        new XElement(a + "CreateAccountResult",
                            new XElement(a + "ID", created.Id),
                            new XElement(a + "UserName", userName)))));
            return new HttpResponseData { ContentType = "text/xml; charset=utf-8", Body = reply.ToString(SaveOptions.DisableFormatting) };
        }

        private static HttpResponseData Fault(string detail)
        {
            XNamespace s = "http://schemas.xmlsoap.org/soap/envelope/";
            var reply = new XElement(s + "Envelope", new XAttribute(XNamespace.Xmlns + "s", s),
                new XElement(s + "Body",
                    new XElement(s + "Fault",
                        new XElement("faultcode", "s:Client"),
                        new XElement("faultstring", detail.Split(':')[0]),
                        new XElement("detail", ExceptionDetail(detail)))));
            return new HttpResponseData { Status = 500, ContentType = "text/xml; charset=utf-8", Body = reply.ToString(SaveOptions.DisableFormatting) };
        }

        // The server's exception as a WCF service reports it (ExceptionDetail data contract): type and message.
        private static XElement ExceptionDetail(string detail)
        {
            XNamespace d = "http://schemas.datacontract.org/2004/07/System.ServiceModel", i = "http://www.w3.org/2001/XMLSchema-instance";
            int colon = detail.IndexOf(':');
            XElement Nil(string name) => new XElement(d + name, new XAttribute(i + "nil", "true"));
            return new XElement(d + "ExceptionDetail", new XAttribute(XNamespace.Xmlns + "i", i),
                Nil("HelpLink"), Nil("InnerException"),
                new XElement(d + "Message", detail.Substring(colon + 1).Trim()),
                Nil("StackTrace"),
                new XElement(d + "Type", detail.Substring(0, colon)));
        }

        // GET/PUT /command/{serviceTag}?accessToken=..&mode=..: the command for the device, checksummed over its JSON text
        private HttpResponseData RemoteCommand(HttpRequestData request, string serviceTag)
        {
            if (string.IsNullOrEmpty(request.Header("Apikey")))
                return new HttpResponseData { Status = 401, Body = Json(new { Message = "Apikey header is required" }) };
            var query = HttpUtility.ParseQueryString(request.Query);
            JObject status;
            if (request.Method == "PUT")
            {
                status = JObject.Parse(request.BodyText);
                _commandStatus[serviceTag] = status;
            }
            else
            {
                _commandStatus.TryGetValue(serviceTag, out status);
            }
            var command = new JObject
            {
                ["ServiceTag"] = serviceTag,
                ["Mode"] = query["mode"],
                ["CommandId"] = Sha256(serviceTag + "|" + query["mode"]).Substring(0, 8),
                ["State"] = status == null ? "Pending" : "Reported",
                ["LastStatus"] = status
            };
            string commandJson = command.ToString(Formatting.None);
            return new HttpResponseData { Body = "{\"Checksum\":\"" + Sha256(commandJson) + "\",\"command\":" + commandJson + "}" };
        }

        // POST upload (FUSLite, click-stream, Azure): stores the body and hands back its file token
        private HttpResponseData Upload(HttpRequestData request)
        {
            string token = request.Header("Token") ?? request.Header("UserToken") ?? request.Header("AuthToken");
            if (string.IsNullOrEmpty(token) || token.EndsWith("-"))
                return new HttpResponseData { Body = Json(new { Code = "40", Message = "No upload token" }) };
            if (request.Body.Length == 0)
                return new HttpResponseData { Body = Json(new { Code = "30", Message = "Empty file" }) };
            string fileToken = Sha256(request.Header("Filename") + "|" + Convert.ToBase64String(request.Body)).Substring(0, 16);
            Uploads[fileToken] = request.Body;
            return new HttpResponseData
            {
                Body = Json(new { Code = "10", Message = "Stored " + request.Body.Length + " bytes of " + request.Header("Filename") + " as " + request.Header("UploadType"), FileToken = fileToken })
            };
        }
    }
}
