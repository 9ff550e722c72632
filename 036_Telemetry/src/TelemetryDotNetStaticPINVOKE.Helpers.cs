namespace Telemetry {

/// <summary>
/// The SWIG runtime helpers that the P/Invoke declarations keep in static fields. They hold the
/// managed callbacks the native library uses to raise exceptions and build strings; the native
/// TelemetryDotNetStatic library is not here (its stand-in, stubs/TelemetryNative, is managed), so
/// no callback is registered and nothing calls these declarations.
/// </summary>
partial class TelemetryDotNetStaticPINVOKE {

  protected class SWIGExceptionHelper {
  }

  protected class SWIGStringHelper {
  }
}
}
