/*
 * Declares connecting a session to a string address and disconnecting it.
 */
namespace Migration
{
    public interface ISessionHandler
    {
        void Connect(string address);
        void Disconnect();
    }
}
