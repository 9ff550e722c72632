namespace Torritix.Obviria.Configuration
{
	/// <summary>
	/// A setting's value together with whether it is the default one; converts to and from the
	/// plain value.
	/// </summary>
	public sealed class ConfigValue<T> : IConfigValue
	{
		public ConfigValue(T value, bool? isDefault = false)
		{
			Value = value;
			IsDefault = isDefault;
		}

		public T Value { get; }

		public bool? IsDefault { get; }

		object IConfigValue.Value => Value;

		public static implicit operator T(ConfigValue<T> configValue) => configValue == null ? default(T) : configValue.Value;

		public static implicit operator ConfigValue<T>(T value) => new ConfigValue<T>(value);

		public override string ToString() => Value?.ToString() ?? string.Empty;
	}
}
