/*
 * Declares a WCF REST contract with five operations that take and return JSON, each returning
 * either RenewResponse or ClaimsResponse. Each operation is reached through the URI template on
 * its attribute.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Torritix.Services.SupportAssist.MyAccount
{
    [ServiceContract]
    public interface IWebMyAccount
    {
        /// <summary>
        /// This is a POST with no parameters, so no value from the URI or request body is bound to
        /// the method.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/GetTokens/", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, Method = "POST")]
        RenewResponse GetTokens();

        [OperationContract]
        [WebGet(UriTemplate = "/Renew/{serviceTag}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        RenewResponse RenewRefreshToken(string serviceTag);

        [OperationContract]
        [WebGet(UriTemplate = "/Renew/{serviceTag}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        RenewResponse RenewAccessToken(string serviceTag);

        [OperationContract]
        [WebGet(UriTemplate = "/Validate/", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ClaimsResponse Validate();

        /// <summary>
        /// The query values c, l and region bind by name to country, language and region. The path
        /// segment US is fixed text in the template.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/GetUserClaims/US?c={country}&l={language}&region={region}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ClaimsResponse GetUserDetails(string country, string language, string region);
    }
}
