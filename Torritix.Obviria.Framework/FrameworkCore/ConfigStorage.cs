using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// A back-end that keeps typed configuration values under a full key made of group names and a
    /// property name joined by backslashes ("Group\Sub\Property").
    /// </summary>
    public abstract class ConfigStorage
    {
        public static string GetFullKey(string group, string property) =>
            string.IsNullOrEmpty(group) ? property : group + "\\" + property;

        public bool TryGetValue<T>(string group, string property, out T value) =>
            TryGetValue(GetFullKey(group, property), out value);

        public bool TryGetValue<T>(string fullKey, out T value)
        {
            CheckCanStore<T>();
            return DoTryGetValue(fullKey, out value);
        }

        public void SetValue<T>(string group, string property, T value) =>
            SetValue(GetFullKey(group, property), value);

        public void SetValue<T>(string fullKey, T value)
        {
            CheckCanStore<T>();
            DoSet(fullKey, value);
        }

        public void Remove(string group, string property) => Remove(GetFullKey(group, property));

        public void Remove(string fullKey) => DoRemove(fullKey);

        private void CheckCanStore<T>()
        {
            if (!CanStore<T>())
                throw new NotSupportedException($"{GetType().Name} cannot store values of type {typeof(T)}");
        }

        protected abstract bool CanStore<T>();

        protected abstract bool DoTryGetValue<T>(string fullKey, out T value);

        protected abstract void DoSet<T>(string fullKey, T value);

        protected abstract void DoRemove(string fullKey);
    }
}
