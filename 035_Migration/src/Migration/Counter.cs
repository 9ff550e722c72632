/*
 * Keeps one 64-bit running total that several threads can add to, read and overwrite without
 * locks. It does this by applying Interlocked operations to a single long field, and it logs each
 * add and each overwrite.
 */
namespace Migration {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;

    /// <summary>
    /// A thread-safe counter.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class Counter
    {
        #region Static Members
        /// <summary>
        ///     The log.
        /// </summary>
        private static readonly ILogger TraceLog = LogManager.Instance.GetLogger(StringHolder.Text);

        private static readonly Type logSourceType = typeof(Counter);

        private long count;
        #endregion

        #region Constructor
        public Counter()
        {
            this.count = 0;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds the specified amount to the counter.
        /// </summary>
        /// <param name="amount">The amount to add.</param>
        public void Add(long amount)
        {
            TraceLog.Debug(logSourceType, "Adding {0}", amount);

            // Interlocked.Add does the read, add and write as one atomic step, so two threads
            // adding 5 and 3 to a count of 10 always leave 18.
            var result = Interlocked.Add(ref this.count, amount);
        }

        public long GetCount()
        {
            // Interlocked.Read gives a whole 64-bit value even in a 32-bit process, where a plain
            // long read could see half of a concurrent write.
            return Interlocked.Read(ref this.count);
        }

        public void SetCount(long number)
        {
            TraceLog.Info(logSourceType, "Setting number to {0}", number);

            var result = Interlocked.Exchange(ref this.count, number);
        }
        #endregion
    }
}
