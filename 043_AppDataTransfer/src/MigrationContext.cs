/*
 * Entity Framework context over a SQLite connection, with one set per migration table.
 */
using System;
using System.Data.Entity;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;

namespace App.DataTransfer
{
    /// <summary>
    /// Contxt for interaction to CDM database. 
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class MigrationContext : DbContext
    {
        /// <summary>
        /// Passing true makes the context own the opened connection, so disposing the context also
        /// disposes it.
        /// </summary>
        public MigrationContext()
            : base(DatabaseInitializer.OpenConnection(), true)
        {
            
            // A null initializer stops Entity Framework from creating or checking the schema, so
            // the tables must already exist.
            Database.SetInitializer<MigrationContext>(null);
            
        }

        public DbSet<MigrationStatus> MigrationStatus { get; set; }
        public DbSet<MigrationStatusAudit> MigrationStatusAudit { get; set; }
        public DbSet<Version> Version { get; set; }
        public DbSet<RealTimeTransferStatistic> RealTimeTransferStatistics { get; set; }
        public DbSet<DriveMapping> DriveMapping { get; set; }
        public DbSet<DriveSpaceInfo> DriveSpaceInfo { get; set; }
        public DbSet<SettingMigrationStatusEntry> SettingMigrationStatus { get; set; }
        public DbSet<FileTransferResult> FileTransferResults { get; set; }
        public DbSet<MigrationFileCount> MigrationFileCount { get; set; }
    }
}
