/*
 * Maps the MigrationFileCount table, holding per-migration totals of successful, backed-up,
 * skipped and already-existing files as 64-bit counts.
 */
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace App.DataTransfer
{
   [ExcludeFromCodeCoverage]
   [Table("MigrationFileCount")]
   public sealed class MigrationFileCount
   {
      [Column("id"), Key,
      DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      public long Id
      {
         get; set;
      }

      /// <summary>
      /// No index or uniqueness is declared on migrationId, so nothing here limits a migration to a
      /// single count row.
      /// </summary>
      [Required]
      [Column("migrationId")]
      public long MigrationId
      {
         get; set;
      }

      [Required]
      [Column("successFilesCount")]
      public long SuccessFilesCount
      {
         get; set;
      }

      [Required]
      [Column("backedupFilesCount")]
      public long BackedupFilesCount
      {
         get; set;
      }

      [Required]
      [Column("skippedFilesCount")]
      public long SkippedFilesCount
      {
         get; set;
      }

      [Required]
      [Column("alreadyExistingFilesCount")]
      public long AlreadyExistingFilesCount
      {
         get; set;
      }
   }
}
