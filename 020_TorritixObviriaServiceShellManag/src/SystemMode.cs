/*
 * The two system modes passed to listeners through mode change callbacks.
 */
namespace Torritix.Obviria.ServiceShell.Manager
{
    public enum SystemMode
    {
        S,
        NonS
    }
}
