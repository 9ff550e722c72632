namespace Torritix.Services.SupportAssist.SupportAssistTechDirectService.Interfaces
{
    using System.Collections.Generic;

    /// <summary>
    /// IRestClient Interface.
    /// </summary>
    public interface IRestClient
    {
        /// <summary>
        /// The GetResponse.
        /// </summary>
        /// <typeparam name="T">The Response Object.</typeparam>
        /// <param name="requestUriString">The request Uri.</param>
        /// <returns>Deserialized Response Object</returns>
        T GetResponse<T>(string requestUriString);

        /// <summary>
        /// The Method to Put.
        /// </summary>
        /// <typeparam name="TRequestDto">Dto Class Name which is to be sent to the web service.</typeparam>
        /// <typeparam name="TResponseDto">Deserialized Response Object</typeparam>
        /// <param name="requestUriString">The request Uri.</param>
        /// <param name="requestDto">Object to be sent as request body.</param>
        /// <returns>
        /// Deserialized Response Object
        /// </returns>
        TResponseDto Put<TRequestDto, TResponseDto>(string requestUriString, TRequestDto requestDto);

        /// <summary>
        /// Gets or sets the Headers.
        /// </summary>
        Dictionary<string, string> Headers { get; set; }

        /// <summary>
        /// Method to GetResponseStream
        /// </summary>
        /// <param name="requestUri">The request Uri</param>
        /// <returns>The Json Response.</returns>
        string GetResponseStream(string requestUri);

        /// <summary>
        /// The Method to Put.
        /// </summary>
        /// <typeparam name="TRequestDto">Dto Class Name which is to be sent to the web service.</typeparam>
        /// <typeparam name="TResponseDto">Json Response</typeparam>
        /// <param name="requestUri">The request Uri.</param>
        /// <param name="requestDto">Object to be sent as request body.</param>
        /// <returns>
        /// Json Response.
        /// </returns>
        string PutWithResponseStream<TRequestDto, TResponseDto>(string requestUri, TRequestDto requestDto);
    }
}
