using System;

namespace Torritix.Obviria.FrameworkCore
{
    [Serializable]
    public class ValueChangeEventArgs<T> : EventArgs
    {
        public ValueChangeEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; }
    }
}
