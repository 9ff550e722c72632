/*
 * Bundles a caller's context object with the result and exception callbacks to run for it; the
 * constructor stores all three as given, nulls included.
 */
namespace Torritix.ServiceOS
{
    class ClientCallback
    {
        public object Context { get; set; }
        public ServiceOSResultCallback ResultCallback { get; set; }
        public ServiceOSExceptionCallback ExceptionCallback { get; set; }

        public ClientCallback(object context, ServiceOSResultCallback resultCallback, ServiceOSExceptionCallback exceptionCallback)
        {
            this.Context = context;
            this.ResultCallback = resultCallback;
            this.ExceptionCallback = exceptionCallback;
        }

    }
}
