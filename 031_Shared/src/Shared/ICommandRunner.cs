namespace Shared
{
    /// <summary>Runs a command line through the command interpreter (cmd.exe /C ...) and gives its exit code.</summary>
    public interface ICommandRunner
    {
        int RunCommand(string command);

        int RunCommandWithOutput(string command, ref string output);
    }
}
