/*
 * Declares a lookup that returns an IRequestSender for an address string.
 */
namespace Migration
{
    public interface IProviderLocator
    {
        IRequestSender Locate(string address);
    }
}
