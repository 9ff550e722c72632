using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;

namespace App.DataTransfer
{
    /// <summary>
    /// The single row of the Version table: the schema version the last applied script set.
    /// DatabaseInitializer converts it with Convert.ToInt64, so it converts as its number.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Table("Version")]
    public sealed class Version : IConvertible
    {
        [Column("version"), Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long VersionNumber { get; set; }

        public TypeCode GetTypeCode() => TypeCode.Object;
        public long ToInt64(IFormatProvider provider) => VersionNumber;
        public bool ToBoolean(IFormatProvider provider) => Convert.ToBoolean(VersionNumber, provider);
        public byte ToByte(IFormatProvider provider) => Convert.ToByte(VersionNumber, provider);
        public char ToChar(IFormatProvider provider) => Convert.ToChar(VersionNumber, provider);
        public DateTime ToDateTime(IFormatProvider provider) => Convert.ToDateTime(VersionNumber, provider);
        public decimal ToDecimal(IFormatProvider provider) => VersionNumber;
        public double ToDouble(IFormatProvider provider) => VersionNumber;
        public short ToInt16(IFormatProvider provider) => Convert.ToInt16(VersionNumber, provider);
        public int ToInt32(IFormatProvider provider) => Convert.ToInt32(VersionNumber, provider);
        public sbyte ToSByte(IFormatProvider provider) => Convert.ToSByte(VersionNumber, provider);
        public float ToSingle(IFormatProvider provider) => VersionNumber;
        public string ToString(IFormatProvider provider) => VersionNumber.ToString(provider);
        public object ToType(Type conversionType, IFormatProvider provider) => Convert.ChangeType(VersionNumber, conversionType, provider);
        public ushort ToUInt16(IFormatProvider provider) => Convert.ToUInt16(VersionNumber, provider);
        public uint ToUInt32(IFormatProvider provider) => Convert.ToUInt32(VersionNumber, provider);
        public ulong ToUInt64(IFormatProvider provider) => Convert.ToUInt64(VersionNumber, provider);
    }

    /// <summary>
    /// Transfer sizes per drive of a migration, summed by TransferSizeCalculator.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Table("RealTimeTransferStatistics")]
    public sealed class RealTimeTransferStatistic
    {
        [Column("id"), Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Required]
        [Column("migrationId")]
        public long MigrationId { get; set; }

        [Column("drive")]
        public string Drive { get; set; }

        [Required]
        [Column("completedTransferSizePerDrive")]
        public long CompletedTransferSizePerDrive { get; set; }

        [Required]
        [Column("alreadyExistingSizePerDrive")]
        public long AlreadyExistingSizePerDrive { get; set; }
    }

    /// <summary>
    /// One setting's export or import state in a migration.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Table("SettingMigrationStatus")]
    public sealed class SettingMigrationStatusEntry
    {
        [Column("id"), Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Required]
        [Column("migrationId")]
        public long MigrationId { get; set; }

        [Required]
        [Column("settingName")]
        public string SettingName { get; set; }

        [Column("status")]
        public string Status { get; set; }

        [Column("result")]
        public string Result { get; set; }

        [Column("errorCode")]
        public int ErrorCode { get; set; }
    }
}
