using System.Collections.Generic;

namespace Shared
{
    /// <summary>
    /// Calculate the moving average from the passed in value
    /// </summary>
    public sealed class MovingAverage
    {
        /// <summary> Number of values in the moving window </summary>
        private readonly int _intervals;
        
        /// <summary> Sum of the values in the moving window </summary>
        private decimal _cumulative;

        /// <summary> This is the average </summary>
        private decimal _average;

        /// <summary> Values in the moving window </summary>
        private readonly Queue<decimal> _valuesToAverage = new Queue<decimal>();

        /// <summary>
        /// Creates a moving average over the given number of values.
        /// </summary>
        /// <param name="intervals">Number of values in the moving window</param>
        public MovingAverage(int intervals)
        {
            _intervals = intervals;
        }

        /// <summary>
        /// Defaults to a window of the 16 most recent values.
        /// </summary>
        public MovingAverage()
        {
            _intervals = 16;
        }

        /// <summary>gets the average</summary>
        public decimal Average
        {
            get { return _average; }
            private set { _average = value; }
        }

        /// <summary>
        /// Calculates the average for the passed in value
        /// </summary>
        public long AddSample(decimal nextValue)
        {
            _cumulative += nextValue;
            _valuesToAverage.Enqueue(nextValue);
            // At most one value is dropped per sample, so the window holds the newest _intervals
            // values; with 3 intervals and samples 2, 4, 6, 8 the sum becomes 18 and the average
            // 6.
            if (_valuesToAverage.Count > _intervals)
            {
                _cumulative -= _valuesToAverage.Dequeue();
            }
            // Divides by the values held, not the window size, so early averages cover only the
            // samples so far: 2 then 4 gives 3.
            Average = _cumulative / _valuesToAverage.Count;

            // Truncates toward zero, so an average of 2.9 returns 2 while Average keeps 2.9.
            return decimal.ToInt64(Average);
        }

        /// <summary>
        /// Average is left at its last value until the next sample.
        /// </summary>
        public void Reset()
        {
            _valuesToAverage.Clear();
            _cumulative = 0;
        }
    }
}
