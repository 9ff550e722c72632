/*
 * Unpacks the installer's embedded manifest-resource payload into an output directory by one of
 * three routes, chosen by resource-name suffix. A ".full_compressed" resource is a
 * Brotli-compressed tar. A ".delta_compressed" resource is a compressed tar of per-file patches
 * applied to an older build already present. When neither exists, each embedded ".exe" is copied
 * to a temp file, hash-checked and run in turn. ExtractPayload is the entry point and returns
 * success, the new build's directory and whether the executable route was taken. Build folder
 * names are derived from the resource name itself, and delta files are patched in parallel before
 * the intermediate delta folder is removed.
 */
using Common;
using BrotliSharpLib;
using deltaq;
using ICSharpCode.SharpZipLib.Tar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Linq;
using NLog;
using System.Diagnostics;

namespace Installer
{
    class Payload
    {
        private static NLog.Logger Log = LogManager.GetCurrentClassLogger();

        // Gets all files in the specified directory and its subdirectories
        // Returns null if file read fails
        private static IEnumerable<string> getFiles(string dirName)
        {
            // Directory.GetFiles lists every file under dirName at any depth, as paths built from
            // dirName as given. stripLeadingDirectory relies on that prefix. Any exception becomes
            // a null result, which applyDelta treats as failure.
            try
            {
                return Directory.GetFiles(dirName, "*", SearchOption.AllDirectories).ToList();
            }
            catch (Exception e)
            {
                string msg = "Failed to get files";
                Log.Error(e, msg);
                TelemetryHelper.pushTelemetryExceptionRecord(e, msg.makeOptional());
                return null;
            }
        }

        /// <summary>
        /// Example: with baseDirectory C:\out\A_DELTA_B, the path C:\out\A_DELTA_B\bin\x.dll
        /// becomes bin\x.dll. The final Select is lazy, so the trimming is redone each time the
        /// result is enumerated, as applyDelta does twice.
        /// </summary>
        private static IEnumerable<string> stripLeadingDirectory(IEnumerable<string> origFiles, string baseDirectory)
        {
            Log.Trace("stripLeadingDirectory");
            foreach (string dirName in origFiles)
            {
                try
                {
                    // A single path outside the base aborts the whole list, so the result is empty
                    // rather than partial. applyDelta then sees zero files to apply.
                    if (!dirName.StartsWith(baseDirectory))
                    {
                        return Enumerable.Empty<string>();
                    }
                }
                catch (Exception e)
                {
                    string msg = $"Failed to parse base directory in file: '{dirName}'";
                    Log.Error(e, msg);
                    TelemetryHelper.pushTelemetryExceptionRecord(e, msg.makeOptional());
                    return Enumerable.Empty<string>();
                }
            }

            // take off the parent directory since we look for the payload to contain
            // a parent directory in the compressed archive
            return origFiles.Select(dirName => dirName.Substring(baseDirectory.Length).TrimStart('\\', '/'));
        }

        // extracts the compressed payload to outputDir (output directory)
        private static bool extractCompressedPayload(string outputDir, string resourceName)
        {
            Log.Trace("extractCompressedPayload");
            // The resource is read straight from this assembly's manifest, so the compressed
            // payload is never written to disk before decompression.
            Stream payload = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);

            try
            {
                using (BrotliStream decompressionStream = new BrotliStream(payload, System.IO.Compression.CompressionMode.Decompress))
                {
                    // BrotliSharpLib's Read fills up to the end of the array it is given, whatever the
                    // count, and the tar reader reads into larger pooled arrays: the buffer below
                    // only ever asks for whole arrays.
                    TarArchive tarArchive = TarArchive.CreateInputTarArchive(new BufferedStream(decompressionStream, 1 << 16));
                    // Entries land under outputDir at their archive paths. The rest of this class
                    // expects a top-level folder named after the resource, for example
                    // outputDir\A_DELTA_B for a delta payload.
                    tarArchive.ExtractContents(outputDir);
                }
                return true;
            }
            catch (Exception e)
            {
                string msg = "Could not extract compressed payload";
                Log.Error(e, msg);
                TelemetryHelper.pushTelemetryExceptionRecord(e, msg.makeOptional());
                return false;
            }
        }

        /// <summary>
        /// Copies one embedded executable to a temp .exe, checks that a fresh read of the file
        /// hashes the same as what was written, runs it with the given arguments and waits for it.
        /// Only exit code 0 counts as success.
        /// </summary>
        private static bool runExecutablePayload(string resourceName, string commandLineArguments)
        {
            Log.Trace("runExecutablePayload");
            Log.Info("Running executable payload '{0}' with arguments: '{1}'", resourceName, commandLineArguments);
            TelemetryHelper.pushTelemetryInstallRecord("run_executable_payload", resourceName);
            Stream payload = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            string temporaryFilePath = null;
            try
            {
                // GetTempFileName already returns a full path, so Path.Combine keeps it unchanged
                // and only ".exe" is appended. For example, C:\Temp\tmp12.tmp becomes
                // C:\Temp\tmp12.tmp.exe.
                temporaryFilePath = Path.Combine(Path.GetTempPath(), Path.GetTempFileName() + ".exe");
                Log.Info("Constructed temporary filename for the executable: '{0}'", temporaryFilePath);
            }
            catch (Exception e)
            {
                string msg = "Could not extract payload executable";
                Log.Error(e, msg);
                TelemetryHelper.pushTelemetryExceptionRecord(e, msg.makeOptional());
                return false;
            }
            
            try
            {
                // The two GetDirectoryName calls climb from the assembly file to the parent of its
                // folder. For example, C:\P\App\bin\Setup.exe gives C:\P\App, and any
                // INTERNAL_InstallFromMsm text in the arguments is replaced with
                // installDirectory="C:\P\App".
                string parentDir = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetFullPath(Assembly.GetExecutingAssembly().Location)));
                commandLineArguments = commandLineArguments.Replace("INTERNAL_InstallFromMsm", $"installDirectory=\"{parentDir}\"");
                Log.Debug($"The combined installer is redirecting the install location of the full installer to the path '{parentDir}'");
            }
            catch (Exception e)
            {
                string msg = "Could not get the parent directory of the combined installer";
                Log.Error(e, msg);
                TelemetryHelper.pushTelemetryExceptionRecord(e, msg.makeOptional());
                return false;
            }

            byte[] expectedHash;
            try
            {
                // FileShare.Read lets others read the file but not write it while the content is
                // copied and hashed.
                using (FileStream compressedTempStream = File.Open(temporaryFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                {
                    Log.Info("Executable payload file '{0}' has been successfully locked", temporaryFilePath);

                    try
                    {
                        payload.CopyTo(compressedTempStream);
                        Log.Info("File contents copied successfully");
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Failed writing executable payload to file '{0}'", temporaryFilePath);
                        return false;
                    }

                    Log.Info("Computing expected hash of file");
                    compressedTempStream.Seek(0, SeekOrigin.Begin);
                    // CopyTo leaves the position at the end of the file. Without the Seek,
                    // ComputeHash would read nothing and hash empty input instead of the written
                    // bytes.
                    expectedHash = SHA512.Create().ComputeHash(compressedTempStream);
                    Log.Info("Successfully wrote executable payload contents to file");
                }

                // The file is briefly unlocked between closing the writer and this reopen, so
                // rehashing confirms nothing changed in that gap. This read-only handle with
                // FileShare.Read stays open while the process starts and runs, so no one can write
                // to the file meanwhile.
                using (FileStream compressedTempStream = File.Open(temporaryFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    Log.Info("Executable payload file '{0}' has been successfully locked", temporaryFilePath);

                    byte[] actualHash = SHA512.Create().ComputeHash(compressedTempStream);
                    if (!actualHash.SequenceEqual(expectedHash))
                    {
                        Log.Error("File hash did not match for content written to file '{0}'", temporaryFilePath);
                        return false;
                    }
                    else
                    {
                        Log.Info("File hash for executable payload matches");
                    }

                    try
                    {
                        using (Process process = new Process())
                        {
                            process.StartInfo.Arguments = commandLineArguments;
                            process.StartInfo.FileName = temporaryFilePath;
                            if (!process.Start())
                            {
                                Log.Error("Failed to start executable payload process");
                                return false;
                            }
                            else
                            {
                                // WaitForExit has no timeout, so installation stays on this step
                                // until the child ends.
                                process.WaitForExit();
                                int exitCode = process.ExitCode;
                                Log.Info("Executable payload completed with exit code: {0}", exitCode);
                                TelemetryHelper.pushTelemetryInstallRecord("extract_payload", $"Executable payload completed with exit code: {exitCode}");
                                return exitCode == 0;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        string msg = $"Error while executing payload file '{temporaryFilePath}'";
                        Log.Error(e, msg);
                        TelemetryHelper.pushTelemetryExceptionRecord(e, msg.makeOptional());
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = $"Error while locking file '{temporaryFilePath}'";
                Log.Error(e, msg);
                TelemetryHelper.pushTelemetryExceptionRecord(e, msg.makeOptional());
                return false;
            }
            finally
            {
                try
                {
                    Log.Info("Cleaning up temporary file '{0}'", temporaryFilePath);
                    // Runs after the hash, start or run step on every outcome, and only after the
                    // using blocks have closed this method's handles on the file.
                    File.Delete(temporaryFilePath);
                }
                catch (Exception e)
                {
                    string msg = $"Failed deleting temporary file '{temporaryFilePath}'";
                    Log.Error(e, msg);
                    TelemetryHelper.pushTelemetryExceptionRecord(e, msg.makeOptional());
                }
            }
            
        }

        /// <summary>
        /// Builds the delta folder as a sibling of baseDir named "&lt;last part of
        /// baseDir&gt;_DELTA_&lt;last part of newDir&gt;". For example, C:\out\A and C:\out\B give
        /// C:\out\A_DELTA_B, the folder where applyDelta looks for the extracted delta files.
        /// </summary>
        private static string getDeltaDir(string baseDir, string newDir)
        {
            // infer the new directory name from the base build name (we know that newDir is a build directory)
            // the name of the new build must contain the version information
            // typical deltanames:
            //      build_CI99_deltaq_PCDr_1.46.6961.657_x64_nr
            //      build_CI99_deltaq_PCDr_1.46.6985.1795_x64_nr
            try
            {
                string[] parts = baseDir.Split(Path.DirectorySeparatorChar);
                string[] newParts = newDir.Split(Path.DirectorySeparatorChar);

                if (parts.Length == 0 || newParts.Length == 0)
                {
                    Log.Error($"Could not parse the version for the base directory path");
                    return null;
                }

                string newName = $"{parts[parts.Length - 1]}_DELTA_{newParts[newParts.Length - 1]}";
                // Directory.GetParent returns null for a root path. The resulting exception on
                // FullName is caught and turned into a null result.
                DirectoryInfo parent = Directory.GetParent(baseDir);
                string comboBuildPath = Path.Combine(parent.FullName, newName);
                Log.Info($"Constructed delta directory path: '{comboBuildPath}'");
                return comboBuildPath;
            }
            catch (Exception e)
            {
                string msg = "Failure occurred while retrieving the delta directory";
                Log.Error(e, msg);
                TelemetryHelper.pushTelemetryExceptionRecord(e, msg.makeOptional());
                return null;
            }
        }

        // "baseDir" is the base build dir with z:\...\lib\..\build_blahblah
        // "deltaDir" is the delta to the new build build_blahblah_2
        // fileName is the full path to a particular file in the build

        private static bool applyDeltaFile(string baseDir, string newDir, string deltaDir, string fileName)
        {
            // Each delta entry rebuilds one file of the new build, using the same relative
            // fileName (for example bin\x.dll) under baseDir, deltaDir and newDir. If the base
            // build has no file at that path, the delta entry is the whole new file and is copied.
            // Otherwise it is a patch applied to the base bytes with BsPatch.
            try
            {

                string basePathFull = Path.Combine(baseDir, fileName);
                string deltaFile = Path.Combine(deltaDir, fileName);
                string newPathFull = Path.Combine(newDir, fileName);
                // get directory name for path
                string newPathDirOnly = Path.GetDirectoryName(newPathFull);
                try
                {
                    // A failure to create the folder is only logged. The copy or the Create open
                    // below then fails and returns false.
                    Directory.CreateDirectory(newPathDirOnly);
                }
                catch (Exception exc)
                {
                    Log.Error(exc, "Failed to create new directory \"{0}\"", newPathDirOnly);
                }

                if (!File.Exists(basePathFull))
                {
                    try
                    {
                        // The overwrite flag lets a rerun replace a file already present in the
                        // new build.
                        File.Copy(deltaFile, newPathFull, true);
                    }
                    catch (Exception e)
                    {
                        string msg = $"Failed to copy full delta file '{deltaFile}' to '{newPathFull}'";
                        Log.Error(e, msg);
                        TelemetryHelper.pushTelemetryExceptionRecord(e, msg.makeOptional());
                        return false;
                    }
                }
                else
                {
                    try
                    {
                        using (FileStream baseFile = new FileStream(basePathFull, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (FileStream deltaFileStream = new FileStream(deltaFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                // FileMode.Create truncates any existing file at newPathFull
                                // before the patch output is written.
                                using (FileStream finalFile = new FileStream(newPathFull, FileMode.Create, FileAccess.Write))
                                {
                                    byte[] basePathData = new byte[baseFile.Length];
                                    byte[] deltaFileData = new byte[deltaFileStream.Length];
                                    // Both inputs are loaded whole into memory, and BsPatch writes
                                    // its result straight into finalFile.
                                    baseFile.Read(basePathData, 0, (int)baseFile.Length);
                                    deltaFileStream.Read(deltaFileData, 0, (int)deltaFileStream.Length);

                                    BsPatch.Apply(basePathData, deltaFileData, finalFile);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        string msg = $"Failed to apply delta for file '{fileName}'";
                        Log.Error(e, msg);
                        TelemetryHelper.pushTelemetryExceptionRecord(e, msg.makeOptional());
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = "Error while applying the delta update";
                Log.Error(e, msg);
                Log.Error("  baseDir: {0}", baseDir);
                Log.Error("  newDir: {0}", newDir);
                Log.Error("  deltaDir: {0}", deltaDir);
                Log.Error("  fileName: {0}", fileName);
                TelemetryHelper.pushTelemetryExceptionRecord(e, msg.makeOptional());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds newDir from baseDir plus the extracted delta folder, then removes that folder.
        /// The old build must already exist under the output directory, otherwise nothing is
        /// patched and false is returned.
        /// </summary>
        private static bool applyDelta(string baseDir, string newDir)
        {
            Log.Trace("applyDelta");
            Log.Info("Applying delta install from directory '{0}' to '{1}'", baseDir, newDir);

            //Check if directory we are delta'ing is there.
            if (!Directory.Exists(baseDir))
            {
                Log.Error($"Was expecting to find the base directory to patch:  '{baseDir}'.  Can't patch because the base directory does not exist.");
                return false;
            }

            string deltaDir = getDeltaDir(baseDir, newDir);

            if (deltaDir == null)
            {
                return false;
            }

            try
            {
                if (!Directory.Exists(newDir))
                {
                    try
                    {
                        Directory.CreateDirectory(newDir);
                    }
                    catch (Exception e)
                    {
                        string msg = $"Failed to create the new directory for the delta update '{newDir}'";
                        Log.Error(e, msg);
                        TelemetryHelper.pushTelemetryExceptionRecord(e, msg.makeOptional());
                        return false;
                    }
                }

                // Delta files are made relative to deltaDir so that each relative path can be
                // resolved under baseDir and newDir alike.
                IEnumerable<string> allDeltaFiles = getFiles(deltaDir);
                if (allDeltaFiles == null)
                {
                    return false;
                }
                // Strip the leading directory off of the delta files
                IEnumerable<string> deltaFiles = stripLeadingDirectory(allDeltaFiles, deltaDir);
                Log.Info("Found {0} delta files to be applied", deltaFiles.Count());
                
                // Files are patched in parallel through PLINQ, each writing its own output path.
                // Any single false result fails the whole delta.
                if (deltaFiles.AsParallel().Select(f => applyDeltaFile(baseDir, newDir, deltaDir, f)).Contains(false))
                {
                    Log.Error("Failure apply delta to one or more files");
                    return false;
                }

                return true;
            }
            finally
            {
                // The finally block runs on every exit after deltaDir was computed, success or
                // failure. A failed delete is only logged and does not change the result.
                Log.Info("Cleaning up delta directory '{0}'", deltaDir);
                try
                {
                    Directory.Delete(deltaDir, true);
                }
                catch (Exception e)
                {
                    string msg = "Failed removing intermediate delta directory";
                    Log.Error(e, msg);
                    TelemetryHelper.pushTelemetryExceptionRecord(e, msg.makeOptional());
                }
            }
        }

        // the payload must have a naming convention for its associated files and directory
        // as follows: ParentDir_DELTA_ChildDir
        private static bool extractDeltaCompressedPayload(string outputDir, string resourceName)
        {
            Log.Trace("extractDeltaCompressedPayload");
            // The archive is extracted first, so the delta folder already sits under outputDir
            // when applyDelta looks for it.
            if (!extractCompressedPayload(outputDir, resourceName))
            {
                return false;
            }
            (string oldPath, string newPath) = parseOldNewName(outputDir, resourceName);
            return applyDelta(oldPath, newPath);
        }

        // removes the leading "Installer.payload." prefix and everything from the last "." on
        private static string trimPayloadName(string payloadName)
        {
            try
            {
                // Only the prefix's length of 18 is skipped; its text is not checked. For example,
                // "Installer.payload.A_DELTA_B.delta_compressed" gives "A_DELTA_B". With no later
                // '.', as in "Installer.payload.X", the length is -1, Substring throws and null is
                // returned.
                int startIndex = ("Installer.payload.").Length;
                return payloadName.Substring(startIndex, payloadName.LastIndexOf('.') - (startIndex));
            }
            catch (Exception e)
            {
                string msg = $"Failed to parse the delta directory name '{payloadName}'";
                Log.Error(e, msg);
                TelemetryHelper.pushTelemetryExceptionRecord(e, msg.makeOptional());
                return null;
            }
        }

        /// <summary>
        /// Splits the trimmed name at the first "_DELTA_": the text before it names the old build
        /// and the text after it the new one, both under outputDir. For example, A_DELTA_B with
        /// C:\out gives (C:\out\A, C:\out\B). Without "_DELTA_", IndexOf returns -1, Substring
        /// throws and (null, null) is returned.
        /// </summary>
        private static (string, string) parseOldNewName(string outputDir, string deltaPayloadName)
        {
            try
            {
                string actName = trimPayloadName(deltaPayloadName);

                if (actName == null)
                {
                    Log.Error("Could not parse old and new directory names as the delta directory name failed to parse");
                    return (null, null);
                }

                string oldName = actName.Substring(0, actName.IndexOf("_DELTA_"));
                int chopIndex = (actName.IndexOf("_DELTA_") + ("_DELTA_").Length);
                string newName = actName.Substring(chopIndex);

                // Despite their names, newBuildDir holds the old build path and oldBuildDir the
                // new one, as the log lines show. The returned tuple is therefore (old, new).
                string newBuildDir = Path.Combine(outputDir, oldName);
                string oldBuildDir = Path.Combine(outputDir, newName);

                Log.Info("Old build path: {0}", newBuildDir);
                Log.Info("New build path: {0}", oldBuildDir);

                return (newBuildDir, oldBuildDir);
            }
            catch (Exception e)
            {
                string msg = $"Failed to parse the delta directory name '{deltaPayloadName}'";
                Log.Error(e, msg);
                TelemetryHelper.pushTelemetryExceptionRecord(e, msg.makeOptional());
                return (null, null);
            }
        }

        // assumes payloadName follows the format NAME.payload.RANDOMSTRING
        // where NAME, applyDelta, RANDOMSTRING don't contain "."
        private static string parseNewBuildName(string outputDir, string payloadName)
        {
            // Example: "Installer.payload.build_x64.full_compressed" with outputDir C:\out gives
            // C:\out\build_x64.
            try
            {
                string trimmedName = trimPayloadName(payloadName);

                if (trimmedName == null)
                {
                    Log.Error("Failed to trim the payload name, cannot provide a new build path");
                    return null;
                }

                string newBuildDir = Path.Combine(outputDir, trimmedName);
                Log.Info("New build path: {0}", newBuildDir);

                return newBuildDir;
            }
            catch (Exception e)
            {
                string msg = $"Failed to create new build path for payload '{payloadName}'";
                Log.Error(e, msg);
                TelemetryHelper.pushTelemetryExceptionRecord(e, msg.makeOptional());
                return null;
            }
        }

        // lets you know if compressed or exe files do not exist then it is a combined installer
        public static bool isCombinedInstaller()
        {
            // True only when no resource name ends with ".full_compressed" or ".delta_compressed".
            // Embedded ".exe" resources are not counted, so an assembly with no payload at all
            // also counts as combined.
            string[] resourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            bool hasCompressed = resourceNames.Where(x => x.EndsWith(".full_compressed")).Count() > 0;
            bool hasDeltaCompressed = resourceNames.Where(x => x.EndsWith(".delta_compressed")).Count() > 0;
            return !(hasCompressed || hasDeltaCompressed);
        }

        // extracts either a delta or full compressed payload for an installation to directory "outputDir"
        // returns the directory name of the new build that was just extracted
        public static (bool, string, bool) ExtractPayload(string outputDir)
        {
            Log.Trace("ExtractPayload");
            Log.Debug("Payload output directory: '{0}'", outputDir);
            IEnumerable<string> resourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            IEnumerable<string> payloadNames = resourceNames.Where(x => x.EndsWith(".full_compressed"));
            IEnumerable<string> deltaPayloadNames = resourceNames.Where(x => x.EndsWith(".delta_compressed"));
            IEnumerable<string> executablePayloadNames = resourceNames.Where(x => x.EndsWith(".exe"));

            Log.Info("Found {0} full compressed payloads", payloadNames.Count());
            Log.Info("Found {0} delta compressed payloads", deltaPayloadNames.Count());
            Log.Info("Found {0} executable payloads", executablePayloadNames.Count());
            
	    // variables needed to detect traditional installs and combined installs 
            bool deltaInstallPackage = deltaPayloadNames.Count() > 0;
            bool hasPayload = payloadNames.Count() > 0; // traditional install (32 or 64) or combo

            // A delta payload takes precedence over a full one, and executables are used only when
            // neither exists. Only the first resource of the chosen kind is used, in the order
            // GetManifestResourceNames returns them.
            if (deltaInstallPackage)
            {
                TelemetryHelper.pushTelemetryInstallRecord("extract_payload", "DeltaPayload");

                // pick the first delta payload
                string deltaPayload = deltaPayloadNames.First();
                Log.Info("Discovered delta payload name '{0}'", deltaPayload);

                if (!extractDeltaCompressedPayload(outputDir, deltaPayload))
                {
                    Log.Error("Discovered an error while extracting the delta compressed payload");
                    return (false, null, false);
                }

                Log.Info("Delta compressed payload extracted successfully");
                // Item2 is the directory after "_DELTA_", the new build. The name is parsed again
                // here because extractDeltaCompressedPayload does not return it.
                string newBuildInstallDir = parseOldNewName(outputDir, deltaPayload).Item2;

                return (true, newBuildInstallDir, false);
            }
            else if (hasPayload)
            {
                TelemetryHelper.pushTelemetryInstallRecord("extract_payload", "FullPayload");

                // pick the first "full payload"
                string payload = payloadNames.First();
                Log.Info("Discovered full payload name '{0}'", payload);

                if (!extractCompressedPayload(outputDir, payload))
                {
                    Log.Error("Discovered an error while extracting the full compressed payload");
                    return (false, null, false);
                }

                Log.Info("Full compressed payload extracted successfully");
                // The build directory comes from the resource name alone. If that name cannot be
                // parsed, the result is (true, null, false).
                return (true, parseNewBuildName(outputDir, payload), false);
            }
            else
            {
                // otherwise it must be a combined installer
                // main loop over all exe's installing each one
                TelemetryHelper.pushTelemetryInstallRecord("extract_payload","ExecutablePayload");
                // Executables run one after another in resource order, and the first failure stops
                // the loop. With no executables at all, the loop does nothing and success is
                // returned with outputDir.
                foreach (string executablePayload in executablePayloadNames)
                {
                    Log.Info("Discovered executable payload name '{0}", executablePayload);

                    // we have to maintain the original arguments
                    string commandLineArguments = Environment.CommandLine;
                    // we must ensure the installer does not expect to be run from an MSI
                    // the original arguments must be maintained, and new ones added 
                    commandLineArguments = String.Join(" ", commandLineArguments, "--silent", "--INTERNAL_SkipMultipleInstancesCheck", "--INTERNAL_InvokedByCombinedInstaller", $"--installDirectory \"{outputDir}\"");
                    
                    // Environment.CommandLine begins with this program's own path, so the child
                    // receives that path ahead of the original options and the four appended ones.
                    if (!runExecutablePayload(executablePayload, commandLineArguments))
                    {
                        Log.Error("Failed to install payload '{0}', failing installation", executablePayload);
                        return (false, null, false);
                    }
                }

                // The third element, true, marks the combined route, which makes
                // ExtractAndRunActions skip post-install actions and read the install directory
                // from the registry instead.
                return (true, outputDir, true);
            }
        }
    }
}
