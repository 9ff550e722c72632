/*
 * Runs registered cleanup callbacks when the application domain unloads or the process exits. The
 * static constructor builds a single ModuleUninitializer, which subscribes its own
 * SingletonDomainUnload to both events. AddHandler pushes callbacks onto the instance's stack, and
 * the unload handler walks that stack and invokes the entries in turn. Both paths hold one shared
 * lock, so registering and invoking cannot overlap.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;

namespace ModuleLoadErrors
{
    internal class ModuleUninitializer : System.Collections.Stack
    {
        private static readonly object @lock;
        
        internal static readonly ModuleUninitializer _ModuleUninitializer;
        
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            // lockTaken turns true only once Monitor.Enter holds the lock, so the finally block
            // releases only a lock that was actually taken, even if Enter fails.
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
                RuntimeHelpers.PrepareDelegate(handler);
                base.Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(ModuleUninitializer.@lock);
                }
            }
        }
        
        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock is created before the instance because the instance constructor wires up
            // the handler that takes this lock.
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler value = new EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += value;
            AppDomain.CurrentDomain.ProcessExit += value;
        }

        [PrePrepareMethod, SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
                System.Collections.IEnumerator enumerator = base.GetEnumerator();
                try
                {
                    // A Stack enumerates the last pushed entry first, so handlers run in reverse
                    // order of registration: pushing A and then B runs B, then A. An exception
                    // from a handler stops the walk, but the finally blocks still dispose the
                    // enumerator and release the lock.
                    while (enumerator.MoveNext())
                    {
                        ((EventHandler)enumerator.Current).Invoke(source, arguments);
                    }
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(ModuleUninitializer.@lock);
                }
            }
        }
    }

    /// <summary>
    /// Both constructors pass straight to the base; the protected one serves deserialization.
    /// </summary>
    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : System.Exception
    {
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        
        public OpenMPWithMultipleAppdomainsException()
        {
        }
    }
}
