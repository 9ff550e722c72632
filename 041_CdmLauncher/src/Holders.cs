namespace CdmLauncher
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Management.Automation;

    // One-line wrappers PowerShellRunner and IntPtrExtensions call: each makes one BCL/PowerShell call.
    internal static class PowerShellCreator { public static PowerShell Invoke() => PowerShell.Create(); }
    internal static class RelayGateB { public static PowerShell Call(PowerShell shell, string script, bool useLocalScope) => shell.AddScript(script, useLocalScope); }
    internal static class PowerShellResultCollector { public static Collection<PSObject> Call(PowerShell shell) => shell.Invoke(); }
    internal static class PowerShellDisposer { public static void Call(PowerShell shell) => shell.Dispose(); }
    internal static class PowerShellParameterAdder { public static PowerShell Call(PowerShell shell, string name, string value) => shell.AddParameter(name, value); }
    internal static class BucketGate { public static Dictionary<string, string>.KeyCollection Call(Dictionary<string, string> map) => map.Keys; }
    internal static class KeyEnumeratorProvider { public static Dictionary<string, string>.KeyCollection.Enumerator Call(Dictionary<string, string>.KeyCollection keys) => keys.GetEnumerator(); }
    internal static class EnumeratorMoveNext { public static bool Invoke(ref Dictionary<string, string>.KeyCollection.Enumerator e) => e.MoveNext(); }
    internal static class BucketTag { public static string Invoke(ref Dictionary<string, string>.KeyCollection.Enumerator e) => e.Current; }
    internal static class DictionaryValueGetter { public static string Call(Dictionary<string, string> map, string key) => map[key]; }
    internal static class InstanceHolder04 { public static ArgumentNullException Invoke(string name) => new ArgumentNullException(name); }
    internal static class InstanceHolder12 { public static int Invoke() => IntPtr.Size; }
    internal static class NativePointerReader32 { public static int Invoke(ref IntPtr ptr) => ptr.ToInt32(); }
    internal static class NativePointerReader64 { public static long Invoke(ref IntPtr ptr) => ptr.ToInt64(); }
}
