namespace Torritix.Obviria.Configuration
{
	/// <summary>
	/// A reference to the configuration property value
	/// that is used to differentiate between Default and Custom values.
	/// </summary>
	/// <remarks>
	/// Implemented by configuration objects.
	/// </remarks>
	internal interface IConfigValue
	{
		/// <summary>
		/// the value (actual data).
		/// Can be null.
		/// </summary>
		object Value { get; }

		/// <summary>
		/// Determines whether the <see cref="Value"/> is the default one.
		/// </summary>
		/// <value>bool: True when it is, false when not; null when not established yet.</value>
		bool? IsDefault { get; }
	}

	/// <summary>
	/// Names the two states reported by IConfigValue.IsDefault, with Default matching true and
	/// Custom matching false.
	/// </summary>
	internal enum ValueGist
	{
		/// <summary>
		/// specifies that the underlying value is the default.
		/// </summary>
		/// <seealso cref="IConfigValue.IsDefault"/>
		Default,
		/// <summary>
		/// specifies that the underlying value is not the default.
		/// </summary>
		/// <seealso cref="IConfigValue.IsDefault"/>
		Custom
	}
}
