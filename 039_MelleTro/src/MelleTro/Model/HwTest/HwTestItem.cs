/*
 * Defines the shared state and lifecycle contract of a diagnostic test item that the data contract
 * serializer can save and restore. The KnownType list lets a reference typed as this base class
 * carry any of the listed item classes through serialization. Subclasses drive the lifecycle.
 * Start launches the work and sets status to Run, Update is called repeatedly to poll progress,
 * and Stop ends the work early. Complete turns the collected data into a ResultStatus, in most
 * items through IsResultSuccess.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using SolveZa.Manager;

namespace MelleTro.Model.HwTest
{
    [DataContract()]
    [KnownType(typeof(BatteryTestItem))]
    [KnownType(typeof(BootTestItem))]
    [KnownType(typeof(BtTestItem))]
    [KnownType(typeof(DriverTestItem))]
    [KnownType(typeof(FanTestItem))]
    [KnownType(typeof(HddDefragTestItem))]
    [KnownType(typeof(HddTestItem))]
    [KnownType(typeof(HddUsageTestItem))]
    [KnownType(typeof(HddVolumeTestItem))]
    [KnownType(typeof(MemTestItem))]
    [KnownType(typeof(ProcessItem))]
    [KnownType(typeof(TaskTestItem))]
    [KnownType(typeof(WifiTestItem))]
    [KnownType(typeof(SSDTestItem))]
    [KnownType(typeof(AdapterTestItem))]
    [KnownType(typeof(SysDiagTestItem))]
    public abstract class HwTestItem
    {
        /// <summary>
        /// Lifecycle stage. HddVolumeTestItem, MemTestItem, ProcessItem and SSDTestItem move it
        /// from Init to Run in Start, and to Finish in Complete, on Stop or on a launch failure.
        /// </summary>
        public enum TestStatus
        {
            Init,
            Run,
            Finish
        }

        /// <summary>
        /// Category of the item: the disk, memory and system check items use Test, while the
        /// process item uses Adujst.
        /// </summary>
        public enum Type
        {
            Test,
            Adujst,
            Info
        }
        /// <summary>
        /// Outcome of an item. Normal is also the starting value set by constructors and Start, so
        /// it reads as a pass until Complete or a failure changes it. ServiceError marks a failure
        /// to launch or reach the test service, and Stop marks an item ended through Stop.
        /// </summary>
        public enum ResultStatus
        {
            Normal,
            Suggestion,
            Error,
            ServiceError,
            Stop
        }

        [DataMember()]
        private string _name;

        [DataMember()]
        private string _itemimg;

        /// <summary>
        /// Defaults to an empty string rather than null, so calling Equals on a fresh item's code
        /// does not throw; the three Wi-Fi symptom codes below start the same way.
        /// </summary>
        [DataMember()]
        private string _symptomCode = "";

        [DataMember()]
        private double _progress;

        /// <summary>
        /// Nullable position of the item; the constructors here set it from their index argument,
        /// which defaults to 0.
        /// </summary>
        [DataMember()]
        private int? _index;

        /// <summary>
        /// Free-form payload that an item sets once it finishes; ProcessItem stores its
        /// ProcessInfoList here.
        /// </summary>
        [DataMember()]
        private object _extraInfo;

        [DataMember()]
        private Type _type;

        [DataMember()]
        private TestStatus _status;

        [DataMember()]
        private ResultStatus _result;

        [DataMember()]
        private bool _ischeked;

        [DataMember()]
        private string _wifiMatchsymptomCode = "";

        [DataMember()]
        private string _wifiIsConsymptomCode = "";

        [DataMember()]
        private string _wifisignalsymptomCode = "";

        [DataMember()]
        public string name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        [DataMember()]
        public string itemimg
        {
            get
            {
                return _itemimg;
            }
            set
            {
                _itemimg = value;
            }
        }

        [DataMember()]
        public double progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
            }
        }

        [DataMember()]
        public int? index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
            }
        }

        [DataMember()]
        public string symptomCode
        {
            get
            {
                return _symptomCode;
            }
            set
            {
                _symptomCode = value;
            }
        }

        [DataMember()]
        public object extraInfo
        {
            get
            {
                return _extraInfo;
            }
            set
            {
                _extraInfo = value;
            }
        }

        [DataMember()]
        public Type type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        [DataMember()]
        public TestStatus status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }

        [DataMember()]
        public ResultStatus result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
            }
        }

        [DataMember()]
        public bool Ischeked
        {
            get
            {
                return _ischeked;
            }
            set
            {
                _ischeked = value;
            }
        }

        [DataMember()]
        public string wifiMatchsymptomCode
        {
            get
            {
                return _wifiMatchsymptomCode;
            }
            set
            {
                _wifiMatchsymptomCode = value;
            }
        }

        [DataMember()]
        public string wifiIsConsymptomCode
        {
            get
            {
                return _wifiIsConsymptomCode;
            }
            set
            {
                _wifiIsConsymptomCode = value;
            }
        }

        [DataMember()]
        public string wifisignalsymptomCode
        {
            get
            {
                return _wifisignalsymptomCode;
            }
            set
            {
                _wifisignalsymptomCode = value;
            }
        }

        /// <summary>
        /// Begins the item's work. The implementations here catch their own exceptions and report a
        /// launch failure as Finish with ServiceError.
        /// </summary>
        public abstract void Start(ASHWTest test);

        /// <summary>
        /// Polled repeatedly while the item runs; each call reads the latest state and calls
        /// Complete once the work has ended.
        /// </summary>
        public abstract void Update(ASHWTest test);

        /// <summary>
        /// Returns a task so an implementation can wait for the service to wind down before reading
        /// a final state.
        /// </summary>
        public abstract System.Threading.Tasks.Task Stop(ASHWTest test);
        /// <summary>
        /// Sets the final result, status and progress from the collected data.
        /// </summary>
        public abstract void Complete();

        /// <summary>
        /// Decides pass or fail from the collected data; some implementations ignore the argument.
        /// </summary>
        protected abstract bool IsResultSuccess(string symptomCode);
    }
}
