/*
 * Maps a name to an IMessageChannel through a single lookup method.
 */
namespace Migration
{
    public interface IRouteResolver
    {
        IMessageChannel ResolveName(string name);
    }
}
