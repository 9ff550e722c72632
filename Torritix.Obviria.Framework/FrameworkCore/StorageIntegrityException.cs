using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Thrown when stored configuration data does not have the shape its reader expects.
    /// </summary>
    [Serializable]
    public class StorageIntegrityException : Exception
    {
        public StorageIntegrityException(string message) : base(message)
        {
        }
    }
}
