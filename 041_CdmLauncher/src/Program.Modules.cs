namespace CdmLauncher
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using CdmController;
    using MessageRouting;

    /// <summary>
    /// Second half of Program: creates, per module, the controller assembly's Initializer and every
    /// validator, worker and ack processor class, whose base constructors register them.
    /// </summary>
    internal static partial class Program
    {
        /// <summary>
        /// Controller assembly of a module: "" is the CDM's own controller, "Migration" the migration workers.
        /// </summary>
        private static Assembly LoadControllerAssembly(string moduleName, ILogger logger)
        {
            var assemblyName = string.IsNullOrEmpty(moduleName) ? "CdmController" : moduleName == "Migration" ? "CalvaDexController" : moduleName + "Controller";
            try
            {
                return Assembly.Load(assemblyName);
            }
            catch (FileNotFoundException)
            {
                // A module whose controller assembly is not shipped registers nothing.
                logger.WarnFormat(ClassType, "Controller assembly {0} for module {1} not found; module skipped", assemblyName, moduleName);
                return null;
            }
        }

        private static void CreateAll(string moduleName, Type baseType, ILogger logger)
        {
            var assembly = LoadControllerAssembly(moduleName, logger);
            if (assembly == null)
            {
                return;
            }

            foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t != baseType && baseType.IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
            {
                logger.InfoFormat(ClassType, "Creating {0}", type.FullName);
                Activator.CreateInstance(type);
            }
        }

        private static void InitializeControllerModule(string moduleName, ILogger logger)
        {
            var assembly = LoadControllerAssembly(moduleName, logger);
            var initializer = assembly?.GetTypes().FirstOrDefault(t => t.Name == "Initializer" && t.IsClass && !t.IsAbstract);
            if (initializer != null)
            {
                Activator.CreateInstance(initializer);
            }
        }

        private static void InitializeValidators(string moduleName, ILogger logger)
        {
            CreateAll(moduleName, typeof(AbstractValidator), logger);
        }

        private static void InitializeWorkers(string moduleName, ILogger logger)
        {
            CreateAll(moduleName, typeof(WorkerRunRegistrar), logger);
        }

        private static void InitializeAckProcessors(string moduleName, ILogger logger)
        {
            CreateAll(moduleName, typeof(ExecutorRegistrarBase), logger);
        }
    }
}
