using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Timers;

namespace Shared
{
    /// <summary>
    ///  Thread safe dictionary whose items expire after a set time.
    /// </summary>
    /// <typeparam name="TKey">Type of dictionary key</typeparam>
    /// <typeparam name="TValue">Type of dictionary value</typeparam>
    [ExcludeFromCodeCoverage]
    public sealed class ExpiryDictionary<TKey, TValue> : ConcurrentDictionary<TKey, TValue>, IDisposable
    {
        /// <summary>
        ///  The timer used to trigger the cleaning of the dictionary.
        /// </summary>
        private readonly Timer _cleaningTimer;

        /// <summary>
        /// The expiration time of a dictionary item.
        /// </summary>
        private TimeSpan _expiration;

        /// <summary>
        /// handle the disposed state of the dictionary
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// The time the dictionary was created.
        /// </summary>
        private readonly DateTime _startTime = DateTime.UtcNow;

        /// <summary>
        /// The stopwatch used to measure expiration time.
        /// </summary>
        private readonly Stopwatch _stopWatch = new Stopwatch();

        /// <summary>
        /// Dictionary for the keys indexed by stopwatch time.
        /// </summary>
        private readonly ConcurrentDictionary<DateTime, KeyValuePair<TKey, TValue>> _expiringItems = new ConcurrentDictionary<DateTime, KeyValuePair<TKey, TValue>>();

        /// <summary>
        /// Object used to lock add/remove operations since ConcurrentDictionary is not atomic.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Initializes a new instance of the class
        /// using default values.
        /// </summary>
        public ExpiryDictionary ()
        {
            // The cleaning timer is created stopped, with the timer's default interval, so nothing
            // expires until ResumeExpiry starts it (set Expiration and CheckIntervalMs first).
            _cleaningTimer = new Timer();
            _cleaningTimer.Elapsed += CleanExpiredItems;
            _cleaningTimer.AutoReset = true;
            _stopWatch.Start();
        }

        /// <summary>
        /// Initializes a new instance of the class
        /// with a specified expiry cleaning interval and expiration time for items.
        /// </summary>
        /// <param name="closeInterval">The interval in milliseconds between expiry checks</param>
        /// <param name="expiration">The expiration time for items in the dictionary</param>
        public ExpiryDictionary (int closeInterval, TimeSpan expiration)
        {
            _expiringItems = new ConcurrentDictionary<DateTime, KeyValuePair<TKey, TValue>>();
            _startTime = DateTime.UtcNow;
            _stopWatch = new Stopwatch();
            _lock = new object();
            // closeInterval is in milliseconds and must be positive, or the Timer constructor
            // throws.
            _cleaningTimer = new Timer(closeInterval);
            _cleaningTimer.Elapsed += CleanExpiredItems;
            _cleaningTimer.AutoReset = true;
            _cleaningTimer.Start();
            // The dictionary's clock runs from here, as in the other constructor.
            _stopWatch.Start();
            // Set after the timer starts; a tick before this line sees a zero expiration and
            // removes every item it finds.
            Expiration = expiration;
        }

        /// <summary>
        /// Get the type of the current class or instance.
        /// </summary>
        private static readonly Type Type = typeof (ExpiryDictionary<TKey, TValue>);

        /// <summary>
        /// Instance of a logger
        /// </summary>
        private static readonly ILogger Logger = LogManager.Instance.GetLogger (LoggerName.Label);

        /// <summary>
        /// Gets the current time of the dictionary's clock.
        /// </summary>
        public DateTime CurrentTime
        {
            // The clock is the creation time plus the stopwatch time, so it halts while expiry is
            // paused and paused time never counts toward an item's age.
            get { return _startTime + _stopWatch.Elapsed; }
        }

        /// <summary>
        /// Stops the clean up timer.
        /// </summary>
        public void PauseExpiry ()
        {
            Logger.LogDebug (Type, "Paused expiry of ExpiryDictionary.");

            // Both must stop together; stopping only the timer would let the clock advance and
            // expire everything at once on resume.
            _cleaningTimer.Stop ();
            _stopWatch.Stop ();
        }

        /// <summary>
        /// Restarts the clean up timer.
        /// </summary>
        public void ResumeExpiry ()
        {
            Logger.LogDebug (Type, "Resumed expiry of ExpiryDictionary.");

            _cleaningTimer.Start ();
            _stopWatch.Start ();
        }

        /// <summary>
        /// Direct access by key is not supported.
        /// </summary>
        public new TValue this[TKey key]
        {
            // Access that bypasses _lock is blocked so every item enters through AddWithExpiry and
            // gets an expiry record.
            get { throw new NotSupportedException("Thread un-safe method! Use AddWithExpiry, TryGetValue instead."); }
            set { throw new NotSupportedException("Thread un-safe method! Use AddWithExpiry, TryGetValue instead."); }
        }

        /// <summary>
        /// Gets or sets the expiration time for the dictionary.
        /// </summary>
        public TimeSpan Expiration
        {
            get
            {
                return _expiration;
            }
            set
            {
                _expiration = value;
            }
        }

        /// <summary>
        /// Gets or sets the time interval between dictionary clean ups.
        /// </summary>
        public int CheckIntervalMs
        {
            get { return (int) _cleaningTimer.Interval; }
            // Changing the interval restarts the timer's countdown.
            set { _cleaningTimer.Interval = value; }
        }

        /// <summary>
        /// Returns an enumeration of the dictionary keys.
        /// </summary>
        public new ICollection<TKey> Keys
        {
            get { throw new NotSupportedException("Thread un-safe method! Use AddWithExpiry, TryGetValue instead."); }
        }

        /// <summary>
        /// Returns an enumeration of the dictionary values.
        /// </summary>
        public new ICollection<TValue> Values
        {
            get { throw new NotSupportedException("Thread un-safe method! Use AddWithExpiry, TryGetValue instead."); }
        }

        /// <summary>
        /// Gets the number of items in the dictionary.
        /// </summary>
        public new int Count
        {
            get { throw new NotSupportedException("Thread un-safe method! Use AddWithExpiry, TryGetValue instead."); }
        }

        /// <summary>
        /// Gets whether the dictionary is read-only.
        /// </summary>
        public new bool IsReadOnly
        {
            get { throw new NotSupportedException("Thread un-safe method! Use AddWithExpiry, TryGetValue instead."); }
        }

        /// <summary>
        /// Adds an item to the dictionary.
        /// </summary>
        public new void Add (TKey key, TValue value)
        {
            throw new NotSupportedException ("Thread un-safe method! Use AddWithExpiry, TryGetValue instead.");
        }

        public new void Add (KeyValuePair<TKey, TValue> pair)
        {
            throw new NotSupportedException ("Thread un-safe method! Use AddWithExpiry, TryGetValue instead.");
        }

        /// <summary>
        /// Clears the dictionary.
        /// </summary>
        public new void Clear ()
        {
            throw new NotSupportedException("Thread un-safe method! Use AddWithExpiry, TryGetValue instead.");
        }

        /// <summary>
        /// Returns whether the dictionary contains the specified item.
        /// </summary>
        public new bool Contains (KeyValuePair<TKey, TValue> pair)
        {
            throw new NotSupportedException("Thread un-safe method! Use AddWithExpiry, TryGetValue instead.");
        }

        /// <summary>
        /// Returns whether the dictionary contains the specified key.
        /// </summary>
        public new bool ContainsKey (TKey key)
        {
            throw new NotSupportedException("Thread un-safe method! Use AddWithExpiry, TryGetValue instead.");
        }

        /// <summary>
        /// Copies the specified set of elements to an array.
        /// </summary>
        public new void CopyTo (KeyValuePair<TKey, TValue>[] pairs, int startIndex)
        {
            throw new NotSupportedException("Thread un-safe method! Use AddWithExpiry, TryGetValue instead.");
        }

        /// <summary>
        /// Gets an enumerable for the dictionary items.
        /// </summary>
        public new IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator ()
        {
            throw new NotSupportedException("Thread un-safe method! Use AddWithExpiry, TryGetValue instead.");
        }

        /// <summary>
        /// Removes an item from the dictionary.
        /// </summary>
        public new bool Remove (TKey key)
        {
            throw new NotSupportedException("Thread un-safe method! Use AddWithExpiry, TryGetValue instead.");
        }

        /// <summary>
        /// Removes an item from the dictionary.
        /// </summary>
        public new bool Remove (KeyValuePair<TKey, TValue> pair)
        {
            throw new NotSupportedException("Thread un-safe method! Use AddWithExpiry, TryGetValue instead.");
        }

        /// <summary>
        /// Attempts to gets the specified item from the dictionary.
        /// </summary>
        /// <param name="key">The item's key.</param>
        /// <param name="val">When the method returns, contains the dictionary's value for the key.</param>
        /// <returns>True if the key was found, otherwise false.</returns>
        public new bool TryGetValue(TKey key, out TValue val)
        {
            // Taken under the same lock as AddWithExpiry so a read does not see an item between
            // its two inserts.
            lock (_lock)
                return base.TryGetValue(key, out val);
        }

        /// <summary>
        /// Attempts to add the specified key and value to the dictionary.
        /// </summary>
        /// <param name="key">The key of the item to add.</param>
        /// <param name="val">The value of the item to add.</param>
        /// <returns>True if the item was added, otherwise false.</returns>
        public bool AddWithExpiry(TKey key, TValue val)
        {
            lock (_lock)
            {
                if (TryAdd (key, val))
                {
                    // Try to index by the dictionary's clock
                    if (_expiringItems.TryAdd (CurrentTime, new KeyValuePair<TKey, TValue> (key, val)))
                        return true;
                    // Fail in that case we can just remove the already added item
                    TValue removedVal;
                    // Undo the main-dictionary add so an item never lives there without an expiry
                    // record, which would keep it forever.
                    TryRemove (key, out removedVal);
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Attempts to remove the specified key and value from the dictionary.
        /// </summary>
        public bool RemoveEntry(TKey key, out TValue val)
        {
            throw new NotSupportedException ("Thread un-safe method! Use AddWithExpiry, TryGetValue instead.");
        }

        #region Dictionary Cleanup

        /// <summary>
        /// Called when the cleaning timer expires.
        /// Removes items from the dictionary that have expired since the previous timer call.
        /// </summary>
        private void CleanExpiredItems (object sender, EventArgs e)
        {
            // Runs on a thread-pool thread without taking _lock, so adds and reads can run
            // alongside a clean-up pass.
            foreach (DateTime time in _expiringItems.Keys)
            {
                // Remove every entry whose age has reached the expiration length.
                if ((CurrentTime - time) >= (Expiration))
                {
                    KeyValuePair<TKey, TValue> pair;
                    // Removing the time index first means only one clean-up pass handles each
                    // entry, even if timer callbacks overlap.
                    if (_expiringItems.TryRemove (time, out pair))
                    {
                        TValue value;
                        bool success = TryRemove (pair.Key, out value);
                        Logger.FormatDebug (Type, "Removed entry with key: {0}", pair.Key);
                    }
                    else
                        Logger.FormatDebug (Type, "Could not remove entry with key: {0}", pair.Key);
                }
                
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// The dictionary has no finalizer, so this only runs from Dispose with disposing set to
        /// true.
        /// </summary>
        protected void ReleaseResources (bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_cleaningTimer != null)
                        _cleaningTimer.Dispose ();
                    _stopWatch.Stop ();
                }

                // Set even when disposing is false so a second call does nothing.
                _disposed = true;
            }
        }

        public void Dispose ()
        {
            ReleaseResources (true);
            GC.SuppressFinalize (this);
        }
        #endregion
    }
}
