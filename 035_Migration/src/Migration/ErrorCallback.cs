namespace Migration
{
    /// <summary>
    /// Callback raised when an error occurs.
    /// </summary>
    /// <param name="errorCode">Error code</param>
    /// <param name="message">Error message</param>
    /// <param name="isNewPC">True if the error occurred on the new PC</param>
    public delegate void ErrorCallback(int errorCode, string message, bool isNewPC);
}
