namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// Interface to crreate web service channel
    /// </summary>
    public interface IWebServiceChannelFactory
    {
        /// <summary>
        /// Creates an instance of channel factory which can be used to invoke WCF methods defined
        /// in the supplied interface/contract
        /// </summary>
        /// <typeparam name="T">Contract/Interface of the service</typeparam>        
        /// <param name="bindingProvider">Instance of binding provider to create instance of binding</param>
        /// <param name="url">EndPoint URL</param>
        /// <returns>Instance of web service channel</returns>        
        IWebServiceChannel<T> CreateServiceChannel<T>(IBindingProvider bindingProvider, string url);
    }
}
