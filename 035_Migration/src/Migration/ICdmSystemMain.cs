/*
 * Declares a callback signature that receives the remote host string of a disconnected client.
 */
namespace Migration
{
    public delegate void ClientDisconnectedHandler(string remoteHost);
}
