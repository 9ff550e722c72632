/*
 * Builds a map from old-PC library folder paths to their matching new-PC paths for Desktop,
 * Documents, Pictures, Music, Videos and Downloads, and then copies each mapped pair.
 * BuildFolderMap looks up each library by name among the source root nodes and the new root nodes,
 * and keeps only the libraries found on both sides. TransferPrioritizedFolders walks that map and
 * hands each old/new pair to CopyPrioritisedFolders, together with the extension groups and drive
 * mappings. A FileStatusReporter brackets the loop: one record is created before the first copy,
 * the counts and stats are refreshed after each folder, and the reporter is disposed at the end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Migration
{
    public sealed partial class FileChannelClient : IDisposable
    {
		#region TransferPrioritizedFolders
		/// <summary>
		/// Returns a dictionary keyed by the old-PC path with the new-PC path as the value, and
		/// logs every lookup so a missing library can be spotted.
		/// </summary>
		public static Dictionary<string, string> BuildFolderMap()
		{
			// The source roots are fetched once and reused for all six old-side lookups.
			List<FileRecord> sourceRoots = FileSystemTreeBuilder.GetRootNodes();

			// OldPC Desktop folder path
			string oldPcDesktopPath = null;
			oldPcDesktopPath = sourceRoots
				.Where(n => n.Name == LibConstants.DesktopLibraryFolderName)
				.Select(n => n.Path).FirstOrDefault();
			// FirstOrDefault yields null when no root node has the library's name, and
			// concatenating null logs it as "<>", an empty path.
			logger.Info(logType, "OldPC Desktop folder path = <" + oldPcDesktopPath + ">");

			// NewPC Desktop folder path
			string newPCDesktopPath = FileSystemTreeBuilder.GetNewRootNodes().Where(n => n.Name == LibConstants.DesktopLibraryFolderName).Select(n => n.Path).FirstOrDefault();
			logger.Info(logType, "NewPC Desktop folder path = <" + newPCDesktopPath + ">");

			// OldPC Documents folder path
			string oldPcDocumentsPath = null;
			oldPcDocumentsPath = sourceRoots.Where(n => n.Name == LibConstants.DocumentsLibraryFolderName).Select(n => n.Path).FirstOrDefault();
			logger.Info(logType, "OldPC Documents folder path = <" + oldPcDocumentsPath + ">");

			// NewPC Documents folder path
			string newPCDocumentsPath = FileSystemTreeBuilder.GetNewRootNodes().Where(n => n.Name == LibConstants.DocumentsLibraryFolderName).Select(n => n.Path).FirstOrDefault();
			logger.Info(logType, "NewPC Documents folder path = <" + newPCDocumentsPath + ">");

			// OldPC Pictures folder path
			string oldPcPicturesPath = null;
			oldPcPicturesPath = sourceRoots.Where(n => n.Name == LibConstants.PicturesLibraryFolderName).Select(n => n.Path).FirstOrDefault();
			logger.Info(logType, "OldPC Pictures folder path = <" + oldPcPicturesPath + ">");

			// NewPC Pictures folder path 
			string newPCPicturesPath = FileSystemTreeBuilder.GetNewRootNodes().Where(n => n.Name == LibConstants.PicturesLibraryFolderName).Select(n => n.Path).FirstOrDefault();
			logger.Info(logType, "NewPC Pictures folder path = <" + newPCPicturesPath + ">");

			// OldPC Music folder path 
			string oldPCMusicPath = null;
			oldPCMusicPath = sourceRoots.Where(n => n.Name == LibConstants.MusicLibraryFolderName).Select(n => n.Path).FirstOrDefault();
			logger.Info(logType, "OldPC Music folder path = <" + oldPCMusicPath + ">");

			// NewPC Music folder path
			string newPCMusicPath = FileSystemTreeBuilder.GetNewRootNodes().Where(n => n.Name == LibConstants.MusicLibraryFolderName).Select(n => n.Path).FirstOrDefault();
			logger.Info(logType, "NewPC Music folder path = <" + newPCMusicPath + ">");

			// OldPC Videos folder path
			string oldPCVideosPath = null;
			oldPCVideosPath = sourceRoots.Where(n => n.Name == LibConstants.VideosLibraryFolderName).Select(n => n.Path).FirstOrDefault();
			logger.Info(logType, "OldPC Videos folder path = <" + oldPCVideosPath + ">");

			// NewPC Videos folder path
			string newPCVideosPath = FileSystemTreeBuilder.GetNewRootNodes().Where(n => n.Name == LibConstants.VideosLibraryFolderName).Select(n => n.Path).FirstOrDefault();
			logger.Info(logType, "NewPC Videos folder path = <" + newPCVideosPath + ">");

			// OldPC Downloads folder path 
			string oldPCDownloadsPath = null;
			oldPCDownloadsPath = sourceRoots.Where(n => n.Name == LibConstants.DownloadsLibraryFolderName).Select(n => n.Path).FirstOrDefault();
			logger.Info(logType, "OldPC Downloads folder path = <" + oldPCDownloadsPath + ">");

			// NewPC Downloads folder path
			string newPCDownloadsPath = FileSystemTreeBuilder.GetNewRootNodes().Where(n => n.Name == LibConstants.DownloadsLibraryFolderName).Select(n => n.Path).FirstOrDefault();
			logger.Info(logType, "NewPC Downloads folder path = <" + newPCDownloadsPath + ">");

			// A library is added only when both sides resolve to a non-blank path. For example, if
			// the old PC has a Desktop node but the new roots have none, Desktop is left out and
			// the map holds at most five pairs.
			Dictionary<string, string> prioritisedFolderNames = new Dictionary<string, string>();
			// Desktop
			if (!string.IsNullOrWhiteSpace(oldPcDesktopPath) && !string.IsNullOrWhiteSpace(newPCDesktopPath))
			{
				// Dictionary.Add throws ArgumentException on a duplicate key, so two libraries
				// that resolve to the same old path would abort the whole build.
				prioritisedFolderNames.Add(oldPcDesktopPath, newPCDesktopPath);
			}

			// Documents
			if (!string.IsNullOrWhiteSpace(oldPcDocumentsPath) && !string.IsNullOrWhiteSpace(newPCDocumentsPath))
			{
				prioritisedFolderNames.Add(oldPcDocumentsPath, newPCDocumentsPath);
			}

			// Pictures
			if (!string.IsNullOrWhiteSpace(oldPcPicturesPath) && !string.IsNullOrWhiteSpace(newPCPicturesPath))
			{
				prioritisedFolderNames.Add(oldPcPicturesPath, newPCPicturesPath);
			}

			// Music
			if (!string.IsNullOrWhiteSpace(oldPCMusicPath) && !string.IsNullOrWhiteSpace(newPCMusicPath))
			{
				prioritisedFolderNames.Add(oldPCMusicPath, newPCMusicPath);
			}

			// Videos
			if (!string.IsNullOrWhiteSpace(oldPCVideosPath) && !string.IsNullOrWhiteSpace(newPCVideosPath))
			{
				prioritisedFolderNames.Add(oldPCVideosPath, newPCVideosPath);
			}

			// Downloads
			if (!string.IsNullOrWhiteSpace(oldPCDownloadsPath) && !string.IsNullOrWhiteSpace(newPCDownloadsPath))
			{
				prioritisedFolderNames.Add(oldPCDownloadsPath, newPCDownloadsPath);
			}

			// The result can be empty if no library pairs up, and then the transfer loop copies
			// nothing.
			return prioritisedFolderNames;
		}

		/// <summary>
		/// Copies each old-to-new folder pair in the order the dictionary enumerates it, and keeps
		/// the file-count and real-time status records in step with each finished folder.
		/// </summary>
		void TransferPrioritizedFolders(List<App.DataTransfer.DriveMapping> driveMappingList, Dictionary<char, List<string>> fileExtensionGroups, Dictionary<string, string> prioritisedFolderNames)
		{
			FileStatusReporter statusReporter = new FileStatusReporter();
			try
			{
				// The count record is created before any folder is copied, so the per-folder
				// updates below have a record to update.
				statusReporter.CreateFileCountRecord2();

				foreach (var oldPCAndNewPCForldersPath in prioritisedFolderNames)
				{
					// Cancellation is checked only before each folder starts, so a copy that has
					// begun runs to completion first. The early return still passes through the
					// finally block.
					if (cancellationToken.IsCancellationRequested)
					{
						logger.Info(logType, "Cancellation requested. Skipping TransferPrioritizedFolders");
						return;
					}

					logger.Info(logType, "Copying prioritised folder <" + oldPCAndNewPCForldersPath.Key + "> to folder <" +
										oldPCAndNewPCForldersPath.Value + ">.");
					CopyPrioritisedFolders(oldPCAndNewPCForldersPath, fileExtensionGroups, driveMappingList);

					logger.Info(logType, "Copying prioritised folder <" + oldPCAndNewPCForldersPath.Key + "> to folder <" +
										oldPCAndNewPCForldersPath.Value + "> complete.");
					// Counts and real-time stats are refreshed once per completed folder rather
					// than per file.
					statusReporter.UpdateFileCountRecord2();
					statusReporter.UpdateRealTimeStatsRecord2();

				}
			}
			finally
			{
				// Disposal runs in finally, so the reporter is released on a normal finish, on
				// cancellation and when a copy throws.
				if (statusReporter != null)
				{
					statusReporter.Dispose();
				}
			}
		}
		#endregion
    }
}
