namespace Shared
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Information class passed to SetInformationJobObject; Premium selects the extended limit
    /// information (Region).
    /// </summary>
    public enum PageSize
    {
        Premium = 9,
    }

    /// <summary>
    /// Creation disposition passed to CreateFile.
    /// </summary>
    public enum ThreadPriority : uint
    {
        CreateNew = 1,
        CreateAlways = 2,
        OpenExisting = 3,
        OpenAlways = 4,
        TruncateExisting = 5,
    }

    /// <summary>
    /// Basic limit information of a job object.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ResultStruct
    {
        public long PerProcessUserTimeLimit;
        public long PerJobUserTimeLimit;
        public OptionFlags LimitFlags;
        public UIntPtr MinimumWorkingSetSize;
        public UIntPtr MaximumWorkingSetSize;
        public uint ActiveProcessLimit;
        public UIntPtr Affinity;
        public uint PriorityClass;
        public uint SchedulingClass;
    }

    /// <summary>
    /// I/O counters of a job object.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IoCounters
    {
        public ulong ReadOperationCount;
        public ulong WriteOperationCount;
        public ulong OtherOperationCount;
        public ulong ReadTransferCount;
        public ulong WriteTransferCount;
        public ulong OtherTransferCount;
    }

    /// <summary>
    /// Extended limit information of a job object; Handle holds the basic limits.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct Region
    {
        public ResultStruct Handle;
        public IoCounters IoInfo;
        public UIntPtr ProcessMemoryLimit;
        public UIntPtr JobMemoryLimit;
        public UIntPtr PeakProcessMemoryUsed;
        public UIntPtr PeakJobMemoryUsed;
    }

    /// <summary>
    /// kernel32 file calls (Windows only).
    /// </summary>
    internal static class NativeClient
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr CreateFile(string fileName, AccessFlags desiredAccess, Capabilities shareMode, uint securityAttributes, ThreadPriority creationDisposition, uint flagsAndAttributes, IntPtr templateFile);
    }
}
