namespace Shared
{
    /// <summary>
    /// Status of a file operation; each failing one has an entry in FileErrorCodes.Errors.
    /// EncryptFailed and DecryptFailed are the names the encryptor reads for the encrypt and
    /// decrypt entries.
    /// </summary>
    public enum StatusCode
    {
        Pending = 0,
        Running = 1,
        Completed = 2,
        Cancelled = 3,
        EncryptFailed = 3,
        Faulted = 4,
        DecryptFailed = 4,
    }

    /// <summary>
    /// One coded error: its code, the text logged and the text shown.
    /// </summary>
    public sealed class ErrorInfo
    {
        public ErrorInfo(int code, string message, string description)
        {
            this.Code = code;
            this.Message = message;
            this.Description = description;
        }

        public int Code { get; private set; }

        public string Message { get; private set; }

        public string Description { get; private set; }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "ErrorCode: {0}, Message: {1}", this.Code, this.Message);
        }
    }
}
