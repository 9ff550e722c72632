/*
 * Declares ConnectedHandler, a callback type that takes no arguments and returns nothing.
 */
using CdmMessaging;
using CdmMessaging;

namespace MessageRouting
{
    public delegate void ConnectedHandler();
}
