/*
 * Maps the DriveSpaceInfo table: for one new-PC drive within a migration, it records occupied and
 * total size as 64-bit integers.
 */
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;


namespace App.DataTransfer
{
   [ExcludeFromCodeCoverage]
   [Table("DriveSpaceInfo")]
   public sealed class DriveSpaceInfo
   {
      [Column("id"), Key,
      DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      public long Id
      {
         get; set;
      }

      [Required]
      [Column("newPCDrive")]
      public string NewPCDrive
      {
         get; set;
      }

      /// <summary>
      /// Both sizes are plain longs with no range check, so nothing here keeps the occupied size at
      /// or below the total size.
      /// </summary>
      [Required]
      [Column("newPCDriveOccupiedSize")]
      public long NewPCDriveOccupiedSize
      {
         get; set;
      }

      [Required]
      [Column("newPCDriveTotalSize")]
      public long NewPCDriveTotalSize
      {
         get; set;
      }

      [Required]
      [Column("migrationId")]
      public long MigrationId
      {
         get; set;
      }
   }
}
