/*
 * Wraps a native RPC client in a managed class and carries the exception and attribute types the
 * module needs. ALU_RPCClientRT starts the client in its constructor and forwards each public call
 * to a matching Module1 function. From Dispose it releases the client and the shared
 * Module1.g_pItems buffer. Its properties are plain storage that callers fill and read. Each call
 * keeps the object reachable until the native call returns. ModuleLoadExceptionHandlerException
 * reports a primary and a nested failure, and carries the nested one through serialization.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Text;
using System.Collections.Generic;

namespace vc.cppcli.attributes.m
{
    /// <summary>
    /// Repeatable assembly-level attribute; the name argument is accepted and dropped.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string name)
        {
        }
    }
}

namespace vc.cppcli.attributes.g
{
    /// <summary>
    /// Same shape as the attribute above, declared in its own namespace so both can be applied side
    /// by side.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string name)
        {
        }
    }
}

namespace vc.cppcli.attributes.f
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string name)
        {
        }
    }
}

namespace FensaBex
{
    public sealed partial class ALU_RPCClientRT : IDisposable
    {
        private string m_modelName;
        
        private string m_version;
        
        private string m_wuItems;
        
        private string m_wuLogItems;
        
        private string m_wuSelectedItems;
        
        private string m_serviceVersion;
        
        private string m_wuSavedItems;
        
        private int m_countCritical;
        
        private int m_countRecommend;
        
        private int m_countWU;
        
        private LOGITEM_RT m_logItem;
        
        private SWITEM_RT m_item;
        
        /// <summary>
        /// The constructor creates this list and the other two SWITEM_RT lists empty, so their
        /// properties return a non-null list until a caller assigns null.
        /// </summary>
        private List<SWITEM_RT> m_items;
        
        private List<SWITEM_RT> m_updateitems;
        
        private List<SWITEM_RT> m_updatequeue_items;
        
        private CurrentItem_RT m_currentUpdateItem;
        
        private CurrentItem_RT m_currentUpdateItemWu;
        
        private UpdateResultItem_RT m_currentUpdateResult;
        
        private List<UpdateResultItem_RT> m_updateResultItems;

        public UpdateResultItem_RT m_CurrentUpdateResult
        {
            get
            {
                return m_currentUpdateResult;
            }
            set
            {
                m_currentUpdateResult = value;
            }
        }

        public CurrentItem_RT m_CurrentUpdateItem
        {
            get
            {
                return m_currentUpdateItem;
            }
            set
            {
                m_currentUpdateItem = value;
            }
        }

        public CurrentItem_RT m_CurrentUpdateItemWu
        {
            get
            {
                return m_currentUpdateItemWu;
            }
            set
            {
                m_currentUpdateItemWu = value;
            }
        }

        public LOGITEM_RT m_LogItem
        {
            get
            {
                return m_logItem;
            }
            set
            {
                m_logItem = value;
            }
        }

        /// <summary>
        /// The setter stores the caller's list itself, not a copy, so later changes made by either
        /// side are seen by both. Assigning null replaces the empty list made in the constructor.
        /// </summary>
        public List<SWITEM_RT> m_Items
        {
            get
            {
                return m_items;
            }
            set
            {
                m_items = value;
            }
        }

        public List<SWITEM_RT> m_UpdateItems
        {
            get
            {
                return m_updateitems;
            }
            set
            {
                m_updateitems = value;
            }
        }

        public List<SWITEM_RT> m_UpdateQueueItems
        {
            get
            {
                return m_updatequeue_items;
            }
            set
            {
                m_updatequeue_items = value;
            }
        }

        public List<UpdateResultItem_RT> m_UpdateResultItems
        {
            get
            {
                return m_updateResultItems;
            }
            set
            {
                m_updateResultItems = value;
            }
        }

        public SWITEM_RT m_Item
        {
            get
            {
                return m_item;
            }
            set
            {
                m_item = value;
            }
        }
        
        public string m_ModelName
        {
            get
            {
                return m_modelName;
            }
            set
            {
                m_modelName = value;
            }
        }

        public string m_Version
        {
            get
            {
                return m_version;
            }
            set
            {
                m_version = value;
            }
        }
        public string m_ServiceVersion
        {
            get
            {
                return m_serviceVersion;
            }
            set
            {
                m_serviceVersion = value;
            }
        }

        public string m_WUItems
        {
            get
            {
                return m_wuItems;
            }
            set
            {
                m_wuItems = value;
            }
        }

        public string m_WULogItems
        {
            get
            {
                return m_wuLogItems;
            }
            set
            {
                m_wuLogItems = value;
            }
        }

        public string m_WUSelectedItems
        {
            get
            {
                return m_wuSelectedItems;
            }
            set
            {
                m_wuSelectedItems = value;
            }
        }

        public string m_WUSavedItems
        {
            get
            {
                return m_wuSavedItems;
            }
            set
            {
                m_wuSavedItems = value;
            }
        }
        public int m_CountCritical
        {
            get
            {
                return m_countCritical;
            }
            set
            {
                m_countCritical = value;
            }
        }

        public int m_CountRecommend
        {
            get
            {
                return m_countRecommend;
            }
            set
            {
                m_countRecommend = value;
            }
        }
        public int m_CountWU
        {
            get
            {
                return m_countWU;
            }
            set
            {
                m_countWU = value;
            }
        }

        /// <summary>
        /// Native initialisation runs first, so if RPCClientInit throws, no lists are created and
        /// the caller never receives the object.
        /// </summary>
        public ALU_RPCClientRT()
        {
            Module1.RPCClientInit();
            m_items = new List<SWITEM_RT>();
            m_updateitems = new List<SWITEM_RT>();
            m_updatequeue_items = new List<SWITEM_RT>();
            m_updateResultItems = new List<UpdateResultItem_RT>();
            m_serviceVersion = "0.0.0.0";
            // KeepAlive holds this reachable until construction finishes, in the same way every
            // wrapper below does after its native call.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Shuts the native client down and then frees the shared buffer. It is called only from
        /// Dispose(true) here.
        /// </summary>
        private unsafe void ReleaseClient()
        {
            Module1.RPCClientUnInit();
            // The shared pointer is checked before freeing; zeroing it afterwards makes a repeat
            // release skip the free instead of freeing the same block twice.
            if (Module1.g_pItems != IntPtr.Zero)
            {
                Module1.RPCClientFree(Module1.g_pItems.ToPointer());
                Module1.g_pItems = IntPtr.Zero;
            }
            GC.KeepAlive(this);
        }
        
        public bool IsUpdating()
        {
            bool result = Module1.RPCClientIsUpdating();
            // Every wrapper from here on has this shape: the native call, then GC.KeepAlive(this),
            // so the object cannot be collected before the native call has returned. Any result is
            // handed back unchanged.
            GC.KeepAlive(this);
            return result;
        }

        public int GetLogCount()
        {
            uint result = Module1.RPCClientGetLogCount();
            GC.KeepAlive(this);
            // The uint count is cast to int. In an unchecked context, values above int.MaxValue
            // wrap: 4294967295 comes back as -1, and 2147483648 as int.MinValue.
            return (int)result;
        }

        public void ClearLogs()
        {
            Module1.RPCClientClearLogs();
            GC.KeepAlive(this);
        }

        public bool CheckIfSecialItemsExist()
        {
            bool result = Module1.RPCClientCheckIfSecialItemsExist();
            GC.KeepAlive(this);
            return result;
        }
        
        public uint ClearUpdateResultList()
        {
            // The native uint status goes back to the caller as it is, with no check or mapping
            // here; KeepQueueUpdate and KeepUpdate do the same.
            uint result = Module1.RPCClientClearUpdateResultList();
            GC.KeepAlive(this);
            return result;
        }

        public uint KeepQueueUpdate()
        {
            uint result = Module1.RPCClientKeepQueueUpdate();
            GC.KeepAlive(this);
            return result;
        }

        public uint KeepUpdate()
        {
            uint result = Module1.RPCClientKeepUpdate();
            GC.KeepAlive(this);
            return result;
        }

        public void CancelUpdate()
        {
            // Void wrappers such as this one return nothing, so the method itself reports no
            // outcome to its caller.
            Module1.RPCClientCancelUpdate();
            GC.KeepAlive(this);
        }

        public void DoNothingWhenExiting()
        {
            Module1.RPCClientDoNothingWhenExiting();
            GC.KeepAlive(this);
        }

        public void AluClean()
        {
            Module1.RPCClientAluClean();
            GC.KeepAlive(this);
        }

        public void AluDelete()
        {
            Module1.RPCClientAluDelete();
            GC.KeepAlive(this);
        }

        public void RebootSystem()
        {
            Module1.RPCClientRebootSystem();
            GC.KeepAlive(this);
        }

        public void ShutdownSystem()
        {
            Module1.RPCClientShutdownSystem();
            GC.KeepAlive(this);
        }

        public void CancelUpdateWu()
        {
            Module1.RPCClientCancelUpdateWu();
            GC.KeepAlive(this);
        }

        public bool UpdateBIOSInUEFI()
        {
            bool result = Module1.RPCClientUpdateBIOSInUEFI();
            GC.KeepAlive(this);
            return result;
        }

        public uint GetLastCheckTime()
        {
            // The uint goes back unchanged, with no conversion in this method.
            uint result = Module1.RPCClientGetLastCheckTime();
            GC.KeepAlive(this);
            return result;
        }

        public bool GetRunningMode()
        {
            bool result = Module1.RPCClientGetRunningMode();
            GC.KeepAlive(this);
            return result;
        }

        public bool CheckIfShutdownFileExist()
        {
            bool result = Module1.RPCClientCheckIfShutdownFileExist();
            GC.KeepAlive(this);
            return result;
        }

        public bool CheckIfRebootFileExist()
        {
            bool result = Module1.RPCClientCheckIfRebootFileExist();
            GC.KeepAlive(this);
            return result;
        }

        public bool CheckIfBIOSFileExist()
        {
            bool result = Module1.RPCClientCheckIfBIOSFileExist();
            GC.KeepAlive(this);
            return result;
        }

        public bool CheckIfSpecialFileExist()
        {
            bool result = Module1.RPCClientCheckIfSpecialFileExist();
            GC.KeepAlive(this);
            return result;
        }

        public bool IsBatteryLow()
        {
            bool result = Module1.RPCClientIsBatteryLow();
            GC.KeepAlive(this);
            return result;
        }

        public void CallbackTest()
        {
            Module1.RPCClientCallbackTest();
            GC.KeepAlive(this);
        }

        public bool SwitchToALUPage()
        {
            bool result = Module1.RPCClientSwitchToALUPage();
            GC.KeepAlive(this);
            return result;
        }

        public void RunUpdateChecker()
        {
            Module1.RPCClientRunUpdateChecker();
            GC.KeepAlive(this);
        }

        public void CheckToRunUpdateChecker()
        {
            Module1.RPCClientCheckToRunUpdateChecker();
            GC.KeepAlive(this);
        }

        public bool IsUpdatingWU()
        {
            bool result = Module1.RPCClientIsUpdatingWU();
            GC.KeepAlive(this);
            return result;
        }

        public long RpcCmdRequest(long ticket, long cmd, byte[] command_buffer, byte[] parameter)
        {
            uint outValue = 0u;
            // Forwards to the five-argument overload with a zeroed uint passed by ref. Whatever
            // that overload writes back into outValue is dropped, so callers that need it must
            // call that overload directly.
            return this.RpcCmdRequest(ticket, cmd, ref outValue, command_buffer, parameter);
        }

        public long RpcCmdRequest(long ticket, long cmd)
        {
            uint outValue = 0u;
            // Same as the overload above, but passes null for both the command buffer and the
            // parameter.
            return this.RpcCmdRequest(ticket, cmd, ref outValue, null, null);
        }

        public void TraceOutput(AluLogLevel level, string msg)
        {
            // Any exception here, including the ArgumentNullException that GetBytes throws for a
            // null msg, is caught and discarded, so tracing failures don't reach the caller.
            try
            {
                // Encoding.Unicode is UTF-16 little-endian: "Hi" becomes 4 bytes, 48 00 69 00,
                // before going to the byte[] overload.
                byte[] bytes = Encoding.Unicode.GetBytes(msg);
                this.TraceOutput(level, bytes);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the disposing path releases the native client; a call with false does nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.ReleaseClient();
            }
        }

        /// <summary>
        /// A second Dispose calls ReleaseClient again. RPCClientUnInit runs again, while the zeroed
        /// g_pItems makes it skip the free.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // SuppressFinalize after the release tells the runtime that no finalizer needs to run
            // for this object.
            GC.SuppressFinalize(this);
        }
    }
}


namespace std
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct exception_ptr
    {
        /// <summary>
        /// This is the only declared field; the other 8 of the 16 bytes are opaque.
        /// </summary>
        private long _ptr;
        
        [SpecialName]
        public static unsafe void CopyExceptionPointer(exception_ptr* target, exception_ptr* source)
        {
            // A null target makes the copy a no-op; source is not checked here and is passed to
            // __ExceptionPtrCopy as given.
            if (target != null)
            {
                Module1.__ExceptionPtrCopy(target, source);
            }
        }

        [SpecialName]
        public static unsafe void DestroyExceptionPointer(exception_ptr* pointer)
        {
            // The pointer is forwarded with no null check of its own.
            Module1.__ExceptionPtrDestroy(pointer);
        }
    }
}

namespace vc.cppcli.attributes.i
{
    /// <summary>
    /// Repeatable assembly-level attribute; its constructor keeps nothing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string name)
        {
        }
    }
}

namespace vc.cppcli.attributes.n
{
    /// <summary>
    /// Same empty attribute shape, declared in a separate namespace.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string name)
        {
        }
    }
}

namespace ModuleLoadErrors
{
    /// <summary>
    /// Inside ModuleLoadErrors this type hides System.Exception, so an unqualified Exception there
    /// means this class. That is why the code in this namespace writes System.Exception in full.
    /// Every constructor forwards to the base.
    /// </summary>
    [Serializable]
    internal class Exception : System.Exception
    {
        protected Exception(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        public Exception(string message, System.Exception innerException) : base(message, innerException)
        {
        }
        public Exception(string message) : base(message)
        {
        }
    }

    [Serializable]
    internal class ModuleLoadException : System.Exception
    {
        /// <summary>
        /// Message text for a failure raised after the primary one while the module was loading.
        /// </summary>
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
        protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        public ModuleLoadException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
        public ModuleLoadException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Keeps the primary failure as InnerException and a later nested failure separately, so both
    /// appear in ToString and both survive serialization.
    /// </summary>
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// ToString formats with a literal equal to this text rather than with this constant, so
        /// the output changes only when that literal changes.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
        
        private System.Exception nestedException;
        
        public System.Exception NestedException
        {
            get
            {
                return this.nestedException;
            }
            set
            {
                this.nestedException = value;
            }
        }

        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            string name = "NestedException";
            Type typeFromHandle = typeof(System.Exception);
            // Reads the key "NestedException" that GetObjectData writes; the two names must stay
            // equal, or GetValue throws a SerializationException during deserialization.
            this.NestedException = (System.Exception)info.GetValue(name, typeFromHandle);
        }

        public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException) : base(message, innerException)
        {
            // nestedException may be null; ToString prints an empty nested section in that case.
            this.NestedException = nestedException;
        }

        public override string ToString()
        {
            string value;
            // A null InnerException, NestedException or Message each becomes an empty string, so
            // the matching section prints empty instead of throwing. For example, Message "load
            // failed" with no inner or nested exception gives the type name and ": load failed",
            // then both marker pairs with nothing between them.
            if (this.InnerException != null)
            {
                value = this.InnerException.ToString();
            }
            else
            {
                value = string.Empty;
            }
            string value2;
            if (this.NestedException != null)
            {
                value2 = this.NestedException.ToString();
            }
            else
            {
                value2 = string.Empty;
            }
            // base.GetType() still returns the runtime type, so a subclass prints its own name in
            // the first line.
            string result = string.Format("\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n", new object[]
            {
                base.GetType(),
                (this.Message != null) ? this.Message : string.Empty,
                value,
                value2
            });
            return result;
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first, then the nested exception under the key the
            // serialization constructor reads, typed as System.Exception.
            base.GetObjectData(info, context);
            string name = "NestedException";
            System.Exception nestedException = this.NestedException;
            Type typeFromHandle = typeof(System.Exception);
            info.AddValue(name, nestedException, typeFromHandle);
        }
    }
}
