// Part of the ServiceOS stand-in: Mono's duplex client only matches a reply to its request when the
// reply carries the operation's ReplyAction; a fault sent under the FaultContract's Action
// ("…/ServiceException") is thrown on its receive thread and the caller waits forever. This endpoint
// behaviour sends the stand-in's faults under the ReplyAction of the operation that failed (the
// client still reads the ServiceException detail by its element name).
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Stubs.ServiceOS
{
    internal sealed class FaultReplyAction : IEndpointBehavior, IDispatchMessageInspector
    {
        private ContractDescription _contract;

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            _contract = endpoint.Contract;
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            string action = request.Headers.Action;
            var operation = _contract.Operations.FirstOrDefault(o => o.Messages[0].Action == action);
            return operation?.Messages.Count > 1 ? operation.Messages[1].Action : null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            if (reply != null && reply.IsFault && correlationState is string replyAction)
                reply.Headers.Action = replyAction;
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }
}
