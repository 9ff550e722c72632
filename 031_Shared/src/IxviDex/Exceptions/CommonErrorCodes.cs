namespace IxviDex.Exceptions
{
    using System.Diagnostics.CodeAnalysis;
    using Shared;

    /// <summary>
    /// Error codes that make a good fit for all communication module exceptions
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CommonErrorCodes : ErrorCodeRegistry
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonErrorCodes" /> class
        /// </summary>
        public CommonErrorCodes()
        {
            // These codes go into a static map shared by every registry subclass, so creating a
            // second instance throws on code 200 as a duplicate.
            this.RegisterError(200, "Common error 0");
            this.RegisterError(201, "Common error 1");
        }
    }
}
