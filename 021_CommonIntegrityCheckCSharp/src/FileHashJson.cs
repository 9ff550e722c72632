/*
 * Data row pairing a relative file path with its Base64 SHA-256 hash.
 */
namespace Common.IntegrityCheck.CSharp
{
    public class FileHashJson
    {
        public string file_name { get; set; }
        public string file_hash { get; set; }
    }
}
