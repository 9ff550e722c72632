/*
 * Contract for sending coded requests asynchronously with an optional message, plus a
 * StatusChanged event and Reset.
 */
namespace Migration
{
    public interface IRequestSender
    {
        
        System.Threading.Tasks.Task SendAsync(int code, System.Threading.CancellationToken cancellationToken, string message = "");
        
        event Migration.TcpSocketHandler StatusChanged;
        
        void Reset();
    }
}
