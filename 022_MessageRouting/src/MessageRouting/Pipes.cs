/*
 * Declares two delegate types for parameterless callbacks that return nothing.
 */
namespace MessageRouting
{
    public delegate void SignalHandler();
    public delegate void NotifyHandler();
}
