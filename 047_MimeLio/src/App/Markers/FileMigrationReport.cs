using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace App.Markers
{
	[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public sealed class FileMigrationReport
	{
		public String RootDirectory
		{
			get
			{
				return this.rootDirectory;
			}
			set
			{
				this.rootDirectory = value;
			}
		}

		public List<FileEntry> SkippedFiles
		{
			get
			{
				return this.skippedFiles;
			}
			set
			{
				this.skippedFiles = value;
			}
		}

		public List<FileEntry> SuccessFiles
		{
			get
			{
				return this.successFiles;
			}
			set
			{
				this.successFiles = value;
			}
		}

		public List<FileEntry> BackedUpFiles
		{
			get
			{
				return this.backedUpFiles;
			}
			set
			{
				this.backedUpFiles = value;
			}
		}

		public override System.String ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			// Null lists print as nothing between the <! !> markers. SuccessFiles is shown only as
			// a count, or "null", so a large success list stays out of the text.
			stringBuilder.Append("RootDirectory: <!" + this.RootDirectory + "!>, ").Append("SkippedFiles: <!" + ((this.SkippedFiles == null) ? null : ListFormatter.JoinRecords(this.SkippedFiles)) + "!>, ");
			stringBuilder.Append("SuccessFiles: " + ((this.SuccessFiles == null) ? "null" : this.SuccessFiles.Count.ToString()) + ", ").Append("BackedUpFiles: <!" + ((this.BackedUpFiles == null) ? null : ListFormatter.JoinRecords(this.BackedUpFiles)) + "!>");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Two reports are equal when RootDirectory matches and each of the three lists matches.
		/// Two lists match when both are null, or when both have the same count and every non-null
		/// entry of the other report has an equal entry in this one. Order is ignored.
		/// </summary>
		public override Boolean Equals(System.Object obj)
		{
			if (obj == null)
			{
				return false;
			}
			Boolean rootMatches = false;
			Boolean skippedFilesMatch = false;
			Boolean successFilesMatch = false;
			Boolean backedUpFilesMatch = false;
			FileMigrationReport other = obj as FileMigrationReport;
			if (other != null)
			{
				rootMatches = (this.RootDirectory == other.RootDirectory);
				// If only one side is null, skippedFilesMatch stays false and the reports differ.
				if (other.SkippedFiles == null && this.SkippedFiles == null)
				{
					skippedFilesMatch = true;
				}
				else if (other.SkippedFiles != null && this.SkippedFiles != null)
				{
					if (this.SkippedFiles.Count != other.SkippedFiles.Count)
					{
						skippedFilesMatch = false;
					}
					else if (this.SkippedFiles.Count == 0 && other.SkippedFiles.Count == 0)
					{
						skippedFilesMatch = true;
					}
					else
					{
						using (List<FileEntry>.Enumerator enumerator = other.SkippedFiles.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								FileMigrationReport.SkippedFileMatcher skippedMatcher = new FileMigrationReport.SkippedFileMatcher();
								skippedMatcher.file = enumerator.Current;
								// Null entries in the other list are skipped. So a list holding
								// only nulls leaves skippedFilesMatch false even when the counts match.
								if (skippedMatcher.file != null)
								{
									// Each entry of the other list costs a linear scan here, so
									// the whole check is O(n·m) comparisons through
									// FileEntry.Equals.
									if (!System.Linq.Enumerable.Any<FileEntry>(this.SkippedFiles, skippedMatcher.MatchesSkippedFile))
									{
										skippedFilesMatch = false;
										break;
									}
									skippedFilesMatch = true;
								}
							}
						}
					}
				}
				if (other.SuccessFiles == null && this.SuccessFiles == null)
				{
					successFilesMatch = true;
				}
				else if (other.SuccessFiles != null && this.SuccessFiles != null)
				{
					if (this.SuccessFiles.Count != other.SuccessFiles.Count)
					{
						successFilesMatch = false;
					}
					else if (this.SuccessFiles.Count == 0 && other.SuccessFiles.Count == 0)
					{
						successFilesMatch = true;
					}
					else
					{
						using (List<FileEntry>.Enumerator enumerator = other.SuccessFiles.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								FileMigrationReport.SuccessFileMatcher successMatcher = new FileMigrationReport.SuccessFileMatcher();
								successMatcher.file = enumerator.Current;
								if (successMatcher.file != null)
								{
									if (!System.Linq.Enumerable.Any<FileEntry>(this.SuccessFiles, successMatcher.MatchesSuccessFile))
									{
										successFilesMatch = false;
										break;
									}
									successFilesMatch = true;
								}
							}
						}
					}
				}
				if (other.BackedUpFiles == null && this.BackedUpFiles == null)
				{
					backedUpFilesMatch = true;
				}
				else if (other.BackedUpFiles != null && this.BackedUpFiles != null)
				{
					if (this.BackedUpFiles.Count != other.BackedUpFiles.Count)
					{
						backedUpFilesMatch = false;
					}
					else if (this.BackedUpFiles.Count == 0 && other.BackedUpFiles.Count == 0)
					{
						backedUpFilesMatch = true;
					}
					else
					{
						using (List<FileEntry>.Enumerator enumerator = other.BackedUpFiles.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								FileMigrationReport.BackedUpFileMatcher backedUpMatcher = new FileMigrationReport.BackedUpFileMatcher();
								backedUpMatcher.file = enumerator.Current;
								if (backedUpMatcher.file != null)
								{
									if (!System.Linq.Enumerable.Any<FileEntry>(this.BackedUpFiles, backedUpMatcher.MatchesBackedUpFile))
									{
										backedUpFilesMatch = false;
										break;
									}
									backedUpFilesMatch = true;
								}
							}
						}
					}
				}
			}
			return rootMatches && skippedFilesMatch && successFilesMatch && backedUpFilesMatch;
		}

		public override System.Int32 GetHashCode()
		{
			// Mixes the root directory and the three list fields with a multiply-and-add step,
			// wrapping silently on overflow.
			return unchecked((((-1205296858 * -1521134295 + EqualityComparer<String>.Default.GetHashCode(this.RootDirectory)) * -1521134295 + EqualityComparer<List<FileEntry>>.Default.GetHashCode(this.SkippedFiles)) * -1521134295 + EqualityComparer<List<FileEntry>>.Default.GetHashCode(this.SuccessFiles)) * -1521134295 + EqualityComparer<List<FileEntry>>.Default.GetHashCode(this.BackedUpFiles));
		}

		/// <summary>
		/// Holds one entry from the other report so Any can test this report's list against it.
		/// </summary>
		private sealed class BackedUpFileMatcher
		{
			public FileEntry file;

			internal Boolean MatchesBackedUpFile(FileEntry candidate)
			{
				return Equals(this.file, candidate);
			}
		}

		private sealed class SkippedFileMatcher
		{
			public FileEntry file;

			internal Boolean MatchesSkippedFile(FileEntry candidate)
			{
				return Equals(this.file, candidate);
			}
		}

		private sealed class SuccessFileMatcher
		{
			public FileEntry file;

			internal Boolean MatchesSuccessFile(FileEntry candidate)
			{
				return Equals(this.file, candidate);
			}
		}

		private String rootDirectory;

		private List<FileEntry> skippedFiles;

		private List<FileEntry> successFiles;

		private List<FileEntry> backedUpFiles;
	}
}
