/*
 * Delegate type for handlers that take one bool argument, isNewPC, and return nothing.
 */
namespace Migration
{
    public delegate void SessionChangedHandler(bool isNewPC);
}
