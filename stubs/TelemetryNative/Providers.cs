// Stand-in for the native TelemetryDotNetStatic library and its SWIG proxy classes (not here): the
// configuration, provider and upload classes the installer creates. Nothing is uploaded (the
// Firehose service cannot be had); records stay in the local SQLite store.
using System;
using Common;

namespace Telemetry
{
    public class IConfiguration : IDisposable
    {
        public virtual optionalChronoMilliseconds storeCachedThresholdTime() { return optionalChronoMilliseconds.none(); }
        public virtual optionalChronoMilliseconds uploadCachedThresholdTime() { return optionalChronoMilliseconds.none(); }
        public virtual optionalChronoMilliseconds uploadDatabaseThresholdTime() { return optionalChronoMilliseconds.none(); }
        public virtual uint uploadFailureRetryCount() { return 0; }
        public virtual optionalChronoMilliseconds uploadTimeout() { return optionalChronoMilliseconds.none(); }
        public virtual bool storeThrottledRecords() { return false; }
        public void Dispose() { }

        // Callback shapes named by the SWIG P/Invoke declarations (036); the stand-in calls no native code.
        public delegate uint SwigDelegateIConfiguration_0();
        public delegate IntPtr SwigDelegateIConfiguration_1();
        public delegate bool SwigDelegateIConfiguration_2();
        public delegate IntPtr SwigDelegateIConfiguration_3();
        public delegate IntPtr SwigDelegateIConfiguration_4();
        public delegate IntPtr SwigDelegateIConfiguration_5();
    }

    public class IOutOfBandProductParameterProvider : IDisposable
    {
        public virtual MapStringString parameters() { return new MapStringString(); }
        public void Dispose() { }

        public delegate IntPtr SwigDelegateIOutOfBandProductParameterProvider_0();
    }

    public class IUploadProvider : IDisposable
    {
        public void Dispose() { }

        public delegate bool SwigDelegateIUploadProvider_0(IntPtr data, IntPtr proxy);
        public delegate IntPtr SwigDelegateIUploadProvider_1(IntPtr data, IntPtr proxy);
        public delegate bool SwigDelegateIUploadProvider_2(IntPtr data);
        public delegate IntPtr SwigDelegateIUploadProvider_3(IntPtr data);
        public delegate bool SwigDelegateIUploadProvider_4(IntPtr data, IntPtr proxy, IntPtr timeout);
        public delegate IntPtr SwigDelegateIUploadProvider_5(IntPtr data, IntPtr proxy, IntPtr timeout);
    }

    public class FirehoseUploadProvider : IUploadProvider
    {
    }

    public interface IDatabaseProvider
    {
        bool setDataUploadEnabled(bool enabled);
        bool dataUploadEnabled();
        string systemId();
    }

    public interface IRecordBufferProvider
    {
        void storeRecords(System.Collections.Generic.IList<StoredRecord> records);
    }

    public interface IGlobalDataProvider
    {
        string systemGuid();
    }

    public interface IOutOfBandProvider
    {
        bool checkGetRequestAllowed();
    }

    /// <summary>Global data of every record: here the system id kept by the database provider.</summary>
    public class DefaultGlobalDataProvider : IGlobalDataProvider
    {
        readonly IDatabaseProvider database;

        DefaultGlobalDataProvider(IDatabaseProvider database) { this.database = database; }

        public static DefaultGlobalDataProvider create(IDatabaseProvider database) { return new DefaultGlobalDataProvider(database); }

        public string systemGuid() { return database.systemId(); }
    }

    /// <summary>
    /// Out-of-band requests go to the ingestion server, which is not here: they are allowed only
    /// when uploads are enabled or the override is set, and none is ever issued.
    /// </summary>
    public class OutOfBandProvider : IOutOfBandProvider
    {
        readonly IDatabaseProvider database;
        readonly bool overrideAlwaysAllow;

        OutOfBandProvider(IDatabaseProvider database, bool overrideAlwaysAllow)
        {
            this.database = database;
            this.overrideAlwaysAllow = overrideAlwaysAllow;
        }

        public static OutOfBandProvider create(IOutOfBandProductParameterProvider parameters, IDatabaseProvider database, IGlobalDataProvider global, bool overrideAlwaysAllowOOBRequests)
        {
            return new OutOfBandProvider(database, overrideAlwaysAllowOOBRequests);
        }

        public bool checkGetRequestAllowed() { return overrideAlwaysAllow || database.dataUploadEnabled(); }
    }
}
