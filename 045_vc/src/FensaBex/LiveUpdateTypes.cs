namespace FensaBex
{
    /// <summary>
    /// Log levels of the live-update trace channel (TraceOutput); the number goes to the native half as is.
    /// </summary>
    public enum AluLogLevel
    {
        ALU_LOG_LEVEL_DEBUG = 1,
        ALU_LOG_LEVEL_INFO = 2
    }

    /// <summary>One software item of the live-update list (the native half fills it).</summary>
    public sealed class SWITEM_RT
    {
    }

    /// <summary>One entry of the live-update log.</summary>
    public sealed class LOGITEM_RT
    {
    }

    /// <summary>The item being installed right now.</summary>
    public sealed class CurrentItem_RT
    {
    }

    /// <summary>The outcome of one installed item.</summary>
    public sealed class UpdateResultItem_RT
    {
    }
}
