using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public sealed class FilePathOperations : ITextChecker
    {
        public FilePathOperations() { }

        /// <summary>
        /// Forwards the path unchanged; any null or missing-path handling is left to the callee.
        /// </summary>
        public void Apply(string path)
        {
            ConfigFileDeleter.Execute(path);
        }

        public bool IsValid(string path)
        {
            return Holder061.Execute(path);
        }
    }
}
