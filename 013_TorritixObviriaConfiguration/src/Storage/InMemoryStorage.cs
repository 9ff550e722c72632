/*
 * Keeps configuration values in a private dictionary keyed by full key, accepts every type, and
 * locks that dictionary around each read, write and removal.
 */
using System.Collections.Generic;
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Obviria.Configuration.Storage
{
	public sealed class InMemoryStorage : ConfigStorage
	{
		private readonly Dictionary<string, object> _Map = new Dictionary<string, object>();

		/// <inheritdoc />
		protected override bool CanStore<T>() => true;

		/// <inheritdoc />
		protected override bool DoTryGetValue<T>(
			string fullKey, out T value)
		{
			lock (_Map)
			{
				bool found = _Map.TryGetValue(fullKey, out object stored);
				// A missing key yields default(T); a found entry is cast to T, so reading a key as
				// a different type from the one it was set with throws.
				value = found ? (T) stored : default(T);
				return found;
			}
		}

		/// <inheritdoc />
		protected override void DoSet<T>(string fullKey, T value)
		{
			lock (_Map)
			{
				_Map[fullKey] = value;
			}
		}

		/// <inheritdoc />
		protected override void DoRemove(string fullKey)
		{
			lock (_Map)
			{
				_Map.Remove(fullKey);
			}
		}
	}
}
