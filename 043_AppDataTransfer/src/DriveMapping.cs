/*
 * Maps the DriveMapping table through Entity Framework data annotations. Each row pairs a drive on
 * the old PC with a drive on the new PC under one migration id, with each side's drive type,
 * optional size and a selected flag. The class holds no behaviour and only shapes columns and
 * constraints.
 */
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace App.DataTransfer
{
   [ExcludeFromCodeCoverage]
   [Table("DriveMapping")]
   public sealed class DriveMapping
   {
      [Column("id"),
      Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      public long Id
      {
         get; set;
      }

      [Required]
      [Column("oldPCDrive")]
      public string OldPCDrive
      {
         get; set;
      }

      [Required]
      [Column("newPCDrive")]
      public string NewPCDrive
      {
         get; set;
      }

      [Required]
      [Column("newPCDriveType")]
      public string NewPCDriveType
      {
         get; set;
      }

      [Required]
      [Column("oldPCDriveType")]
      public string OldPCDriveType
      {
         get; set;
      }

      [Required]
      [Column("selected")]
      public bool Selected
      {
         get; set;
      }

      [Required]
      [Column("migrationId")]
      public long MigrationId
      {
         get; set;
      }

      /// <summary>
      /// Both size columns are strings and lack Required, so they may be null. Nothing here parses
      /// them, so their format is whatever the writer stored.
      /// </summary>
      [Column("oldPCDriveSize")]
      public string OldPCDriveSize
      {
         get; set;
      }

      [Column("newPCDriveSize")]
      public string NewPCDriveSize
      {
         get; set;
      }
   }
}
