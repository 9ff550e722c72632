using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using IxviDex.Exceptions;
using CalvaDex.Packets.FileMigration;

namespace Migration
{
	public sealed partial class FileChannelClient : IDisposable
	{
		/// <summary>
		/// Start a server on given drive.
		/// </summary>
		/// <param name="driveName">char variable showing the drivename for the server to be started</param>
		/// <param name="dirCacheTime">the server's directory cache time</param>
		/// <returns>TRUE / FALSE</returns>
		private bool StartServer(char driveName, string dirCacheTime = null)
		{
			List<string> allowed;
			List<string> denied;
			if (cancellationToken.IsCancellationRequested)
			{
				logger.Info(logType, "Cancellation requested. Skipping StartServer");
				return false;
			}
			
			// Drives with no entry in allowRules or denyRules use new List<string>() as their default
			// list.
			var allowedPaths = new List<string>();
			if (allowRules != null)
			{
				if (allowRules.TryGetValue(driveName, out allowed))
				{
					allowedPaths = allowed;
				}
			}
			
			var deniedPaths = new List<string>();
			if (denyRules != null)
			{
				if (denyRules.TryGetValue(driveName, out denied))
				{
					deniedPaths = denied;
				}
			}
			//Build drive filter rule
			var isSystemDrive = MigrationSettings.OldPCDriveRoot?.Length > 0 && MigrationSettings.OldPCDriveRoot[0] == driveName;
			var filterRules = BuildFilterContents(driveName + ":\\", allowedPaths, deniedPaths, isSystemDrive);
			var excludedNames = "";
			foreach (var excludedFileName in excludedFileNames)
			{
				var fileName = excludedFileName;
				excludedNames += $"- {fileName}\n";
			}

			if (isSystemDrive)
			{
				filterRules = "- desktop.ini\n" + excludedNames + "\n" +
					BuildExclusionLine(TransferSpeedEstimator.TestFileDirectory.Substring(3).Replace("\\", "/") + "/**", false) + "\n" +
					BuildExclusionLine(AccountPictureHelper.OldPcPicturesPath.Substring(3).Replace("\\", "/") + "**", false) + "\n" +
					BuildExclusionLine(PathProvider.GetPackageDirectory().Substring(3).Replace("\\", "/") + "/**", false) + "\n" +
					BuildExclusionLine(RcloneSettings.WorkFolder.Substring(3).Replace("\\", "/") + "/**", false) + "\n" +
					BuildExclusionLine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).Substring(3).Replace("\\", "/") + "/**", false) + "\n" +
					filterRules;
			}
			else
			{
				// "desktop.ini" and the excluded names always come before the drive rules, so they
				// are placed ahead of any include rule.
				filterRules = "- desktop.ini\n" + excludedNames + "\n" + filterRules;
			}
			logger.Info(logType, "Formatting filter rules for server");
			filterRules = NormalizeLines(filterRules);
			logger.Info(logType, "Formatting filter rules for server complete");
			logger.DebugFormat(logType, "Filter Rules for Drive: <!{0}!> - \n<!{1}!>\n",
				driveName, filterRules);
			lock (backupToken)
			{
				if (!cancellationToken.IsCancellationRequested)
				{
					if (!isCleanedUp)
					{
						// Cleared here and set again only by ServerStopComplete, so StopServer
						// sends its stop command only after a start has been attempted.
						isAccepting = false;
						currentDriveLetter = driveName;
						var connection = RoutePolicy.GetConnection();
						if (connection != null)
						{
							var packet = new ServerCommandPacket(ServerCommandPacket.CommandKind.Value0);
							packet.DriveLetter = driveName;
							var hostName = RoutePolicy.GetConnection()?.AddressOfOtherPc;
							
							packet.IpAddress = hostName;
						
							//2- build the filter rule
							packet.FilterRules = filterRules;
							packet.DirCacheTime = dirCacheTime;
							connection.ShutDown(packet, false);
						}
					
						//5- Waiting for Server to be started and received responce
						if (!cancellationToken.IsCancellationRequested)
						{
							logger.InfoFormat(logType, "Waiting for Server to be started for drive: <{0}>", driveName);
							serverReadyEvent.Set();
							// Blocks while holding backupToken until ServerStartComplete pulses
							// it, so the wait releases the lock for that pulse. WakeServerWaiters also
							// pulses backupToken, so a wake-up does not prove the server started.
							Monitor.Wait(backupToken);
						}
						// True only when ServerStartComplete finished the start (isCleanedUp).
						return isCleanedUp;
					}
					else if (currentDriveLetter == driveName)
						return true;
					return false;
				}
				logger.Info(logType, "Cancellation requested. Skipping server start!");
				return false;
			}
		}

		/// <summary>
		/// Method is stop the server for the drive letter is passed as parameter or current drive letter
		/// </summary>
		/// <param name="driveName">- char? - Drive letter</param>
		/// <returns></returns>
		/// <exception cref="MigrationException">Exception if gets triggered</exception>
		public bool StopServer(char? driveName = null)
		{
			if (cancellationToken.IsCancellationRequested)
			{
				logger.Info(logType, "Cancellation requested. Skipping StopServer");
				return false;
			}
			// Passing a drive other than the active one throws. Passing null stops whatever drive
			// is current.
			while (driveName != null && driveName != currentDriveLetter)
			{
				throw new CdmException((int)ErrorTypes.FileTransferPc2PcClientOperationFailed,
					"Trying to stop server for drive: " + driveName + ", but current server drive: " +
					currentDriveLetter, false);
			}
			lock (fileLock)
			{
				if (!cancellationToken.IsCancellationRequested)
				{
					if (!isAccepting)
					{
						var connection = RoutePolicy.GetConnection();
						if (connection != null)
						{
							ServerCommandPacket packet = new ServerCommandPacket(ServerCommandPacket.CommandKind.Value1);
							var hostName = RoutePolicy.GetConnection()?.AddressOfOtherPc;
						
							packet.IpAddress = hostName;
							// Throws if currentDriveLetter is null, which is the case after
							// ServerStopComplete has cleared it.
							packet.DriveLetter = currentDriveLetter.Value;
							connection.ShutDown(packet, false);
						}

						if (!cancellationToken.IsCancellationRequested)
						{
							logger.InfoFormat(logType, "Waiting for Server to be stopped for drive: <{0}>", currentDriveLetter);
							// Releases fileLock until ServerStopComplete or WakeServerWaiters calls
							// PulseAll on it. A pulse sent before this wait begins is lost, which
							// is why both sides take fileLock first.
							Monitor.Wait(fileLock);
						}
						return true;
					}
					else if (currentDriveLetter == driveName)
						return true;
					return false;
				}
				logger.Info(logType, "Cancellation requested. Skipping server stop!");
				return false;
			}
		}

		/// <summary>
		/// Will be used to make migration wait, until the server start is completed
		/// </summary>
		public void ServerStartComplete(char driveName, string password, int port)
		{
			if (!cancellationToken.IsCancellationRequested)
			{
				lock (backupToken)
				{
					try
					{
						if (!cancellationToken.IsCancellationRequested)
						{
							logger.Info(logType, "Initiating File Copy");
							Instance.Initialize(driveName, password, port);
							logger.InfoFormat(logType, "Server start complete for drive: <{0}>, currentDriveLetter: <{1}>", driveName, currentDriveLetter);
							// Set only after Initialize returns. When it is set, StartServer takes
							// the branch that returns true only for the same drive, so a second
							// start on another drive returns false.
							isCleanedUp = true;
						}
					}
					catch (ObjectAlreadyExistsException ex)
					{
						logger.Error(logType, "Object of singleton class exists! Creation of new objects denied for that class!", ex);
						throw;
					}
					catch (CdmException ex)
					{
						logger.Error(logType, "Unsigned application", ex);
						throw;
					}
					catch (Exception ex)
					{
						// Other exceptions are rethrown too, so the control channel reports them;
						// isCleanedUp stays false and StartServer returns false.
						logger.Error(logType, "Unknown exception", ex);
						throw;
					}
					finally
					{
						// Pulses even when Initialize throws, so StartServer is never left waiting
						// after a failed start.
						Monitor.PulseAll(backupToken);
					}
				}
			}
			else
				logger.Info(logType, "Cancellation requested. Skipping ServerStartComplete");
		}

		/// <summary>
		/// Will be used to make migration wait, until the server stop is completed
		/// </summary>
		public void ServerStopComplete(char driveName)
		{
			if (!cancellationToken.IsCancellationRequested)
			{
				lock (fileLock)
				{
					if (!cancellationToken.IsCancellationRequested)
					{
						logger.InfoFormat(logType, "Server stop complete for drive: <{0}>, currentDriveLetter: <{1}>", driveName, currentDriveLetter);
						// Resets the state StartServer checks, so a new start on any drive is
						// allowed again.
						isAccepting = true;
						isCleanedUp = false;
						currentDriveLetter = null;
						Monitor.PulseAll(fileLock);
					}
				}
			}
			else
			{
				logger.Info(logType, "Cancellation requested. Skipping ServerStopComplete");
			}
		}

		[ExcludeFromCodeCoverage]
		public void WakeServerWaiters()
		{
			// Sets shutdownEvent and wakes every thread blocked in StartServer or StopServer, so
			// neither waits forever during disposal.
			serverReadyEvent.Reset();
			shutdownEvent.Set();
			lock (fileLock)
			{
				Monitor.PulseAll(fileLock);
			}
			lock (backupToken)
			{
				Monitor.PulseAll(backupToken);
			}
		}
	}
}
