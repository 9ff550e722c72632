namespace Shared
{
    /// <summary>
    /// Base of the command runners (CommandProcessor).
    /// </summary>
    public abstract class CommandBase
    {
    }
}
