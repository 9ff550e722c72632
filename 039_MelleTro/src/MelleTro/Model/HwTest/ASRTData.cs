/*
 * Wraps hardware-test results from ASHWTest into serializable records. Each class derives from the
 * empty ASRTData base and has a constructor that takes the matching ASHWTest.Client* result and
 * copies its values into public fields, converting numbers to int. The records hold no logic: a
 * caller runs an ASHWTest call and passes its return value straight into the constructor, as
 * AdapterTestItem does with the battery-status and adapter results. Only members marked DataMember
 * are in the data contract, and each is serialized under its field name and each class under its
 * class name, so renaming either changes the serialized form.
 */
using System.Runtime.Serialization;

namespace MelleTro.Model.HwTest
{
    /// <summary>
    /// Empty base so every result record can be held or passed as one type; it adds no members to
    /// any contract.
    /// </summary>
    [DataContract]
    public abstract class ASRTData
    {
    }

    /// <summary>
    /// Battery capacity, voltage and cycle figures, plus the error and symptom codes, copied from a
    /// ClientBatteryInfo.
    /// </summary>
    [DataContract]
    public class ASRTBatteryInfo : ASRTData
    {
        [DataMember]
        public int DesignedCapacity;

        [DataMember]
        public int FullChargedCapacity;

        [DataMember]
        public int RemainCapacitty;

        [DataMember]
        public int Voltage;

        [DataMember]
        public int CycleCount;

        [DataMember]
        public int ErrorCode;

        [DataMember]
        public string SymptomCode;

        /// <summary>
        /// Each numeric value goes through an explicit int cast, so whatever numeric type the
        /// source member has ends up as int here; SymptomCode is assigned as the same string
        /// reference.
        /// </summary>
        public ASRTBatteryInfo(ASHWTest.ClientBatteryInfo rTBatteryInfo)
        {
            this.DesignedCapacity = (int)rTBatteryInfo.DesignedCapacity;
            this.FullChargedCapacity = (int)rTBatteryInfo.FullChargedCapacity;
            this.RemainCapacitty = (int)rTBatteryInfo.RemainCapacitty;
            this.Voltage = (int)rTBatteryInfo.Voltage;
            this.CycleCount = (int)rTBatteryInfo.CycleCount;
            this.ErrorCode = (int)rTBatteryInfo.ErrorCode;
            this.SymptomCode = rTBatteryInfo.SymptomCode;
        }
    }

    /// <summary>
    /// Charging, discharging and power-online flags, held as ints rather than bools, with the error
    /// and symptom codes.
    /// </summary>
    [DataContract]
    public class ASRTBatteryStatus : ASRTData
    {
        [DataMember]
        public int IsCharging;

        [DataMember]
        public int IsDisCharging;

        /// <summary>
        /// AdapterTestItem reads this flag: 1 lets the adapter test run, and 0 together with
        /// symptom HW_AC_01 makes the result a suggestion rather than an error.
        /// </summary>
        [DataMember]
        public int IsPowerOnline;

        [DataMember]
        public int ErrorCode;

        [DataMember]
        public string SymptomCode;

        /// <summary>
        /// The three flags are assigned without a cast, so their source members already convert
        /// implicitly to int; only ErrorCode needs an explicit cast.
        /// </summary>
        public ASRTBatteryStatus(ASHWTest.ClientBatteryStatus rTBatteryStatus)
        {
            this.IsCharging = rTBatteryStatus.IsCharging;
            this.IsDisCharging = rTBatteryStatus.IsDisCharging;
            this.IsPowerOnline = rTBatteryStatus.IsPowerOnline;
            this.ErrorCode = (int)rTBatteryStatus.ErrorCode;
            this.SymptomCode = rTBatteryStatus.SymptomCode;
        }
    }

    /// <summary>
    /// Battery retention result with its error and symptom codes.
    /// </summary>
    [DataContract]
    public class ASRTBatteryTest : ASRTData
    {
        [DataMember]
        public int RetentionRate;

        [DataMember]
        public int ErrorCode;

        [DataMember]
        public string SymptomCode;

        /// <summary>
        /// RetentionRate is assigned directly, so the source value already converts implicitly to
        /// int, while ErrorCode is cast explicitly.
        /// </summary>
        public ASRTBatteryTest(ASHWTest.ClientBatteryTest rTBatteryTest)
        {
            this.RetentionRate = rTBatteryTest.RetentionRate;
            this.ErrorCode = (int)rTBatteryTest.ErrorCode;
            this.SymptomCode = rTBatteryTest.SymptomCode;
        }
    }

    /// <summary>
    /// Extended battery report: the basic capacity fields of ASRTBatteryInfo plus gauge, EC chip,
    /// per-cell voltage, current, temperature and safety readings. The extra readings are filled
    /// only when the source reports InitializeWinIo as 1.
    /// </summary>
    [DataContract]
    public class ASRTBatteryInfo2 : ASRTData
    {
        /// <summary>
        /// 1: success, 0: fail
        /// </summary>
        [DataMember]
        public int InitializeWinIo;

        [DataMember]
        public int HealthyTableVersion;

        [DataMember]
        public string ManufactureName;

        [DataMember]
        public string DeviceName;

        [DataMember]
        public int SerialNumber;

        [DataMember]
        public int GaugeIC;

        [DataMember]
        public int ECChipID;

        [DataMember]
        public string ECChipName;

        [DataMember]
        public int DesignVoltage;

        [DataMember]
        public int CellCount;

        [DataMember]
        public int EstimatedChargeRemaining;

        /// <summary>
        /// Four cell voltages are kept whatever CellCount holds; the detailed branch copies all
        /// four.
        /// </summary>
        [DataMember]
        public int CellVoltage1;

        [DataMember]
        public int CellVoltage2;

        [DataMember]
        public int CellVoltage3;

        [DataMember]
        public int CellVoltage4;

        [DataMember]
        public int ACStatus;

        [DataMember]
        public int Current;

        [DataMember]
        public int Rsoc;

        [DataMember]
        public int Temperature;

        [DataMember]
        public int SafetyStatus;

        [DataMember]
        public int PFStatus;

        [DataMember]
        public int DesignedCapacity;

        [DataMember]
        public int FullChargedCapacity;

        [DataMember]
        public int RemainCapacitty;

        [DataMember]
        public int Voltage;

        [DataMember]
        public int CycleCount;

        [DataMember]
        public int ErrorCode;

        [DataMember]
        public string SymptomCode;

        /// <summary>
        /// Chooses between two copy paths on the source's InitializeWinIo value.
        /// </summary>
        public ASRTBatteryInfo2(ASHWTest.ClientBatteryInfo2 rTBatteryInfo)
        {
            // Only the exact value 1 takes the full copy; any other value, such as 0 or 2, falls
            // to the else branch.
            if (rTBatteryInfo.InitializeWinIo == 1)
            {
                // InitializeWinIo is copied from the source, which in this branch is always 1.
                this.InitializeWinIo = (int)rTBatteryInfo.InitializeWinIo;
                this.HealthyTableVersion = (int)rTBatteryInfo.HealthyTableVersion;
                this.ManufactureName = rTBatteryInfo.ManufactureName;
                this.DeviceName = rTBatteryInfo.DeviceName;
                this.SerialNumber = (int)rTBatteryInfo.SerialNumber;
                this.GaugeIC = (int)rTBatteryInfo.GaugeIC;
                this.ECChipID = (int)rTBatteryInfo.ECChipID;
                this.ECChipName = rTBatteryInfo.ECChipName;
                this.DesignVoltage = (int)rTBatteryInfo.DesignVoltage;
                this.CellCount = (int)rTBatteryInfo.CellCount;
                this.EstimatedChargeRemaining = (int)rTBatteryInfo.EstimatedChargeRemaining;
                this.CellVoltage1 = (int)rTBatteryInfo.CellVoltage1;
                this.CellVoltage2 = (int)rTBatteryInfo.CellVoltage2;
                this.CellVoltage3 = (int)rTBatteryInfo.CellVoltage3;
                this.CellVoltage4 = (int)rTBatteryInfo.CellVoltage4;
                this.ACStatus = (int)rTBatteryInfo.ACStatus;
                this.Current = (int)rTBatteryInfo.Current;
                this.Rsoc = (int)rTBatteryInfo.Rsoc;
                this.Temperature = (int)rTBatteryInfo.Temperature;
                this.SafetyStatus = (int)rTBatteryInfo.SafetyStatus;
                this.PFStatus = (int)rTBatteryInfo.PFStatus;
                this.DesignedCapacity = (int)rTBatteryInfo.DesignedCapacity;
                this.FullChargedCapacity = (int)rTBatteryInfo.FullChargedCapacity;
                this.RemainCapacitty = (int)rTBatteryInfo.RemainCapacitty;
                this.Voltage = (int)rTBatteryInfo.Voltage;
                this.CycleCount = (int)rTBatteryInfo.CycleCount;
                this.ErrorCode = (int)rTBatteryInfo.ErrorCode;
                this.SymptomCode = rTBatteryInfo.SymptomCode;
            }
            else
            {
                // Only the seven basic fields are copied here. InitializeWinIo and every detailed
                // field keep their defaults, 0 for ints and null for strings, so a source with
                // InitializeWinIo 2 still yields a record whose InitializeWinIo is 0.
                this.DesignedCapacity = (int)rTBatteryInfo.DesignedCapacity;
                this.FullChargedCapacity = (int)rTBatteryInfo.FullChargedCapacity;
                this.RemainCapacitty = (int)rTBatteryInfo.RemainCapacitty;
                this.Voltage = (int)rTBatteryInfo.Voltage;
                this.CycleCount = (int)rTBatteryInfo.CycleCount;
                this.ErrorCode = (int)rTBatteryInfo.ErrorCode;
                this.SymptomCode = rTBatteryInfo.SymptomCode;
            }
        }
    }

    /// <summary>
    /// Same three members as ASRTBatteryTest and built from the same ClientBatteryTest type, but it
    /// is a separate class, so it serializes under its own contract name.
    /// </summary>
    [DataContract]
    public class ASRTBatteryTest2 : ASRTData
    {
        [DataMember]
        public int RetentionRate;

        [DataMember]
        public int ErrorCode;

        [DataMember]
        public string SymptomCode;

        /// <summary>
        /// Copies the same three values in the same way as the ASRTBatteryTest constructor.
        /// </summary>
        public ASRTBatteryTest2(ASHWTest.ClientBatteryTest rTBatteryTest)
        {
            this.RetentionRate = rTBatteryTest.RetentionRate;
            this.ErrorCode = (int)rTBatteryTest.ErrorCode;
            this.SymptomCode = rTBatteryTest.SymptomCode;
        }
    }

    /// <summary>
    /// Adapter test outcome. When power is online, AdapterTestItem uses this record's SymptomCode
    /// as the adapter item's symptom code.
    /// </summary>
    [DataContract]
    public class ASRTAdapterTest2 : ASRTData
    {
        [DataMember]
        public int ErrorCode;

        [DataMember]
        public string SymptomCode;

        public ASRTAdapterTest2(ASHWTest.ClientAdapterTest2 rTHWAdapterTest2)
        {
            this.ErrorCode = (int)rTHWAdapterTest2.ErrorCode;
            this.SymptomCode = rTHWAdapterTest2.SymptomCode;
        }
    }

    /// <summary>
    /// Bluetooth test outcome reduced to an error code and a symptom code.
    /// </summary>
    [DataContract]
    public class ASRTBluetoothTest : ASRTData
    {
        [DataMember]
        public int ErrorCode;

        [DataMember]
        public string SymptomCode;

        public ASRTBluetoothTest(ASHWTest.ClientBluetoothTest rTBluetoothTest)
        {
            this.ErrorCode = (int)rTBluetoothTest.ErrorCode;
            this.SymptomCode = rTBluetoothTest.SymptomCode;
        }
    }

    /// <summary>
    /// Defragmentation analysis of one logical disk: run state, progress and the fragmented-space
    /// figure.
    /// </summary>
    [DataContract]
    public class ASRTDefragAnalyse : ASRTData
    {
        [DataMember]
        public string LogicalDisk;

        [DataMember]
        public int State;

        [DataMember]
        public int Progress;

        [DataMember]
        public int FragmentedSpace;

        [DataMember]
        public string SymptomCode;

        /// <summary>
        /// Progress is assigned without a cast, unlike the other numbers, so its source member
        /// already converts implicitly to int.
        /// </summary>
        public ASRTDefragAnalyse(ASHWTest.ClientDefragAnalyse rTDefragAnalyse)
        {
            this.LogicalDisk = rTDefragAnalyse.LogicalDisk;
            this.State = (int)rTDefragAnalyse.State;
            this.Progress = rTDefragAnalyse.Progress;
            this.FragmentedSpace = (int)rTDefragAnalyse.FragmentedSpace;
            this.SymptomCode = rTDefragAnalyse.SymptomCode;
        }
    }

    /// <summary>
    /// State and progress of a defragmentation run on one logical disk.
    /// </summary>
    [DataContract]
    public class ASRTDefragVolume : ASRTData
    {
        [DataMember]
        public string LogicalDisk;

        [DataMember]
        public int State;

        [DataMember]
        public int Progress;

        [DataMember]
        public string SymptomCode;

        public ASRTDefragVolume(ASHWTest.ClientDefragVolume rTDefragVolume)
        {
            this.LogicalDisk = rTDefragVolume.LogicalDisk;
            this.State = (int)rTDefragVolume.State;
            this.Progress = (int)rTDefragVolume.Progress;
            this.SymptomCode = rTDefragVolume.SymptomCode;
        }
    }

    /// <summary>
    /// Disk check of one logical disk, with the number of bad sectors found.
    /// </summary>
    [DataContract]
    public class ASRTDiskCheckVolume : ASRTData
    {
        [DataMember]
        public string LogicalDisk;

        [DataMember]
        public int State;

        [DataMember]
        public int Progress;

        [DataMember]
        public int BadSectors;

        [DataMember]
        public string SymptomCode;

        public ASRTDiskCheckVolume(ASHWTest.ClientDiskCheckVolume rTDiskCheckVolume)
        {
            this.LogicalDisk = rTDiskCheckVolume.LogicalDisk;
            this.State = (int)rTDiskCheckVolume.State;
            this.Progress = (int)rTDiskCheckVolume.Progress;
            this.BadSectors = (int)rTDiskCheckVolume.BadSectors;
            this.SymptomCode = rTDiskCheckVolume.SymptomCode;
        }
    }

    /// <summary>
    /// Disk repair of one logical disk. NextRestartFix is copied as an int from the source member
    /// of the same name.
    /// </summary>
    [DataContract]
    public class ASRTDiskFixVolume : ASRTData
    {
        [DataMember]
        public string LogicalDisk;

        [DataMember]
        public int State;

        [DataMember]
        public int Progress;

        [DataMember]
        public int NextRestartFix;

        [DataMember]
        public string SymptomCode;

        public ASRTDiskFixVolume(ASHWTest.ClientDiskFixVolume rTDiskFixVolume)
        {
            this.LogicalDisk = rTDiskFixVolume.LogicalDisk;
            this.State = (int)rTDiskFixVolume.State;
            this.Progress = (int)rTDiskFixVolume.Progress;
            this.NextRestartFix = (int)rTDiskFixVolume.NextRestartFix;
            this.SymptomCode = rTDiskFixVolume.SymptomCode;
        }
    }

    /// <summary>
    /// Read test of one hard disk identified by DiskID, with its state, read progress and codes.
    /// </summary>
    [DataContract]
    public class ASRTHDDTest : ASRTData
    {
        [DataMember]
        public string DiskID;

        [DataMember]
        public int State;

        [DataMember]
        public int ReadProgress;

        [DataMember]
        public int ErrorCode;

        [DataMember]
        public string SymptomCode;

        public ASRTHDDTest(ASHWTest.ClientHDDTest rTHDDTest)
        {
            this.DiskID = rTHDDTest.DiskID;
            this.State = (int)rTHDDTest.State;
            this.ReadProgress = (int)rTHDDTest.ReadProgress;
            this.ErrorCode = (int)rTHDDTest.ErrorCode;
            this.SymptomCode = rTHDDTest.SymptomCode;
        }
    }

    /// <summary>
    /// Same layout as ASRTHDDTest but built from ClientSSDTest, and serialized as its own contract.
    /// </summary>
    [DataContract]
    public class ASRTSSDTest : ASRTData
    {
        [DataMember]
        public string DiskID;

        [DataMember]
        public int State;

        [DataMember]
        public int ReadProgress;

        [DataMember]
        public int ErrorCode;

        [DataMember]
        public string SymptomCode;

        public ASRTSSDTest(ASHWTest.ClientSSDTest rTSSDTest)
        {
            this.DiskID = rTSSDTest.DiskID;
            this.State = (int)rTSSDTest.State;
            this.ReadProgress = (int)rTSSDTest.ReadProgress;
            this.ErrorCode = (int)rTSSDTest.ErrorCode;
            this.SymptomCode = rTSSDTest.SymptomCode;
        }
    }

    /// <summary>
    /// Physical disk description: model, plug-and-play device ID, disk ID, type and total size.
    /// </summary>
    [DataContract]
    public class ASRTLocalDiskInfo : ASRTData
    {
        [DataMember]
        public string Model;

        [DataMember]
        public string PNPDeviceID;

        [DataMember]
        public string DiskID;

        [DataMember]
        public int Type;

        [DataMember]
        public int TotalSize;

        [DataMember]
        public string SymptomCode;

        /// <summary>
        /// Type and TotalSize go through explicit int casts, while the three strings are assigned
        /// by reference.
        /// </summary>
        public ASRTLocalDiskInfo(ASHWTest.ClientLocalDiskInfo rTLocalDiskInfo)
        {
            this.Model = rTLocalDiskInfo.Model;
            this.PNPDeviceID = rTLocalDiskInfo.PNPDeviceID;
            this.DiskID = rTLocalDiskInfo.DiskID;
            this.Type = (int)rTLocalDiskInfo.Type;
            this.TotalSize = (int)rTLocalDiskInfo.TotalSize;
        }
    }

    /// <summary>
    /// Named volume with total and free size, both converted to int by explicit casts. It has no
    /// error or symptom code.
    /// </summary>
    [DataContract]
    public class ASRTLogicalDiskInfo : ASRTData
    {
        [DataMember]
        public string Name;

        [DataMember]
        public int TotalSize;

        [DataMember]
        public int FreeSize;

        public ASRTLogicalDiskInfo(ASHWTest.ClientLogicalDiskInfo rTLogicalDiskInfo)
        {
            this.Name = rTLogicalDiskInfo.Name;
            this.TotalSize = (int)rTLogicalDiskInfo.TotalSize;
            this.FreeSize = (int)rTLogicalDiskInfo.FreeSize;
        }
    }

    /// <summary>
    /// Memory test state, progress kept in the Progrsss field, and the number of bad blocks found.
    /// </summary>
    [DataContract]
    public class ASRTMemoryTest : ASRTData
    {
        [DataMember]
        public int State;

        [DataMember]
        public int Progrsss;

        [DataMember]
        public int BadBlockCount;

        [DataMember]
        public int ErrorCode;

        [DataMember]
        public string SymptomCode;

        public ASRTMemoryTest(ASHWTest.ClientMemoryTest rTMemoryTest)
        {
            this.State = (int)rTMemoryTest.State;
            this.Progrsss = (int)rTMemoryTest.Progrsss;
            this.BadBlockCount = (int)rTMemoryTest.BadBlockCount;
            this.ErrorCode = (int)rTMemoryTest.ErrorCode;
            this.SymptomCode = rTMemoryTest.SymptomCode;
        }
    }

    /// <summary>
    /// A device with a problem code, identified by its name and hardware ID.
    /// </summary>
    [DataContract]
    public class ASRTProblemDevice : ASRTData
    {
        [DataMember]
        public string DeviceName;

        [DataMember]
        public string DeviceHWID;

        [DataMember]
        public int ProblemCode;

        [DataMember]
        public string SymptomCode;

        public ASRTProblemDevice(ASHWTest.ClientProblemDevice rTProblemDevice)
        {
            this.DeviceName = rTProblemDevice.DeviceName;
            this.DeviceHWID = rTProblemDevice.DeviceHWID;
            this.ProblemCode = (int)rTProblemDevice.ProblemCode;
        }

        /// <summary>
        /// Copy constructor. It gives a new instance with the same name, hardware ID and problem
        /// code, so later changes to one record do not show in the other.
        /// </summary>
        public ASRTProblemDevice(ASRTProblemDevice rTProblemDevice)
        {
            this.DeviceName = rTProblemDevice.DeviceName;
            this.DeviceHWID = rTProblemDevice.DeviceHWID;
            this.ProblemCode = rTProblemDevice.ProblemCode;
        }
    }

    /// <summary>
    /// Per-process performance sample: instance, process and user names, process ID, CPU use,
    /// memory use, I/O data and a description.
    /// </summary>
    [DataContract]
    public class ASRTProcessPerf : ASRTData
    {
        [DataMember]
        public string InstanceName;

        [DataMember]
        public string ProcessName;

        [DataMember]
        public string UserName;

        [DataMember]
        public int ProcessId;

        [DataMember]
        public int CPUUsage;

        [DataMember]
        public int MemoryUse;

        [DataMember]
        public int IOData;

        [DataMember]
        public string SymptomCode;

        [DataMember]
        public string ProcessDesc;

        public ASRTProcessPerf(ASHWTest.ClientProcessPerf rTProcessPerf)
        {
            this.InstanceName = rTProcessPerf.InstanceName;
            this.ProcessName = rTProcessPerf.ProcessName;
            this.UserName = rTProcessPerf.UserName;
            this.ProcessId = (int)rTProcessPerf.ProcessId;
            this.CPUUsage = (int)rTProcessPerf.CPUUsage;
            this.MemoryUse = (int)rTProcessPerf.MemoryUse;
            this.IOData = (int)rTProcessPerf.IOData;
            // The source's Description member is stored in ProcessDesc, so the two sides use
            // different names for the same value.
            this.ProcessDesc = rTProcessPerf.Description;
        }
    }

    /// <summary>
    /// Scheduled task identified by name and folder, with its state kept in the Sate field.
    /// </summary>
    [DataContract]
    public class ASRTTaskScheduler : ASRTData
    {
        [DataMember]
        public string Name;

        [DataMember]
        public string Folder;

        [DataMember]
        public int Sate;

        [DataMember]
        public string SymptonCode;

        public ASRTTaskScheduler(ASHWTest.ClientTaskScheduler rTTaskScheduler)
        {
            this.Name = rTTaskScheduler.Name;
            this.Folder = rTTaskScheduler.Folder;
            // State is assigned without a cast, so the source member already converts implicitly
            // to int.
            this.Sate = rTTaskScheduler.State;
        }
    }

    /// <summary>
    /// Wi-Fi test outcome as an error code and a symptom code.
    /// </summary>
    [DataContract]
    public class ASRTWifiTest : ASRTData
    {
        [DataMember]
        public int ErrorCode;

        [DataMember]
        public string SymptomCode;

        public ASRTWifiTest(ASHWTest.ClientWifiTest rTWifiTest)
        {
            this.ErrorCode = (int)rTWifiTest.ErrorCode;
            this.SymptomCode = rTWifiTest.SymptomCode;
        }
    }

    /// <summary>
    /// Same two members as ASRTWifiTest, but built from ClientWifiTest2 and serialized under its
    /// own contract name.
    /// </summary>
    [DataContract]
    public class ASRTWifiTest2 : ASRTData
    {
        [DataMember]
        public int ErrorCode;

        [DataMember]
        public string SymptomCode;

        public ASRTWifiTest2(ASHWTest.ClientWifiTest2 rTWifiTest)
        {
            this.ErrorCode = (int)rTWifiTest.ErrorCode;
            this.SymptomCode = rTWifiTest.SymptomCode;
        }
    }

    /// <summary>
    /// Ping test state with its codes. The codes live in Errorcode and SysptomCode, so serialized
    /// output uses those exact names rather than ErrorCode and SymptomCode.
    /// </summary>
    [DataContract]
    public class ASRTPingTest2 : ASRTData
    {
        [DataMember]
        public int State;

        [DataMember]
        public int Errorcode;

        [DataMember]
        public string SysptomCode;

        public ASRTPingTest2(ASHWTest.ClientPingTest2 rTPingTest2)
        {
            State = (int)rTPingTest2.State;
            Errorcode = (int)rTPingTest2.ErrorCode;
            SysptomCode = (string)rTPingTest2.SymptomCode;
        }
    }

    /// <summary>
    /// Result of the Wi-Fi standard match. Match is copied without a cast, and the codes use the
    /// same Errorcode and SysptomCode names as ASRTPingTest2.
    /// </summary>
    [DataContract]
    public class ASRTWifiStandardMatch2 : ASRTData
    {
        [DataMember]
        public int Match;

        [DataMember]
        public int Errorcode;

        [DataMember]
        public string SysptomCode;

        public ASRTWifiStandardMatch2(ASHWTest.ClientWifiStandardMatch2 rTPingTest2)
        {
            Match = rTPingTest2.Match;
            Errorcode = (int)rTPingTest2.ErrorCode;
            SysptomCode = (string)rTPingTest2.SymptomCode;
        }
    }

    /// <summary>
    /// Wi-Fi signal-quality outcome with only the Errorcode and SysptomCode members.
    /// </summary>
    [DataContract]
    public class ASWifiSignalQuality2 : ASRTData
    {
        [DataMember]
        public int Errorcode;

        [DataMember]
        public string SysptomCode;

        public ASWifiSignalQuality2(ASHWTest.ClientWifiSignalQuality2 rTSignalTest2)
        {
            Errorcode = (int)rTSignalTest2.ErrorCode;
            SysptomCode = (string)rTSignalTest2.SymptomCode;
        }
    }

    /// <summary>
    /// Fan test state, progress and codes. The source's Progress member is stored in Progrsss, the
    /// same field name ASRTMemoryTest uses.
    /// </summary>
    [DataContract]
    public class ASRTFanTest : ASRTData
    {
        [DataMember]
        public int State;

        [DataMember]
        public int Progrsss;

        [DataMember]
        public int ErrorCode;

        [DataMember]
        public string SymptomCode;

        public ASRTFanTest(ASHWTest.ClientHWFANTest2 rTFANTest)
        {
            State = (int)rTFANTest.State;
            Progrsss = (int)rTFANTest.Progress;
            ErrorCode = (int)rTFANTest.ErrorCode;
            SymptomCode = (string)rTFANTest.SymptomCode;
        }
    }
}
