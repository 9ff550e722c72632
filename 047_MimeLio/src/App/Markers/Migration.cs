/*
 * Plain data classes describe drives on an old and a new PC, the mapping of one old drive onto a
 * new location, and a simple progress counter. DriveInventory groups one list of OldPCDriveInfo
 * and one of NewPCDriveInfo, and DriveMapping pairs an old drive letter and type with a new path
 * and type. Every PCDriveType property carries Json.NET's StringEnumConverter, so it is written
 * and read as the enum member name rather than its number. Each class overrides ToString to give a
 * one-line summary of selected properties.
 */
using System.Collections.Generic;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using MimeLio.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace App.Markers
{
    /// <summary>
    /// Describes how one old-PC drive is carried to the new PC; Selected, MappingId and the size
    /// fields are plain settable values with no checks among them.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class DriveMapping
    {
        private string _oldPCDriveLetter;
        private PCDriveType _oldPCDriveType;
        private bool _selected;
        private string _newPCDrivePath;
        private PCDriveType _newPCDriveType;

        public string OldPCDriveLetter { get => _oldPCDriveLetter; set => _oldPCDriveLetter = value; }
        [JsonConverter(typeof(StringEnumConverter))]
        public PCDriveType OldPCDriveType { get => _oldPCDriveType; set => _oldPCDriveType = value; }
        public bool Selected { get => _selected; set => _selected = value; }
        public string NewPCDrivePath { get => _newPCDrivePath; set => _newPCDrivePath = value; }
        [JsonConverter(typeof(StringEnumConverter))]
        public PCDriveType NewPCDriveType { get => _newPCDriveType; set => _newPCDriveType = value; }
        public int MappingId { get; set; }
        public long OldPCDriveSize { get; set; }
        public long NewPCDriveSize { get; set; }
        public bool DriveFlexibleInPercent { get; set; }

        /// <summary>
        /// Builds comma-separated "Name: value" pairs, leaving out MappingId, both sizes and
        /// DriveFlexibleInPercent. A null letter or path concatenates as empty text, so an unset
        /// mapping prints an empty value after its label instead of throwing.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("OldPCDriveLetter: " + OldPCDriveLetter + ", ");
            sb.AppendFormat("OldPCDriveType: {0}, ", OldPCDriveType);
            sb.AppendFormat("Selected: {0}, ", Selected);
            sb.Append("NewPCDrivePath: " + NewPCDrivePath + ", ");
            sb.AppendFormat("NewPCDriveType: {0}", NewPCDriveType);

            return sb.ToString();
        }
    }

    /// <summary>
    /// Both lists stay null until a caller assigns them; nothing in this class creates them.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class DriveInventory
    {
        private List<OldPCDriveInfo> _individualDriveInfoOldPC;
        private List<NewPCDriveInfo> _individualDriveInfoNewPC;

        public List<OldPCDriveInfo> IndividualDriveInfoOldPC { get => _individualDriveInfoOldPC; set => _individualDriveInfoOldPC = value; }
        public List<NewPCDriveInfo> IndividualDriveInfoNewPC { get => _individualDriveInfoNewPC; set => _individualDriveInfoNewPC = value; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // The null-conditional call skips ConvertToJson on an unset list, and the coalesce
            // then prints the word null in its place.
            sb.Append("IndividualDriveInfoOldPC: " + (IndividualDriveInfoOldPC?.ConvertToJson() ?? "null") + ", ");
            sb.Append("IndividualDriveInfoNewPC: " + (IndividualDriveInfoNewPC?.ConvertToJson() ?? "null"));

            return sb.ToString();
        }
    }

    [ExcludeFromCodeCoverage]
    public sealed class NewPCDriveInfo
    {
        private string _driveLetterOnNewPC;
        private long _totalSpaceAvailableInBytesNewPC;
        private long _spaceUsedInBytesNewPC;
        private PCDriveType _driveType;

        public string DriveLetterOnNewPC { get => _driveLetterOnNewPC; set => _driveLetterOnNewPC = value; }
        public long TotalSpaceAvailableInBytesNewPC { get => _totalSpaceAvailableInBytesNewPC; set => _totalSpaceAvailableInBytesNewPC = value; }
        public long SpaceUsedInBytesNewPC { get => _spaceUsedInBytesNewPC; set => _spaceUsedInBytesNewPC = value; }
        public long TotalSpace { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public PCDriveType DriveType { get => _driveType; set => _driveType = value; }

        /// <summary>
        /// TotalSpace is not part of the summary; only the four properties backed by private fields
        /// appear.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("DriveLetterOnNewPC: " + DriveLetterOnNewPC + ", ");
            sb.AppendFormat("TotalSpaceAvailableInBytesNewPC: {0}, ", TotalSpaceAvailableInBytesNewPC);
            sb.AppendFormat("SpaceUsedInBytesNewPC: {0}, ", SpaceUsedInBytesNewPC);
            sb.AppendFormat("DriveType: {0}", DriveType);

            return sb.ToString();
        }
    }

    [ExcludeFromCodeCoverage]
    public sealed class OldPCDriveInfo
    {
        private string _driveLetterOnOldPC;
        private long _spaceNeededForMigrationInBytes;
        private long _duplicateSizeInBytes;
        private PCDriveType _driveType;

        public string DriveLetterOnOldPC { get => _driveLetterOnOldPC; set => _driveLetterOnOldPC = value; }
        public long SpaceNeededForMigrationInBytes { get => _spaceNeededForMigrationInBytes; set => _spaceNeededForMigrationInBytes = value; }
        public long DuplicateSizeInBytes { get => _duplicateSizeInBytes; set => _duplicateSizeInBytes = value; }
        public long AllocatedSpace { get; set; }
        public long FreeSpace { get; set; }
        public long TotalSize { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public PCDriveType DriveType { get => _driveType; set => _driveType = value; }

        /// <summary>
        /// Adds the two stored byte counts and uses no other property; for example
        /// SpaceNeededForMigrationInBytes 500 and DuplicateSizeInBytes 200 return 700.
        /// </summary>
        public long TotalSpaceRequiredInBytes()
        {
            return SpaceNeededForMigrationInBytes + DuplicateSizeInBytes;
        }


        /// <summary>
        /// AllocatedSpace, FreeSpace and TotalSize are omitted here, and a null drive letter prints
        /// as empty text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("DriveLetterOnOldPC: " + DriveLetterOnOldPC + ", ");
            sb.AppendFormat("SpaceNeededForMigrationInBytes: {0}, ", SpaceNeededForMigrationInBytes);
            sb.AppendFormat("DuplicateSizeInBytes: {0}, ", DuplicateSizeInBytes);
            sb.AppendFormat("DriveType: {0}", DriveType);

            return sb.ToString();
        }
    }
}


namespace App.Markers
{
    [ExcludeFromCodeCoverage]
    public sealed class ProgressCounter
    {
        /// <summary>
        /// A fresh counter reads 0 of 100; both setters accept any value, and no relation between
        /// CurrValue and MaxValue is enforced.
        /// </summary>
        private long _maxValue = 100;
        private long _currValue;

        public long MaxValue { get => _maxValue; set => _maxValue = value; }
        public long CurrValue { get => _currValue; set => _currValue = value; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("MaxValue: {0}, ", MaxValue);
            sb.AppendFormat("CurrValue: {0}", CurrValue);

            return sb.ToString();
        }
    }
}
