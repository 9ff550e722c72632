using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// Provides the binding and the endpoint behavior used to create a service channel
    /// </summary>
    public interface IBindingProvider
    {
        /// <summary>
        /// Provides the binding implementation
        /// </summary>
        /// <returns>Binding instance</returns>
        Binding GetBinding();

        /// <summary>
        /// Provides the endpoint behavior
        /// </summary>
        /// <returns>Implementation of IEndpointBehavior</returns>
        IEndpointBehavior GetBindingEndpointBehavior();
    }
}
