/*
 * Maps the FileTransferResults table, one row per path in a migration. Each row records whether
 * the path was replaced or skipped, the size for each case, an optional skipping reason and an
 * optional error code. A two-part unique index keeps a path from appearing twice within one
 * migration.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace App.DataTransfer
{
   [ExcludeFromCodeCoverage]
   [Table("FileTransferResults")]
   public sealed class FileTransferResult
   {
      [Column("id"),
      Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      public long Id
      {
         get; set;
      }

      /// <summary>
      /// Index orders 1 and 2 form one composite unique index on (migrationId, path). A second
      /// insert of the same pair is rejected by the database, while the same path under another
      /// migration is allowed.
      /// </summary>
      [Index("IX_MigrationIdPath", 1, IsUnique = true)]
      [Column("migrationId")]
      [Required]
      public long MigrationId
      {
         get; set;
      }

      [Index("IX_MigrationIdPath", 2, IsUnique = true)]
      [Column("path")]
      [Required]
      public string Path
      {
         get; set;
      }

      [Column("entity")]
      [Required]
      public string Entity
      {
         get; set;
      }

      [Column("parent")]
      [Required]
      public long Parent
      {
         get; set;
      }

      [Column("isReplaced")]
      [Required]
      public bool IsReplaced
      {
         get; set;
      }

      [Column("isSkipped")]
      [Required]
      public bool IsSkipped
      {
         get; set;
      }

      [Column("replacedSize")]
      [Required]
      public long ReplacedSize
      {
         get; set;
      }

      [Column("skippedSize")]
      [Required]
      public long SkippedSize
      {
         get; set;
      }

      [Column("skippingReason")]
      public string SkippingReason
      {
         get; set;
      }

      /// <summary>
      /// Nullable, so a row can carry no error code at all.
      /// </summary>
      [Column("errorCode")]
      public long? ErrorCode
      {
         get; set;
      }
   }
}
