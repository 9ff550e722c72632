/*
 * Holds one process-wide table of named loggers and resolves a name to a logger. The launcher
 * fills the table before use. A lookup with no name or an unknown name falls back to a default
 * logger instead of failing. It throws only while the table is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared
{
    public sealed class LogManager
    {
        private LogManager() 
        {
            this.Loggers = new Dictionary<string, ILogger>();
                        
        }
        
        /// <summary>
        /// Lazy builds the single instance on first access to Instance. The private constructor
        /// means every caller shares this one table.
        /// </summary>
        private static readonly Lazy<LogManager> LogManagerInstance = new Lazy<LogManager>(() => new LogManager());

        public static LogManager Instance
        {
            get { return LogManagerInstance.Value; }
        }
        
        public Dictionary<String, ILogger> Loggers {get; set;}
                    
        public ILogger GetLogger(String loggerName = null)
        {
            // An empty table throws even when a name was given; the name only appears in the
            // message.
            if (Loggers.Count == 0)
            {
                throw new ApplicationException("Logger "+loggerName+" is not configured.");
            }
            if (loggerName.IsNullOrEmpty())
                return GetDefaultLogger();
            ILogger logger;
            if (Loggers.TryGetValue(loggerName,out logger))
            {
                return logger;
            }

            // An unknown name is not an error: a typo silently logs to the default logger.
            return GetDefaultLogger();
        }
        
        private ILogger GetDefaultLogger()
        {
            ILogger logger;
            // The logger the launcher registers as "CdmThisPC" is the preferred default.
            if (Loggers.TryGetValue("CdmThisPC", out logger))
            {
                logger = Loggers["CdmThisPC"];
                return logger;
            }

            // With no "CdmThisPC" entry, the default is the first entry in the dictionary's
            // enumeration order.
            return Loggers.FirstOrDefault().Value;
        }
    }
}
