using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Storage;

namespace Torritix.Obviria.Configuration.RemoteStorage
{
    /// <summary>
    /// The registry storage for remote registry.
    /// It retrieves a preconfigured principal Registry service.
    /// </summary>
    public sealed class RemoteRegistryStorage : RegistryStorageBase
    {
        /// <summary>
        /// This is the factory that produces the principal registry service for every operation.
        /// </summary>
        private readonly IServiceFactory _ServiceFactory;

        /// <summary>
        /// The static constructor is empty, so the type has no static state to set up.
        /// </summary>
        static RemoteRegistryStorage()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteRegistryStorage" /> class.
        /// </summary>
        /// <param name="rootKey">Root of the registry keys name.
        /// Registry values will be stored as child of the path specified in this parameter.
        /// If the path is null or empty, it will store it in the root of the storage.
        /// <para>
        /// The referenced configuration class object will only use this part of the registry key create the sub keys.
        /// </para>
        /// </param>
        public RemoteRegistryStorage(string rootKey)
            : base(rootKey)
        {
            // The factory is looked up once, when the storage is constructed, and is reused by
            // every read, write and delete on this instance.
            _ServiceFactory = ServiceFactoryPool.Get("Storage.Principal");
        }

        /// <summary>Gets a registry value from the storage.</summary>
        /// <param name="compositePath">The registry value path.</param>
        /// <param name="defaultValue">Value to return if the registry value is not found.</param>
        /// <returns>The registry value. Returns the default value if the registry value is not found.</returns>
        protected override object GetRegistryValue(string compositePath, object defaultValue)
        {
            // A new service is created from the factory for each call and disposed when the call
            // returns, so no registry connection is held between operations.
            using (_ServiceFactory.Create<IRegistry>(out var service))
                return service.GetValue(compositePath, defaultValue);
        }

        /// <summary>
        /// Sets the registry value in the storage.
        /// </summary>
        /// <param name="compositePath">The registry value path.</param>
        /// <param name="value">The value.</param>
        /// <param name="valueType">Type of the value.</param>
        protected override void SetRegistryValue(string compositePath, object value, LocalRegistryValueKind valueType)
        {
            // Writes go through the same per-call service, so each value is set with its own
            // service instance.
            using (_ServiceFactory.Create<IRegistry>(out var service))
                service.SetValue(compositePath, value, valueType);
        }

        /// <summary>Deletes the registry value.</summary>
        /// <param name="compositePath">The registry value path.</param>
        protected override void DeleteRegistryValue(string compositePath)
        {
            using (_ServiceFactory.Create<IRegistry>(out var service))
                service.DeleteValue(compositePath);
        }
    }
}
