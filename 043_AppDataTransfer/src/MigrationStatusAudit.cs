/*
 * Maps the MigrationStatusAudit table, recording a status string with its migration id and a
 * creation time.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace App.DataTransfer
{
   [ExcludeFromCodeCoverage]
   [Table("MigrationStatusAudit")]
   public sealed class MigrationStatusAudit
   {
      [Column("id"),
      Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      public long Id
      {
         get; set;
      }

      /// <summary>
      /// Lacks Required, yet as a non-nullable long it still maps to a column that cannot hold
      /// null.
      /// </summary>
      [Column("migrationId")]
      public long MigrationId
      {
         get; set;
      }

      [Required]
      [Column("status")]
      public string Status
      {
         get; set;
      }

      /// <summary>
      /// Database-generated, so on insert the creation time comes from the database rather than
      /// from code.
      /// </summary>
      [Required]
      [Column("timeCreated")]
      [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      public DateTime TimeCreated
      {
         get; set;
      }
   }
}
