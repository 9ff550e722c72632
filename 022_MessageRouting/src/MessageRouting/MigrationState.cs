/*
 * Keeps one shared, process-wide record of a migration session: role flags, connection settings,
 * pairing and network-status flags, and three string-keyed tables of handlers. One instance is
 * built lazily and reached through Instance, so every caller reads and writes the same fields and
 * dictionaries. Apart from SetCDMBusyStatus there is no logic, and the properties store whatever
 * callers assign.
 */
using CdmMessaging;
using WebSocket4Net;
using Newtonsoft.Json;
using IxviDex;
using App.DataTransfer;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace MessageRouting
{
    [ExcludeFromCodeCoverage]
    public class MigrationState
    {
        
        //members
        private bool _isServer;
        private bool _isNewPC;
        private string _locale;
        private string _port;
        private string _secretGuid;
        private int _sequenceNumber;
        private string _pii;
        private string _certificateLocation;
        private string _Server;
        private string _Client; 
        /// <summary>
        /// The three dictionaries are readonly, so their references never change after the
        /// constructor. Callers add and remove entries through the getter-only properties below.
        /// </summary>
        private readonly Dictionary<string, MessageHandler> _Validators;
        private readonly Dictionary<string, Tuple<MessageCallback, List<Type>>> _Workers;
        private readonly Dictionary<string, MessageValidator> _AckProcessors;
        private bool _isPaired;
        private string _migratedFrom;
        private bool _terminateBeingProcessed;
        private bool _networkLostMessageSent;
        private bool _networkReEstablishedMessageSent;
        private string _migrationJobId;
        private string _migrationInfoJobId;

        //ctor
        protected MigrationState()
        {
            // Because the tables are created here, Validators, Workers and AckProcessors are never
            // null on the instance. They start empty until callers register entries.
            _Validators = new Dictionary<string, MessageHandler>();
            _Workers = new Dictionary<string, Tuple<MessageCallback, List<Type>>>();
            _AckProcessors = new Dictionary<string, MessageValidator>();

        }

        /// <summary>
        /// Lazy in its default mode builds the instance on the first read of Instance. Concurrent
        /// first reads still get the same single object.
        /// </summary>
        private static readonly Lazy<MigrationState> lazyController =
        new Lazy<MigrationState>(() => new MigrationState());

        //properties
        public static MigrationState Instance { get { return lazyController.Value; } }
        /// <summary>
        /// Each of these properties passes straight through to its backing field, so a value set by
        /// one caller is seen by all others through the singleton.
        /// </summary>
        public bool IsServer { get => _isServer; set => _isServer = value; }
        public bool IsNewPC { get => _isNewPC; set => _isNewPC = value; }
        public string Locale { get => _locale; set => _locale = value; }
        public string Port { get => _port; set => _port = value; }
        public string SecretGuid { get => _secretGuid; set => _secretGuid = value; }
        public int SequenceNumber { get => _sequenceNumber; set => _sequenceNumber = value; }
        public string PII { get => _pii; set => _pii = value; }
        public string CertificateLocation { get => _certificateLocation; set => _certificateLocation = value; }
        public string Server { get => _Server; set => _Server = value; }
        public string Client { get => _Client; set => _Client = value; }
        public Dictionary<string, MessageHandler> Validators { get => _Validators; }
        public Dictionary<string, Tuple<MessageCallback, List<Type>>>Workers { get => _Workers; }
        public Dictionary<string, MessageValidator> AckProcessors { get => _AckProcessors; }
        public bool IsPaired { get => _isPaired; set => _isPaired = value; }
        public string MigratedFrom { get => _migratedFrom; set => _migratedFrom = value; }
        public bool TerminateBeingProcessed { get => _terminateBeingProcessed; set => _terminateBeingProcessed = value; }
        public bool NetworkLostMessageSent { get => _networkLostMessageSent; set => _networkLostMessageSent = value; }
        public bool NetworkReEstablishedMessageSent { get => _networkReEstablishedMessageSent; set => _networkReEstablishedMessageSent = value; }
        public string MigrationJobId { get => _migrationJobId; set => _migrationJobId = value; }
        public string MigrationInfoJobId { get => _migrationInfoJobId; set => _migrationInfoJobId = value; }
        // Members the callers use that the first commit does not declare.
        public bool IsCdmEnabled { get; set; }
        public bool IsMigrationActive { get; set; }
        public bool IsMigrated { get; set; }
        public bool? IsValid { get; set; }
        /// <summary>True while the control channel to the paired PC is lost (025's pairing worker sets it).</summary>
        public bool IsConnectionLost { get; set; }
        /// <summary>Sender and receiver names of the core link: the core sends as Source "Core" to Target "CDM".</summary>
        public string ExpectedSource { get; set; } = "Core";
        /// <summary>
        /// Both names are settable, so these defaults hold only until a caller assigns others.
        /// </summary>
        public string ExpectedTarget { get; set; } = "CDM";
        public bool DontSendFurtherMsg { get; set; }
        public bool DontSendReEstablishedMsg { get; set; }
        public bool PortPoolingIsActive { get; set; }
        public bool ConnectStopSent { get; set; }
        public bool DevicePairingEnabled { get; set; }
        public bool IsConnectedToTrustedPC { get; set; }
        public bool IsJustTrusted { get; set; }
        /// <summary>
        /// Unlike the other members, this flag is static and belongs to the type rather than the
        /// instance, so it is read as MigrationState.GotStopNewPCAck.
        /// </summary>
        public static bool GotStopNewPCAck { get; set; }
        // Members 025 uses.
        public bool PowerStatusIntialized { get; set; }
        public bool SetUpinProgress { get; set; }
        public bool IsMigrationInProgress { get; set; }
        public bool IsInstalled { get; set; }
        public string PairedSid { get; set; }
        /// <summary>
        /// The setter is private, so the busy flag changes only through SetCDMBusyStatus. For
        /// example, SetCDMBusyStatus(true) makes IsCdmBusy read true until a later call passes
        /// false.
        /// </summary>
        public bool IsCdmBusy { get; private set; }
        public void SetCDMBusyStatus(bool busy) { IsCdmBusy = busy; }
    }
}
