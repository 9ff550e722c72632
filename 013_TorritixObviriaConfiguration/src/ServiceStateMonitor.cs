using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using Torritix.Obviria.Logger;
using Timer = System.Timers.Timer;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    ///     <para> Monitors and reports the current state of the Driver Service</para>
    ///     <para>
    ///         The core memory-mapped file implements a set of service state properties stored as a simple block of binary and
    ///         string data
    ///     </para>
    ///     <para>
    ///         On the service side monitoring is created and disposed by the <see cref="ServiceState" /> class to give it
    ///         write access to the file
    ///     </para>
    ///     <para>
    ///         On the client side monitoring is created and disposed by the <see cref="PluginBase" /> class to give it
    ///         read-only access to the file
    ///     </para>
    ///     <para>
    ///         The <see cref="ReadTimer_Elapsed" /> method on the client side notifies clients by way events of any new changes
    ///         to the current state
    ///     </para>
    ///     <para>
    ///         If monitoring is disabled for some reason then the values returned by all the properties are meaningless and
    ///         Clients are notified by way of events
    ///     </para>
    /// </summary>
    public partial class ServiceStateMonitor : IDisposable
    {
        /// <summary>
        ///     Possible states of the Driver Service
        /// </summary>
        public enum ServiceStates
        {
            #region Service States

            /// <summary>
            ///     Driver Service is either not started yet or is busy restarting the Framework instance in an idle phase of
            ///     Service operation
            /// </summary>
            Unavailable = 0,

            /// <summary>
            ///     Driver Service is in the process of starting
            /// </summary>
            Starting,

            /// <summary>
            ///     Driver Service is inactive but ready for operation requests
            /// </summary>
            Ready,

            /// <summary>
            ///     Driver Service is active and will respond to service operation requests
            /// </summary>
            Available,

            /// <summary>
            ///     Driver Service is currently engaged in a service operation request
            /// </summary>
            Busy,

            #endregion

            #region Restart States

            /// <summary>
            ///     Driver Service is waiting until it reaches an idle phase of operation before restarting the Framework instance
            /// </summary>
            RestartPending = MAIN_STATES_SECTION + RESTART_SECTION,

            /// <summary>
            ///     Driver Service is in the process of restarting due to some external event such as installation of a new plugin
            /// </summary>
            RestartRequired,

            #endregion

            #region SelfUpdateStates

            /// <summary>
            ///     Driver Service is in the process of stopping so that the new self-update can run
            /// </summary>
            SelfUpdate = MAIN_STATES_SECTION + SELF_UPDATE_SECTION,

            /// <summary>
            ///     Driver Service is waiting until it reaches an idle phase of operation before stopping to allow a Driver Service
            ///     update to run
            /// </summary>
            SelfUpdateRestartPending,

            SelfUpdateStopping,

            SelfUpdateStopped,

            SelfUpdateRestarting,

            SelfUpdateResume,

            #endregion

            #region ShutdownStates

            /// <summary>
            ///     Driver service is in the process of stopping
            /// </summary>
            Stopping = MAIN_STATES_SECTION + END_SERVICE_SECTION,

            /// <summary>
            ///     The Windows OS is in the process of shutting down, terminating service operations
            /// </summary>
            ShuttingDown,

            /// <summary>
            ///     Driver service is stopped but may be started at some a future time
            /// </summary>
            Stopped,

            /// <summary>
            ///     The service has stopped and will not be started until the Windows OS is restarted
            /// </summary>
            Shutdown,

            #endregion

            #region Test States

            ExitTest = TEST_CASE_SECTION,
            TestState1,
            TestState2,
            TestState3,
            TestState4

            #endregion
        }

        /// <summary>
        ///     Clients can register to receive this event when the Driver Service state changes
        /// </summary>
        public event EventHandler<ServiceStateChangedEventArgs> StateChangedEvent;

        /// <summary>
        ///     Clients can register to receive this event when the Driver Service state transitions from an unavailable to an
        ///     available state
        /// </summary>
        public event EventHandler<ServiceStateChangedEventArgs> ServiceAvailableEvent;

        /// <summary>
        ///     Clients can register to receive this event when the Driver Service reports operation progress changes
        /// </summary>
        public event EventHandler<OperationProgressChangedEventArgs> ProgressChangedEvent;

        /// <summary>
        ///     Clients can register to receive this event when the Driver Service is sending a heartbeat
        /// </summary>
        public event EventHandler<HeatbeatEventArgs> HeartbeatEvent;

        /// <summary>
        ///     Clients can register to receive this event when the Driver Service is sending a notification
        /// </summary>
        public event EventHandler<NotificationEventArgs> NotificationEvent;

        /// <summary>
        ///     If unavailable then this instance has had problems and should be disposed to stop it spamming the log and to
        ///     release OS resources
        /// </summary>
        public bool IsDisabled => !_MonitoringIsEnabled;

        /// <summary>
        ///     True if the Service is available
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                var state = CurrentServiceState;
                return state == ServiceStates.Available || state == ServiceStates.Ready;
            }
        }

        /// <summary>
        ///     True if the Driver Service is not busy, starting, pending shut down, stopped etc.
        /// </summary>
        public bool IsBlocked
        {
            get
            {
                var state = CurrentServiceState;
                return state != ServiceStates.Available && state != ServiceStates.Ready &&
                    state != ServiceStates.Busy;
            }
        }

        /// <summary>
        ///     True if the Driver Service is ready but not busy
        /// </summary>
        public bool IsReady => CurrentServiceState == ServiceStates.Ready;

        /// <summary>
        ///     True if the Driver Service is busy
        /// </summary>
        public bool IsBusy => CurrentServiceState == ServiceStates.Busy;

        /// <summary>
        ///     True if in the process of starting
        /// </summary>
        public static bool IsStarting(ServiceStates state)
        {
            return state == ServiceStates.Starting || state == ServiceStates.SelfUpdateRestarting;
        }

        /// <summary>
        ///     True if in the process of stopping
        /// </summary>
        public static bool IsStopping(ServiceStates state)
        {
            return state == ServiceStates.Stopping
                || state == ServiceStates.SelfUpdateStopping || state == ServiceStates.ShuttingDown;
        }

        /// <summary>
        ///     True if in one of the stopped states
        /// </summary>
        public static bool IsStopped(ServiceStates state)
        {
            return state == ServiceStates.Stopped
                || state == ServiceStates.SelfUpdateStopped || state == ServiceStates.Shutdown;
        }

        /// <summary>
        ///     True if in one of the self-update states
        /// </summary>
        public static bool IsSelfUpdate(ServiceStates state)
        {
            return state == ServiceStates.SelfUpdate
                || state == ServiceStates.SelfUpdateRestarting
                || state == ServiceStates.SelfUpdateRestartPending
                || state == ServiceStates.SelfUpdateStopped
                || state == ServiceStates.SelfUpdateStopping
                || state == ServiceStates.SelfUpdateResume;
        }

        /// <summary>
        ///     True if in one of the self update stopped states
        /// </summary>
        public static bool IsSelfUpdateStopped(ServiceStates state)
        {
            return state == ServiceStates.SelfUpdateStopped
                || state == ServiceStates.SelfUpdateStopping || state == ServiceStates.SelfUpdateRestartPending;
        }

        /// <summary>
        ///     True if in one of the restart states
        /// </summary>
        public static bool IsRestart(ServiceStates state)
        {
            return state == ServiceStates.RestartPending
                || state == ServiceStates.RestartRequired
                || state == ServiceStates.SelfUpdateRestarting
                || state == ServiceStates.SelfUpdateRestartPending;
        }

        /// <summary>
        ///     Gets and sets the Driver Service operating state
        /// </summary>
        public ServiceStates CurrentServiceState
        {
            get
            {
                var ordinal = 0;
                // the state
                if (ReadInt32(STATE_OFFSET, ref ordinal))
                {
                    foreach (ServiceStates state in Enum.GetValues(typeof (ServiceStates)))
                    {
                        if ((int) state == ordinal)
                        {
                            return state;
                        }
                    }

                    _Logger.Error(String.Format("Ordinal {0} does not exist in Enum type ServiceStates", ordinal));
                }

                // When nothing can be read, the service side reports Available and clients report
                // Unavailable.
                return _IsServiceSide ? ServiceStates.Available : ServiceStates.Unavailable;
            }

            set
            {
                // Every value at or above 100000 is a test state and is dropped before anything is
                // written.
                if ((int) value >= TEST_CASE_SECTION)
                {
                    // State test cases are only valid in test builds
                    _Logger.Warn("Test case states are ignored in release mode");
                    return;
                }

                if (!CanWrite())
                {
                    // Only the service side can write the states and subsequently update the date/time stamp
                    return;
                }

                // Hold onto the prior state so it is not corrupted once the actual change is written
                ServiceStateChangedEventArgs stateChangedArgs = null;
                // Hold onto the lock until all the state related info has been written
                CreateSynchronizedView();
                try
                {
                    var prevState = CurrentServiceState;
                    if (value == prevState)
                    {
                        // no change => no op
                        return;
                    }

                    // A state in the stopping group can only move on to a stopped or starting
                    // state; any other request is ignored.
                    if (IsStopping(prevState) && !IsStopped(value) && !IsStarting(value))
                    {
                        // No going back => no op
                        return;
                    }

                    // A stopped service only accepts a starting state, so a late Busy or Available
                    // cannot revive it.
                    if (IsStopped(prevState) && !IsStarting(value))
                    {
                        return;
                    }

                    // Register the date/time stamp
                    var timeNow = DateTime.Now;

                    // Guard the state change immediately
                    Write((int) value, STATE_OFFSET);

                    if (_IsServiceSide)
                    {
                        StateChangedTime = timeNow;

                        // Increment the sequence number
                        TransitionSequence++;

                        // Hold onto the state change data for the notification event
                        stateChangedArgs = new ServiceStateChangedEventArgs(prevState, value,
                            TransitionSequence, timeNow);
                    }

                    _Logger.Info(String.Format("[{0}] Current Service State changed from {1} to {2} at {3}",
                        TransitionSequence,
                        prevState,
                        value,
                        timeNow));
                }
                catch (Exception exc)
                {
                    _Logger.Error(exc.Message, exc);
                }
                finally
                {
                    // release the state monitor lock
                    CloseSynchronizedView();
                }

                // Events are raised outside the lock so a handler cannot hold up other processes;
                // only the service side builds args, so clients never raise events from here.
                if (stateChangedArgs == null)
                {
                    return;
                }

                // Handler exceptions are logged and swallowed so a faulty subscriber cannot break
                // the state change for others.
                if (ServiceAvailableEvent != null)
                {
                    // ServiceAvailableEvent fires only on an edge from a state outside
                    // Available/Ready into one of them, never on Ready to Available or back.
                    if (value == ServiceStates.Available || value == ServiceStates.Ready)
                    {
                        if (stateChangedArgs.PriorState != ServiceStates.Available
                            && stateChangedArgs.PriorState != ServiceStates.Ready)
                        {
                            try
                            {
                                ServiceAvailableEvent(this, stateChangedArgs);
                            }
                            catch (Exception exc)
                            {
                                _Logger.Debug(exc.Message, exc);
                            }
                        }
                    }
                }

                try
                {
                    if (StateChangedEvent != null)
                    {
                        StateChangedEvent(this, stateChangedArgs);
                    }
                }
                catch (Exception exc)
                {
                    _Logger.Debug(exc.Message, exc);
                }
            }
        }

        /// <summary>
        ///     Holds the date and time that the current state was entered
        ///     <para>NOTE: Setting is only relevant at the service end</para>
        /// </summary>
        public DateTime StateChangedTime
        {
            get
            {
                // If the read fails, this instance's start time stands in. The value is stored as
                // UTC binary ticks, converted to local time on read.
                var time = _InstanceStartTime.ToBinary();
                ReadInt64(TIME_OFFSET, ref time);
                return DateTime.FromBinary(time)
                    .ToLocalTime();
            }

            set { Write(value.ToUniversalTime().ToBinary(), TIME_OFFSET); }
        }

        /// <summary>
        ///     Returns the elapsed time since the Driver Service entered the current state
        ///     <para>NOTE: Not valid if monitoring is disabled</para>
        /// </summary>
        public TimeSpan TimeInCurrentState
        {
            get
            {
                if (!_MonitoringIsEnabled)
                {
                    // When disabled, this returns time since disabling; _DisabledTime is MaxValue
                    // until then, so the result is only meaningful after a failure.
                    return DateTime.UtcNow - _DisabledTime;
                }

                var time = _InstanceStartTime.ToBinary();
                ReadInt64(TIME_OFFSET, ref time);
                var eventTime = DateTime.FromBinary(time);
                return DateTime.UtcNow - eventTime;
            }
        }

        /// <summary>
        ///     Holds service defined state information associated with the current self update or other operation that is pending
        ///     or in progress
        ///     <para>
        ///         Supplied as an implementation defined comma or semicolon separated list of arguments in the form
        ///         &lt;property_name&gt;=&lt;property_value&gt;
        ///     </para>
        /// </summary>
        public string BusyStateInfo
        {
            get
            {
                var busyInfo = String.Empty;
                ReadString(BUSY_INFO_OFFSET, ref busyInfo);
                return busyInfo;
            }
        }

        /// <summary>
        ///     Returns the value of an indexed item in the implementation defined BusyStateInfo
        /// </summary>
        /// <param name="key">Case-insensitive item key</param>
        /// <returns>The corresponding item value or empty is there is no such key</returns>
        public string GetBusyProperty(string key)
        {
            var info = BusyStateInfo;
            if (String.IsNullOrWhiteSpace(info) || String.IsNullOrWhiteSpace(key))
            {
                return String.Empty;
            }

            // Only commas split items, despite the summary; a key=value pair with a second '=' has
            // three parts and is skipped.
            foreach (var item in info.Split(new[]
            {
                ','
            }))
            {
                if (!string.IsNullOrWhiteSpace(item))
                {
                    var args = item.Split('=');
                    if (args.Length == 2 && args[0].Trim()
                        .Equals(key, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return args[1].Trim();
                    }
                }
            }

            return String.Empty;
        }

        /// <summary>
        ///     <para>
        ///         Requests indication of 'Busy'
        ///     </para>
        ///     <para>
        ///         On the service side this sets the service state to <see cref="ServiceStates.Busy" /> and clears all operation
        ///         progress items!
        ///     </para>
        ///     <para>
        ///         On the client side this does nothing - perhaps it would be better to hide it so there is less risk of a bad
        ///         client activity!
        ///     </para>
        /// </summary>
        public void SetBusy(string busyInfo)
        {
            _Logger.Info(String.Format("Started operation {0}", busyInfo));

            CreateSynchronizedView();
            try
            {
                Write(busyInfo, BUSY_INFO_OFFSET);
                Write(false, PROGRESS_COMPLETED_OFFSET);
                Write(false, PROGRESS_FAULTED_OFFSET);
                Write(false, PROGRESS_CANCEL_REQUESTED_OFFSET);
                Write(false, PROGRESS_CANCELED_OFFSET);
                // Client-side calls still take the lock, but every write and the state change are
                // refused by CanWrite.
                CurrentServiceState = ServiceStates.Busy;
            }
            finally
            {
                CloseSynchronizedView();
            }
        }

        /// <summary>
        ///     Identifies the busy operation category
        /// </summary>
        public enum OperationCategory
        {
            Other = 0,
            Scan,
            Download,
            Install
        }

        /// <summary>
        ///     Passed to the client's duration estimator so we can recover specified estimate types!
        /// </summary>
        public enum EstimatedDuration
        {
            Indeterminate = 0,
            Short,
            Long
        }

        /// <summary>
        ///     Identifies the operation category that is about to start
        /// </summary>
        public OperationCategory BusyCategory
        {
            get
            {
                var ordinal = 0;
                // the state
                if (ReadInt32(BUSY_CATEGORY_OFFSET, ref ordinal))
                {
                    // Each member is only compared as an int with the stored value, so the
                    // iteration type does not change the result.
                    foreach (ServiceStates state in Enum.GetValues(typeof (OperationCategory)))
                    {
                        if ((int) state == ordinal)
                        {
                            return (OperationCategory) state;
                        }
                    }

                    _Logger.Error(String.Format("Ordinal {0} does not exist in Enum type OperationCategory", ordinal));
                }

                return OperationCategory.Other;
            }

            set { Write((int) value, BUSY_CATEGORY_OFFSET); }
        }

        /// <summary>
        ///     Returns the estimated remaining duration of the current Busy state or zero if no estimate was supplied by the
        ///     client
        /// </summary>
        public EstimatedDuration RemainingDuration
        {
            get
            {
                var ordinal = 0;
                // the state
                if (ReadInt32(BUSY_ESTIMATE_OFFSET, ref ordinal))
                {
                    // Candidates are taken from OperationCategory and cast to EstimatedDuration;
                    // this works only while both enums use the same ordinals 0 to 2.
                    foreach (ServiceStates state in Enum.GetValues(typeof (OperationCategory)))
                    {
                        if ((int) state == ordinal)
                        {
                            return (EstimatedDuration) state;
                        }
                    }

                    _Logger.Error(String.Format("Ordinal {0} does not exist in Enum type EstimatedDuration", ordinal));
                }

                return EstimatedDuration.Indeterminate;
            }

            set { Write((int) value, BUSY_ESTIMATE_OFFSET); }
        }

        #region Operation Progress Reporting

        /// <summary>
        ///     On the service end this is the property name
        ///     Why is this not a reasonable name for the current file inspection or download task?
        ///     Perhaps because it contains lots of other info too!
        /// </summary>
        public const String OPERATION_NAME = "Operation Name";

        /// <summary>
        ///     On the service end this is the operation owner name
        /// </summary>
        public const String OWNER = "Owner";

        /// <summary>
        ///     On the service end this is the version of the service posting the operation progress info
        /// </summary>
        public const string SERVICE_VERSION = "Service Version";

        /// <summary>
        ///     On the service end this is an operation numeric identifier
        /// </summary>
        public const String OPERATION_ID = "Operation ID";

        /// <summary>
        ///     Gets and sets the Driver Service version number as the major verion, minor version, build version,
        ///     revision version
        /// </summary>
        public Version ServiceVersion
        {
            get
            {
                CreateSynchronizedView();
                try
                {
                    var major = 0;
                    var minor = 0;
                    var build = 0;
                    var rev = 0;
                    if (ReadInt32(VERSION_MAJOR_OFFSET, ref major)
                        && ReadInt32(VERSION_MINOR_OFFSET, ref minor)
                        && ReadInt32(VERSION_BUILD_OFFSET, ref build)
                        && ReadInt32(VERSION_REV_OFFSET, ref rev))
                    {
                        return new Version(major, minor, build, rev);
                    }

                    return new Version(1, 0, 0, 0);
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }

            set
            {
                CreateSynchronizedView();
                try
                {
                    Write(value.Major, VERSION_MAJOR_OFFSET);
                    Write(value.Minor, VERSION_MINOR_OFFSET);
                    Write(value.Build, VERSION_BUILD_OFFSET);
                    Write(value.Revision, VERSION_REV_OFFSET);
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
        }

        #endregion

        private const int MAIN_STATES_SECTION = 0;
        private const int RESTART_SECTION = 10000;
        private const int SELF_UPDATE_SECTION = 20000;
        private const int END_SERVICE_SECTION = 30000;
        private const int TEST_CASE_SECTION = 100000;

        private const String MUTEX_NAME = @"Global\C38064A0-7F12-4395-AAA8-D8C17CE52A8A";
        private const String MAP_NAME = @"Global\87D83609-C361-4429-82BA-CEEC1E4E7669";

        private const int ONE_K = 1024;
        private const int MAX_STRING_BYTES = ONE_K;
        private const int MAX_NUMBER_OF_STRINGS = 16;
        private const int STRINGS_OFFSET = 16*ONE_K;
        /// <summary>
        /// Strings are cut to 508 characters so that the one-byte exists marker, the text and the
        /// line terminator fit a 1024-byte slot even when UTF-8 needs two bytes per character; at
        /// three bytes per character the slot could overrun into the next one.
        /// </summary>
        private const int MAX_STRING_LENGTH = (ONE_K/2) - 4;
        private const int MONITOR_VERSION = 1;
        private const int SERVICE_STATES_VERSION = 1;

        /// <summary>
        ///     Flags an important change such as a new service state or a change in the availability of new progress information
        ///     Note that the client will probably not need to poll this frequently and will therefore only receive events less
        ///     frequently!
        /// </summary>
        private const int CLIENT_POLL_INTERVAL = 250;

        private const int WAIT_FOR_MAP_INTERVAL = 1000;

        // Core memory-mapped file implements the following properties written sequentially
        private const int MONITOR_VERSION_OFFSET = 0;
        private const int STATES_VERSION_OFFSET = MONITOR_VERSION_OFFSET + sizeof(int);
        private const int HEARTBEAT_OFFSET = STATES_VERSION_OFFSET + sizeof(int);
        private const int VERSION_MAJOR_OFFSET = HEARTBEAT_OFFSET + sizeof(long);
        private const int VERSION_MINOR_OFFSET = VERSION_MAJOR_OFFSET + sizeof(int);
        private const int VERSION_BUILD_OFFSET = VERSION_MINOR_OFFSET + sizeof(int);
        private const int VERSION_REV_OFFSET = VERSION_BUILD_OFFSET + sizeof(int);
        private const int SEQUENCE_OFFSET = VERSION_REV_OFFSET + sizeof(int);
        private const int STATE_OFFSET = SEQUENCE_OFFSET + sizeof(long);
        private const int TIME_OFFSET = STATE_OFFSET + sizeof(int);
        private const int BUSY_CATEGORY_OFFSET = TIME_OFFSET + sizeof(long);
        /// <summary>
        /// The block is packed with no padding: MONITOR_VERSION 0, STATES_VERSION 4, HEARTBEAT 8,
        /// VERSION_MAJOR 16, MINOR 20, BUILD 24, REV 28, SEQUENCE 32, STATE 40, TIME 44,
        /// BUSY_CATEGORY 52, so BUSY_ESTIMATE lands at 56.
        /// </summary>
        private const int BUSY_ESTIMATE_OFFSET = BUSY_CATEGORY_OFFSET + sizeof(int);
        private const int NOTIFICATION_SEQUENCE_OFFSET = BUSY_ESTIMATE_OFFSET + sizeof(int);
        /// <summary>
        /// Continuing the layout, NOTIFICATION_SEQUENCE is at 60 and PROGRESS_SEQUENCE at 68; both
        /// the service and every client compute these offsets, so inserting or resizing a field
        /// moves everything after it and breaks any peer built against the old layout.
        /// </summary>
        private const int PROGRESS_SEQUENCE_OFFSET = NOTIFICATION_SEQUENCE_OFFSET + sizeof(long);
        private const int PROGRESS_CURRENT_ITEM_OFFSET = PROGRESS_SEQUENCE_OFFSET + sizeof(long);
        private const int PROGRESS_TOTAL_ITEMS_OFFSET = PROGRESS_CURRENT_ITEM_OFFSET + sizeof(int);
        private const int PROGRESS_STAGE_COMPLETION_OFFSET = PROGRESS_TOTAL_ITEMS_OFFSET + sizeof(int);
        private const int PROGRESS_COMPLETION_OFFSET = PROGRESS_STAGE_COMPLETION_OFFSET + sizeof(float);
        private const int PROGRESS_DOWNLOADED_BYTES_OFFSET = PROGRESS_COMPLETION_OFFSET + sizeof(float);
        private const int PROGRESS_TOTAL_BYTES_TO_DOWNLOAD_OFFSET = PROGRESS_DOWNLOADED_BYTES_OFFSET + sizeof(long);
        /// <summary>
        /// The progress counters sit at 76, 80, 84, 88, 92 and 100, putting PROGRESS_COMPLETED at
        /// 108; each bool then takes one byte, so PROGRESS_CANCELED ends at 112, far below
        /// STRINGS_OFFSET (16384).
        /// </summary>
        private const int PROGRESS_COMPLETED_OFFSET = PROGRESS_TOTAL_BYTES_TO_DOWNLOAD_OFFSET + sizeof(long);
        private const int PROGRESS_FAULTED_OFFSET = PROGRESS_COMPLETED_OFFSET + sizeof(bool);
        private const int PROGRESS_CANCEL_REQUESTED_OFFSET = PROGRESS_FAULTED_OFFSET + sizeof(bool);
        private const int PROGRESS_CANCELED_OFFSET = PROGRESS_CANCEL_REQUESTED_OFFSET + sizeof(bool);

        // String properties each occupy a fixed block in the strings section
        private const int BUSY_INFO_OFFSET = STRINGS_OFFSET;
        /// <summary>
        /// Each string slot is 1024 bytes: busy info at 16384, item name at 17408, stage at 18432
        /// and notification content at 19456, all inside the 32768-byte map.
        /// </summary>
        private const int PROGRESS_ITEM_NAME_OFFSET = BUSY_INFO_OFFSET + MAX_STRING_BYTES;
        private const int PROGRESS_STAGE_OFFSET = PROGRESS_ITEM_NAME_OFFSET + MAX_STRING_BYTES;
        private const int NOTIFICATION_CONTENT_OFFSET = PROGRESS_STAGE_OFFSET + MAX_STRING_BYTES;

        private const int MAP_SIZE = 32*ONE_K;
        private const int MUTEX_TIMEOUT = 5000;

        private readonly Logger.ILog _Logger;
        private readonly Mutex _AccessLock;

        private readonly ThreadLocal<int> _ViewReferenceCount = new ThreadLocal<int>();
        private MemoryMappedFile _MemoryMap;
        private MemoryMappedViewStream _View;
        private BinaryWriter _Bw;
        private BinaryReader _Br;
        private StreamWriter _Sw;
        private StreamReader _Sr;
        private readonly Timer _ReadTimer;
        private long _LastTransitionSequence;
        private ServiceStates _LastServiceState;
        private long _LastServiceHeartbeat;
        private long _LastProgressSequence;
        private long _LastNotificationSequence;
        private static bool _IsServiceSide;
        private readonly DateTime _InstanceStartTime;
        private readonly Stopwatch _ExecutionTimer;
        private int _MonitorVersion;
        private int _ServiceStatesVersion;
        private bool _MonitoringIsEnabled = true;
        private DateTime _DisabledTime = DateTime.MaxValue;

        /// <summary>
        ///     Creates the monitor for either the service side (writer) or the client side (reader)
        /// </summary>
        internal ServiceStateMonitor(bool isServiceSide)
        {
            _IsServiceSide = isServiceSide;
            _Logger = LogManager.GetLogger(typeof (ServiceStateMonitor));
            _InstanceStartTime = DateTime.UtcNow;
            _ExecutionTimer = new Stopwatch();
            try
            {
                // Rules to enable progress monitoring by a non-elevated / local process
                var mutexSecurity = new MutexSecurity();
                mutexSecurity.AddAccessRule(new MutexAccessRule(
                    new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                    MutexRights.Synchronize | MutexRights.Modify,
                    AccessControlType.Allow));

                // The lock that guarantees atomic / synchronized access to the monitoring file
                _AccessLock = new Mutex(false, MUTEX_NAME, out bool _, mutexSecurity);

                if (_IsServiceSide)
                {
                    // On the Driver Service (monitoring provider) side when the Monitor instantiates this class, 
                    // it is responsible for creating the memory mapped file
                    if (!CreateMap())
                    {
                        return;
                    }

                    // The monitor version is a fixed name read first to determine that the service state monitoring is not disabled
                    Write(MONITOR_VERSION, MONITOR_VERSION_OFFSET);

                    // The state version is a fixed name read second to allow the rest of the object interface to change over time
                    Write(SERVICE_STATES_VERSION, STATES_VERSION_OFFSET);
                }
                else
                {
                    // On the client side a timer keeps checking for the appearance of the file
                    _ReadTimer = new Timer(1000)
                    {
                        AutoReset = false
                    };
                    _ReadTimer.Elapsed += ReadTimer_Elapsed;
                    _ReadTimer.Start();
                }

                // Operations should be minimally useful even if service state monitoring is off
                _Logger.Info(String.Format("Created service state monitor for app domain = {0}",
                    AppDomain.CurrentDomain.FriendlyName));
            }
            catch (Exception exc)
            {
                DisableMonitoring(exc);
            }
        }

        /// <summary>
        ///     The access to the thread-local service state monitoring storage does not interlock client and service threads
        ///     within a given process so we implement that interlock here when needed ie. if state monitoring is enabled and the
        ///     current mutex state is unlocked. The first thread to get the lock is returned as owner and must call CloseView
        ///     before releasing the lock to allow others to try. Usage is exactly the same as the MemoryMappedView class and
        ///     references should only be held for the minimum time necessary to complete the retrieval or update
        ///
        /// (No Event)
        /// Client - Server side methods
        /// </summary>
        public void CloseSynchronizedView()
        {
            var count = _ViewReferenceCount.Value;
            if (count == 1)
            {
                // If this is the last thread reference then release the cross-process lock and dispose the local Stream reference
                try
                {
                    // Flush before dispose so service-side writes are in the shared map before
                    // other processes can take the lock.
                    _View.Flush();
                    _View.Dispose();
                    _View = null;
                    _Bw = null;
                    _Br = null;
                    _Sw = null;
                    _Sr = null;
                }
                catch (Exception exc)
                {
                    DisableMonitoring(exc);
                }

                // Share the file with other processes again
                try
                {
                    // ReleaseMutex throws if this thread does not own the mutex, for example after
                    // the wait failed; that is logged at debug level only.
                    UnlockBackingFile();
                    _AccessLock?.ReleaseMutex();
                }
                catch (Exception exc)
                {
                    _Logger.Debug(exc.Message, exc);
                }

                _ExecutionTimer.Stop();

                // Clear the existing thread reference to the file - it may well no longer exist
                _ViewReferenceCount.Value = 0;
            }
            else if (count > 1)
            {
                // If it is not the last thread reference then stack the reference down before returning
                _ViewReferenceCount.Value--;
            }
            else
            {
                _Logger.Warn(String.Format(
                    "Unexpected attempt to release the global lock while the reference count was {0}",
                    _ViewReferenceCount.Value));
            }
        }

        /// <summary>
        ///     The access to the thread-local service state monitoring storage does not interlock client and service threads
        ///     within a given process so we implement that interlock here when needed ie. if state monitoring is enabled and the
        ///     current mutex state is unlocked. The first thread to get the lock is returned as owner and must call CloseView
        ///     before releasing the lock to allow others to try. Usage is exactly the same as the MemoryMappedView class and
        ///     references should only be held for the minimum time necessary to complete the retrieval or update
        ///
        /// (No Event)
        /// Client - Server side methods
        /// </summary>
        public void CreateSynchronizedView()
        {
            var count = _ViewReferenceCount.Value;
            if (count == 0)
            {
                try
                {
                    // If this is the first reference then get hold of the shared file lock
                    _ExecutionTimer.Start();
                    // Waits at most 5 seconds for the mutex; on timeout the exception is not
                    // caught here, so the caller sees a TimeoutException and the count stays 0.
                    if (_AccessLock.WaitOne(MUTEX_TIMEOUT))
                    {
                        _ViewReferenceCount.Value = 1;
                    }
                    else
                    {
                        throw new TimeoutException(string.Format("Unable to acquire the global mutex within {0}mS",
                            MUTEX_TIMEOUT));
                    }
                }
                catch (AbandonedMutexException exc)
                {
                    _ViewReferenceCount.Value = 1;
                    _Logger.Warn(exc.Message);
                }

                try
                {
                    LockBackingFile();
                    // Create a new local reference to the memory mapped file
                    _View = _MemoryMap.CreateViewStream(0, 0,
                        _IsServiceSide ? MemoryMappedFileAccess.ReadWrite : MemoryMappedFileAccess.Read);

                    // Create our standard typed readers and writers
                    if (_IsServiceSide) _Bw = new BinaryWriter(_View);
                    if (_IsServiceSide) _Sw = new StreamWriter(_View);
                    _Br = new BinaryReader(_View);
                    _Sr = new StreamReader(_View);
                }
                catch (Exception exc)
                {
                    // If the view cannot be created the count is already 1, so the matching close
                    // still releases the mutex; after disabling, later reads and writes stop at
                    // the CanRead/CanWrite checks.
                    DisableMonitoring(exc);
                }
            }
            else if (count > 0)
            {
                // If this is not the first thread reference then stack the count up
                _ViewReferenceCount.Value++;
            }
        }

        /// <summary>
        /// 
        /// (No External Event)
        /// Client - Server side private method
        /// </summary>
        /// <param name="exc"></param>
        private void DisableMonitoring(Exception exc)
        {
            // Purge the reference so we don't keep trying again
            if (_MonitoringIsEnabled)
            {
                _MonitoringIsEnabled = false;
                _DisabledTime = DateTime.UtcNow;
                _Logger.Error(exc.Message, exc);
                var end = _IsServiceSide ? "Clients" : "Service";
                _Logger.Debug(String.Format("Unable to share the current service state with the {0}", end));
                try
                {
                    _View?.Dispose();
                    _View = null;
                }
                catch (Exception exc2)
                {
                    _Logger.Debug(exc2.Message, exc2);
                }
            }
        }

        /// <summary>
        ///     Simple mechanism for injecting failures for test cases - intentionally blank
        /// </summary>
        public void InjectFailure()
        {
        }

        /// <summary>
        ///     The Driver Service end creates the file by way of it's instance of this class
        /// </summary>
        /// <returns>True if success</returns>
        private bool CreateMap()
        {
            try
            {
                if (IsFileBacked)
                {
                    return CreateFileBackedMap();
                }

                // Define the access rights on the resulting memory-mapped file as viewed from the client end
                var mapSecurity = new MemoryMappedFileSecurity();
                var userAccount =
                    (NTAccount) new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null).Translate(
                        typeof(NTAccount));
                mapSecurity.AddAccessRule(new AccessRule<MemoryMappedFileRights>(userAccount,
                    MemoryMappedFileRights.Read,
                    InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow));
                userAccount =
                    (NTAccount) new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null).Translate(
                        typeof (NTAccount));
                mapSecurity.AddAccessRule(new AccessRule<MemoryMappedFileRights>(userAccount,
                    MemoryMappedFileRights.Read,
                    InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow));
                userAccount =
                    (NTAccount)new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(NTAccount));
                mapSecurity.AddAccessRule(new AccessRule<MemoryMappedFileRights>(userAccount,
                    MemoryMappedFileRights.FullControl,
                    InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow));

                // CreateOrOpen reuses a map that still exists under this name, so values from an
                // earlier instance stay in place until they are overwritten.
                _MemoryMap = MemoryMappedFile.CreateOrOpen(MAP_NAME, MAP_SIZE,
                    _IsServiceSide ? MemoryMappedFileAccess.ReadWrite : MemoryMappedFileAccess.Read,
                    MemoryMappedFileOptions.None, mapSecurity,
                    HandleInheritability.None);
                return true;
            }
            catch (Exception exc)
            {
                DisableMonitoring(exc);
                return false;
            }
        }

        /// <summary>
        ///     The client end just opens it by way of it's copy of this method once the service end is available
        /// </summary>
        /// <returns>True if success</returns>
        private bool OpenExistingMap()
        {
            if (_IsServiceSide)
            {
                return false;
            }

            if (_MemoryMap != null)
            {
                return true;
            }

            try
            {
                _MemoryMap = IsFileBacked ? OpenFileBackedMap() : MemoryMappedFile.OpenExisting(MAP_NAME, MemoryMappedFileRights.Read);
                // Once the map exists, polling moves from 1000 ms to 250 ms.
                _ReadTimer.Interval = CLIENT_POLL_INTERVAL;
                return _MemoryMap != null;
            }
            catch (Exception)
            {
                // Any failure, typically because the service has not created the map yet, just
                // means "not yet" and leaves monitoring enabled.
                return false;
            }
        }

        /// <summary>
        ///     Need a System.Object overload for internal writes because of the odd Enum problem with generics
        ///     Enforce the convention that the calling code is responsible for acquiring and releasing the lock on the file!
        /// </summary>
        /// <param name="value"></param>
        /// <param name="offset"></param>
        ///
        /// (No Event)
        /// Server side private method
        private void Write(object value, int offset)
        {
            if (!CanWrite())
            {
                // This can only happen before the plugin is run for the first time - no event!
                return;
            }

            try
            {
                // Call needed in case broadcast writes are being used for notifications or progress sequences
                CreateSynchronizedView();

                // Position is absolute within the view because the view always starts at offset 0
                // of the map.
                _View.Position = offset;
                // The boxed value picks the BinaryWriter overload; an enum arrives as its own type
                // and would fall through to the unsupported-type branch, which is why callers cast
                // to int first.
                if (value is bool)
                {
                    _Bw.Write((bool) value);
                    _Bw.Flush();
                }
                else if (value is int)
                {
                    _Bw.Write((int) value);
                    _Bw.Flush();
                }
                else if (value is long)
                {
                    _Bw.Write((long) value);
                    _Bw.Flush();
                }
                else if (value is float)
                {
                    _Bw.Write((float) value);
                    _Bw.Flush();
                }
                else if (value is String)
                {
                    var text = value as String;
                    // The leading byte 1 marks the slot as populated; ReadString treats 0, the
                    // state of a freshly created map, as "no value" and leaves the caller's
                    // default in place.
                    _Bw.Write((byte) 1);
                    if (text.Length > MAX_STRING_LENGTH)
                    {
                        text = text.Substring(0, MAX_STRING_LENGTH);
                    }

                    // The text is terminated by a newline because the reader takes it back with
                    // ReadLine, so text containing a line break comes back cut at the first break.
                    _Sw.WriteLine(text);
                    _Sw.Flush();
                }
                else
                {
                    _Logger.Error(String.Format("Unsupported property type {0}", value.GetType()
                        .Name));
                }
            }
            catch (Exception exc)
            {
                DisableMonitoring(exc);
            }
            finally
            {
                CloseSynchronizedView();
            }
        }

        /// <summary>
        /// 
        /// (No External Event)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="offset"></param>
        /// 
        /// (No Event)
        /// Server side private method
        private void WriteProgressItem<T>(T value, int offset)
        {
            if (!CanWrite())
            {
                return;
            }

            CreateSynchronizedView();
            try
            {
                // Progress writes are dropped during self-update states; otherwise each write also
                // bumps the progress sequence so clients pick it up.
                if (!IsSelfUpdate(CurrentServiceState))
                {
                    Write(value, offset);
                    UpdateProgressSequence();
                }
            }
            finally
            {
                CloseSynchronizedView();
            }
        }

        /// <summary>
        /// 
        /// (No Event)
        /// Client side private method
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool ReadBool(int offset, ref bool value)
        {
            if (!CanRead())
            {
                return false;
            }

            try
            {
                CreateSynchronizedView();
                _View.Position = offset;
                // Any non-zero byte counts as true, matching BinaryWriter's one-byte bool.
                value = _Br.ReadByte() == 0 ? false : true;
                return true;
            }
            catch (Exception exc)
            {
                DisableMonitoring(exc);
                return false;
            }
            finally
            {
                CloseSynchronizedView();
            }
        }

        /// <summary>
        /// 
        /// (No External Event)
        /// Client side private method
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool ReadInt32(int offset, ref int value)
        {
            if (!CanRead())
            {
                return false;
            }

            try
            {
                CreateSynchronizedView();
                _View.Position = offset;
                value = _Br.ReadInt32();
                return true;
            }
            catch (Exception exc)
            {
                DisableMonitoring(exc);
                return false;
            }
            finally
            {
                CloseSynchronizedView();
            }
        }

        /// <summary>
        /// 
        /// (No External Event)
        /// Client side private method
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool ReadInt64(int offset, ref long value)
        {
            if (!CanRead())
            {
                return false;
            }

            try
            {
                CreateSynchronizedView();
                _View.Position = offset;
                value = _Br.ReadInt64();
                return true;
            }
            catch (Exception exc)
            {
                DisableMonitoring(exc);
                return false;
            }
            finally
            {
                CloseSynchronizedView();
            }
        }

        /// <summary>
        /// 
        /// (No External Event)
        /// Client side private method
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool ReadFloat(int offset, ref float value)
        {
            if (!CanRead())
            {
                return false;
            }

            try
            {
                CreateSynchronizedView();
                _View.Position = offset;
                value = _Br.ReadSingle();
                return true;
            }
            catch (Exception exc)
            {
                DisableMonitoring(exc);
                return false;
            }
            finally
            {
                CloseSynchronizedView();
            }
        }

        /// <summary>
        /// 
        /// (No External Event)
        /// Client side private method
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool ReadString(int offset, ref string value)
        {
            if (!CanRead())
            {
                return false;
            }

            try
            {
                CreateSynchronizedView();
                _View.Position = offset;
                // Use an exists field to hold the null value since we can't store null in the map
                // unless we use a length prefix AND a null value marker (or MDA-style escape sequences)
                var exists = _Br.ReadByte();
                if (exists == 0)
                {
                    return false;
                }

                // This StreamReader reads ahead and buffers from the stream, and one reader serves
                // every read within a view, so its buffer is discarded before each read.
                _Sr.DiscardBufferedData();
                value = _Sr.ReadLine();
                return true;
            }
            catch (Exception exc)
            {
                DisableMonitoring(exc);
                return false;
            }
            finally
            {
                CloseSynchronizedView();
            }
        }

        /// <summary>
        ///     Make sure monitoring is still available and that client/server order is correct
        ///
        /// (N/A)
        /// Client - Server side private method
        /// </summary>
        /// <returns></returns>
        private bool CanWrite()
        {
            if (!_MonitoringIsEnabled)
            {
                // Do not throw anything back to clients
                return false;
            }

            if (!_IsServiceSide)
            {
                _Logger.Error("Properties are not writable on the client side");
                // Do not throw anything back to clients
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Make sure the file exists and that monitoring is still available
        /// 
        /// (N/A)
        /// Client - Service side internal method
        /// </summary>
        /// <returns></returns>
        public bool CanRead()
        {
            // Reads first make sure the map is open; a client that cannot open it yet gets false
            // and keeps its default values.
            if (_MemoryMap == null && !OpenExistingMap())
            {
                return false;
            }

            // A zero monitor version means the service has not written its header yet, so reads
            // are refused until it has.
            return _MonitoringIsEnabled && MonitorVersion > 0;
        }

        /// <summary>
        /// 
        /// (Client Side Event Firing)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReadTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!_MonitoringIsEnabled)
            {
                // No chance stopping the timer is called before monitoring is disabled, but just in case...
                return;
            }

            if (_MemoryMap == null && !OpenExistingMap())
            {
                _ReadTimer.Start();
                return;
            }

            ServiceStateChangedEventArgs stateChangedArgs = null;
            OperationProgressChangedEventArgs progressArgs = null;
            HeatbeatEventArgs heartbeatArgs = null;
            NotificationEventArgs notificationArgs = null;
            CreateSynchronizedView();
            try
            {
                var version = MonitorVersion;
                // A zero version also covers an old service that never writes it; polling
                // continues without raising any events.
                if (version == 0)
                {
                    // Must be an old service version so keep checking in case the user starts using the new one
                    _ReadTimer.Start();
                    return;
                }

                var state = CurrentServiceState;
                var newTransition = TransitionSequence;
                // Changes are detected by sequence numbers, not values, so a service that goes
                // A→B→A between polls still raises an event; its prior state is the last one this
                // client saw.
                if (newTransition > _LastTransitionSequence)
                {
                    // New state event
                    stateChangedArgs = new ServiceStateChangedEventArgs(_LastServiceState, state,
                        newTransition, StateChangedTime);
                    _LastTransitionSequence = newTransition;
                    _LastServiceState = state;
                }

                var newHeartbeat = Heartbeat;
                if (newHeartbeat > _LastServiceHeartbeat)
                {
                    // Heartbeats are tracked but not reported while the service is stopped or
                    // starting.
                    if (!IsStopped(state) && !IsStarting(state))
                    {
                        // Only report heartbeats from a running service
                        heartbeatArgs = new HeatbeatEventArgs(newHeartbeat);
                    }

                    _LastServiceHeartbeat = newHeartbeat;
                }

                var newProgress = ProgressSequence;
                if (newProgress > _LastProgressSequence)
                {
                    // Progress sequences that advance outside Busy are consumed without raising an
                    // event, so they are not replayed later.
                    if (CurrentServiceState == ServiceStates.Busy)
                    {
                        progressArgs = new OperationProgressChangedEventArgs(newProgress, ProgressItemName,
                            ProgressCurrentItem, ProgressTotalItems, ProgressBytesDownlaoded,
                            ProgressTotalBytesToDownlaod,
                            ProgressStageCompletion, ProgressCompletion, ProgressStage, BusyCategory,
                            RemainingDuration,
                            ProgressCompleted, ProgressFaulted, ProgressCancelRequested, ProgressCanceled);
                    }

                    _LastProgressSequence = newProgress;
                }

                var newNotification = NotificationSequence;
                if (newNotification > _LastNotificationSequence)
                {
                    _LastNotificationSequence = newNotification;
                    notificationArgs = new NotificationEventArgs(newNotification, NotificationContent);
                }
            }
            finally
            {
                CloseSynchronizedView();
            }

            // Events are raised after the lock is released, in the order state, progress,
            // heartbeat, notification; a handler that throws does not stop the others.
            if (stateChangedArgs != null)
            {
                if (ServiceAvailableEvent != null)
                {
                    if (stateChangedArgs.NewState == ServiceStates.Available
                        || stateChangedArgs.NewState == ServiceStates.Ready)
                    {
                        if (stateChangedArgs.PriorState != ServiceStates.Available
                            && stateChangedArgs.PriorState != ServiceStates.Ready)
                        {
                            try
                            {
                                ServiceAvailableEvent(this, stateChangedArgs);
                            }
                            catch (Exception exc)
                            {
                                _Logger.Debug(exc.Message, exc);
                            }
                        }
                    }
                }

                try
                {
                    if (StateChangedEvent != null)
                    {
                        StateChangedEvent(this, stateChangedArgs);
                    }
                }
                catch (Exception exc)
                {
                    _Logger.Debug(exc.Message, exc);
                }
            }

            if (progressArgs != null)
            {
                try
                {
                    if (ProgressChangedEvent != null)
                    {
                        ProgressChangedEvent(this, progressArgs);
                    }
                }
                catch (Exception exc)
                {
                    _Logger.Debug(exc.Message, exc);
                }
            }

            if (heartbeatArgs != null)
            {
                try
                {
                    if (HeartbeatEvent != null)
                    {
                        HeartbeatEvent(this, heartbeatArgs);
                    }
                }
                catch (Exception exc)
                {
                    _Logger.Debug(exc.Message, exc);
                }
            }

            if (notificationArgs != null)
            {
                try
                {
                    if (NotificationEvent != null)
                    {
                        NotificationEvent(this, notificationArgs);
                    }
                }
                catch (Exception exc)
                {
                    _Logger.Debug(exc.Message, exc);
                }
            }

            // Don't restart the timer if the event handler tried to shut us down
            if (_MonitoringIsEnabled)
            {
                _ReadTimer.Start();
            }
        }

        #region IDisposable Members

        /// <summary>
        ///     Closes any shared system objects
        ///
        /// (N/A)
        /// Client Side and Server Side interface method
        /// </summary>
        public void Dispose()
        {
            StateChangedEvent = null;
            ProgressChangedEvent = null;
            ServiceAvailableEvent = null;

            if (_MonitoringIsEnabled)
            {
                var totalTime = DateTime.UtcNow - _InstanceStartTime;
                // Execution time is the stopwatch that runs while the mutex is held, shown as a
                // percentage of lifetime; for example 50 ms of 10 s gives 0.5.
                var percentCpu = (_ExecutionTimer.ElapsedTicks * 100000.0) /
                    (totalTime.TotalMilliseconds * Stopwatch.Frequency);
                _Logger.Info(string.Format(
                    "State monitoring instance total elapsed time = {0}, Execution time = {1}mS, Overhead = {2}%",
                    totalTime.ToString(), _ExecutionTimer.ElapsedMilliseconds, percentCpu));
            }

            // Disabled before the timer is disposed, so a tick already running does not restart
            // it.
            _MonitoringIsEnabled = false;
            _ReadTimer?.Dispose();

            _AccessLock?.Dispose();

            _ViewReferenceCount.Dispose();

            _MemoryMap?.Dispose();

            _BackingFile?.Dispose();

            _Logger.Debug(String.Format("State monitoring disposed for application domain {0}",
                AppDomain.CurrentDomain.FriendlyName));
        }

        #endregion

        ~ServiceStateMonitor()
        {
            // The finalizer runs the full Dispose, logger calls included.
            Dispose();
        }

        #region Service and Operation Availability and Memory-Mapped File Interface

        /// <summary>
        ///     Gets the monitor version number - only to confirm consistency and compatibility with older client APIs over time
        /// </summary>
        public int MonitorVersion
        {
            get
            {
                // Cached once it is non-zero. The client reads the raw field directly, because
                // ReadInt32 goes through CanRead, which itself calls this property.
                if (_MonitorVersion == 0)
                {
                    if (_IsServiceSide)
                    {
                        _MonitorVersion = MONITOR_VERSION;
                    }
                    else
                    {
                        try
                        {
                            CreateSynchronizedView();
                            _View.Position = MONITOR_VERSION_OFFSET;
                            _MonitorVersion = _Br.ReadInt32();
                        }
                        catch (Exception exc)
                        {
                            DisableMonitoring(exc);
                        }
                        finally
                        {
                            CloseSynchronizedView();
                        }
                    }
                }

                return _MonitorVersion;
            }
        }

        /// <summary>
        ///     Gets the service states version number - only to confirm consistency and compatibility with older client APIs over time
        /// </summary>
        public int ServiceStatesVersion
        {
            get
            {
                if (_ServiceStatesVersion == 0)
                {
                    if (_IsServiceSide)
                    {
                        _ServiceStatesVersion = SERVICE_STATES_VERSION;
                    }
                    else
                    {
                        // The client cache stays 0 while the map is unreadable, so it is retried
                        // on every get.
                        ReadInt32(STATES_VERSION_OFFSET, ref _ServiceStatesVersion);
                    }
                }

                return _ServiceStatesVersion;
            }
        }

        #endregion

        #region Service State/ Progress/ Notification Event Reports

        /// <summary>
        ///     Gets a long value that identifies each user change of state
        ///     <para>NOTE: Only use for internal purposes</para>
        /// </summary>
        public long TransitionSequence
        {
            get
            {
                long sequence = 0;
                ReadInt64(SEQUENCE_OFFSET, ref sequence);
                return sequence;
            }

            private set { Write(value, SEQUENCE_OFFSET); }
        }

        /// <summary>
        ///     Gets the current value for the Driver Service heartbeat
        /// </summary>
        public long Heartbeat
        {
            get
            {
                long beat = 0;
                ReadInt64(HEARTBEAT_OFFSET, ref beat);
                return beat;
            }
        }

        /// <summary>
        ///     Increments the heartbeat so clients can see that the service is running
        /// </summary>
        public void SignalHeartbeat()
        {
            if (_IsServiceSide)
            {
                CreateSynchronizedView();
                try
                {
                    // Increment the current heartbeat
                    var beat = Heartbeat;
                    beat++;
                    Write(beat, HEARTBEAT_OFFSET);
                    _Logger.Debug(String.Format("Sent service heartbeat number {0}", beat));
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
        }

        /// <summary>
        ///     Gets the sequence number of the current notification
        /// </summary>
        public long NotificationSequence
        {
            get
            {
                long sequence = 0;
                ReadInt64(NOTIFICATION_SEQUENCE_OFFSET, ref sequence);
                return sequence;
            }
        }

        /// <summary>
        ///     Gets the content of the current notification
        /// </summary>
        public string NotificationContent
        {
            get
            {
                var content = String.Empty;
                ReadString(NOTIFICATION_CONTENT_OFFSET, ref content);
                return content;
            }
        }

        /// <summary>
        ///     Sent from the service side to broadcast a notification to all clients
        /// </summary>
        /// <param name="content">The notification content</param>
        public void SendNotification(string content)
        {
            if (_IsServiceSide)
            {
                // Over-long notifications are refused rather than truncated; a null content throws
                // here.
                if (content.Length > MAX_STRING_LENGTH)
                {
                    _Logger.Error(String.Format(
                        "The notification was not sent because it was longer than the maximum {0} characters",
                        MAX_STRING_LENGTH));
                    return;
                }

                CreateSynchronizedView();
                try
                {
                    // The content is written before the sequence is bumped; clients see the
                    // sequence change only after the lock is released, so they never read a
                    // half-written notice.
                    Write(content, NOTIFICATION_CONTENT_OFFSET);

                    // Increment the sub-total sequence number
                    var sequence = NotificationSequence;
                    sequence++;
                    Write(sequence, NOTIFICATION_SEQUENCE_OFFSET);
                    _Logger.Info(String.Format(
                        "A broadcast notification was sent to all clients with content = '{0}'", content));
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
        }

        /// <summary>
        ///     Gets the index of the progress update in progress
        /// </summary>
        public long ProgressSequence
        {
            get
            {
                long sequence = 0;
                ReadInt64(PROGRESS_SEQUENCE_OFFSET, ref sequence);
                return sequence;
            }
        }

        /// <summary>
        ///     <para>Updates the progress while adjusting the overall operation progress</para>
        ///     <para>!!! MUST ONLY BE CALLED INSIDE A CreateSynchronized...ReleaseSynchronized() BLOCK !!!</para>
        /// </summary>
        public void UpdateProgressSequence()
        {
            if (_IsServiceSide)
            {
                CreateSynchronizedView();
                try
                {
                    // Increment the sub-total sequence number
                    var sequence = ProgressSequence;
                    sequence++;
                    Write(sequence, PROGRESS_SEQUENCE_OFFSET);
                }
                finally
                {
                    CloseSynchronizedView();
                }
            }
        }

        /// <summary>
        ///     A name that identifies the current progress record
        /// </summary>
        public string ProgressItemName
        {
            get
            {
                var name = String.Empty;
                ReadString(PROGRESS_ITEM_NAME_OFFSET, ref name);
                return name;
            }

            set { WriteProgressItem(value, PROGRESS_ITEM_NAME_OFFSET); }
        }

        /// <summary>
        ///     Gets the current item sequence index, otherwise set to zero
        /// </summary>
        public int ProgressCurrentItem
        {
            get
            {
                var count = 0;
                ReadInt32(PROGRESS_CURRENT_ITEM_OFFSET, ref count);
                return count;
            }

            set { WriteProgressItem(value, PROGRESS_CURRENT_ITEM_OFFSET); }
        }

        /// <summary>
        ///     Gets the number of items that will need to be processed, otherwise define and set to zero
        /// </summary>
        public int ProgressTotalItems
        {
            get
            {
                var total = 0;
                ReadInt32(PROGRESS_TOTAL_ITEMS_OFFSET, ref total);
                return total;
            }

            set { WriteProgressItem(value, PROGRESS_TOTAL_ITEMS_OFFSET); }
        }

        /// <summary>
        ///     A value between 0.0% and 100.0% where 0.0% indicates an undefined progress amount
        /// </summary>
        public float ProgressCompletion
        {
            get
            {
                var progress = 0.0f;
                ReadFloat(PROGRESS_COMPLETION_OFFSET, ref progress);
                return progress;
            }

            set { WriteProgressItem(value, PROGRESS_COMPLETION_OFFSET); }
        }

        /// <summary>
        ///     Gets the stage percentage completion, otherwise set to zero
        /// </summary>
        public float ProgressStageCompletion
        {
            get
            {
                var progress = 0.0f;
                ReadFloat(PROGRESS_STAGE_COMPLETION_OFFSET, ref progress);
                return progress;
            }

            set { WriteProgressItem(value, PROGRESS_STAGE_COMPLETION_OFFSET); }
        }

        /// <summary>
        ///     Gets the current progress item bytes downloaded byte count
        /// </summary>
        public long ProgressBytesDownlaoded
        {
            get
            {
                long bytes = 0;
                ReadInt64(PROGRESS_DOWNLOADED_BYTES_OFFSET, ref bytes);
                return bytes;
            }

            set { WriteProgressItem(value, PROGRESS_DOWNLOADED_BYTES_OFFSET); }
        }

        /// <summary>
        ///     Gets the current progress sub-total bytes total byte count
        /// </summary>
        public long ProgressTotalBytesToDownlaod
        {
            get
            {
                long bytes = 0;
                ReadInt64(PROGRESS_TOTAL_BYTES_TO_DOWNLOAD_OFFSET, ref bytes);
                return bytes;
            }

            set { WriteProgressItem(value, PROGRESS_TOTAL_BYTES_TO_DOWNLOAD_OFFSET); }
        }

        /// <summary>
        ///     Categorises a Busy operational stage
        /// </summary>
        public string ProgressStage
        {
            get
            {
                var stage = String.Empty;
                ReadString(PROGRESS_STAGE_OFFSET, ref stage);
                return stage;
            }

            set { WriteProgressItem(value, PROGRESS_STAGE_OFFSET); }
        }

        /// <summary>
        ///     Gets or sets the progress job complete indicator
        ///     <para>NOTE: Should only be SET via the Success() and Fail() methods</para>
        /// </summary>
        public bool ProgressCompleted
        {
            get
            {
                var done = false;
                ReadBool(PROGRESS_COMPLETED_OFFSET, ref done);
                return done;
            }

            set { WriteProgressItem(value, PROGRESS_COMPLETED_OFFSET); }
        }

        /// <summary>
        ///     Gets or sets the progress job faulted indicator
        ///     <para>NOTE: Should only be SET via the Success() and Fail() methods</para>
        /// </summary>
        public bool ProgressFaulted
        {
            get
            {
                var faulted = false;
                ReadBool(PROGRESS_FAULTED_OFFSET, ref faulted);
                return faulted;
            }

            set { WriteProgressItem(value, PROGRESS_FAULTED_OFFSET); }
        }

        /// <summary>
        ///     Gets and sets a cancellation request
        /// </summary>
        public bool ProgressCancelRequested
        {
            get
            {
                var cancelRequested = false;
                ReadBool(PROGRESS_CANCEL_REQUESTED_OFFSET, ref cancelRequested);
                return cancelRequested;
            }

            set { WriteProgressItem(value, PROGRESS_CANCEL_REQUESTED_OFFSET); }
        }

        /// <summary>
        ///     Gets and sets a confirmation of a job cancellation
        /// </summary>
        public bool ProgressCanceled
        {
            get
            {
                var canceled = false;
                ReadBool(PROGRESS_CANCELED_OFFSET, ref canceled);
                return canceled;
            }

            set { WriteProgressItem(value, PROGRESS_CANCELED_OFFSET); }
        }

        /// <summary>
        ///     Returns the overall progress at the completion of the given state so a corresponding
        ///     OperationProgressChangedEvent can be raised
        /// </summary>
        /// <param name="state">New service state</param>
        /// <returns>0.0-1.0</returns>
        public static float GetBlockedProgress(ServiceStates state)
        {
            float overallProgress;
            switch (state)
            {
                case ServiceStates.SelfUpdate:
                    overallProgress = 0.1f;
                    break;
                case ServiceStates.SelfUpdateRestartPending:
                    overallProgress = 0.4f;
                    break;
                case ServiceStates.SelfUpdateStopping:
                    overallProgress = 0.5f;
                    break;
                case ServiceStates.SelfUpdateStopped:
                    overallProgress = 0.55f;
                    break;
                case ServiceStates.SelfUpdateRestarting:
                    overallProgress = 0.6f;
                    break;
                case ServiceStates.SelfUpdateResume:
                    overallProgress = 0.7f;
                    break;
                default:
                    overallProgress = 0.1f;
                    break;
            }

            return overallProgress;
        }

        #endregion
    }
}
