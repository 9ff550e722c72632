/*
 * Describes a stage's duration, either set directly or as the sum of its items' durations. Setting
 * Duration discards the items, and setting ItemInfoArray recomputes Duration: items of 2 s and 3 s
 * give 5 s, and null gives zero.
 */
using System;
using System.Linq;

namespace Torritix.Obviria.Update
{
    internal sealed class StubItemInfo
    {
        public string ItemName { get; set; }
        public TimeSpan Duration { get; set; }
    }

    internal sealed class StubStageInfo
    {
        TimeSpan _Duration;
        StubItemInfo[] _ItemInfoArray;

        public ProgressStage Stage { get; set; }

        public TimeSpan Duration
        {
            get { return _Duration; }
            set
            {
                _ItemInfoArray = null;
                _Duration = value;
            }
        }

        public StubItemInfo[] ItemInfoArray
        {
            get { return _ItemInfoArray; }
            set
            {
                _Duration = value == null ? TimeSpan.Zero : value.Aggregate(TimeSpan.Zero, (current, next) => current + next.Duration);
                _ItemInfoArray = value;
            }
        }
    }
}
