namespace Migration
{
    using System.IO;

    /// <summary>Paths and folders of the settings export.</summary>
    public sealed class PathBuilder
    {
        public string Combine(string path, string name)
        {
            return Path.Combine(path, name);
        }

        /// <summary>Creates the folder name under parent (if missing) and returns its path.</summary>
        public string CreateFolder(string parent, string name)
        {
            return Directory.CreateDirectory(Path.Combine(parent, name)).FullName;
        }
    }
}
