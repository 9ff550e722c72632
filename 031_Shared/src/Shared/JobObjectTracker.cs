namespace Shared
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Management;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Tracks child processes of cdm in an OS job object and finds dangling cdm processes
	/// </summary>
	[ExcludeFromCodeCoverage]
	public static class JobObjectTracker
	{
		// Define an OS job object
		/// <summary>
		/// Creates or opens a job object.
		/// </summary>
		/// <param name="lpJobAttributes">pointer to security attributes</param>
		/// <param name="lpName"> name of the job object</param>
		/// <returns>handle to the job object</returns>
		[DllImport("kernel32.dll", EntryPoint = "CreateJobObject", CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateJobObject(IntPtr lpJobAttributes, string lpName);

		/// <summary>
		/// Sets limits for a job object
		/// </summary>
		/// <param name="hJob"> A handle to the job whose limits are being set</param>
		/// <param name="jobObjectInfoClass">The limits to be set</param>
		/// <param name="lpJobObjectInfo">Pointer to a structure for the limits</param>
		/// <param name="cbJobObjectInfoLength">Count of the limit information</param>
		/// <returns>If the function succeeds, the return value is nonzero. If the function fails, the return value is zero.</returns>
		[DllImport("kernel32.dll", EntryPoint = "SetInformationJobObject")]
		private static extern bool SetInformationJobObject(IntPtr hJob, PageSize jobObjectInfoClass, IntPtr lpJobObjectInfo, uint cbJobObjectInfoLength);

		/// <summary>
		/// Assigns a process to an existing job object.
		/// </summary>
		/// <param name="job">handle to the job object to which the process will be associated</param>
		/// <param name="process">handle to the process to associate with the job. The process must not already be assigned to a job; </param>
		/// This value cannot be the pseudo handle returned by the GetCurrentProcess function. 
		/// <returns>If the function succeeds, the return value is nonzero. </returns>]
		[DllImport("kernel32.dll", EntryPoint = "AssignProcessToJobObject", SetLastError = true)]
		private static extern bool AssignProcessToJobObject(IntPtr job, IntPtr process);

		/// <summary>
		/// Instance of Logger class
		/// </summary>
		private static readonly ILogger Logger = LogManager.Instance.GetLogger(LoggerName.Label);

		/// <summary>
		/// Type passed to the logger
		/// </summary>
		private static readonly Type LoggerType = typeof(JobObjectTracker);

		/// <summary>
		/// Handle of the job object
		/// </summary>
		private static readonly IntPtr JobHandle;

		/// <summary>
		/// Initializes static members of the <see cref="JobObjectTracker" /> class. 
		/// </summary>
		static JobObjectTracker()
		{
			// Appending the current process id gives each service instance its own job name, e.g.
			// "CDM" plus id 4120 gives "CDM4120".
			string cdmJobName = String.Concat(
				    "CDM",
				    (object)Process.GetCurrentProcess().Id
				    );

			JobHandle = CreateJobObject(IntPtr.Zero, cdmJobName);

			ResultStruct info = default(ResultStruct);
			// The structure is reset before use so that no limit other than LimitFlags is set.
			info = default(ResultStruct);
			info.LimitFlags = OptionFlags.ExtendedMode;

			Region jobObjInfo = default(Region);
			jobObjInfo = default(Region);
			jobObjInfo.Handle = info;

			// The buffer length comes from the marshalled size of Region, and the same length is
			// passed to SetInformationJobObject.
			int length = Marshal.SizeOf(typeof(Region));
			IntPtr extendedInfoPtr = Marshal.AllocHGlobal(length);

			try
			{
				// The final argument is false because the freshly allocated buffer holds no
				// earlier structure to free.
				Marshal.StructureToPtr(jobObjInfo, extendedInfoPtr, false);
				if (!SetInformationJobObject(JobHandle,
				    PageSize.Premium,
				    extendedInfoPtr, (uint)length))
				{
					// A failure here is only logged, so the type still loads and AddChildProcess
					// keeps assigning processes to the job.
					Logger.LogError(LoggerType, "Unable to kill child process");
				}
			}
			finally
			{
				// The unmanaged copy is freed whether or not the call succeeds; the limits are
				// passed by value and the buffer is not kept.
				Marshal.FreeHGlobal(extendedInfoPtr);
			}
		}

		/// <summary>
		/// Enrolls a process into the cdm job. When the cdm process gets terminated for any reason,
		/// the child process inside this job will be automatically killed by the OS.
		/// </summary>
		/// <param name="process">process to enroll as a child of the cdm process</param>
		public static void AddChildProcess(Process process)
		{
			Logger.FormatError(LoggerType, "Attempting to add process as child of CDM, will close on terminate", new object[0]);

			if (process == null)
			{
				throw new ArgumentNullException("process");
			}

			// An exited process has nothing to enroll, so it is skipped rather than treated as a
			// failure.
			if (process.HasExited)
			{
				Logger.FormatError(LoggerType, "Process has already exited", new object[0]);
				return;
			}

			if (!NetworkChecks.IsWindowsSupported())
			{
				Logger.FormatError(LoggerType, "OS Validation failed ", new object[0]);
				return;
			}

			Logger.FormatError(LoggerType, "Process added as a child of CDM", new object[0]);

			// A zero handle means job creation failed; the process is then left untracked without
			// an error.
			if (JobHandle.Equals(IntPtr.Zero) || AssignProcessToJobObject(JobHandle, process.Handle))
			{
				return;
			}

			// Assignment can fail because the process exited meanwhile; only a failure on a live
			// process is raised, carrying the last Win32 error.
			if (!process.HasExited)
			{
				throw new Win32Exception();
			}
		}

		/// <summary>
		/// Gets the parent process of the process with the given id
		/// </summary>
		/// <param name="id">Process id</param>
		/// <returns>returns the parent process object</returns>
		public static Process FindProcessById(int id)
		{
			try
			{
				using (ManagementObjectSearcher processQuery =
				    new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ProcessId=" + id))
				{
					// Throws ArgumentException when the parent id no longer names a running
					// process; an empty query result gives null through FirstOrDefault.
					return processQuery.Get().OfType<ManagementObject>().Select(queryObj => Process.GetProcessById((int)(UInt32)queryObj["ParentProcessId"])).FirstOrDefault();
				}
			}
			catch (ArgumentException)
			{
				// A lookup failure yields ProbeProcess rather than null, so DetectDanglingProcess
				// does not count that process as dangling unless ProbeProcess is itself null.
				return ProcessHolder.ProbeProcess;
			}
			catch (InvalidOperationException)
			{
				return ProcessHolder.ProbeProcess;
			}
		}

		/// <summary>
		/// Checks whether a TorritixDataManager process without a running parent exists
		/// </summary>
		/// <returns>bool, true/false as requested.</returns>
		public static bool DetectDanglingProcess()
		{
			Logger.LogError(LoggerType, "Start Implementation: CDMTracker");
			List<int> listCDMTracker = new List<int>();

			Process[] processes = Process.GetProcesses();
			for (int i = 0; i < processes.Length; i++)
			{
				Process pr = processes[i];
				if (pr.ProcessName.Equals("TorritixDataManager", StringComparison.InvariantCultureIgnoreCase))
				{
					// The running service is excluded so it never reports itself as dangling.
					if (pr.Id != Process.GetCurrentProcess().Id)
					{
						Logger.LogError(LoggerType, "TorritixDataManager Process found"); 
						listCDMTracker.Add(pr.Id);
					}
				}
			}

			foreach (int processId in listCDMTracker)
			{
				Process pCdmTrackParent = FindProcessById(processId);
				// A null parent means no match was returned for this id; the first such process
				// ends the scan with true.
				if (pCdmTrackParent == null)
				{
					Logger.LogError(LoggerType, "Found dangling TorritixDataManager Process");
					Logger.LogError(LoggerType, "End Implementation: CDMTracker");
					return true;
				}
			}

			Logger.LogError(LoggerType, "End Implementation: CDMTracker");
			return false;
		}
	}
}
