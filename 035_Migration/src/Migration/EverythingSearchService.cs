/*
 * Runs file and folder searches against an external index engine, one query at a time on a single
 * background worker thread. SearchFilesAsync turns a path, flags and optional inclusion folders
 * into query text and hashes it into a cache key. It then returns a cached list, waits on an
 * in-progress marker, or queues an EsJob and blocks until the worker signals it.
 * GetFolderAndFileImpl runs the engine query with retries and restarts, drops excluded names
 * through ValuesMatch, sorts entries by attribute bits in QueryAll and stores the list in the
 * shared cache. OpenShell, Refresh and ClearEsJobs manage the engine process, the worker thread
 * and the StartNewProcess flag that waiting callers and the worker check to abandon work. Reset
 * and CleanupInitializationFile write and blank the engine's ini options.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MimeLio;

namespace Migration
{
    /// <summary>
    /// Singleton: the private constructor is reached only through Instance, while the cache, job
    /// queue, worker thread and process handle are static and shared by every caller.
    /// </summary>
    public sealed class EverythingSearchService : IWorkspace
    {
        #region "Member Variables"

        /// <summary>
        /// Static initializers run in declaration order, so the logger and idType must stay above
        /// fields such as userFolderExclusions whose initializers log through them.
        /// </summary>
        private static readonly ILogger debugLogger = LogManager.Instance.GetLogger(null);
        private static readonly System.Type idType = typeof(EverythingSearchService);

        #endregion "Member Variables"

        #region "Constants"

        private const string STR_EVERTYTHING_PROCESS_STARTUP_COMMAND = "-startup";
        private const string STR_EVERTYTHING_PROCESS_STARTUP_NODB_COMMAND = "-startup -nodb";
        private const string STR_EVERTYTHING_PROCESS_CLOSE_COMMAND = "-exit";
        private const int QueryInProgressCheckInterval = 50;

        #endregion "Constants"

        #region "Member Variables"

        /// <summary>
        /// Read once at type load. True starts the engine with the plain startup switch and lets
        /// Refresh delete the database file; false adds the no-database switch and skips that
        /// deletion.
        /// </summary>
        private static readonly bool CommitEverythingDatabaseToFileSystem = Convert.ToBoolean(ConfigReader.GetValue(SettingScope.Defaults, "CommitEverythingDatabaseToFileSystem", true), CultureInfo.InvariantCulture);
        private static readonly string INI_OPTION_FOR_CSE = "Everything";
        /// <summary>
        /// Shared marker stored in queryLevelCache while a query runs. It is found by reference
        /// comparison, so only this one instance means in progress; an ordinary empty list is a
        /// finished result.
        /// </summary>
        private static readonly List<FileRecord> QUERY_INPROGRESS = new InProgressList();

        /// <summary>
        /// Held in SearchFilesAsync around each 50 ms poll of an in-progress key, so only one
        /// waiting caller inspects or claims a key at a time.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>
        /// Queue between callers of SearchFilesAsync and the worker thread. It is not readonly
        /// because DisposeEverythingThread replaces it with a fresh collection.
        /// </summary>
        private static System.Collections.Concurrent.BlockingCollection<EsJob> blockingCollection = new System.Collections.Concurrent.BlockingCollection<EsJob>();

        /// <summary>
        /// Maps the MD5 hex of a query text to its result list, to the in-progress marker, or
        /// briefly to null. It is cleared by InvalidateEverythingCache2 and
        /// DisposeEverythingThread.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, List<FileRecord>> queryLevelCache = new System.Collections.Concurrent.ConcurrentDictionary<string, List<FileRecord>>();
        /// <summary>
        /// Two-character drive prefix of the Windows folder, such as C:, which ValuesMatch compares
        /// exactly against search paths.
        /// </summary>
        private static readonly string osDriveName = GetOSDriveName();

        /// <summary>
        /// Newline-split name lists. Root-level names are tested only for entries directly under
        /// the OS drive, and any-level names for entries under any searched folder.
        /// </summary>
        private static readonly List<string> rootLevelExclusions = PatternExclusions.GetExclusions("Everything", Choice.First, null).Split('\n').ToList();
        private static readonly List<string> anyLevelExclusions = PatternExclusions.GetExclusions("Everything", Choice.Second, null).Split('\n').ToList();
        /// <summary>
        /// Newline-separated paths of the non-folder profiles, each with its drive prefix removed,
        /// built once at type load.
        /// </summary>
        private static readonly List<string> userFolderExclusions = GetUserFolderExclusion(true).Split('\n').ToList();

        /// <summary>
        /// Path of the first folder profile, or null when there is none. ValuesMatch applies the
        /// home-folder exclusions only to entries directly inside this folder.
        /// </summary>
        private static readonly string profileFolderPath = UserProfileProvider.GetUserProfiles().Where(p => p.IsFolder).Select(p => p.Path).FirstOrDefault();
        private string loggedInUserHomeLocation;
        /// <summary>
        /// Exclusion text per drive name, built by ReadSetting. The key is the drive alone, so a
        /// later call with the other format flag gets the text that was stored first.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> loggedInUserHomeLocationCache = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();

        /// <summary>
        /// Lazy defaults to thread-safe creation, so concurrent first reads of Instance build one
        /// object.
        /// </summary>
        private static readonly Lazy<EverythingSearchService> _instance = new Lazy<EverythingSearchService>(() => new EverythingSearchService());
        /// <summary>
        /// Engine query handle, assigned by the constructor and used by GetFolderAndFileImpl on the
        /// worker thread.
        /// </summary>
        private static IRecordStore everythingSDK;
        /// <summary>
        /// Single consumer of blockingCollection. Null means none is running, and
        /// StartEverythingProcess creates one only when it is null.
        /// </summary>
        private static Thread jobProcessorThread;
        /// <summary>
        /// Engine process started by OpenShell. It stays null when
        /// EverythingApi.StartsEngineProcess is false.
        /// </summary>
        private static Process sDEverythingProcess;
        /// <summary>
        /// True while the engine is stopped or being reset. It starts true so the first OpenShell
        /// launches. Refresh and ClearEsJobs set it, and the wait and retry loops return empty
        /// lists when they see it.
        /// </summary>
        private static bool StartNewProcess = true;

        /// <summary>
        /// Guards the process and worker-thread lifecycle in OpenShell, StartEverythingProcess,
        /// ClearEsJobs and Refresh. Monitor locks are reentrant, so the nested lock
        /// StartEverythingProcess takes when called from OpenShell does not block.
        /// </summary>
        private static readonly object locker1 = new object();

        private EverythingSearchService()
        {
            loggedInUserHomeLocation = string.Join(" ", UserProfileProvider.GetUserProfiles()
                .Where(p => p.IsFolder)
                .Select(p => p.Path.Substring(p.Path.IndexOf("\\", StringComparison.InvariantCulture) + 1)));
            everythingSDK = EverythingApi.GetInstance();
        }

        public static EverythingSearchService Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        /// <summary>
        /// Returns the drive-less home location, which ReadSetting may have refilled.
        /// </summary>
        public string GetCurrentUser()
        {
            return loggedInUserHomeLocation;
        }

        #endregion "Member Variables"

        /// <summary>
        /// Applies and then validates the console encoding setting for both engine executables at
        /// high priority. RunProcess calls it before each start.
        /// </summary>
        public void ValidateEverything()
        {
            debugLogger.LogVerbose(idType, "Start Implementation: ValidateEverything");
            ConsoleEncodingSetter.Apply(PathProvider.GetSearchServicePath(), PriorityLevel.High);
            ConsoleEncodingSetter.Validate(PathProvider.GetSearchServicePath());
            ConsoleEncodingSetter.Apply(PathProvider.GetHiddenSearchServicePath(), PriorityLevel.High);
            ConsoleEncodingSetter.Validate(PathProvider.GetHiddenSearchServicePath());
            debugLogger.LogVerbose(idType, "End Implementation: ValidateEverything");
        }

        /// <summary>
        /// Starts the engine only when the stop flag is set or the tracked process is missing or
        /// has exited, so repeated calls reuse a live process. The flag is cleared under locker1
        /// before the launch.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public Process OpenShell()
        {
            debugLogger.LogVerbose(idType, "Start Implementation: StartUtility");
            lock (locker1)
            {
                if (StartNewProcess || sDEverythingProcess == null || sDEverythingProcess.HasExited)
                {
                    StartNewProcess = false;

                    string args = (CommitEverythingDatabaseToFileSystem) ? STR_EVERTYTHING_PROCESS_STARTUP_COMMAND : STR_EVERTYTHING_PROCESS_STARTUP_NODB_COMMAND;
                    // When the API reports that it does not start its own process, no process is
                    // created and null is returned, but the worker thread is still started.
                    sDEverythingProcess = EverythingApi.StartsEngineProcess ? EverythingLocalSystemProcess(args) : null;

                    StartEverythingProcess();
                }
            }
            debugLogger.LogVerbose(idType, "End Implementation: StartUtility");
            return sDEverythingProcess;
        }

        /// <summary>
        /// Creates the background worker only once. IsBackground lets the host process exit without
        /// joining it.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void StartEverythingProcess()
        {
            lock (locker1)
            {
                if (jobProcessorThread == null)
                {
                    Thread inst = new Thread(ProcessJobs);
                    inst.IsBackground = true;
                    jobProcessorThread = inst;
                    jobProcessorThread.Start();
                }
            }
        }

        /// <summary>
        /// Launches the non-hidden executable path (hidden=false) with the given switches.
        /// RunProcess still hides the window.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private Process EverythingLocalSystemProcess(string command)
        {
            debugLogger.LogVerbose(idType, "Start Implementation: EverythingLocalSystemProcess(command=<{0}>)", command);
            var processInstance = new Process();
            processInstance = RunProcess(processInstance, command, false);
            debugLogger.LogVerbose(idType, "End Implementation: EverythingLocalSystemProcess(command=<{0}>)", command);
            return processInstance;
        }

        /// <summary>
        /// Callers asking for the same path and flags share one engine query. The first caller adds
        /// the in-progress marker and queues a job, and later callers poll the cache until a result
        /// appears. An empty list comes back when the engine is stopping or a migration stop
        /// arrives.
        /// </summary>
        public async Task<List<FileRecord>> SearchFilesAsync(string path, bool matchCase, bool isFolderSearch, List<string> inclusions = null)
        {
            List<FileRecord> response = null;
            debugLogger.LogVerbose(idType, "Start Implementation: GetFolderAndFile(path=<{0}>, cse={1}, isf={2}, inclusions={3})", path, matchCase, isFolderSearch, inclusions?.Count);
            string key = null;
            string shortKey = null;

            try
            {
                var queryBuilder = new StringBuilder();
                string command = null;
                // With inclusions, the query text holds the built parent: expression. That command
                // is passed to the worker so it runs that expression instead of the plain parent:
                // query.
                if (inclusions != null && inclusions.Count > 0)
                {
                    command = BuildSearchQuery(path, inclusions);
                    queryBuilder.Append("<").Append(command);
                }
                else
                {
                    queryBuilder.Append("<").Append(path);
                }
                // Flags become True or False text. For path C:\Data with matchCase false and
                // isFolderSearch true, the query is <C:\Data>|cse=False||isf=True|, so each flag
                // combination gets its own cache entry.
                queryBuilder.Append(">|cse=").Append(matchCase).Append("|").Append("|isf=").Append(isFolderSearch).Append("|");
                string query = queryBuilder.ToString();

                // The short key is used only in logs; the MD5 key indexes the cache.
                shortKey = GetShortKey(query);
                key = GetHashedText(query);
                debugLogger.LogVerbose(idType, "Created Key: {0}, shortKey: <!{1}!> for path: <{2}>", key, shortKey, path);

                List<FileRecord> cachedValue;
                // A hit means another call is running or has finished this query, and this branch
                // returns without queueing a job.
                if (queryLevelCache.TryGetValue(key, out cachedValue))
                {
                    // Loops while the stored value is the in-progress marker. Stop checks run
                    // before and after each 50 ms sleep, so a shutdown is noticed within one poll.
                    while (cachedValue == QUERY_INPROGRESS)
                    {
                        if (StartNewProcess)
                        {
                            debugLogger.LogInfo(idType, "Everything utility stopped. Returning from GetFolderAndFile");
                            response = new List<FileRecord>();
                            return response;
                        }

                        if (MigrationManager.GetNamedPipeServerStopReceived())
                        {
                            debugLogger.LogInfo(idType, "Migration stop sent. Returning from GetFolderAndFile");
                            response = new List<FileRecord>();
                            return response;
                        }

                        // Infer that our query is not complete.
                        lock (locker)
                        {
                            // The sleep is taken inside locker, so waiting callers poll one at a
                            // time, at roughly one poll every 50 ms across all of them.
                            debugLogger.LogDebug(idType, "Current value=<{0}> for key={1}, shortKey: <!{2}!>)", cachedValue, key, shortKey);
                            Thread.Sleep(QueryInProgressCheckInterval);
                            if (StartNewProcess)
                            {
                                debugLogger.LogInfo(idType, "Everything utility stopped. Returning from GetFolderAndFile");
                                response = new List<FileRecord>();
                                return response;
                            }

                            if (MigrationManager.GetNamedPipeServerStopReceived())
                            {
                                debugLogger.LogInfo(idType, "Migration stop sent. Returning from GetFolderAndFile");
                                response = new List<FileRecord>();
                                return response;
                            }
                            else if (queryLevelCache.TryGetValue(key, out cachedValue))
                            {
                                // A null value is claimed by storing the marker, and then the loop
                                // ends. The code after the loop returns null in this case without
                                // queueing a job.
                                if (cachedValue == null)
                                {
                                    debugLogger.LogVerbose(idType, "1. Logger for debugging the value={0}, key={1}, shortKey: <!{2}!>", cachedValue, key, shortKey);
                                    queryLevelCache[key] = QUERY_INPROGRESS;
                                    break;
                                }
                                else if (cachedValue != QUERY_INPROGRESS)
                                {
                                    // The worker has stored a real list, so it is returned
                                    // directly. All callers of one key share the same list
                                    // instance.
                                    debugLogger.LogVerbose(idType, "2. Returning cached results which were found. Count={0} for key={1}, shortKey: <!{2}!>", cachedValue.Count, key, shortKey);
                                    response = cachedValue;
                                    return response;
                                }
                            }
                            else
                            {
                                // The key has vanished, as after a cache clear. The marker is
                                // re-added and the loop ends with cachedValue null from the failed
                                // TryGetValue, so null is returned.
                                debugLogger.LogDebug(idType, "3. Logger for debugging TryGetValue false. value=<{0}>, key={1}, shortKey: <!{2}!>", cachedValue, key, shortKey);
                                if (!queryLevelCache.TryAdd(key, QUERY_INPROGRESS))
                                {
                                    debugLogger.LogError(idType, "3. Could not add QUERY_INPROGRESS. value=<{0}>, key={1}, shortKey: <!{2}!>", cachedValue, key, shortKey);
                                }
                                break;
                            }
                        }
                    }
                    if (cachedValue != null && cachedValue != QUERY_INPROGRESS)
                    {
                        debugLogger.LogVerbose(idType, "End Implementation: GetFolderAndFile(path=<{0}>, cse={1}, isf={2}. Returning already cached results. Count={3} for key={4}, shortKey: <!{5}!>", path, matchCase, isFolderSearch, cachedValue.Count, key, shortKey);
                        response = cachedValue;
                        return response;
                    }
                    else
                    {
                        // Only null reaches here, because the loop ends either on a real list or
                        // on a break with null.
                        debugLogger.LogVerbose(idType, "4. Value not valid. value={0}, key={1}, shortKey: <!{2}!>", cachedValue, key, shortKey);
                        response = cachedValue;
                        return response;
                    }
                }

                // On a cache miss, the key is marked in progress before queueing so that
                // concurrent callers with the same key wait instead of queueing again. If another
                // caller added the key first, TryAdd fails and is logged, and this call still
                // queues its own job.
                debugLogger.LogDebug(idType, "Added value=<{0}> for command - key={1}, shortKey: <!{2}!>", QUERY_INPROGRESS, key, shortKey);
                if (!queryLevelCache.TryAdd(key, QUERY_INPROGRESS))
                {
                    debugLogger.LogError(idType, "Could not add QUERY_INPROGRESS. value=<{0}> and key={1}, shortKey: <!{2}!>", cachedValue, key, shortKey);
                }

                // The worker sets this event on each of its exit paths, including early stop
                // returns and its finally block. DisposeEverythingThread also sets it for jobs
                // still left in the queue.
                using (var ese = new ManualResetEvent(false))
                {
                    blockingCollection.Add(new EsJob(ese, key, shortKey, path, matchCase, isFolderSearch, command));
                    debugLogger.LogVerbose(idType, "Added ESJob. Waiting for completion. path=<{0}>, key={1}, shortKey: <!{2}!>", path, key, shortKey);
                    ese.WaitOne();
                }

                // A reset or stop during the wait overrides any stored value with an empty list.
                if (StartNewProcess)
                {
                    debugLogger.LogVerbose(idType, "Everything utility stopped. Returning from GetFolderAndFile. path=<{0}>, key={1}, shortKey: <!{2}!>", path, key, shortKey);
                    response = new List<FileRecord>();
                    return response;
                }
                else if (MigrationManager.GetNamedPipeServerStopReceived())
                {
                    debugLogger.LogVerbose(idType, "Migration stop sent. Skipping everything call. path=<{0}>, key={1}, shortKey: <!{2}!>", path, key, shortKey);
                    response = new List<FileRecord>();
                    return response;
                }
                // Returns what the worker left under the key. That is its result list, or the
                // in-progress marker (an empty list) when no list was stored, or null if the cache
                // was cleared meanwhile.
                queryLevelCache.TryGetValue(key, out response);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and rethrown, and the finally block still logs the end
                // with the result count.
                debugLogger.LogException(idType, "Searching specific files failed due to Exception=", ex);
                throw;
            }
            finally
            {
                debugLogger.LogVerbose(idType, "End Implementation: GetFolderAndFile(path=<{0}>, cse={1}, isf={2}), result count={3}, key={4}, shortKey: <!{5}!>", path, matchCase, isFolderSearch, response?.Count, key, shortKey);
            }
            return response;
        }

        /// <summary>
        /// Produces the uppercase hex of the MD5 of the UTF-8 text, always 32 characters, used as
        /// the cache key.
        /// </summary>
        private static string GetHashedText(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                byte[] hash = md5.ComputeHash(bytes);
                var builder = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    builder.Append(hash[i].ToString("X2"));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Keeps log lines short. A text over 200 characters becomes &lt; plus its first 197
        /// characters plus &gt;..., 202 characters in all, and the full text is logged once at
        /// debug level.
        /// </summary>
        private static string GetShortKey(string key)
        {
            string shortKey = null;
            if (key != null && key.Length > 200)
            {
                shortKey = "<" + key.Substring(0, 197) + ">...";
                debugLogger.LogDebug(idType, "Trimmed key. Original key={0}", key);
            }
            else
            {
                shortKey = key;
            }
            return shortKey;
        }

        /// <summary>
        /// Clears the per-drive home exclusions and all query results, including in-progress
        /// markers. A caller polling such a key then takes the missing-key path in
        /// SearchFilesAsync.
        /// </summary>
        public void InvalidateEverythingCache2()
        {
            debugLogger.LogInfo(idType, "Start Implementation: InvalidateEverythingCache()");
            loggedInUserHomeLocationCache.Clear();
            if (queryLevelCache != null)
            {
                debugLogger.LogInfo(idType, "Ready to invalidate everything cache");
                queryLevelCache.Clear();
                debugLogger.LogInfo(idType, "Invalidated everything cache");
            }
            debugLogger.LogInfo(idType, "End Implementation: InvalidateEverythingCache()");
        }

        /// <summary>
        /// Worker loop. It takes jobs one at a time in queue order and blocks while the queue is
        /// empty. Callers read results from the cache, not from this return value. The 100 ms pause
        /// spaces successive engine queries.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void ProcessJobs()
        {
            debugLogger.LogInfo(idType, "Start Implementation: ProcessJobs()");
            foreach (var job in blockingCollection.GetConsumingEnumerable(CancellationToken.None))
            {
                var results = GetFolderAndFileImpl(job.esCompletionEvent, job.key, job.shortKey, job.path, job.matchCase, job.isFolderSearch, job.command);
                Task.Delay(100).Wait();
            }
            debugLogger.LogInfo(idType, "End Implementation: ProcessJobs()");
        }

        /// <summary>
        /// Does nothing when the queue is empty. Otherwise, under locker1, the stop flag is raised
        /// so waiters and the worker give up, the worker is replaced, and the flag is cleared
        /// again.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void ClearEsJobs()
        {
            debugLogger.LogVerbose(idType, "Start Implementation: ClearESJobs() jobCount: {0}", blockingCollection.Count);
            lock (locker1)
            {
                if (blockingCollection.Count > 0)
                {
                    StartNewProcess = true;
                    DisposeEverythingThread();
                    debugLogger.LogInfo(idType, "Initiating JobProcessorThread.");
                    StartEverythingProcess();
                    debugLogger.LogInfo(idType, "Initiated JobProcessorThread.");
                    StartNewProcess = false;
                }
            }
            debugLogger.LogVerbose(idType, "End Implementation: ClearESJobs() jobCount: {0}", blockingCollection.Count);
        }

        /// <summary>
        /// Ends the worker, wakes each caller still blocked on a queued job, then swaps in an empty
        /// queue and clears the cache. Both callers, ClearEsJobs and Refresh, hold locker1 around
        /// it.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void DisposeEverythingThread()
        {
            try
            {
                debugLogger.LogInfo(idType, "Aborting jobProcessorThread");
                // Any exception from Abort is logged and ignored. The field is cleared either way,
                // so StartEverythingProcess can create a new worker.
                jobProcessorThread.Abort();
                debugLogger.LogInfo(idType, "Aborted jobProcessorThread");
            }
            catch (Exception ex)
            {
                debugLogger.LogInfo(idType, "Thread aborted: " + ex.Message);
            }
            jobProcessorThread = null;

            // Releases only the jobs still in the queue. The job being run sets its event from its
            // own finally block.
            foreach (var job in blockingCollection)
            {
                debugLogger.LogVerbose(idType, "Releasing ESJob: {0}", job);
                job.esCompletionEvent.Set();
                debugLogger.LogVerbose(idType, "Released ESJob: {0}", job);
            }

            debugLogger.LogVerbose(idType, "Waiting till QueryInProgressCheckInterval: {0}", QueryInProgressCheckInterval);
            // Waits 55 ms, a little over the 50 ms poll interval named in the log line, before the
            // queue and cache are reset.
            Task.Delay(55).Wait();
            debugLogger.LogInfo(idType, "Resetting ESJobs.");
            // The queue is replaced rather than drained, and the next worker consumes from the new
            // collection.
            blockingCollection = new System.Collections.Concurrent.BlockingCollection<EsJob>();
            debugLogger.LogInfo(idType, "Clearing queryCache.");
            queryLevelCache.Clear();
        }

        /// <summary>
        /// Runs on the worker thread for one job. Every path through it sets esCompletionEvent, and
        /// a non-null result is stored in the cache only when no stop was requested.
        /// </summary>
        private List<FileRecord> GetFolderAndFileImpl(ManualResetEvent esCompletionEvent, string key, string shortKey, string path, bool matchCase, bool isFolderSearch, string command)
        {
            List<FileRecord> results = null;
            debugLogger.LogVerbose(idType, "Start Implementation: GetFolderAndFileImpl(path=<{0}>, cse={1}, isf={2}, key={3}, shortKey: <!{4}!>)", path, matchCase, isFolderSearch, key, shortKey);

            if (StartNewProcess)
            {
                debugLogger.LogInfo(idType, "Everything utility stopped. Returning from GetFolderAndFile");
                esCompletionEvent.Set();
                return new List<FileRecord>();
            }
            if (MigrationManager.GetNamedPipeServerStopReceived())
            {
                debugLogger.LogInfo(idType, "Migration stop sent. Skipping everything call.");
                esCompletionEvent.Set();
                return new List<FileRecord>();
            }
            // Another job for the same key may have finished while this one waited in the queue,
            // so its result is reused without querying the engine.
            if (queryLevelCache.TryGetValue(key, out results) && results != QUERY_INPROGRESS)
            {
                debugLogger.LogVerbose(idType, "Found cached fileSytemEntry. Returning: path=<{0}>, cse={1}, isf={2}, key={3}, shortKey: <!{4}!>", path, matchCase, isFolderSearch, key, shortKey);
                esCompletionEvent.Set();
                return results;
            }

            try
            {
                // Inclusion queries run the built expression with SetVersion(6). Plain queries ask
                // for the direct children of path with SetVersion(1).
                if (command != null)
                {
                    everythingSDK.SetVersion(6u);
                    everythingSDK.ParseIndex(command);
                }
                else
                {
                    everythingSDK.SetVersion(1u);
                    everythingSDK.ParseIndex("parent:\"" + path + "\"");
                }
                everythingSDK.SetFlags(275u);

                bool querySucceeded = false;
                // Allows up to 15 attempts. Because of the post-decrement, attempt n sees
                // remainingAttempts equal to 15 minus n, so the value 5 checked below is reached
                // on the 10th attempt.
                int remainingAttempts = 15;
                bool restartAttempted = false;
                while (!querySucceeded && remainingAttempts-- > 0)
                {
                    if (StartNewProcess)
                    {
                        debugLogger.LogInfo(idType, "Everything utility stopped. Returning from GetFolderAndFile");
                        return new List<FileRecord>();
                    }
                    if (MigrationManager.GetNamedPipeServerStopReceived())
                    {
                        debugLogger.LogInfo(idType, "Migration stop sent. Skipping everything call.");
                        break;
                    }

                    // Runs the query; false leads to the error handling below. The stop checks on
                    // both sides keep a reset from waiting through a further attempt.
                    querySucceeded = everythingSDK.TrySetMode(true);

                    if (StartNewProcess)
                    {
                        debugLogger.LogInfo(idType, "Everything utility stopped. Returning from GetFolderAndFile");
                        return new List<FileRecord>();
                    }
                    if (MigrationManager.GetNamedPipeServerStopReceived())
                    {
                        debugLogger.LogInfo(idType, "Migration stop sent. Skipping everything call.");
                        break;
                    }

                    if (!querySucceeded)
                    {
                        int errorCode = everythingSDK.ReadOrdinal();
                        debugLogger.LogError(idType, "Everything SDK query failed for path: {0} with error code: {1}", path, errorCode);
                        // For error code 2 with no process, or with an exited one, OpenShell
                        // relaunches the engine. With a live process the loop waits 2 s, and on
                        // the 10th attempt it also forces one restart.
                        if (errorCode == 2)
                        {
                            if (sDEverythingProcess == null)
                            {
                                debugLogger.LogVerbose(idType, "Everything process not available. Starting a new process.");
                                var esProcess = OpenShell();
                                debugLogger.LogVerbose(idType, "Everything process startup complete.");
                            }
                            else if (sDEverythingProcess.HasExited)
                            {
                                debugLogger.LogVerbose(idType, "Everything process has already exited. Starting a new process.");
                                var esProcess = OpenShell();
                                debugLogger.LogVerbose(idType, "Everything process startup complete.");
                            }
                            else
                            {
                                debugLogger.LogVerbose(idType, "Everything process startup not yet complete.");
                                Task.Delay(2000).Wait();
                                if (remainingAttempts == 5)
                                {
                                    debugLogger.LogVerbose(idType, "Triggering restart of Everything process");
                                    restartAttempted = RestartEverythingProcess(restartAttempted);
                                    Task.Delay(2000).Wait();
                                }
                            }
                        }
                        else
                        {
                            // Any other error code restarts the engine the first time and only
                            // sleeps 1 s on later occurrences, because restartAttempted is carried
                            // through the loop.
                            debugLogger.LogError(idType, "Unhandled error code: {0}", errorCode);
                            restartAttempted = RestartEverythingProcess(restartAttempted);
                        }
                    }
                }

                // After a stop the results are not read. results stays null, so the finally block
                // returns an empty list and caches nothing.
                if (!StartNewProcess && !MigrationManager.GetNamedPipeServerStopReceived())
                {
                    if (!querySucceeded)
                    {
                        debugLogger.LogException(idType, "Failed to start everything search process.");
                        // This exception is caught by the general handler below, which logs and
                        // reports it, so the waiting caller is released without seeing an
                        // exception.
                        throw new CdmException((int)ErrorTypes.GatherOldPCDriveInformationFailed, "Failed to start everything search process.", false, new string[0]);
                    }

                    List<string> matchedPaths = null;
                    // matchCase does double duty here. It gathers system-attribute paths for
                    // SystemExcludedPaths, and it keeps excluded names in the scan so their system
                    // bit can still be checked.
                    if (matchCase)
                    {
                        matchedPaths = new List<string>();
                    }

                    // Result count of the finished query. results is sized to it, but excluded and
                    // system entries can leave the list shorter.
                    uint resultCount = everythingSDK.ReadBlockSize();
                    debugLogger.LogVerbose(idType, "Everything call SUCCESS(path=<{0}>, result count={1}, key={2}, shortKey: <!{3}!>", path, resultCount, key, shortKey);
                    results = new List<FileRecord>((int)resultCount);
                    List<int> indexes = Enumerable.Range(0, (int)resultCount).ToList();
                    debugLogger.LogVerbose(idType, "Formulated list for path: <{0}>. Starting processing of everything results", path);
                    indexes.ForEach(index =>
                    {
                        // Each full path is read into a 260-character buffer. The name is the text
                        // after the last backslash, so C:\Data\a.txt gives a.txt, and a path with
                        // no backslash is used whole.
                        var buffer = new StringBuilder(260);
                        everythingSDK.ReadIntoBuilder((uint)index, buffer, 260u);
                        string fullPath = buffer.ToString();
                        string name = fullPath.Substring(fullPath.LastIndexOf('\\') + 1);
                        // Here path is the searched folder, so ValuesMatch tests each child name
                        // against the rules for that folder.
                        bool isExcluded = ValuesMatch(path, name);
                        // Without matchCase an excluded name ends here. With matchCase it
                        // continues with its size left at 0 and is never added to results.
                        if (!matchCase && isExcluded)
                        {
                            debugLogger.LogDebug(idType, "Skipped processing path=<{0}>", fullPath);
                            return;
                        }
                        long size = 0L;
                        if (!isExcluded)
                        {
                            everythingSDK.TryGetOffset((uint)index, out size);
                        }
                        // QueryAll treats the value read here as an attribute mask.
                        uint attributes = everythingSDK.GetParentId((uint)index);
                        QueryAll(isFolderSearch, results, fullPath, name, size, attributes, matchCase, isExcluded, matchedPaths);
                    });
                    debugLogger.LogVerbose(idType, "Processed all everything results");
                    if (matchCase)
                    {
                        // System paths gathered by QueryAll are handed on once, after all entries
                        // have been processed.
                        SystemExcludedPaths.AddExclusions(matchedPaths);
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
                // An abort from DisposeEverythingThread lands here, and the finally block still
                // sets the event.
                debugLogger.LogVerbose(idType, "Thread was aborted: {0}", ex.Message);
            }
            catch (Exception ex)
            {
                debugLogger.LogException(idType, "Error while running EverythingSearch.", ex);
                // Failures are reported over the route connection when one exists. If the failure
                // came before results was assigned, nothing is cached.
                RoutePolicy.GetConnection()?.ReportError(new CdmException((int)ErrorTypes.GatherOldPCDriveInformationFailed, "Error while running EverythingSearch.", ex, false, new string[0]));
            }
            finally
            {
                // AddOrUpdate overwrites the in-progress marker with the real list. On a stop, or
                // when there is no list, an empty list is returned and the marker stays in the
                // cache.
                if (!StartNewProcess && !MigrationManager.GetNamedPipeServerStopReceived() && results != null)
                {
                    var cached = queryLevelCache.AddOrUpdate(key, results, (k, old) => results);
                    if (cached == results)
                    {
                        debugLogger.LogVerbose(idType, "Added result to cache(path=<{0}>, cse={1}, isf={2}), result count={3}, key={4}, shortkey=<!{5}!>", path, matchCase, isFolderSearch, results.Count, key, shortKey);
                    }
                    else
                    {
                        debugLogger.LogVerbose(idType, "Replaced result in cache(path=<{0}>, cse={1}, isf={2}), result count={3}, old result count={4}, key={5}, shortkey=<!{6}!>", path, matchCase, isFolderSearch, results.Count, cached?.Count, key, shortKey);
                    }
                }
                else
                {
                    results = new List<FileRecord>();
                }
                // The event is set last, so the waiting caller reads the cache only after the
                // result has been stored.
                esCompletionEvent.Set();
                debugLogger.LogVerbose(idType, "End Implementation: GetFolderAndFileImpl(path=<{0}>, cse={1}, isf={2}, key={3}, shortkey= <!{4}!>, results count={5})", path, matchCase, isFolderSearch, key, shortKey, results?.Count);
            }
            return results;
        }

        /// <summary>
        /// On the first call for a job, kills the tracked process and then each process with the
        /// engine's image name, waits 1 s and calls OpenShell. Later calls only sleep 1 s. It
        /// returns true in both cases.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private bool RestartEverythingProcess(bool attempted)
        {
            if (attempted)
            {
                debugLogger.LogVerbose(idType, "Restart already attempted. Waiting for 1 second.");
                Thread.Sleep(1000);
            }
            else
            {
                debugLogger.LogVerbose(idType, "Restarting everything.");
                if (sDEverythingProcess != null)
                {
                    debugLogger.LogVerbose(idType, "Stopping existing everything process.");
                    sDEverythingProcess.Kill();
                }
                KillEverythingProcess();
                Thread.Sleep(1000);
                var esProcess = OpenShell();
                attempted = true;
                debugLogger.LogVerbose(idType, "Everything process restart complete.");
            }
            return attempted;
        }

        /// <summary>
        /// Decodes the attribute mask from its low six bits as a binary string. For 22 the string
        /// is 010110: index 1 (value 16) marks a directory, index 3 (value 4) marks system and
        /// index 4 (value 2) marks hidden. The directory parameter carries the entry name.
        /// </summary>
        private void QueryAll(bool isFolderSearch, List<FileRecord> results, string path, string directory, long size, uint attributes, bool matchCase, bool shouldExclude, List<string> matchedPaths)
        {
            string attributeBits = Convert.ToString(attributes, 2);
            // Wider masks keep only their last six digits so that higher bits do not shift the
            // positions. 48 (110000) stays 110000, and 80 (1010000) becomes 010000.
            if (attributeBits.Length > 6)
            {
                attributeBits = attributeBits.Substring(attributeBits.Length - 6);
            }
            else
            {
                // Short masks are left-padded with zeros to six digits, so 2 (binary 10) becomes
                // 000010, which is hidden only.
                var builder = new StringBuilder();
                for (int padding = 6 - attributeBits.Length, i = 0; i < padding; i++)
                {
                    builder.Append("0");
                }
                builder.Append(attributeBits);
                attributeBits = builder.ToString();
            }

            bool isDirectory = IsDirectoryAttribute(attributeBits);
            bool isSystem = IsSystemAttribute(attributeBits);
            // Excluded entries are never added. Folder searches keep system entries, and file
            // searches drop them.
            if (!shouldExclude)
            {
                bool isHidden = IsHiddenAttribute(attributeBits);
                if (isFolderSearch)
                {
                    AddFileSystemEntry(results, path, directory, size, isHidden, isDirectory);
                }
                else if (!isSystem)
                {
                    AddFileSystemEntry(results, path, directory, size, isHidden, isDirectory);
                }
            }

            // Only with matchCase, system entries, excluded or not, are recorded; matchedPaths is
            // non-null whenever matchCase is true. Directories get a trailing backslash, so
            // C:\Data\Sys becomes C:\Data\Sys\.
            if (matchCase && isSystem)
            {
                debugLogger.LogVerbose(idType, "Found system exclusion path=<{0}>", path);
                if (isDirectory)
                {
                    matchedPaths.Add(path + "\\");
                    return;
                }
                matchedPaths.Add(path);
            }
        }

        #region "Support Methods"

        /// <summary>
        /// Builds one parent: clause per inclusion, joined by |, and returns null for a null or
        /// empty list. An inclusion without a colon is placed under path, and one with a colon is
        /// used as given. For path C:\Data with Docs and Pics the result is
        /// parent:"C:\Data\Docs\"|parent:"C:\Data\Pics\".
        /// </summary>
        public string BuildSearchQuery(string path, List<string> inclusions)
        {
            if (inclusions == null || inclusions.Count == 0)
            {
                return null;
            }

            var builder = new StringBuilder();
            foreach (string inclusion in inclusions)
            {
                builder.Append("parent:\"");
                if (!inclusion.Contains(":"))
                {
                    builder.Append(path);
                    // An inclusion starting with two backslashes is appended directly after path.
                    // One starting with a single backslash gets two more in front, so \Docs under
                    // C:\Data becomes C:\Data\\\Docs. Any other inclusion gets one separator.
                    if (!inclusion.StartsWith("\\\\", StringComparison.InvariantCulture))
                    {
                        if (!inclusion.StartsWith("\\", StringComparison.InvariantCulture))
                        {
                            builder.Append("\\");
                        }
                        else
                        {
                            builder.Append("\\\\");
                        }
                    }
                }
                builder.Append(inclusion).Append("\\\"");
                // The separator is skipped by value comparison, so any inclusion equal to the last
                // one is followed by no |.
                if (inclusions.Last() != inclusion)
                {
                    builder.Append("|");
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Directories become Folder entries and all other entries become File entries; each new
        /// record is appended to the shared results list.
        /// </summary>
        private static void AddFileSystemEntry(List<FileRecord> results, string path, string directory, long size, bool isHidden, bool isDirectory)
        {
            var fsEntry = new FileRecord();
            fsEntry.Size = size;
            fsEntry.Path = path;
            fsEntry.Name = directory;
            fsEntry.IsHidden = isHidden;
            fsEntry.FileSystemObjectType = isDirectory ? EntryKind.Folder : EntryKind.File;
            results.Add(fsEntry);
        }

        private bool IsSystemAttribute(string attributeBits)
        {
            return attributeBits[3] == '1';
        }

        private bool IsDirectoryAttribute(string attributeBits)
        {
            return attributeBits[1] == '1';
        }

        private bool IsHiddenAttribute(string attributeBits)
        {
            return attributeBits[4] == '1';
        }

        /// <summary>
        /// Returns true when a child name should be left out of the results for the searched folder
        /// drivePath; userName holds the entry name. drivePath is compared exactly and
        /// case-sensitively, and names are matched ignoring case.
        /// </summary>
        public bool ValuesMatch(string drivePath, string userName)
        {
            // Directly under the OS drive (drivePath C:), names other than Users are checked
            // against the root-level list.
            if (drivePath == osDriveName && userName != "Users")
            {
                if (rootLevelExclusions.Any(item => userName.Equals(item, StringComparison.InvariantCultureIgnoreCase)))
                {
                    return true;
                }
            }
            else if (drivePath == osDriveName + "\\Users")
            {
                return !("Users\\" + userName).Equals(loggedInUserHomeLocation, StringComparison.InvariantCultureIgnoreCase);
            }
            else if (drivePath == profileFolderPath)
            {
                var exclusions = ReadSetting(GetOSDriveName(), false).Split('\n').ToList();
                if (exclusions.Any(item => (drivePath.Substring(3) + "\\" + userName).Equals(item, StringComparison.InvariantCultureIgnoreCase)))
                {
                    return true;
                }
            }

            // Any-level names apply in every folder, and also after the root and profile checks
            // find no match. The Users-folder branch returns before reaching this check.
            if (anyLevelExclusions.Any(item => userName.Equals(item, StringComparison.InvariantCultureIgnoreCase)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the home-folder exclusions for a drive once and caches them by drive name. The
        /// items are home-relative: AppData and Favorites when they exist, plus each file in the
        /// home folder whose name starts with ntuser., ignoring case.
        /// </summary>
        public string ReadSetting(string driveName, bool forFormulatingCommand = false)
        {
            string exclusions;
            if (!loggedInUserHomeLocationCache.TryGetValue(driveName, out exclusions))
            {
                debugLogger.LogVerbose(idType, "Start Implementation: GetLoggedInUserHomeLocationExclusions(driveName=<{0}>, forFormulatingCommand={1})", driveName, forFormulatingCommand);
                var exclusionList = new List<string>();
                // Fills the home location on demand and throws when it cannot be found, since
                // every item below is built from it.
                if (string.IsNullOrEmpty(loggedInUserHomeLocation))
                {
                    debugLogger.LogVerbose(idType, "Found LoggedInUserHomeLocation=<{0}> to be empty", loggedInUserHomeLocation);
                    loggedInUserHomeLocation = AccountPictureHelper.GetUserHomeFolder();
                    if (string.IsNullOrEmpty(loggedInUserHomeLocation))
                    {
                        debugLogger.LogWarning(idType, "Failed to fetch LoggedInUserHomeLocation=<{0}>", loggedInUserHomeLocation);
                        throw new CdmException((int)ErrorTypes.GatherOldPCDriveInformationFailed, "Failed to fetch LoggedInUserHomeLocation", false, new string[0]);
                    }
                    debugLogger.LogVerbose(idType, "Fetched LoggedInUserHomeLocation=<{0}>", loggedInUserHomeLocation);
                    loggedInUserHomeLocation = loggedInUserHomeLocation.Substring(loggedInUserHomeLocation.IndexOf("\\", StringComparison.InvariantCulture) + 1);
                    debugLogger.LogVerbose(idType, "Updated LoggedInUserHomeLocation=<{0}>", loggedInUserHomeLocation);
                }

                if (string.IsNullOrEmpty(exclusions))
                {
                    if (Directory.Exists(DriveLetterMap.ToLocalPath(driveName + "\\" + loggedInUserHomeLocation + "\\AppData")))
                    {
                        exclusionList.Add(loggedInUserHomeLocation + "\\AppData");
                    }
                    if (Directory.Exists(DriveLetterMap.ToLocalPath(driveName + "\\" + loggedInUserHomeLocation + "\\Favorites")))
                    {
                        exclusionList.Add(loggedInUserHomeLocation + "\\Favorites");
                    }

                    var ntUserFiles = Directory.GetFiles(DriveLetterMap.ToLocalPath(driveName + "\\" + loggedInUserHomeLocation))
                        .Where(file => file.Substring(file.LastIndexOf("\\", StringComparison.InvariantCulture) + 1).StartsWith("ntuser.", StringComparison.InvariantCultureIgnoreCase))
                        .Select(file => file.Substring(file.IndexOf("\\", StringComparison.InvariantCulture) + 1))
                        .ToList();
                    if (ntUserFiles != null && ntUserFiles.Count > 0)
                    {
                        exclusionList.AddRange(ntUserFiles);
                    }

                    if (forFormulatingCommand)
                    {
                        exclusions = string.Join(" ", exclusionList.Select(item => "exact:!\"" + driveName + "\\" + item + "\"").ToList());
                    }
                    else
                    {
                        exclusions = string.Join("\n", exclusionList);
                    }
                    debugLogger.LogVerbose(idType, "Found loggedInUserHomeLocationExclusion=<{0}>", exclusions);
                    // TryAdd keeps the existing entry if another thread stored one first.
                    loggedInUserHomeLocationCache.TryAdd(driveName, exclusions);
                    debugLogger.LogVerbose(idType, "End Implementation: GetLoggedInUserHomeLocationExclusions(driveName=<{0}>, forFormulatingCommand={1})", driveName, forFormulatingCommand);
                }
            }
            return exclusions;
        }

        private static string GetOSDriveName()
        {
            // Only the drive letter and colon are kept. For "C:\Windows" this gives "C:".
            // Off Windows the Windows folder is empty: the setting WindowsFolder stands in for it.
            string windowsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            return (string.IsNullOrEmpty(windowsFolder) ? ConfigReader.GetValue(SettingScope.Defaults, "WindowsFolder", true) : windowsFolder).Substring(0, 2);
        }

        /// <summary>
        /// Returns the two-character OS drive prefix computed at type load.
        /// </summary>
        public string GetRootPath()
        {
            return osDriveName;
        }

        /// <summary>
        /// The root-level form cuts each non-folder profile path after its first backslash and
        /// joins them with newlines. The other form wraps each full path as exact:!"path" and joins
        /// them with spaces.
        /// </summary>
        private static string GetUserFolderExclusion(bool isRootLevel = false)
        {
            debugLogger.LogVerbose(idType, "Start Implementation: GetUserFolderExclusion(isRootLevel={0})", isRootLevel);
            string result = "";
            if (isRootLevel)
            {
                result = string.Join("\n", UserProfileProvider.GetUserProfiles()
                    .Where(p => !p.IsFolder)
                    .Select(p => p.Path.Substring(p.Path.IndexOf("\\", StringComparison.InvariantCulture) + 1))
                    .ToList());
            }
            else
            {
                result = string.Join(" ", UserProfileProvider.GetUserProfiles()
                    .Where(p => !p.IsFolder)
                    .Select(p => "exact:!\"" + p.Path + "\"")
                    .ToList());
            }
            debugLogger.LogVerbose(idType, "Found userFolderExclusion=<{0}>", result);
            debugLogger.LogVerbose(idType, "End Implementation: GetUserFolderExclusion(isRootLevel={0})", isRootLevel);
            return result;
        }

        /// <summary>
        /// Builds start info for one of the two engine executables, runs the encoding setup, starts
        /// the process and passes it to ProcessCloser.Attach.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private Process RunProcess(Process process, string command, bool hidden = true)
        {
            debugLogger.LogVerbose(idType, "Start Implementation: StartProcess(command=<#{0}#>)", command);

            // Define any additional start command line arguments
            var startInfo = new ProcessStartInfo();
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.FileName = (hidden) ? PathProvider.GetHiddenSearchServicePath() : PathProvider.GetSearchServicePath();
            startInfo.Arguments = command;

            // Assign the startu parameters to the process
            process.StartInfo = startInfo;
            // UseShellExecute must be false for CreateNoWindow to take effect.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;

            ValidateEverything();

            // Start the process
            var returnStatus = process.Start();

            ProcessCloser.Attach(process);

            debugLogger.LogVerbose(idType, "End Implementation: StartProcess(command=<#{0}#>)", command);
            return process;
        }

        /// <summary>
        /// Runs only if the stop flag is clear or the tracked process is still alive. It raises the
        /// flag, kills engine processes, ends the worker, clears jobs and cache, and blanks ini
        /// options. It then deletes the database file when database commits are enabled.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void Refresh()
        {
            debugLogger.LogVerbose(idType, "Start Implementation: StopUtility");
            lock (locker1)
            {
                if (!StartNewProcess || (sDEverythingProcess != null && !sDEverythingProcess.HasExited))
                {
                    StartNewProcess = true;

                    // Need to delete the everything.db file at the path C:\ProgramData\SupportAssist\Client\CDM\Db
                    var fileName = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                        "\\SupportAssist\\Client\\CDM\\db\\Everything.db";

                    // The steps run in this order: processes are killed, then the worker is ended
                    // and waiters are released, then the ini options are blanked.
                    KillEverythingProcess();

                    this.DisposeEverythingThread();
                    this.CleanupInitializationFile();

                    if (CommitEverythingDatabaseToFileSystem)
                    {
                        // The loop runs up to maximum plus one trials, numbered from 0, and sleeps
                        // the configured time after each; a missing file does not end it. With
                        // maximum 3 and no file, trials 0 to 3 run and retryCounter ends at 4,
                        // which triggers the final log.
                        var maximumRetriesForDeletingEverythingDatabaseFile = Convert.ToInt32(ConfigReader.GetValue(SettingScope.Defaults, "MaximumRetriesForDeletingEverythingDatabaseFile", true), CultureInfo.InvariantCulture);
                        int retryCounter = 0;
                        do
                        {
                            debugLogger.LogVerbose(idType, "Trial Number={0}", retryCounter);
                            if (File.Exists(fileName))
                            {
                                File.Delete(fileName);
                                // Only a confirmed absence after deleting ends the loop early.
                                if (!File.Exists(fileName))
                                {
                                    debugLogger.LogVerbose(idType, "File Everything.db is deleted at current trial number={0}", retryCounter);
                                    break;
                                }
                            }
                            else
                            {
                                debugLogger.LogVerbose(idType, "File Everything.db does not exist for current trial number={0}", retryCounter);
                            }
                            System.Threading.Thread.Sleep(Convert.ToInt32(ConfigReader.GetValue(SettingScope.Defaults, "SleepTimeBeforeNextTryToDeleteEverythingDatabaseFile", true), CultureInfo.InvariantCulture));
                        } while (++retryCounter <= maximumRetriesForDeletingEverythingDatabaseFile);
                        if (retryCounter > maximumRetriesForDeletingEverythingDatabaseFile)
                        {
                            debugLogger.LogVerbose(idType, "File did not generate within maximum retries={0} as trial Number={1}. Skipping deletion of database file.", maximumRetriesForDeletingEverythingDatabaseFile, retryCounter);
                        }
                    }
                }
            }
            debugLogger.LogVerbose(idType, "End Implementation: StopUtility");
        }

        /// <summary>
        /// Kills each running process with the engine's image name, not only the one started here.
        /// Each failure is logged and the loop moves on.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void KillEverythingProcess()
        {
            var allProcesses = Process.GetProcessesByName("TorritixSearchService");
            for (var processIterator = 0; processIterator < allProcesses.Length; ++processIterator)
            {
                var process = allProcesses[processIterator];
                try
                {
                    debugLogger.LogVerbose(idType, "Killing Everything Process");
                    process.Kill();
                    debugLogger.LogVerbose(idType, "Exited Everything utility from background");
                }
                catch (Exception ex)
                {
                    debugLogger.LogException(idType, "Error while killing Everything Process.", ex);
                }
            }
        }

        /// <summary>
        /// Update ini file
        /// </summary>
        public void Reset()
        {
            // Writes the folders option in the engine's ini section. It lists drives whose format
            // is neither NTFS nor ReFS: fixed drives always, network and removable drives only
            // when their settings are true. If no drive qualifies, an empty value is written.
            debugLogger.LogVerbose(idType, "Start Implementation: UpdateInitializationFile");

            var allDriveInfo = new List<DriveInfo>(DriveInfo.GetDrives());
            var otherVolumes = "";
            var otherVolumeSyntax = "";

            foreach (DriveInfo drive in allDriveInfo)
            {
                // Settings are reread for each drive, and a missing or unparsable value leaves the
                // flag false.
                bool.TryParse(ConfigReader.GetValue(SettingScope.Defaults, "FetchNetworkDrives", true), out bool isFetchNetworkDrive);
                bool.TryParse(ConfigReader.GetValue(SettingScope.Defaults, "FetchRemovableDrives", true), out bool isFetchRemovableDrive);
                if (drive.DriveType == DriveType.Fixed)
                {
                    debugLogger.LogInfo(idType, "Found fixed drive");
                    if (!string.Equals(drive.DriveFormat, "ntfs", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!string.Equals(drive.DriveFormat, "refs", StringComparison.InvariantCultureIgnoreCase))
                        {
                            debugLogger.LogInfo(idType, "Adding fixed drive");
                            otherVolumes += "\"" + drive.Name + "\",";
                        }
                    }
                }
                else if (drive.DriveType == DriveType.Network && isFetchNetworkDrive)
                {
                    debugLogger.LogInfo(idType, "Found network drive");
                    if (!string.Equals(drive.DriveFormat, "ntfs", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!string.Equals(drive.DriveFormat, "refs", StringComparison.InvariantCultureIgnoreCase))
                        {
                            debugLogger.LogInfo(idType, "Adding network drive");
                            otherVolumes += "\"" + drive.Name + "\",";
                        }
                    }
                }
                else if (drive.DriveType == DriveType.Removable && isFetchRemovableDrive)
                {
                    debugLogger.LogInfo(idType, "Found removable drive");
                    if (!string.Equals(drive.DriveFormat, "ntfs", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!string.Equals(drive.DriveFormat, "refs", StringComparison.InvariantCultureIgnoreCase))
                        {
                            debugLogger.LogInfo(idType, "Adding removable drive");
                            otherVolumes += "\"" + drive.Name + "\",";
                        }
                    }
                }
            }
            if (otherVolumes.Length > 0)
            {
                // Backslashes are doubled and the trailing comma is dropped, so drives E:\ and F:\
                // build "E:\","F:\", and end as "E:\\","F:\\".
                var temp = otherVolumes.Replace(@"\", @"\\");
                otherVolumeSyntax = temp.TrimEnd(',');
                debugLogger.LogVerbose(idType, "Found other volumes={0}", otherVolumes);
            }
            else
            {
                debugLogger.LogInfo(idType, "Did not find any other volume");
            }
            var iniFile = new IniFile();
            var dataChunks = new List<OptionEntry>() { new OptionEntry { Option = "folders", Value = otherVolumeSyntax } };
            foreach (var data in dataChunks)
            {
                debugLogger.LogVerbose(idType, "Updating IniOption={0} with value={1}", data.Option, data.Value);
                iniFile.WriteValue(INI_OPTION_FOR_CSE, data.Option, data.Value);
            }
            debugLogger.LogVerbose(idType, "End Implementation: UpdateInitializationFile");
        }

        /// <summary>
        /// Cleanup changes done by everything
        /// </summary>
        public void CleanupInitializationFile()
        {
            // Blanks the folders option and seven volume options in the same ini section. Each
            // write failure is logged, and the remaining writes still run.
            debugLogger.LogVerbose(idType, "Start Implementation: CleanupInitializationFile");
            var iniFile = new IniFile();
            var dataChunks = new List<OptionEntry>() {
                new OptionEntry { Option = "folders", Value = "" },
                new OptionEntry { Option = "ntfs_volume_guids", Value = "" },
                new OptionEntry { Option = "ntfs_volume_paths", Value = "" },
                new OptionEntry { Option = "ntfs_volume_roots", Value = "" },
                new OptionEntry { Option = "ntfs_volume_includes", Value = "" },
                new OptionEntry { Option = "ntfs_volume_load_recent_changes", Value = "" },
                new OptionEntry { Option = "ntfs_volume_include_onlys", Value = "" },
                new OptionEntry { Option = "ntfs_volume_monitors", Value = "" } };
            foreach (var data in dataChunks)
            {
                try
                {
                    debugLogger.LogVerbose(idType, "Cleaning up IniOption={0} with value={1}", data.Option, data.Value);
                    iniFile.WriteValue(INI_OPTION_FOR_CSE, data.Option, data.Value);
                }
                catch (Exception ex)
                {
                    debugLogger.LogException(idType, "Error while calling cleanup with native methods.", ex);
                }
            }
            debugLogger.LogVerbose(idType, "End Implementation: CleanupInitializationFile");
        }

        #endregion "Support Methods"

        /// <summary>
        /// Exists only to make the in-progress marker a distinct type and instance; it adds no
        /// members.
        /// </summary>
        internal sealed class InProgressList : List<FileRecord>
        {
        }

        /// <summary>
        /// One queued query: the parameters GetFolderAndFileImpl needs, plus the event the caller
        /// waits on. The event belongs to the caller's using block in SearchFilesAsync, which
        /// disposes it after WaitOne returns.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private sealed class EsJob
        {
            private readonly System.Threading.ManualResetEvent completionEvent;
            public string key;
            public string shortKey;
            public string path;
            public bool matchCase;
            public bool isFolderSearch;
            public string command;

            public EsJob(ManualResetEvent esCompletionEvent, string key, string shortKey, string path, bool matchCase, bool isFolderSearch, string command)
            {
                this.completionEvent = esCompletionEvent;
                this.key = key;
                this.shortKey = shortKey;
                this.path = path;
                this.matchCase = matchCase;
                this.isFolderSearch = isFolderSearch;
                this.command = command;
            }

            public ManualResetEvent esCompletionEvent { get { return this.completionEvent; } }

            /// <summary>
            /// Used by the release log lines in DisposeEverythingThread.
            /// </summary>
            public override string ToString()
            {
                return "ESJob:" + this.key + ":" + this.shortKey;
            }
        }
    }
}
