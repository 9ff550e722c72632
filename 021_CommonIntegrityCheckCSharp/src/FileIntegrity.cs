/*
 * Records and later verifies the SHA-256 contents of every file under a directory tree.
 * buildIntegrityJSON lists the files recursively, hashes them in parallel, strips the base
 * directory from each path and serializes the rows as a JSON array of FileHashJson.
 * checkDirectoryIntegrity reads such a JSON file back, joins each relative name onto a base
 * directory, rehashes it and compares Base64 strings. The two sides only agree when both use the
 * same hashing and Base64 conversion. Only files listed in the JSON are checked, so extra files in
 * the directory do not affect the result.
 */
namespace Common.IntegrityCheck.CSharp
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;

    using Newtonsoft.Json;

    using NLog;

    public class FileIntegrity
    {
        /// <summary>
        /// Any failure, such as a missing directory, yields an empty array, which leads to an empty
        /// JSON list.
        /// </summary>
        private string[] getAllFiles(string dirName)
        {
            try
            {
                return Directory.GetFiles(dirName, "*", SearchOption.AllDirectories);
            }
            catch (Exception)
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Example: "C:\app\bin\a.dll" with base "C:\app" gives "\bin\a.dll", trimmed to
        /// "bin\a.dll"; a base longer than the path throws and yields null.
        /// </summary>
        private string stripLeadingDirectoryFromFile(string origFile, string baseDir)
        {
            try
            {
                return origFile.Substring(baseDir.Length).TrimStart(new[] { '\\', '/' });
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the name with a null hash when the file cannot be opened or read, so callers
        /// test Item2 rather than catching.
        /// </summary>
        public static Tuple<string, byte[]> buildFileHash(string fileName)
        {
            try
            {
                using (var sha256Managed = SHA256.Create())
                {
                    using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        var hash = sha256Managed.ComputeHash(fileStream);
                        return new Tuple<string, byte[]>(fileName, hash);
                    }
                }
            }
            catch (Exception)
            {
                return new Tuple<string, byte[]>(fileName, null);
            }
        }

        private Tuple<string, byte[]>[] buildFileHashes(string[] files)
        {
            // PLINQ without AsOrdered, so the result order, and the JSON row order, need not
            // follow the input order.
            return files.AsParallel().Select(f => buildFileHash(f)).ToArray();
        }

        private FileHashJson buildStrippedJSONIntegrity(string baseDir, string name, byte[] hash)
        {
            var strippedName = stripLeadingDirectoryFromFile(name, baseDir);
            if (string.IsNullOrEmpty(strippedName))
            {
                return null;
            }

            // Base64 here must match the conversion in checkIntegrityFile for the string
            // comparison there to succeed.
            return new FileHashJson() { file_name = strippedName, file_hash = Convert.ToBase64String(hash) };
        }

        private string buildIntegrityFileContents(string baseDir,
            Tuple<string, byte[]>[] fileHashes)
        {
            // convert to json with relative paths
            var jsonRows = new List<FileHashJson>();

            foreach (var fileHash in fileHashes)
            {
                // Unreadable files are left out of the JSON instead of failing the whole build.
                if (fileHash.Item2 != null)
                {
                    jsonRows.Add(buildStrippedJSONIntegrity(baseDir, fileHash.Item1, fileHash.Item2));
                }
            }

            return JsonConvert.SerializeObject(jsonRows);
        }

        private static bool checkIntegrityFile(Logger Log, FileHashJson expectedFile, string baseDir)
        {
            Log.Trace("checkIntegrityFile");

            // A file that is listed but missing or unreadable counts as a failure.
            var actualFile = buildFileHash(Path.Combine(baseDir, expectedFile.file_name));
            if (actualFile.Item2 == null)
            {
                return false;
            }

            var actualFileHash = Convert.ToBase64String(actualFile.Item2);
            var passFail = actualFileHash == expectedFile.file_hash;
            if (passFail)
            {
                Log.Debug($"Hash check passed for file '{actualFile.Item1}'");
            }
            else
            {
                Log.Error($@"Hash check failed for file: '{actualFile.Item1}' expected: '{expectedFile.file_hash}', actual: '{actualFileHash}'");
            }

            return passFail;
        }

        public string buildIntegrityJSON(string baseDir)
        {
            var allFiles = getAllFiles(baseDir);
            var fileHashes = buildFileHashes(allFiles);
            var jsonText = buildIntegrityFileContents(baseDir, fileHashes);
            return jsonText;
        }

        public static bool checkDirectoryIntegrity(Logger Log, string integrityFile, string baseDir)
        {
            Log.Trace("checkDirectoryIntegrity");

            try
            {
                using (FileStream logMessageStream = new FileStream(integrityFile, FileMode.Open, FileAccess.Read))
                {
                    using (var reader = new StreamReader(logMessageStream))
                    {
                        var expectedIntegrityFile = JsonConvert.DeserializeObject<List<FileHashJson>>(reader.ReadToEnd());

                        Log.Info($"Checking integrity for {expectedIntegrityFile.Count} files in directory '{baseDir}'");
                        // All may stop early once a false arrives, so not every mismatching file
                        // is necessarily logged; an empty list yields true.
                        var success = expectedIntegrityFile.AsParallel().Select(j => checkIntegrityFile(Log, j, baseDir)).All(a => a);

                        if (!success)
                        {
                            Log.Error("Integrity check failed on directory: " + baseDir);
                        }
                        else
                        {
                            Log.Info("Integrity check was successful");
                        }

                        return success;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, $"Exception occurred while attempting to check directory integrity: '{baseDir}'");
                return false;
            }
        }
    }
}
