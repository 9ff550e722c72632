/*
 * Exposes drive-space records held in a new MigrationContext as a repository, and lists those tied
 * to the migration that MigrationInfo.Current names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;

namespace App.DataTransfer
{
	public sealed class MigrationQueryRepository : Repository<DriveSpaceInfo>
	{
		public MigrationQueryRepository()
		{
			this.Context = new MigrationContext();
			this.Set = RecordSet.GetDriveSpaceInfos(this.Context);
        }
		

		public System.Collections.Generic.List<DriveSpaceInfo> GetEntriesForMigration()
		{
            var entries = RecordSet.GetDriveSpaceInfos(this.Context);
            // ToList runs the query at once, so the list keeps only entries whose MigrationId
            // matched when called.
            return entries.Where(dm => dm.MigrationId == MigrationInfo.Current.MigrationId).ToList();
        }
	}
	internal class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{

		}
	}
}
