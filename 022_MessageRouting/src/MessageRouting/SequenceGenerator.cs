namespace MessageRouting
{
    /// <summary>Provides increasing sequence values.</summary>
    public sealed class SequenceGenerator
    {
        #region Variables / Constructir

        /// <summary>making the class singleton</summary>
        private SequenceGenerator() { _value = 0; }

        /// <summary>Lazy loader for singleton instance</summary>
        private static readonly System.Lazy<SequenceGenerator> Lazy =
            new System.Lazy<SequenceGenerator>(() => new SequenceGenerator());

        /// <summary>Singleton instance.</summary>
        public static SequenceGenerator Instance { get { return Lazy.Value; } }

        /// <summary>Holds the last returned value</summary>
        private long _value;

        #endregion

        #region Public
        /// <summary>Increments and returns the next value.</summary>
        public long NextValue()
        {
            // The increment is atomic, so concurrent callers never get the same value. The first
            // value is 1. Past long.MaxValue it wraps to a negative number.
            return System.Threading.Interlocked.Increment(ref _value);
        }
        #endregion
    }
}
