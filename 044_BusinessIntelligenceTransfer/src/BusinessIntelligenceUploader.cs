using System;
using BusinessIntelligenceTransfer.Uploader;

namespace BusinessIntelligenceTransfer
{
    /// <summary>
    /// Entry point of BI data uploader
    /// </summary>
    public sealed class BusinessIntelligenceUploader
    {
        #region VARIABLES
        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safe mode builds exactly one instance even when
        /// Context is first read from several threads at once.
        /// </summary>
        private static readonly Lazy<BusinessIntelligenceUploader> LazyInstance = new(() => { return new BusinessIntelligenceUploader(); });
        private string _clientRandomUUID;
        private string _clientDeviceModel;
        private int _clientDeviceProductType;
        private DateTime _clientManufacturingDate;
        private string _clientCallerAppName;
        private string _clientSerialNumber;
        private string _checkCode;

        private string _TrackID;
        private long _trackSerialCount;
        private string _biosVersion;
        /// <summary>
        /// Stays -1 until Init runs, and BuildCheckCode also returns -1 when it throws before
        /// checking the maker.
        /// </summary>
        private int _isBriveria; // -1: Default, 0: Not BRIVERIA, 1: BRIVERIA
        private readonly object _serialCountLock;
        #endregion // VARIABLES

        #region PROPERTIES
        /// <summary>
        /// Gets the Singleton instance of the recording management class.
        /// </summary>
        public static BusinessIntelligenceUploader Context
        {
            get { return LazyInstance.Value; }
        }

        /// <summary>
        /// Gets the ID that uniquely identifies device.
        /// </summary>
        public string ClientRandomUUID
        {
            get { return _clientRandomUUID; }
        }

        /// <summary>
        /// Gets the model name of the device.
        /// </summary>
        public string ClientDeviceModel
        {
            get { return _clientDeviceModel; }
        }

        /// <summary>
        /// Gets the product type of the device.
        /// </summary>
        public int ClientDeviceProductType
        {
            get { return _clientDeviceProductType; }
        }

        /// <summary>
        /// Gets the manufacturing date of the device.
        /// </summary>
        public DateTime ClientManufacturingDate
        {
            get { return _clientManufacturingDate; }
        }

        /// <summary>
        /// Gets or sets the name of caller app name
        /// </summary>
        public string ClientCallerAppName
        {
            get { return _clientCallerAppName; }
            set { _clientCallerAppName = value; }
        }

        /// <summary>
        /// Gets or sets BIOS Version
        /// </summary>
        public string BiosVersion
        {
            get { return _biosVersion; }
            set { _biosVersion = value; }
        }

        /// <summary>
        /// Gets or sets IsBriveria
        /// </summary>
        public int IsBriveria
        {
            get { return _isBriveria; }
            set { _isBriveria = value; }
        }

        /// <summary>
        /// Gets or sets the serial number of the device.
        /// </summary>
        public string ClientSerialNumber
        {
            get { return _clientSerialNumber; }
            set { _clientSerialNumber = value; }
        }

        /// <summary>
        /// Gets or sets the encrypt information of the device.
        /// </summary>
        public string CheckCode
        {
            get { return _checkCode; }
            set { _checkCode = value; }
        }

        /// <summary>
        /// Gets or sets the number of equipment required.
        /// </summary>
        public long TrackSerialCount
        {
            // Each read hands out the current value and then advances it, so two reads never
            // return the same number; the first read returns 1.
            get
            {
                long result;
                // The read and the increment must happen under one lock, or two callers could
                // receive the same serial.
                lock (_serialCountLock)
                {
                    result = _trackSerialCount;
                    _trackSerialCount++;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets or sets the TrackID of the device.
        /// </summary>
        public string ClientTrackID
        {
            get { return _TrackID; }
            set { _TrackID = value; }
        }
        #endregion // PROPERTIES

        // don't allow calling BusinessIntelligenceUploader constructor
        private BusinessIntelligenceUploader()
        {
            _serialCountLock = new object();
            _clientRandomUUID = string.Empty;
            _clientDeviceModel = string.Empty;
            _clientDeviceProductType = 0;
            // Placeholder date until Init supplies the real manufacturing date.
            _clientManufacturingDate = new DateTime(1900, 1, 1);
            _clientCallerAppName = "BriveriaSoftwareManager";
            // Starts at 1, so serials handed out by TrackSerialCount begin at 1, not 0.
            _trackSerialCount = 1;
            _checkCode = string.Empty;
            _biosVersion = "n/a";
            _isBriveria = -1;
        }

        #region PUBLIC METHODS
        /// <summary>
        /// Constructs a metric manager necessity variables that are constant for the runtime of an Acitvity.
        /// </summary>
        /// <param name="TrackID">     The TrackID of the device.</param>
        /// <param name="UUID">              The ID that uniquely identifies device.</param>
        /// <param name="SerialNumber">      The serial number of the device.</param>
        /// <param name="DeviceMode">        The model name of the device.</param>
        /// <param name="ProductType">       The product type of the device.</param>
        /// <param name="ManufacturingDate"> The manufacturing date of the device.</param>
        public void Init(string TrackID, string UUID, string SerialNumber,
            string DeviceMode, int ProductType, DateTime ManufacturingDate)
        {
            // Passes "n/a" for the BIOS version, the same value the constructor uses as its
            // default.
            Init(TrackID, UUID, SerialNumber, DeviceMode, ProductType, ManufacturingDate, "n/a");
        }

        /// <summary>
        /// Constructs a metric manager necessity variables that are constant for the runtime of an Acitvity.
        /// </summary>
        /// <param name="TrackID">     The TrackID of the device.</param>
        /// <param name="UUID">              The ID that uniquely identifies device.</param>
        /// <param name="SerialNumber">      The serial number of the device.</param>
        /// <param name="DeviceMode">        The model name of the device.</param>
        /// <param name="ProductType">       The product type of the device.</param>
        /// <param name="ManufacturingDate"> The manufacturing date of the device.</param>
        /// <param name="BiosVersion">       The BIOS version.</param>
        public void Init(string TrackID, string UUID, string SerialNumber, string DeviceMode,
            int ProductType, DateTime ManufacturingDate, string BiosVersion)
        {
            _TrackID = TrackID;
            _clientRandomUUID = UUID;
            _clientDeviceModel = DeviceMode;
            _clientDeviceProductType = ProductType;
            _clientManufacturingDate = ManufacturingDate;
            _clientSerialNumber = SerialNumber;
            _biosVersion = BiosVersion;
            // The check code depends on the serial number and UUID, so both fields must be set
            // before this call.
            _checkCode = CommonUtils.BuildCheckCode(_clientSerialNumber, _clientRandomUUID, out var isBriveria);
            // Set from BuildCheckCode's out value: 1 or 0 after the maker check, or -1 if that
            // check never ran.
            _isBriveria = isBriveria;
        }

        /// <summary>
        /// CreateBIUploadManager
        /// </summary>
        /// <returns> BIUploadManager instance </returns>
        /// <param name="isDebugBI"> use debug BI flow </param>
        public BIUploadManager CreateBIUploadManager(bool isDebugBI = false)
        {
            // Each manager takes the serial number as it is now; calling Init later does not
            // change managers that already exist.
            return new BIUploadManager(_clientSerialNumber, isDebugBI);
        }
        #endregion // PUBLIC METHODS
    }
}
