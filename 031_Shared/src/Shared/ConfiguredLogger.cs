/*
 * Wraps a log4net logger that is set up from a LoggerSettings object, and sends messages at five
 * levels (DEBUG, INFO, WARN, ERROR, FATAL) through one shared pipeline. Only when CreateFile is
 * set does the constructor build a log file path, publish it as a log4net global property keyed by
 * the log name, get the named logger, and load an XML config file that sits beside the assembly.
 * Each public Log/Format method checks its arguments, tests the level flag, formats the text with
 * LogMessageHelper, and then calls WriteLog. WriteLog shapes the final string from the masking and
 * formatting flags in the settings and writes it. It then copies the raw message to a mirror
 * logger if one is keyed, and raises an event for a forward logger. The mirror and forward loggers
 * are looked up by key through LogManager.Instance, and a key that resolves to no logger skips
 * that step.
 */
using System;
using System.IO;
using System.Reflection;
using log4net.Config;

namespace Shared {
    public sealed partial class ConfiguredLogger : ILogger {
        /// <summary>
        /// Stays null when CreateFile is false. Then every Is*Enabled property returns false, so
        /// all log calls do nothing, and SetProperty writes nothing because Write returns on a null
        /// log.
        /// </summary>
        private readonly log4net.ILog logger;
        /// <summary>
        /// The caller's settings object itself, not a copy of it, so the constructor's change to
        /// LogName is visible to the caller. Other instances also read it through Scope.
        /// </summary>
        private readonly LoggerSettings configuration;

        /// <summary>
        /// Order matters here: the path property is set before the logger is fetched and the XML
        /// config is loaded, so the config file can refer to that property when its appenders are
        /// created. Throws only for null settings; blank fields fall back to defaults in
        /// GetLogPath.
        /// </summary>
        public ConfiguredLogger(LoggerSettings configuration) {
            if (configuration == null) {
                throw new System.ArgumentNullException("configuration");
            }
            this.configuration = configuration;
	        
	        // For example, FileName "App" with a blank LogDirectory and FolderName gives the
	        // default directory combined with "Logs" and "App".
	        String logPath = GetLogPath(this.configuration.FileName, this.configuration.LogDirectory, this.configuration.FolderName);
	        // If FileName is blank too, LogName stays blank, so the property key becomes "Path"
	        // and the logger name becomes "Appender".
	        if (string.IsNullOrWhiteSpace(this.configuration.LogName)) {
	        	this.configuration.LogName = this.configuration.FileName;
	        }
	        if (this.configuration.CreateFile) {
		        // For example, LogName "App" stores the path under the key "AppPath".
		        log4net.GlobalContext.Properties[this.configuration.LogName + "Path"] = logPath;
		        // Scope returns this same settings object, so this is the LogName that was
		        // possibly just defaulted, giving "AppAppender" for "App". log4net hands back a
		        // logger for any name, and a name not defined in the config inherits the root
		        // settings.
		        logger = log4net.LogManager.GetLogger(Scope.LogName + "Appender");
		        // Uses the raw FileName and FolderName, not the defaults GetLogPath applied. For
		        // example, "App" and "Logs" load AppLogs.config, while a blank FolderName loads
		        // App.config.
		        ConfigureFromFile(this.configuration.FileName + this.configuration.FolderName);
	        }
        }
        
        /// <summary>
        /// Exposes the live settings, so ForwardEvent can build a message with another logger's own
        /// flags.
        /// </summary>
        public LoggerSettings Scope { get { return configuration; } }
        
        /// <summary>
        /// WriteToMirror writes through this property of another instance, so it may be null for a
        /// mirror built without CreateFile.
        /// </summary>
        public log4net.ILog Logger { get { return logger; } }
        
        /// <summary>
        /// The null check makes every level report disabled when no logger was created.
        /// </summary>
        public bool IsDebugEnabled { get { return logger != null && logger.IsDebugEnabled; } }
        
        public bool IsInfoEnabled { get { return logger != null && logger.IsInfoEnabled; } }
        
        public bool IsWarnEnabled { get { return logger != null && logger.IsWarnEnabled; } }

        public bool IsErrorEnabled { get { return logger != null && logger.IsErrorEnabled; } }
        
        public bool IsFatalEnabled { get { return logger != null && logger.IsFatalEnabled; } }
        
        /// <summary>
        /// The message null check runs before the level test, so a null message throws even when
        /// DEBUG is off. Only this overload and the format overloads validate differently: this one
        /// also rejects a null type, while the others let it through and WriteLog drops it
        /// silently.
        /// </summary>
        public void LogDebug(Type type, object message) {
            if (message == null) {
		        throw new ArgumentNullException("message");
	        }
            
	        if (type == null) {
		        throw new ArgumentNullException("type");
	        }
	        
	        //Debug logging is enabled in log4net config file
	        if (IsDebugEnabled) {
	        	string text = LogMessageHelper.FormatObject(message);
				WriteLog(type, text, "DEBUG");
			}
        }
        
        /// <summary>
        /// The type is not checked here; a null type passes the level test and WriteLog then
        /// discards the message without an error. The exception may be null and is handed to
        /// FormatWithException as it is.
        /// </summary>
        public void LogDebug(Type type, object message, Exception exception) {
        	if (message == null) {
		        throw new ArgumentNullException("message");
	        }
	        
        	//Debug logging is enabled in log4net config file
	        if (IsDebugEnabled) {
	        	string text = LogMessageHelper.FormatWithException(message, exception);
	        	WriteLog(type, text, "DEBUG");
        	}
        }
 
        /// <summary>
        /// An empty format string also raises ArgumentNullException, not only null. The args array
        /// is passed to FormatParams unchecked.
        /// </summary>
        public void FormatDebug(Type type, string format, params object[] args) {
            if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
            //Debug logging is enabled in log4net config file
	        if (IsDebugEnabled) {
	        	string text = LogMessageHelper.FormatParams(format, args);
				WriteLog(type, text, "DEBUG");
			}            
        }
        
        /// <summary>
        /// Same checks as the params overload; only the LogMessageHelper formatter called for the
        /// text differs.
        /// </summary>
        public void FormatDebug(Type type,  string format, object arg0) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
            //Debug logging is enabled in log4net config file
	        if (IsDebugEnabled) {
	        	string text = LogMessageHelper.FormatText(format, arg0);
				WriteLog(type, text, "DEBUG");
			}
        }
        
        public void FormatDebug(Type type, string format, object arg0, object arg1) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
            //Debug logging is enabled in log4net config file
	        if (IsDebugEnabled) {
	        	string text = LogMessageHelper.FormatTwoArgs(format, arg0, arg1);
				WriteLog(type, text, "DEBUG");
	        }
        }
        
        public void FormatDebug(Type type, string format, object arg0, object arg1, object arg2) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
            //Debug logging is enabled in log4net config file
	        if (IsDebugEnabled) {
	        	string text = LogMessageHelper.FormatThreeArgs(format, arg0, arg1, arg2);
				WriteLog(type, text, "DEBUG");
			}
        }
        
        /// <summary>
        /// INFO methods repeat the DEBUG pattern: validate, test IsInfoEnabled, format, then
        /// WriteLog with "INFO".
        /// </summary>
        public void LogInfo(Type type, object message) {
			if (message == null) {
		        throw new ArgumentNullException("message");
	        }
            
	        if (IsInfoEnabled) {
	        	string text = LogMessageHelper.FormatObject(message);
            	WriteLog(type, text, "INFO");
			}
        }
        
        /// <summary>
        /// As with the DEBUG variant, a null type is not rejected here but discarded silently in
        /// WriteLog.
        /// </summary>
        public void LogInfo(Type type, object message, Exception exception) {
        	if (message == null) {
		        throw new ArgumentNullException("message");
	        }
            
	        if (IsInfoEnabled) {
	        	string text = LogMessageHelper.FormatWithException(message, exception);
            	WriteLog(type, text, "INFO");
            }
        }

        public void FormatInfo(Type type, string format, params object[] args) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsInfoEnabled) {
	        	string text = LogMessageHelper.FormatParams(format, args);
				WriteLog(type, text, "INFO");
			}   
        }
        
        public void FormatInfo(Type type, string format, object arg0) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsInfoEnabled) {
	        	string text = LogMessageHelper.FormatText(format, arg0);
				WriteLog(type, text, "INFO");
			}
        }
        
        public void FormatInfo(Type type, string format, object arg0, object arg1) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsInfoEnabled) {
	        	string text = LogMessageHelper.FormatTwoArgs(format, arg0, arg1);
				WriteLog(type, text, "INFO");
			}
        }
        
        public void FormatInfo(Type type, string format, object arg0, object arg1, object arg2) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsInfoEnabled) {
	        	string text = LogMessageHelper.FormatThreeArgs(format, arg0, arg1, arg2);
				WriteLog(type, text, "INFO");
			}
        }
        
        /// <summary>
        /// WARN methods follow the same pattern, gated by IsWarnEnabled.
        /// </summary>
        public void LogWarn(Type type, object message) {
        	if (message == null) {
		        throw new ArgumentNullException("message");
	        }
            
	        if (IsWarnEnabled) {
	        	string text = LogMessageHelper.FormatObject(message);
				WriteLog(type, text, "WARN");
			}
        }
        
        public void LogWarn(Type type, object message, Exception exception) {
			if (message == null) {
		        throw new ArgumentNullException("message");
	        }
            
	        if (IsWarnEnabled) {
	        	string text = LogMessageHelper.FormatWithException(message, exception);
				WriteLog(type, text, "WARN");
			}
        }
        
        public void FormatWarn(Type type, string format, params object[] args) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsWarnEnabled) {
	        	string text = LogMessageHelper.FormatParams(format, args);
				WriteLog(type, text, "WARN");
			}   
        }
        
        public void FormatWarn(Type type, string format, object arg0) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsWarnEnabled) {
	        	string text = LogMessageHelper.FormatText(format, arg0);
				WriteLog(type, text, "WARN");
			}
        }
        
        public void FormatWarn(Type type, string format, object arg0, object arg1) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsWarnEnabled) {
	        	string text = LogMessageHelper.FormatTwoArgs(format, arg0, arg1);
				WriteLog(type, text, "WARN");
	        }
        }
        
        public void FormatWarn(Type type, string format, object arg0, object arg1, object arg2) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsWarnEnabled) {
	        	string text = LogMessageHelper.FormatThreeArgs(format, arg0, arg1, arg2);
				WriteLog(type, text, "WARN");
			}
        }
          
        /// <summary>
        /// Only WARN, ERROR and FATAL have a provider overload. The provider is passed to
        /// FormatWithProvider without a null check.
        /// </summary>
        public void FormatWarn(Type type, System.IFormatProvider provider, string format, params object[] args) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsWarnEnabled) {
	        	string text = LogMessageHelper.FormatWithProvider(provider, format, args);
				WriteLog(type, text, "WARN");
			}
        }
        
        /// <summary>
        /// ERROR methods follow the same pattern, gated by IsErrorEnabled.
        /// </summary>
        public void LogError(Type type, object message) {
			if (message == null) {
		        throw new ArgumentNullException("message");
	        }
            
	        if (IsErrorEnabled) {
	        	string text = LogMessageHelper.FormatObject(message);
				WriteLog(type, text, "ERROR");
			}
        }
        
        public void LogError(Type type, object message, Exception exception) {
        	if (message == null) {
		        throw new ArgumentNullException("message");
	        }
            
	        if (IsErrorEnabled) {
	        	string text = LogMessageHelper.FormatWithException(message, exception);
				WriteLog(type, text, "ERROR");
			}
        }
        
        public void FormatError(Type type, string format, params object[] args) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsErrorEnabled) {
	        	string text = LogMessageHelper.FormatParams(format, args);
				WriteLog(type, text, "ERROR");
			}
        }
        
        public void FormatError(Type type, string format, object arg0) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsErrorEnabled) {
	        	string text = LogMessageHelper.FormatText(format, arg0);
				WriteLog(type, text, "ERROR");
			}
        }
        
        public void FormatError(Type type, string format, object arg0, object arg1) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsErrorEnabled) {
	        	string text = LogMessageHelper.FormatTwoArgs(format, arg0, arg1);
				WriteLog(type, text, "ERROR");
	        }
        }
        
        public void FormatError(Type type, string format, object arg0, object arg1, object arg2) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsErrorEnabled) {
	        	string text = LogMessageHelper.FormatThreeArgs(format, arg0, arg1, arg2);
				WriteLog(type, text, "ERROR");
			}
        }
        
        public void FormatError(Type type, System.IFormatProvider provider, string format, params object[] args) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsErrorEnabled) {
	        	string text = LogMessageHelper.FormatWithProvider(provider, format, args);
				WriteLog(type, text, "ERROR");
			}
        }
        	
        /// <summary>
        /// FATAL methods follow the same pattern, gated by IsFatalEnabled.
        /// </summary>
        public void LogFatal(Type type, object message) {
			if (message == null) {
		        throw new ArgumentNullException("message");
	        }
            
	        if (IsFatalEnabled) {
	        	string text = LogMessageHelper.FormatObject(message);
				WriteLog(type, text, "FATAL");
			}
        }
        
        public void LogFatal(Type type, object message, Exception exception) {
        	if (message == null) {
		        throw new ArgumentNullException("message");
	        }
            
	        if (IsFatalEnabled) {
	        	string text = LogMessageHelper.FormatWithException(message, exception);
				WriteLog(type, text, "FATAL");
			}
        }
        
        public void FormatFatal(Type type, string format, params object[] args) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsFatalEnabled) {
	        	string text = LogMessageHelper.FormatParams(format, args);
				WriteLog(type, text, "FATAL");
			} 
        }
        
        public void FormatFatal(Type type, string format, object arg0) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsFatalEnabled) {
	        	string text = LogMessageHelper.FormatText(format, arg0);
				WriteLog(type, text, "FATAL");
			}
        }
        
        public void FormatFatal(Type type, string format, object arg0, object arg1) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsFatalEnabled) {
	        	string text = LogMessageHelper.FormatTwoArgs(format, arg0, arg1);
				WriteLog(type, text, "FATAL");
	        }
        }
        
        public void FormatFatal(Type type, string format, object arg0, object arg1, object arg2) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsFatalEnabled) {
	        	string text = LogMessageHelper.FormatThreeArgs(format, arg0, arg1, arg2);
				WriteLog(type, text, "FATAL");
			}
        }
        
        public void FormatFatal(Type type, System.IFormatProvider provider, string format, params object[] args) {
        	if (string.IsNullOrEmpty(format)) {
		        throw new ArgumentNullException("format");
	        }
            
	        if (IsFatalEnabled) {
	        	string text = LogMessageHelper.FormatWithProvider(provider, format, args);
				WriteLog(type, text, "FATAL");
			}
        }
        
        /// <summary>
        /// Writes the text straight to this logger at the given level. It skips the level-flag
        /// test, BuildMessage, the mirror and the forward event. Blank input returns quietly, and
        /// an unknown level writes nothing inside Write.
        /// </summary>
        public void SetProperty(string message, string level) {
			if (string.IsNullOrWhiteSpace(message) || string.IsNullOrWhiteSpace(level)) {
		        return;
	        }
	        
	        Write(Logger, message, level);
        }
        
        ////////////////////////////START LOGGING PRIVATE METHODS//////////////////////////////////
        private void WriteLog(Type type, string message, string level) {
        	//Return if passed values are null or empty
	        if (type == null || (string.IsNullOrWhiteSpace(message) || string.IsNullOrWhiteSpace(level))) {
		        // Null or blank input is dropped without an error; this is where a null type from
		        // the public overloads ends up.
		        return;
	        }
            
            string formatted;
            bool isRemote;
	        // Shapes the text using this logger's own settings; the isRemote result is not read
	        // afterwards.
	        formatted = BuildMessage(Scope, type, message, out isRemote);
	        // A blank result stops the whole chain, so the mirror and forward steps run only when
	        // the primary write was attempted.
	        if (!string.IsNullOrWhiteSpace(formatted)) {
	        	Write(logger, formatted, level);
	        	// The mirror and the forward step receive the raw message, not the built one, so
	        	// each applies its own formatting. One call can therefore raise up to two events:
	        	// one through this logger's forward key and one through the mirror's.
	        	WriteToMirror(Scope, type, message, level.ToUpper());
	        	ForwardEvent(Scope, type, message, level);
	        }
        }
        
        /// <summary>
        /// Picks one of four shapes. MaskLog plus FormatMessage gives the type name appended, then
        /// FormatRemote. FormatMessage alone gives only the type name appended. MaskLog alone gives
        /// FormatRemote on the raw text. With neither flag the message is returned unchanged. It
        /// returns null for null settings, a null type or a blank message.
        /// </summary>
        private string BuildMessage(LoggerSettings settings, Type type, string message, out bool isRemote) {
        	isRemote = false;
            // Null settings are possible when WriteToMirror passes the scope of a mirror that was
            // not found.
            if (null == settings || (type == null || string.IsNullOrWhiteSpace(message))) {
                return null;
            }
            
            string formatted = string.Empty;
            //Inject additional info in event string message
            if (settings.MaskLog) {
            	if (settings.FormatMessage) {
            		formatted = LogMessageHelper.AppendTypeName(settings, type, message);
            		return LogMessageHelper.FormatRemote(settings, formatted, out isRemote);
            	}
            }
            
            // Reached only when MaskLog is false, because the masked-and-formatted case returned
            // above.
            if (settings.FormatMessage) {
            	formatted = LogMessageHelper.AppendTypeName(settings, type, message);
            	return formatted;
            }
            
            // Reached only when FormatMessage is false, so FormatRemote here gets the text without
            // a type name.
            if (settings.MaskLog) {
            	return LogMessageHelper.FormatRemote(settings, message, out isRemote);
            }
            
            return message;
        }
        
        /// <summary>
        /// When LogInNewPC is set, looks up the logger named by NewPCLoggerKey and builds the text
        /// with that logger's settings, not the caller's. It then raises the event with that text,
        /// the key and the level. A missing logger or a blank built text raises nothing.
        /// </summary>
        private void ForwardEvent(LoggerSettings settings, Type type, string message, string level) {
        	//Return if passed values are null or empty
        	if (null == settings || (type == null ||  (string.IsNullOrWhiteSpace(message) || string.IsNullOrWhiteSpace(level)))) {
		        return;
	        }
        	
	        if (settings.LogInNewPC) {
            	ILogger provider = LogManager.Instance.GetLogger(settings.NewPCLoggerKey);
            	if (null != provider) {
            		string formatted;
            		bool isRemote;
            		formatted = BuildMessage(provider.Scope, type, message, out isRemote);
            		if (!string.IsNullOrWhiteSpace(formatted)) {
            			EventBus.Raise(formatted, settings.NewPCLoggerKey, level);
            		}
            	}
	        }
        }

        /// <summary>
        /// Runs only when UnMaskedLoggerKey is set. The type name is appended using this logger's
        /// settings and the text goes to the mirror's log4net logger without any FormatRemote step.
        /// The mirror's own log4net level configuration still decides what it records.
        /// </summary>
        private void WriteToMirror(LoggerSettings settings, Type type, string message, string level) {
        	//Return if passed values are null or empty
        	if (null == settings || (type == null ||  (string.IsNullOrWhiteSpace(message) || string.IsNullOrWhiteSpace(level)))) {
		        return;
	        }
	        
	        if (!string.IsNullOrWhiteSpace(settings.UnMaskedLoggerKey)) {
	        	string formatted = LogMessageHelper.AppendTypeName(settings, type, message);
	        	
	        	ILogger provider = LogManager.Instance.GetLogger(settings.UnMaskedLoggerKey);
				// A mirror that is not found, or that has no logger, makes Write return without
				// writing.
				Write(provider != null ? provider.Logger : null, formatted, level);
				// Uses the mirror's settings, so its LogInNewPC and NewPCLoggerKey decide whether
				// a second event is raised; null settings make ForwardEvent return at once.
				ForwardEvent(provider != null ? provider.Scope : null, type, message, level);
	        }
        }

        /// <summary>
        /// Each blank part gets a default independently. For example, FileName "App", FolderName
        /// "Logs" and a blank directory give a fixed folder under the common application data
        /// folder, then Logs, then App.
        /// </summary>
        private string GetLogPath(string fileName, string directory, string folder) {
        	if (string.IsNullOrWhiteSpace(directory)) {
        		// The fixed suffix is joined with a literal backslash, not with Path.Combine.
        		directory = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\SupportAssist\\Client\\CDM";
        	}
        	
        	if (string.IsNullOrWhiteSpace(folder)) {
        		folder = "Logs";
        	}
        	
        	if (string.IsNullOrWhiteSpace(fileName)) {
        		fileName = "Cdm";
        	}
        	
        	return Path.Combine(directory, folder, fileName);
        }
        
        /// <summary>
        /// Resolves the file as &lt;assembly folder&gt;\Logger\Config\&lt;configName&gt;.config and
        /// hands it to log4net's XmlConfigurator for the default repository.
        /// </summary>
        private void ConfigureFromFile(string configName) {
        	string directory = Assembly.GetExecutingAssembly().Location;
			// This drops the assembly file name and keeps its folder.
			directory = Path.GetDirectoryName(directory);
        	configName = Path.Combine(directory, "Logger", "Config", configName + ".config");
        	XmlConfigurator.Configure(new FileInfo(configName));
        }
        
        /// <summary>
        /// The level is matched without regard to case through ToUpper, so "warn" and "WARN" both
        /// log at warning. Any other level string is dropped without an error.
        /// </summary>
        private void Write(log4net.ILog log, string message, string level) {
        	//Return if passed values are null or empty
        	if (null == log || (string.IsNullOrWhiteSpace(message) || string.IsNullOrWhiteSpace(level))) {
		        return;
	        }

	        string upperLevel = level.ToUpper();
			switch(upperLevel){
				case "DEBUG":{
					log.Debug(message);
					break;
				}
				case "INFO":{
					log.Info(message);
					break;
				}
				case "WARN":{
					log.Warn(message);
					break;
				}
				case "ERROR":{
					log.Error(message);
					break;
				}
				case "FATAL":{
					log.Fatal(message);
					break;
				}
				default:
					break;
		    }
        }
        ////////////////////////////END LOGGING PRIVATE METHODS//////////////////////////////////
    }
}
