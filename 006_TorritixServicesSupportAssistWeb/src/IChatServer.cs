using System;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    using DomainModel;

    /// <summary>
    /// IChatServer implementation
    /// </summary>
    public interface IChatServer
    {
        /// <summary>
        /// Retrieve current availability from chat service
        /// </summary>
        /// <param name="serviceTag">Device Service Tag</param>
        /// <returns>chat availability details</returns>
        ChatResponse IsChatAvailable(string serviceTag);

        #region Stage 3

        /// <summary>
        /// Retrieve Chat Url from chat service
        /// </summary>
        /// <param name="customerContact">Customer contact detail</param>
        /// <param name="serviceTag">Device Service Tag</param>
        /// <param name="supportRequestNo">Case No</param>
        /// <returns>Chat Url</returns>
        String GetChatUrl(CustomerContact customerContact, String serviceTag, string supportRequestNo);
        #endregion Stage 3
    }
}
