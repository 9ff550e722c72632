/*
 * Lists the files under one folder of an old-PC remote by running the sync tool's lsf command and
 * hands the results to consumer tasks through shared queues. The two output handlers turn a line
 * into a record "data|remote|parent|true/false" on folderQueue or fileQueue, and queue an empty
 * entry when they get null. The list method builds the command line, stores the child in
 * hostProcess, starts the consumer tasks on fileQueue before the child runs, and queues an empty
 * entry once the child ends, whatever its exit code. A temporary filter file, if one was made, is
 * deleted on every path out.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using System.Threading.Tasks;

namespace Migration {
public sealed partial class FileChannelClient : IDisposable {
   /// <summary>
   /// A null data value is how the end of the child's output arrives, so it becomes an empty entry
   /// instead of a record.
   /// </summary>
   void HandleNewPcOutput(string data, string remoteDriveName, string parentPath, bool isNewPc) {
      if (data == null) {
         logger.Info(logType, "NewPCListCommandProcessHandler, empty string passed, command exited");
         folderQueue.Add("");
         return ;
      }
      logger.Info(logType, string.Format("NewPCListCommandProcessHandler, remoteDriveName: {0}, parentPath: {1}, isNewPC: {2}, data: {3}", new object[] { remoteDriveName, parentPath, isNewPc, data }));
      // Example: data "a.txt", remote "C", parent "Users", isNewPc false gives
      // "a.txt|C|Users|false". A pipe inside data is not escaped, so a reader splitting on '|' has
      // to allow for that.
      folderQueue.Add(new StringBuilder(data).Append('|').Append(remoteDriveName).Append('|').Append(parentPath).Append('|').Append(isNewPc == true ? "true" : "false").ToString());
   }
   /// <summary>
   /// Same as the new-PC handler, but records and the empty end entry go to fileQueue.
   /// </summary>
   void HandleOldPcOutput(string data, string remoteDriveName, string parentPath, bool isNewPc) {
      if (data == null) {
         logger.Info(logType, "OldPCListCommandProcessHandler, empty string passed, command exited");
         fileQueue.Add("");
         return ;
      }
      logger.Info(logType, string.Format("OldPCListCommandProcessHandler, remoteDriveName: {0}, parentPath: {1}, isNewPC: {2}, data: {3}", new object[] { remoteDriveName, parentPath, isNewPc, data }));
      fileQueue.Add(new StringBuilder(data).Append('|').Append(remoteDriveName).Append('|').Append(parentPath).Append('|').Append(isNewPc == true ? "true" : "false").ToString());
   }
   /// <summary>
   /// Null arguments throw, but empty ones only log a warning and return without queueing anything.
   /// An empty filterContents is allowed and means no filter file is made.
   /// </summary>
   public void RunListCommandOldPc(string remoteDriveName, string relativeRemotePath, string filterContents) {
      var context = new ListCommandContext();
      context.Owner = this;
      context.RemoteName = remoteDriveName;
      logger.Info(logType, "Start Implementation : RunRcloneListCommandOldPC");
      if (context.RemoteName == null) {
         throw new ArgumentNullException("remoteDriveName");
      }
      if (relativeRemotePath == null) {
         throw new ArgumentNullException("relativeRemotePath");
      }
      if (filterContents == null) {
         throw new ArgumentNullException("filterContents");
      }
      // An early cancellation returns before any consumer task starts or any entry is queued.
      if (cancellationToken.IsCancellationRequested == true) {
         return ;
      }
      string filterFilePath = "";
      // Set only while the child is running, so the catch block can queue the end entry exactly
      // when no other path has done so yet.
      bool endMarkerPending = false;
      try {
         if (!string.IsNullOrEmpty(context.RemoteName)) {
            if (!string.IsNullOrEmpty(relativeRemotePath)) {
               if (!cancellationToken.IsCancellationRequested) {
                  string command = "";
                  // Only the first character of the remote name is used, so "C" or "C:\" both
                  // select the remote "OldPCHttps_C".
                  string driveLetter = context.RemoteName.Substring(0, 1);
                  if (string.IsNullOrEmpty(filterContents)) {
                     string[] args = new string[14];
                     args[0] = " --config \"";
                     args[1] = RcloneSettings.ConfigPath;
                     args[2] = "\" lsf OldPCHttps_";
                     args[3] = driveLetter;
                     args[4] = ":\"";
                     // Embedded quotes become \" and each trailing backslash is doubled, so the
                     // closing quote is not escaped under Windows argument rules. Example:
                     // Users\A\ becomes Users\A\\ followed by the quote.
                     args[5] = relativeRemotePath.Replace("\"", "\\\"") + new string('\\', relativeRemotePath.Length - relativeRemotePath.TrimEnd('\\').Length);
                     args[6] = "\" --client-cert \"";
                     args[7] = RcloneSettings.ClientCertPath;
                     args[8] = "\" --client-key \"";
                     args[9] = RcloneSettings.ClientKeyPath;
                     args[10] = "\" --ca-cert \"";
                     args[11] = RcloneSettings.CaCertPath;
                     args[12] = "\" -R --files-only --fast-list ";
                     args[13] = RcloneSettings.ExtraArgsThree;
                     command = string.Concat(args);
                  }
                  else {
                     // The filter text is written to a file whose path is kept in filterFilePath
                     // so that the finally block can delete it.
                     filterFilePath = GetFilterFilePath(filterContents, false);
                     string[] filterArgs = new string[16];
                     filterArgs[0] = " --config \"";
                     filterArgs[1] = RcloneSettings.ConfigPath;
                     filterArgs[2] = "\" lsf OldPCHttps_";
                     filterArgs[3] = driveLetter;
                     filterArgs[4] = ":\"";
                     filterArgs[5] = relativeRemotePath.Replace("\"", "\\\"") + new string('\\', relativeRemotePath.Length - relativeRemotePath.TrimEnd('\\').Length);
                     filterArgs[6] = "\" --client-cert \"";
                     filterArgs[7] = RcloneSettings.ClientCertPath;
                     filterArgs[8] = "\" --client-key \"";
                     filterArgs[9] = RcloneSettings.ClientKeyPath;
                     filterArgs[10] = "\" --ca-cert \"";
                     filterArgs[11] = RcloneSettings.CaCertPath;
                     filterArgs[12] = "\" --filter-from \"";
                     filterArgs[13] = filterFilePath;
                     filterArgs[14] = "\" -R --files-only --fast-list ";
                     filterArgs[15] = RcloneSettings.ExtraArgsThree;
                     command = string.Concat(filterArgs);
                  }
                  logger.InfoFormat(logType, "RunRcloneListCommandOldPC Command: {0}", command);
                  // The process is kept in hostProcess as well as the local, so other members of
                  // this class can reach the running list command.
                  // The sync tool reads the endpoint for the remote from this environment
                  // variable, not from the command line.
                  using (var process = hostProcess = RcloneLauncher.Create(command, rcloneHttpUrl)) {
                     var handler = new OutputHandlerContext();
                     handler.Remote = context;
                     // Used only in log messages here. Example: remote "C:\" and path "Users\A"
                     // give "C:/Users\A".
                     handler.DestinationPath = string.Concat(handler.Remote.RemoteName.Replace("\\", "/"), relativeRemotePath);
                     // The consumers are started before the child, so they are already waiting on
                     // fileQueue when output begins.
                     StartListTasks(completedTasks, fileQueue);
                     endMarkerPending = true;
                     // Standard error is read but has no handler, so its lines are discarded.
                     // Reading it keeps the child from blocking on a full error pipe.
                     RcloneLauncher.Start(hostProcess, handler.HandleStandardOutput);
                     hostProcess.WaitForExit();
                     // Cleared right after the wait, so an exception from here on does not queue a
                     // second end entry.
                     endMarkerPending = false;
                     // Every branch queues the same empty entry, so consumers get the end signal
                     // on success and on failure alike. Only the log line differs.
                     if (hostProcess.HasExited && hostProcess.ExitCode == 0) {
                        logger.InfoFormat(logType, "Successfully got all files for <!{0}!>", handler.DestinationPath);
                        fileQueue.Add("");
                     }
                     else if (hostProcess.HasExited && (hostProcess.ExitCode == 3 || hostProcess.ExitCode == 4)) {
                        logger.ErrorFormat(logType, "Directory not found. Failed to get files for the folder <!{0}!>", handler.DestinationPath);
                        fileQueue.Add("");
                     }
                     else {
                        logger.ErrorFormat(logType, "Failed to get the files for the folder <!{0}!>. Exit code: {1}", handler.DestinationPath, hostProcess.ExitCode);
                        fileQueue.Add("");
                     }
                  }
                  return ;
               }
               logger.Info(logType, "Cancellation requested. Skipping RunRcloneListCommand");
               return ;
            }
         }
         logger.Warn(logType, "Arguments passed are in invalid format!");
         return ;
      }
      catch (Exception ex) {
         logger.Error(logType, "Exception while running ls:", ex);
         // Without this, consumers that were started for this run would get no end entry if the
         // wait or the launch threw.
         if (endMarkerPending) {
            fileQueue.Add("");
         }
         return ;
      }
      finally {
         // The delete is wrapped so a failed delete is only logged and cannot hide the result of
         // the list command.
         try {
            if (!string.IsNullOrEmpty(filterFilePath)) {
               if (File.Exists(filterFilePath) == true) {
                  logger.Info(logType, string.Concat("Deleting the filter file <", filterFilePath, "> for FileTransfer list command"));
                  File.Delete(filterFilePath);
               }
            }
         }
         catch (Exception deleteEx) {
            logger.Error(logType, "Exception while deleting filterFilePath during ls:", deleteEx);
         }
         logger.Info(logType, "End Implementation : RunRcloneListCommandOldPC");
      }
   }
   /// <summary>
   /// Starts RcloneSettings.ListTaskCount tasks that all share one consumer object and one queue.
   /// Each task is recorded in tasks so callers can wait on them, and a count of zero or less
   /// starts none.
   /// </summary>
   void StartListTasks(ConcurrentDictionary<Task,bool> tasks, BlockingCollection<string> queue) {
      var consumer = new ListCommandConsumer();
      consumer.ReportingQueue = queue;
      logger.InfoFormat(logType, "Start Implementation: StartTasksForProcessingListCommands", new object[0]);
      // ConsumerThreadId doubles as the loop counter, and all tasks share this one consumer
      // object. With a count of 3, tasks start while the value is 3, 2 and 1, and the value ends
      // at -1.
      consumer.ConsumerThreadId = RcloneSettings.ListTaskCount;
      while (consumer.ConsumerThreadId-- > 0) {
         // Each Task.Run gives a new Task as its key, so TryAdd adds every task and the bool value
         // carries no information here.
         tasks.TryAdd(Task.Run(new Action(consumer.ProcessListCommandQueue)), true);
      }
      logger.InfoFormat(logType, "End Implementation: StartTasksForProcessingListCommands", new object[0]);
   }
}
}
