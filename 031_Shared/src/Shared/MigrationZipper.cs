using log4net;
using System;
using System.IO;
using System.IO.Compression;

namespace Shared
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class MigrationZipper:IKeyMatcher
    {
        /// <summary>
        /// Logger for the class
        /// </summary>
        private static readonly ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Packages a folder into a ZIP file.
        /// </summary>
        /// <param name="pathToMigrationFiles">Path to migration files (e.g. "C:\Migration Directory\ExportData")</param>
        /// <param name="zippedFileDestination">Destination of zipped file</param>
        /// <returns>True if zip file is created</returns>
        public bool Matches(string pathToMigrationFiles, string zippedFileDestination)
        {
            _logger.DebugFormat("Start Implementation: ZipFiles(pathToMigrationFiles=<{0}>, zippedFileDestination=<{1}>)", pathToMigrationFiles, zippedFileDestination);
            
            // Stays false on any caught exception or when the file is missing after the call, so
            // false alone cannot tell which failure occurred.
            bool wasZippedFileCreated = false;

            // Only the listed exception types are caught and logged; any other type reaches the
            // caller.
            try
            {
                // Option to include folder in root of Zip folder
                ZipFile.CreateFromDirectory(pathToMigrationFiles, zippedFileDestination, CompressionLevel.NoCompression, false);

                //Confirm zipped file was created
                if (File.Exists(zippedFileDestination))
                {
                    _logger.DebugFormat("Zipped file created at path=<{0}>", zippedFileDestination);
                    wasZippedFileCreated = true;
                }
            }
            catch (ArgumentException argumentException)
            {
                _logger.Error(CDMConstants.EXCEPTION_OCCURRED_GENERAL_MESSAGE, argumentException);
            }
            catch (PathTooLongException pathTooLongException)
            {
                _logger.Error(CDMConstants.EXCEPTION_OCCURRED_GENERAL_MESSAGE, pathTooLongException);
            }
            catch (DirectoryNotFoundException directoryNotFoundException)
            {
                _logger.Error(CDMConstants.EXCEPTION_OCCURRED_GENERAL_MESSAGE, directoryNotFoundException);
            }
            catch (IOException ioException)
            {
                _logger.Error(CDMConstants.EXCEPTION_OCCURRED_GENERAL_MESSAGE, ioException);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                _logger.Error(CDMConstants.EXCEPTION_OCCURRED_GENERAL_MESSAGE, unauthorizedAccessException);
            }
            catch (NotSupportedException notSupportedException)
            {
                _logger.Error(CDMConstants.EXCEPTION_OCCURRED_GENERAL_MESSAGE, notSupportedException);
            }


            // Logged on both success and caught failure paths, since catches fall through here.
            _logger.DebugFormat("End Implementation: ZipFiles(pathToMigrationFiles=<{0}>, zippedFileDestination=<{1}>)", pathToMigrationFiles, zippedFileDestination);
            
            return wasZippedFileCreated;
        }//End Function - Matches

    }//End Class - MigrationZipper
}// End Namespace - Shared
