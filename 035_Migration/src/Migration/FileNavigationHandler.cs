/*
 * Browses folders one level at a time across a connection and collects the replies.
 * RequestFolderInformation clears the shared FolderTreeDetails list and hands one
 * FileNavigationRequestPacket per root directory to the connection.
 * HandleFileNavigationRequestAsync answers such a packet: it lists the entries one level below the
 * requested path through the singleton's FolderSizeCalculator and hands back a
 * FileNavigationInfoPacket. HandleFileNavigationInfoPacket turns each reply into a FolderTreeInfo
 * and appends it under a lock. RequestFolderInformation must create FolderTreeDetails before any
 * reply is handled.
 */
namespace Migration
{
    using System;
    using System.Collections.Generic;
    using CalvaDex.Packets.MigrationInfo;
    
    public sealed class FileNavigationHandler
    {
        /// <summary>
        /// Shared result store holding one FolderTreeInfo per handled reply. It is null until
        /// RequestFolderInformation creates it, and each call to that method replaces it with a
        /// fresh list.
        /// </summary>
        public static List<FolderTreeInfo> FolderTreeDetails;
        private readonly FolderSizeCalculator _folderSizeCalculator;
        /// <summary>
        /// Field initializers run before the constructor body, so _workspace is already set when
        /// the constructor passes it to FolderSizeCalculator.
        /// </summary>
        private readonly IWorkspace _workspace = EverythingSearchService.Instance;
        private FileNavigationHandler()
        {
            _folderSizeCalculator = new FolderSizeCalculator(_workspace);
        }
        /// <summary>
        /// Reset to -1 at the start of each RequestFolderInformation call.
        /// </summary>
        public static int RequestState = -1;
        /// <summary>
        /// Lazy in its default mode builds the instance once, on first access to Instance, even
        /// when several threads reach it together.
        /// </summary>
        private static readonly Lazy<FileNavigationHandler> MsInstance = new Lazy<FileNavigationHandler>(() => new FileNavigationHandler());
        private static readonly ILogger _log = LogManager.Instance.GetLogger(StringHolder.Text);
        private static readonly Type _CurrentClassType = typeof(FileNavigationHandler);
        /// <summary>
        /// Returns the instance of FileNavigationHandler
        /// </summary>
        public static FileNavigationHandler Instance
        {
        get
{
 return FileNavigationHandler.MsInstance.Value;
}
}
        /// <summary>
        ///  This API will fetch level wise folder tree info of directories present under the provided path location
        /// </summary>
        /// <param name="path">
        /// Input path whose folder tree info needs to be fetched
        /// </param>
        public async System.Threading.Tasks.Task<List<FileRecord>> FindNextLevelFileInformationAsync(string path) 
        {
            _log.Info(_CurrentClassType, "Start Implementation: FindNextLevelFileInformation");
            try
            {
                List<FileRecord> fileTreeInfo;
                // The two false flags are passed through unchanged, and the result is the entry
                // list for the level directly under path.
                fileTreeInfo = await _folderSizeCalculator.GetNextLevelFileSystemEntriesAsync(path, false, false).ConfigureAwait(false);
                _log.Info(_CurrentClassType, "End Implementation: FindNextLevelFileInformation");
                return fileTreeInfo;
            }
            catch (CdmException fileNavigationException)
            {
                // For access denied, an ErrorPacket is handed to the connection and then the same
                // exception is rethrown, so the caller still sees AccessDenied. Any other
                // CdmException code is rethrown unchanged and is not logged here.
                if (fileNavigationException.ErrorCode == MigrationError.AccessDenied)
                {
                    var errorPacket = new ErrorPacket();
                    errorPacket.ErrorCode = MigrationError.AccessDenied;
                    errorPacket.ErrorDetails = "Trying to view folder tree details for an access denied path";
                    RoutePolicy.GetConnection().ShutDown(errorPacket, false);
                }
                throw;
            }
            catch (Exception ex)
            {
                // This catch only gets non-CdmException failures, because the earlier catch takes
                // every CdmException. The failure is logged and replaced by FileNavigationFailed,
                // which HandleFileNavigationRequestAsync translates further.
                _log.Error(_CurrentClassType, "Finding next level file information failed due to Exception={0}. StackTrace: {1}", MigrationEvents.GetFullExceptionMessage(ex), ex.StackTrace);
                _log.Info(_CurrentClassType, "End Implementation: FindNextLevelFileInformation");
                throw new CdmException(MigrationError.FileNavigationFailed);
            }
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public static void RequestFolderInformation(List<string> RootDirectories)
        {       
            _log.Info(_CurrentClassType, "Start Implementation: RequestFolderInformation");
            // The reset comes before the null check, so RequestState is -1 even when the argument
            // is null.
            RequestState = -1;
            if (RootDirectories == null)
                throw new ArgumentNullException("RootDirectories");

            // A new list drops results from any previous round, and replies handled after this
            // point are added to it.
            FolderTreeDetails = new List<FolderTreeInfo>();

            foreach(var rootDir in RootDirectories)
            {
                _log.Info(_CurrentClassType, $"Requesting folder tree details for directory: {rootDir}");
                // Hands over one request packet per root directory, in list order. An empty list
                // still creates an empty store but hands nothing on.
                RoutePolicy.GetConnection().ShutDown(new FileNavigationRequestPacket 
                {
                    RequestPath = rootDir
                }, false);
            }
            _log.Info(_CurrentClassType, "End Implementation: RequestFolderInformation");
        }
        
        /// <summary>
        /// Handles File Tree Information Request Packet
        /// </summary>
        public static async System.Threading.Tasks.Task HandleFileNavigationRequestAsync(FileNavigationRequestPacket fileNavigationRequestPacket)
        {
            _log.Info(_CurrentClassType, "Start Implementation: HandleFileNavigationRequest");
            if (fileNavigationRequestPacket == null)
                throw new ArgumentNullException("fileNavigationRequestPacket");
            try
            {
                // Goes through the singleton because this handler is static while the calculator
                // is an instance field.
                var fileTreeInfosList = await FileNavigationHandler.Instance.FindNextLevelFileInformationAsync(fileNavigationRequestPacket.RequestPath).ConfigureAwait(false);
                var fileNavigationInfoPacket = new FileNavigationInfoPacket();
                fileNavigationInfoPacket.ParentDirectory = fileNavigationRequestPacket.RequestPath;
                fileNavigationInfoPacket.FileSystemEntryDataTransferObjects = fileTreeInfosList;
                // The reply carries the requested path as ParentDirectory, and the receiving
                // handler stores its FolderTreeInfo under that path.
                RoutePolicy.GetConnection().ShutDown(fileNavigationInfoPacket, false);
                _log.Info(_CurrentClassType, "End Implementation: HandleFileNavigationRequest");
            }
            catch (CdmException ex)
            {
                // Access denied and the search-utility-not-running code are logged and swallowed,
                // so the task completes without an info packet. For access denied,
                // FindNextLevelFileInformationAsync has already handed over an ErrorPacket.
                if (ex.ErrorCode == MigrationError.AccessDenied)
                {
                    _log.Info(_CurrentClassType, "Access denied for the requested directory");
                    _log.Info(_CurrentClassType, "End Implementation: HandleFileNavigationRequest");
                }
                else if (ex.ErrorCode == MigrationError.FileSearchDotNetExeIsNotRunningFileNavigationRequest)
                {
                    _log.Info(_CurrentClassType, "Trying to run filesearch utility without starting everything utility");
                    _log.Info(_CurrentClassType, "End Implementation: HandleFileNavigationRequest");
                }
                else if (ex.ErrorCode == MigrationError.FileNavigationFailed)
                {
                    // A general listing failure is rethrown as FileNavigationRequestFailedAtOldPC
                    // with a fixed message, and the caught exception is not attached to it.
                    _log.MigError(_CurrentClassType, "Unable to fetch folder details");
                    _log.Info(_CurrentClassType, "End Implementation: HandleFileNavigationRequest");
                    throw new CdmException(MigrationError.FileNavigationRequestFailedAtOldPC, "Fetching folder details on Old PC failed");
                }
                else
                {
                    _log.Error(_CurrentClassType, "Handling file navigation request failed due to Exception={0}. StackTrace: {1}", MigrationEvents.GetFullExceptionMessage(ex), ex.StackTrace);
                    _log.Info(_CurrentClassType, "End Implementation: HandleFileNavigationRequest");
                    throw;
                }
            }
            catch(Exception ex)
            {
                _log.Error(_CurrentClassType, "Handling file navigation request failed due to Exception={0}. StackTrace: {1}", MigrationEvents.GetFullExceptionMessage(ex), ex.StackTrace);
                _log.Info(_CurrentClassType, "End Implementation: HandleFileNavigationRequest");
                throw;
            }
        }

        /// <summary>
        /// This API handles file tree information 
        /// data recevied from other end
        /// </summary>
        public static void HandleFileNavigationInfoPacket(FileNavigationInfoPacket fileNavigationInfoPacket)
        {
            if (fileNavigationInfoPacket == null)
                throw new ArgumentNullException("fileNavigationInfoPacket");

            _log.Info(_CurrentClassType, "Start Implementation: HandleFileNavigationInfoPacket");

            _log.Info(_CurrentClassType, "Processing file tree info for root directory: " + fileNavigationInfoPacket.ParentDirectory);
            List<FolderEntry> folderTreeDetailsList = new List<FolderEntry>();

            long totalFilesCount = 0;
            _log.Info(_CurrentClassType, "Construction folder tree details list");
            // An empty entry list still adds a FolderTreeInfo with no entries and a total of 0.
            foreach (var fileInfo in fileNavigationInfoPacket.FileSystemEntryDataTransferObjects)
            {
                // Only an entry type whose name is exactly File, compared case-sensitively, counts
                // as a file. Every other value is handled as a folder.
                if (string.Equals(fileInfo.FileSystemObjectType.ToString(), "File", StringComparison.Ordinal))
                {
                    _log.Info(_CurrentClassType, "Adding File <!{0}!> to folder details", fileInfo.Name);
                    folderTreeDetailsList.Add(new FolderEntry
                    {
                        Path = fileInfo.Path,
                        FilesCount = fileInfo.FilesCount,
                        TotalFileSize = fileInfo.Size
                    });
                    
                }
                else
                {
                    _log.Info(_CurrentClassType, "Adding Folder <!{0}!> to folder details", fileInfo.Name);
                    // Folders get a trailing backslash, so C:\Data becomes C:\Data\. Folder paths
                    // therefore end in a separator, while file paths are stored as received.
                    folderTreeDetailsList.Add(new FolderEntry
                    {
                        Path = fileInfo.Path + "\\",
                        FilesCount = fileInfo.FilesCount,
                        TotalFileSize = fileInfo.Size
                    });
                }
                // Files and folders are summed alike, so entries with FilesCount 1 and 40 give a
                // total of 41.
                totalFilesCount += fileInfo.FilesCount;
            }
            _log.Info(_CurrentClassType, "Adding folder tree info for <!" + fileNavigationInfoPacket.ParentDirectory + "!>");
            // Add is serialized by locking on the list itself. If RequestFolderInformation has not
            // run, FolderTreeDetails is null and the lock statement throws ArgumentNullException.
            lock (FolderTreeDetails)
            {
                FolderTreeDetails.Add(new FolderTreeInfo
                {
                    Path = fileNavigationInfoPacket.ParentDirectory,
                    FolderDetails = folderTreeDetailsList,
                    TotalFilesCount = totalFilesCount
                });
            }
            _log.Info(_CurrentClassType, "End Implementation: HandleFileNavigationInfoPacket");
        }
    }
}
