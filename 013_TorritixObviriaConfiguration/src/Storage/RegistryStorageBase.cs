using System;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Storage;

namespace Torritix.Obviria.Configuration.Storage
{
	/// <summary>
	/// Keeps settings as registry values below a root key: the groups of a key become sub keys and
	/// the property becomes the value name. Derived classes say how a value is read, written and
	/// deleted.
	/// </summary>
	public abstract class RegistryStorageBase : ConfigStorage
	{
		private readonly string _RootKey;

		protected RegistryStorageBase(string rootKey)
		{
			_RootKey = (rootKey ?? string.Empty).Trim('\\');
		}

		protected abstract object GetRegistryValue(string compositePath, object defaultValue);

		protected abstract void SetRegistryValue(string compositePath, object value, LocalRegistryValueKind valueType);

		protected abstract void DeleteRegistryValue(string compositePath);

		private string GetCompositePath(string fullKey) =>
			_RootKey.Length == 0 ? fullKey : _RootKey + "\\" + fullKey;

		private static LocalRegistryValueKind GetValueKind(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(string))
				return LocalRegistryValueKind.String;
			if (type == typeof(string[]))
				return LocalRegistryValueKind.MultiString;
			if (type == typeof(byte[]))
				return LocalRegistryValueKind.Binary;
			if (type == typeof(int) || type == typeof(bool) || type.IsEnum)
				return LocalRegistryValueKind.DWord;
			if (type == typeof(long))
				return LocalRegistryValueKind.QWord;
			return LocalRegistryValueKind.Unknown;
		}

		/// <inheritdoc />
		protected override bool CanStore<T>() => GetValueKind(typeof(T)) != LocalRegistryValueKind.Unknown;

		/// <inheritdoc />
		protected override bool DoTryGetValue<T>(string fullKey, out T value)
		{
			object stored = GetRegistryValue(GetCompositePath(fullKey), null);
			if (stored == null)
			{
				value = default(T);
				return false;
			}

			Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			value = (T) (type == typeof(bool)
				? Convert.ToInt32(stored) != 0
				: ConvertEx.ChangeType(stored, type));
			return true;
		}

		/// <inheritdoc />
		protected override void DoSet<T>(string fullKey, T value)
		{
			if (value == null)
			{
				DoRemove(fullKey);
				return;
			}

			LocalRegistryValueKind kind = GetValueKind(typeof(T));
			object stored = value;
			if (kind == LocalRegistryValueKind.DWord)
				stored = Convert.ToInt32(value);
			SetRegistryValue(GetCompositePath(fullKey), stored, kind);
		}

		/// <inheritdoc />
		protected override void DoRemove(string fullKey) => DeleteRegistryValue(GetCompositePath(fullKey));
	}
}
