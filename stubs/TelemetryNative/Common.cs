// Stand-in for the SWIG "Common" module of the native TelemetryDotNetStatic library (not here):
// the optional, map and vector wrappers that the installer passes to the telemetry classes.
using System;
using System.Collections.Generic;

namespace Common
{
    public class optionalString : IDisposable
    {
        optionalString(bool hasValue, string value)
        {
            this.hasValue = hasValue;
            this.value = value;
        }

        public readonly bool hasValue;
        public readonly string value;

        public static optionalString makeOptional(string value) { return new optionalString(true, value); }
        public static optionalString none() { return new optionalString(false, null); }
        public void Dispose() { }
    }

    public static class OptionalExtensions
    {
        public static optionalString makeOptional(this string value) { return optionalString.makeOptional(value); }
    }

    public class optionalChronoMilliseconds : IDisposable
    {
        optionalChronoMilliseconds(TimeSpan? value) { this.value = value; }

        public readonly TimeSpan? value;

        public static optionalChronoMilliseconds makeOptional(TimeSpan value) { return new optionalChronoMilliseconds(value); }
        public static optionalChronoMilliseconds none() { return new optionalChronoMilliseconds(null); }
        public void Dispose() { }
    }

    public class MapStringString : Dictionary<string, string>, IDisposable
    {
        public void Dispose() { }
    }

    public class String_Vector : List<string>, IDisposable
    {
        public String_Vector(IEnumerable<string> items) : base(items) { }
        public void Dispose() { }
    }
}
