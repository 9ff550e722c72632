/*
 * Contract for a named property that can be typed, read, set and reset.
 */
using System;

namespace Torritix.Obviria.Configuration
{
	internal interface IConfigProperty
	{
		string Name { get; }

		void Reset();

		Type GetPropertyType();

		IConfigValue GetValue();

		void SetValue(object value);
	}
}
