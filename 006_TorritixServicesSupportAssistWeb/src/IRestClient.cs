using System;
using System.Collections.Generic;
using Torritix.Services.SupportAssist.UtilityFiles;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// Rest client interface
    /// </summary>
    public interface IRestClient
    {
        /// <summary>
        /// Invokes the action on RestClient based on the given HTTP Rest Verb.
        /// </summary>
        /// <typeparam name="TRequestDto">The type of the request dto.</typeparam>
        /// <typeparam name="TResponseDto">The type of the response dto.</typeparam>
        /// <param name="verb">The verb.</param>
        /// <param name="requestUriString">The request URI string.</param>
        /// <param name="requestHeaders">The request headers.</param>
        /// <param name="requestDto">The request dto.</param>
        /// <returns>Response Dto.</returns>
        TResponseDto PerformAction<TRequestDto, TResponseDto>(HttpRestVerb verb, string requestUriString, Dictionary<string, string> requestHeaders, TRequestDto requestDto);

        /// <summary>
        /// Gets the response.
        /// </summary>
        /// <typeparam name="T">Type of the response object</typeparam>
        /// <param name="requestUriString">The request URI string.</param>
        /// <param name="requestHeaders">The request headers.</param>
        /// <returns>Response Object.</returns>
        T GetResponse<T>(string requestUriString, Dictionary<string, string> requestHeaders);
    }
}
