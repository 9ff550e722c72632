/*
 * Maps the MigrationStatus table: a migration's state, optional role, detailed status, session,
 * source, run time and audit fields, plus creation and update times. Of the string columns, only
 * migrationState is required; the others may be null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace App.DataTransfer
{
   [ExcludeFromCodeCoverage]
   [Table("MigrationStatus")]
   public sealed class MigrationStatus
   {
      [Column("id"),
      Key,
      DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      public long Id
      {
         get; set;
      }

      [Column("role")]
      public string Role
      {
         get; set;
      }

      [Required]
      [Column("migrationState")]
      public string MigrationState
      {
         get; set;
      }

      [Column("detailedStatus")]
      public string DetailedStatus
      {
         get; set;
      }

      [Column("sessionId")]
      public string SessionId
      {
         get; set;
      }

      [Column("migratedFrom")]
      public string MigratedFrom
      {
         get; set;
      }

      [Column("runTime")]
      public string RunTime
      {
         get; set;
      }

      /// <summary>
      /// Marked database-generated, so Entity Framework leaves it out of inserts and reads back the
      /// value the database supplies. A value set in code is not saved on insert.
      /// </summary>
      [Required, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      [Column("timeCreated")]
      public DateTime TimeCreated
      {
         get; set;
      }

      [Column("auditStatus")]
      public string AuditStatus
      {
         get; set;
      }

      [Column("auditSource")]
      public string AuditSource
      {
         get; set;
      }

      /// <summary>
      /// Not database-generated, so whatever value the property holds is the value written.
      /// </summary>
      [Column("timeUpdated")]
      public DateTime TimeUpdated
      {
         get; set;
      }
   }
}
