using System;
using System.Diagnostics.CodeAnalysis;

namespace MessageRouting
{
	/// <summary>
	/// A lazily created single service instance.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public sealed class LazyService : MigrationState
	{
		/// <summary>
		/// Built once, on the first read of Instance, with the same thread-safe Lazy&lt;T&gt;
		/// behaviour as ClientSettings.
		/// </summary>
		private static readonly Lazy<LazyService> lazyInstance = new Lazy<LazyService>(() => new LazyService());

		/// <summary>
		/// Gets the single instance.
		/// </summary>
		public static LazyService Instance
		{
			// Every caller gets the same shared object.
			get { return lazyInstance.Value; }
		}
	}
}
