using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Torritix.Obviria.FrameworkCore.Xml;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UpdateTelemetry;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Provides a way to view multiple log entries in the activity log file as if it were a single entity in XML format
    /// </summary>
    public class ActivityLogStream : Stream
    {
        #region Private Member Variables

        private readonly string _ActivityLogPathName;
        private readonly Predicate<XElement> _LogEntryFilter;
        private Language _Language;
        private LogFormat _LogFormat;
        private PackageType _PackageType;
        private FileFormat _FileFormat;
        private GetBytesHandler _GetBytesHandler;
        private int _BytesPerCharacter;
        private ProcessingState _ProcessingState;
        private readonly StringBuilder _XmlStringBuilder;
        private int _PendingByte = -1; // Second byte of a UTF-16 character split by an odd read count
        private readonly FileStream _XmlStream; // Used to initialize the XML tolerant reader
        private readonly FileStream _PlainStream; // Used to read the raw file data when the reader has failed
        private readonly XmlReader _XmlReader;

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Update));

        #endregion Private Member Variables

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="activityLogPathName">Path name of the activity log file to be read</param>
        /// <param name="logEntryFilter">Filter used to exclude log entries; null if no filtering is necessary</param>
        /// <param name="language">Requested language for telemetry</param>
        /// <param name="logFormat">Log format to be returned</param>
        /// <param name="packageType">Package type to be returned</param>
        public ActivityLogStream(string activityLogPathName, Predicate<XElement> logEntryFilter,
            Language language, LogFormat logFormat = LogFormat.Torritix, PackageType packageType = PackageType.Custom)
        {
            // Validate the inputs
            ValidateActivityLogStreamInputs(activityLogPathName, logEntryFilter, language, logFormat, packageType);

            // Make sure the activity log file exists
            if (!File.Exists(activityLogPathName))
            {
                _Logger.Error(String.Format("Activity log file not found: {0}", activityLogPathName));
                throw new FileNotFoundException("Activity log file not found", activityLogPathName);
            }

            // Setup the state information
            _ActivityLogPathName = activityLogPathName;
            _LogEntryFilter = logEntryFilter;
            _Language = language;
            _LogFormat = logFormat;
            _PackageType = packageType;
            // The output is always encoded as UTF-16 here, so CheckFileFormat later requires the
            // declaration to say UTF-16 and two bytes are counted per character.
            InitializeEncodingInfo(FileFormat.UTF16);
            // Reading starts from the declaration state, so the first Read call checks for an
            // empty file and emits the declaration before anything else.
            _ProcessingState = ProcessingState.XmlDeclarationLine;
            _XmlStringBuilder = new StringBuilder();

            // Open the activity log files
            _XmlStream = File.Open(activityLogPathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            _PlainStream = File.Open(activityLogPathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            // Create the XML tolerant reader
            var xsdFilePathName = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "Assets", "LogEntries.xsd");
            // The reader is given both handles on the same file: one to parse XML from and one to
            // read raw data from when parsing fails. Both are opened with FileShare.ReadWrite so
            // the log can still be written while it is streamed.
            _XmlReader = new TolerantXmlTextReader(_XmlStream, _PlainStream, xsdFilePathName);
        }

        /// <summary>
        /// Dispose any resource hold by this object
        /// </summary>
        /// <param name="disposing">Indicates if called from Dispose (true) or from finalizer (false)</param>
        protected override void Dispose(bool disposing)
        {
            // Dispose managed resources
            if (disposing)
            {
                // The reader is disposed before the two file streams it was built on.
                _XmlReader?.Dispose();
                _PlainStream?.Dispose();
                _XmlStream?.Dispose();
            }

            // Call base class dispose
            base.Dispose(disposing);
        }

        #endregion Constructors

        #region Overrides of Stream

        /// <summary>
        /// Indicates if stream is readable (always true for ActivityLogStream)
        /// </summary>
        public override bool CanRead { get { return true; } }

        /// <summary>
        /// Indicates if stream seek operations are supported (always false for ActivityLogStream)
        /// </summary>
        public override bool CanSeek { get { return false; } }

        /// <summary>
        /// Indicates if stream is writable (always false for ActivityLogStream)
        /// </summary>
        public override bool CanWrite { get { return false; } }

        /// <summary>
        /// Gets the byte length of the stream (Not implemented)
        /// </summary>
        public override long Length
        {
            // The total length cannot be known without filtering every entry first, so only
            // forward reads are supported.
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Gets and sets the byte position in the stream (Not implemented)
        /// </summary>
        public override long Position
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Flushes data from memory to the underlying stream (Not implemented)
        /// </summary>
        public override void Flush()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads a sequence of bytes from the stream (see public documentation for details)
        /// </summary>
        /// <param name="buffer">Reference to the byte buffer where the data is read into</param>
        /// <param name="offset">The byte offset in buffer at which to begin reading data</param>
        /// <param name="count">Maximum number of bytes to be read from the stream</param>
        /// <returns>The actual number of bytes read</returns>
        public override Int32 Read(byte[] buffer, Int32 offset, Int32 count)
        {
            return ReadActivityLogStream(buffer, offset, count);
        }

        /// <summary>
        /// Sets the position within the stream (Not implemented)
        /// </summary>
        /// <param name="offset">A byte offset relative to the origin parameter</param>
        /// <param name="origin">A value of type SeekOrigin indicating the reference point used to obtain the new position</param>
        /// <returns>The new position within the stream</returns>
        public override long Seek(Int64 offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sets the length of the stream (Not implemented)
        /// </summary>
        /// <param name="value">The desired length of the stream in bytes</param>
        public override void SetLength(Int64 value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes a sequence of bytes to the stream (Not implemented)
        /// </summary>
        /// <param name="buffer">A byte array</param>
        /// <param name="offset">The byte offset in buffer at which to begin copying bytes to the current stream</param>
        /// <param name="count">The number of bytes to be written to the current stream</param>
        public override void Write(byte[] buffer, Int32 offset, Int32 count)
        {
            throw new NotImplementedException();
        }
        #endregion Overrides of Stream

        #region Private support methods

        /// <summary>
        /// Validate the inputs
        /// </summary>
        /// <param name="activityLogPathName">Path name of the activity log file to be read</param>
        /// <param name="logEntryFilter">Filter used to exclude log entries; null if no filtering is necessary</param>
        /// <param name="language">Requested language for telemetry</param>
        /// <param name="logFormat">Log format to be returned</param>
        /// <param name="packageType">Package type to be returned</param>
        private void ValidateActivityLogStreamInputs(string activityLogPathName, Predicate<XElement> logEntryFilter,
            Language language, LogFormat logFormat, PackageType packageType)
        {
            // Only English, the Torritix log format and the Custom package type are accepted for
            // now; any other value throws NotSupportedException before any file is opened.
            if (String.IsNullOrWhiteSpace(activityLogPathName))
            {
                throw new ArgumentException("activityLogPathName");
            }
            if (language != Language.English)
            {
                throw new NotSupportedException(String.Format("Language name ({0}) is not supported", language.Name));
            }
            if (logFormat != LogFormat.Torritix)
            {
                throw new NotSupportedException(String.Format("Log format ({0}) is not supported", logFormat));
            }
            if (packageType != PackageType.Custom)
            {
                throw new NotSupportedException(String.Format("Package type ({0}) is not supported", packageType));
            }
        }

        /// <summary>
        /// Initialize the encoding information
        /// </summary>
        /// <param name="fileFormat">Enumeration which identifies activity log file format</param>
        private void InitializeEncodingInfo(FileFormat fileFormat)
        {
            _FileFormat = fileFormat;
            if (fileFormat == FileFormat.UTF16)
            {
                _GetBytesHandler = GetBytesHandlerUTF16;
                // Every character is counted as two bytes, which holds for UTF-16 code units. This
                // byte arithmetic in CopyToOutputBuffer depends on it.
                _BytesPerCharacter = 2;
            }
            else
            {
                _GetBytesHandler = GetBytesHandlerUTF8;
                // Counting one byte per character holds only while the pending text is ASCII; a
                // multi-byte UTF-8 character would make the byte count computed in
                // CopyToOutputBuffer differ from what GetBytes writes.
                _BytesPerCharacter = 1;
            }
        }

        /// <summary>
        /// Obtain the UTF8 representation of the string
        /// </summary>
        /// <param name="s">The string to be converted</param>
        /// <param name="charIndex">The index of the first character to be converted</param>
        /// <param name="charCount">The number of characters to convert</param>
        /// <param name="bytes">The byte array where the bytes are to be written to</param>
        /// <param name="byteIndex">The starting index of the bytes array where the bytes are to be written from</param>
        /// <returns>The actual number of bytes stored into the bytes output array</returns>
        private Int32 GetBytesHandlerUTF8(String s, Int32 charIndex, Int32 charCount, Byte[] bytes, Int32 byteIndex)
        {
            return Encoding.UTF8.GetBytes(s, charIndex, charCount, bytes, byteIndex);
        }

        /// <summary>
        /// Obtain the UTF16 representation of the string
        /// </summary>
        /// <param name="s">The string to be converted</param>
        /// <param name="charIndex">The index of the first character to be converted</param>
        /// <param name="charCount">The number of characters to convert</param>
        /// <param name="bytes">The byte array where the bytes are to be written to</param>
        /// <param name="byteIndex">The starting index of the bytes array where the bytes are to be written from</param>
        /// <returns>The actual number of bytes stored into the bytes output array</returns>
        private Int32 GetBytesHandlerUTF16(String s, Int32 charIndex, Int32 charCount, Byte[] bytes, Int32 byteIndex)
        {
            return Encoding.Unicode.GetBytes(s, charIndex, charCount, bytes, byteIndex);
        }

        /// <summary>
        /// Read a sequence of bytes from the stream
        /// </summary>
        /// <param name="buffer">The byte buffer where the data is read into</param>
        /// <param name="offset">The byte offset in buffer at which to begin writing data from the stream</param>
        /// <param name="count">The maximum number of bytes to be read from the stream</param>
        /// <returns>The actual number of bytes read. The number of bytes may be fewer than the requested number
        /// if the end of the stream is reached (count = 0)</returns>
        private Int32 ReadActivityLogStream(Byte[] buffer, Int32 offset, Int32 count)
        {
            _Logger.Debug(String.Format("Activity log stream read request: offset = {0}, count = {1}", offset, count));

            // Validate inputs
            ValidateReadActivityLogStreamInputs(buffer, offset, count);

            try
            {
                // If first time, confirm the file is not zero length, go to the first non-whitespace node, and obtain the XML declaration line
                if (_ProcessingState == ProcessingState.XmlDeclarationLine)
                {
                    // If the file is empty, exit now
                    if (new FileInfo(_ActivityLogPathName).Length == 0)
                    {
                        _Logger.Info(String.Format("Activity log file ('{0}') is empty", _ActivityLogPathName));
                        _Logger.Debug(String.Format("Activity log stream read request: Returning count = 0"));
                        return 0;
                    }

                    // Go to the first non-whitespace node
                    if (!ReadToNextNonWhitespaceNode())
                    {
                        throw new FileFormatException(String.Format("Activity log file ('{0}') contains invalid XML", _ActivityLogPathName));
                    }

                    // Add the XML declaration line to the output buffer
                    _XmlStringBuilder.Append(GetXmlDeclarationLine());

                    // Next state
                    _ProcessingState = ProcessingState.LogEntriesElementStartNode;
                }

                // Read the number of bytes requested, or log entries (when filtering applies) until the end of the file is reached
                var count1 = 0;
                var index = offset;
                if (_PendingByte >= 0 && count > 0)
                {
                    buffer[index++] = (byte)_PendingByte;
                    count1 = 1;
                    _PendingByte = -1;
                }
                // Each pass first drains pending text into the caller's buffer, then produces more
                // text for the current state. The loop ends only when the buffer is full or the
                // end state has been drained.
                while (true)
                {
                    // Copy what's readily available in the buffer
                    if (_XmlStringBuilder.Length > 0)
                    {
                        // Return data now when it reaches the maximum count or the end of file is reached
                        if (CopyToOutputBuffer(buffer, count, ref count1, ref index) ||
                            _ProcessingState == ProcessingState.EndOfFile)
                        {
                            _Logger.Debug(String.Format("Activity log stream read request: Returning count = {0}", count1));
                            return count1; // Process is complete
                        }
                    }

                    // Process according to state
                    switch (_ProcessingState)
                    {
                        case ProcessingState.EndOfFile:
                            // Return with zero count, or one when a pending byte was just copied
                            _Logger.Debug(String.Format("Activity log stream read request: Returning count = {0}", count1));
                            // Zero is the end-of-stream signal for callers of Stream.Read.
                            return count1;

                        case ProcessingState.LogEntriesElementStartNode:
                            _XmlStringBuilder.Append(GetLogEntriesElementStartNode());
                            _ProcessingState = ProcessingState.LogEntryElements;
                            break;

                        case ProcessingState.LogEntryElements:
                            // GetLogEntryElement returns null once the closing LogEntries node is
                            // reached; appending null adds nothing, and the state has already
                            // moved to the stop node.
                            _XmlStringBuilder.Append(GetLogEntryElement());
                            break;

                        case ProcessingState.LogEntriesElementStopNode:
                            _XmlStringBuilder.Append(GetLogEntriesElementStopNode());
                            _ProcessingState = ProcessingState.EndOfFile;
                            break;
                    }
                }
            }
            catch (Exception excp)
            {
                _Logger.Error("Error while reading the activity log file", excp);
                // The exception is logged here and rethrown unchanged, so callers see the original
                // type, for example FileFormatException.
                throw;
            }
        }

        /// <summary>
        /// Validate the inputs to ReadActivityLogStream
        /// </summary>
        /// <param name="buffer">Reference to the byte buffer where the data is read into</param>
        /// <param name="offset">The byte offset in buffer at which to begin reading data</param>
        /// <param name="count">Maximum number of bytes to be read from the stream</param>
        private void ValidateReadActivityLogStreamInputs(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                _Logger.Error(String.Format("Null argument: {0}", "buffer"));
                throw new ArgumentNullException("buffer");
            }
            if (offset < 0)
            {
                _Logger.Error(String.Format("Argument out of range: {0}", "offset"));
                throw new ArgumentOutOfRangeException("offset");
            }
            if (count < 0)
            {
                _Logger.Error(String.Format("Argument out of range: {0}", "count"));
                throw new ArgumentOutOfRangeException("count");
            }
            // The buffer can be reused by the caller at any offset, so offset plus count must fit
            // inside it. For example, offset 10 and count 20 need a buffer of at least 30 bytes.
            if (offset + count > buffer.Length)
            {
                _Logger.Error(String.Format("Sum of {0} and {1} arguments is greater than the buffer length", "offset", "count"));
                throw new ArgumentOutOfRangeException(
                    String.Format("Sum of {0} and {1} arguments is greater than the buffer length", "offset", "count"));
            }
        }

        /// <summary>
        /// Copy data from output buffer while converting to bytes
        /// </summary>
        /// <param name="buffer">The byte buffer where the data is read into</param>
        /// <param name="count">The maximum number of bytes to be read from the stream</param>
        /// <param name="bufferCount">[Input/Output] Where the count of bytes copied so far is passed in and returned</param>
        /// <param name="bufferIndex">[Input/Output] Where the index (offset) of the next copy is passed in and returned</param>
        /// <returns>true if the end of file is reached; false otherwise</returns>
        private bool CopyToOutputBuffer(Byte[] buffer, Int32 count, ref Int32 bufferCount, ref Int32 bufferIndex)
        {
            // Copy string data to output buffer
            var countToBeRead = count - bufferCount;
            // This is the byte size of the pending text. For example, 50 pending characters in
            // UTF-16 take 100 bytes.
            var sizeOfStringBuilder = _XmlStringBuilder.Length * _BytesPerCharacter;
            // With a strict greater-than, an exact fit takes the branch below and returns true, so
            // the read ends as soon as the buffer is exactly full.
            if (countToBeRead > sizeOfStringBuilder)
            {
                // Copy all in the string builder to the output buffer without reaching the count
                _GetBytesHandler(_XmlStringBuilder.ToString(), 0, _XmlStringBuilder.Length, buffer, bufferIndex);
                bufferCount = bufferCount + sizeOfStringBuilder;
                bufferIndex = bufferIndex + sizeOfStringBuilder;
                _XmlStringBuilder.Clear();
                return false;
            }

            // Fill up the output buffer up to the count requested
            var charactersToConvert = countToBeRead / _BytesPerCharacter;
            _GetBytesHandler(_XmlStringBuilder.ToString(), 0, charactersToConvert, buffer, bufferIndex);
            bufferCount = bufferCount + charactersToConvert * _BytesPerCharacter;
            if (countToBeRead % _BytesPerCharacter != 0)
            {
                // An odd count splits the next UTF-16 character: its first byte is copied now and
                // its second at the start of the next read.
                var split = new byte[_BytesPerCharacter];
                _GetBytesHandler(_XmlStringBuilder.ToString(), charactersToConvert, 1, split, 0);
                buffer[bufferIndex + charactersToConvert * _BytesPerCharacter] = split[0];
                _PendingByte = split[1];
                bufferCount = bufferCount + 1;
                charactersToConvert = charactersToConvert + 1;
            }
            // When the pending text fits exactly, everything has been converted, so the builder is
            // emptied instead of trimmed.
            if (countToBeRead == sizeOfStringBuilder) // Edge case because UTF-16 results in an even number of bytes
            {
                // Remaining string data is flushed
                _XmlStringBuilder.Clear();
            }
            else
            {
                // Remove character that were already converted from the string builder
                _XmlStringBuilder.Remove(0, charactersToConvert);
            }
            return true;
        }

        /// <summary>
        /// Go to the next non-whitespace node
        /// </summary>
        /// <returns>true if successful, false if not (EOF reached)</returns>
        private bool ReadToNextNonWhitespaceNode()
        {
            if (!_XmlReader.Read())
            {
                return false;
            }
            // Only one whitespace node is skipped. This relies on the reader never returning two
            // whitespace nodes in a row.
            if (_XmlReader.NodeType == XmlNodeType.Whitespace)
            {
                if (!_XmlReader.Read())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Prepare the XML declaration line to be returned
        /// </summary>
        /// <returns>Generated string XML declaration line</returns>
        private string GetXmlDeclarationLine()
        {
            // The file must start with an XML declaration line
            if (_XmlReader.NodeType != XmlNodeType.XmlDeclaration)
            {
                // A declaration is required so its encoding can be checked against the UTF-16
                // output encoding before any bytes are emitted.
                throw new FileFormatException("XML declaration line not found at the start of the activity log file");
            }

            // Get the encoding information from the encoding attribute
            var encoding = _XmlReader.GetAttribute("encoding");

            // Check if the file format is UTF-16
            CheckFileFormat(encoding);

            // Replace the XML Declaration from the stream
            return String.Format("<?{0} {1}?>", _XmlReader.Name, _XmlReader.Value);
        }

        /// <summary>
        /// Check the activity log file to make sure that it is in the right format before sending it back in telemetry
        /// </summary>
        /// <param name="encoding">Encoding information from the XML declaration line</param>
        private void CheckFileFormat(string encoding)
        {
            // If the encoding attribute is not specified in the XML declaration line
            if (String.IsNullOrEmpty(encoding))
            {
                throw new FileFormatException("'encoding' attribute is not specified in the XML declaration line" +
                    " of the activity log file");
            }

            if (_FileFormat == FileFormat.UTF16)
            {
                // If the encoding attribute is not UTF-16 in the XML declaration line
                if (!String.Equals(encoding, "UTF-16", StringComparison.OrdinalIgnoreCase))
                {
                    throw new FileFormatException(String.Format("'encoding' attribute value ('{0}') in the XML declaration line ", encoding)
                        + "of the activity log file is invalid. Expecting UTF-16");
                }
            }
            else
            {
                // If the encoding attribute is not UTF-8 in the XML declaration line
                if (!String.Equals(encoding, "UTF-8", StringComparison.OrdinalIgnoreCase))
                {
                    throw new FileFormatException(String.Format("'encoding' attribute value ('{0}') in the XML declaration line ", encoding)
                        + "of the activity log file is invalid. Expecting UTF-8");
                }
            }
        }

        /// <summary>
        /// Prepare the LogEntries start node to be returned
        /// </summary>
        /// <returns>Contains generated string start node</returns>
        private string GetLogEntriesElementStartNode()
        {
            // The return value is not checked here. At end of file the node-type test below still
            // fails and throws.
            ReadToNextNonWhitespaceNode();
            if (_XmlReader.NodeType != XmlNodeType.Element || _XmlReader.Name != "LogEntries")
            {
                throw new FileFormatException("'LogEntries' start node not found where expected in the activity log file");
            }
            var startNode = new StringBuilder(String.Format("<{0}", _XmlReader.Name));
            for (var i = 0; i < _XmlReader.AttributeCount; i++)
            {
                _XmlReader.MoveToAttribute(i);
                // Attribute values are copied as the reader returns them, without escaping.
                startNode.Append(String.Format(" {0}=\"{1}\"", _XmlReader.Name, _XmlReader.Value));
            }
            // The reader is moved back to the element so the next Read continues after the
            // LogEntries start tag rather than from an attribute.
            _XmlReader.MoveToElement();
            startNode.Append(">");
            return startNode.ToString();
        }

        /// <summary>
        /// Prepare the LogEntry node to be returned
        /// </summary>
        /// <returns>Generated string LogEntry node</returns>
        private string GetLogEntryElement()
        {
            var logEntry = new StringBuilder();

            // Loop until one is found that is to be returned
            while (true)
            {
                // Go to the next non-whitespace node
                if (!ReadToNextNonWhitespaceNode())
                {
                    throw new FileFormatException("Unexpected end of file encountered in the activity log while processing" +
                        " 'LogEntry' element");
                }

                // If the LogEntries end node is reached
                if (_XmlReader.NodeType == XmlNodeType.EndElement)
                {
                    _ProcessingState = ProcessingState.LogEntriesElementStopNode;
                    return null;
                }

                // LogEntry start node expected
                if (_XmlReader.NodeType != XmlNodeType.Element || _XmlReader.Name != "LogEntry")
                {
                    throw new FileFormatException("'LogEntry' start node not found where expected in the activity log file");
                }

                // LogEntry node found, return it (to be consistent with the logging schema, no attributes to be returned)
                logEntry.Append(String.Format("<{0}>", _XmlReader.Name));

                // Read the entire LogEntry so it can be returned
                var log_entry_stop = false;
                while (!log_entry_stop)
                {
                    // Read next node so it can be processed
                    if (!_XmlReader.Read())
                    {
                        throw new FileFormatException("'LogEntry' stop node not found where expected in the activity log file");
                    }

                    // Process elements of the LogEntry node
                    switch (_XmlReader.NodeType)
                    {
                        case XmlNodeType.Element:

                            // Element found (to be consistent with the logging schema, no attributes to be returned)
                            if (_XmlReader.IsEmptyElement)
                            {
                                logEntry.Append(String.Format("<{0} />", _XmlReader.Name));
                            }
                            else
                            {
                                logEntry.Append(String.Format("<{0}>", _XmlReader.Name));
                            }
                            break;

                        case XmlNodeType.EndElement:

                            // End element found. End element in logging schema is at the Attribute level instead of node level
                            logEntry.Append(String.Format("</{0}>", _XmlReader.Name));

                            // Check for the end of the LogEntry node
                            if (_XmlReader.Name == "LogEntry")
                            {
                                // End of the LogEntry node
                                log_entry_stop = true;
                            }
                            break;

                        // Node types other than Element, EndElement and Text are not copied,
                        // including comments and CDATA.
                        case XmlNodeType.Text:

                            // Escape the text value so the output stays well-formed XML
                            var text = SecurityElement.Escape(_XmlReader.Value);
                            logEntry.Append(text);
                            break;
                    }
                }

                // No filtering required, return what was found
                if (_LogEntryFilter == null)
                {
                    break;
                }

                // Convert the string into an XML element so filtering via a predicate can be performed
                var element = XElement.Parse(logEntry.ToString());

                // Return the current log entry if it were not filtered
                if (_LogEntryFilter(element))
                {
                    break;
                }

                // Start over with a new LogEntry element
                logEntry.Clear();
            }

            return logEntry.ToString();
        }

        /// <summary>
        /// Prepare the LogEntries end node to be returned
        /// </summary>
        /// <returns>Contains generated string end node</returns>
        private string GetLogEntriesElementStopNode()
        {
            // LogEntries end node expected
            if (_XmlReader.NodeType != XmlNodeType.EndElement || _XmlReader.Name != "LogEntries")
            {
                throw new FileFormatException("'LogEntries' end node not found where expected in the activity log file");
            }
            return String.Format("</{0}>", _XmlReader.Name);
        }

        #endregion Private support methods

        #region Private types

        /// <summary>
        /// Enumeration for the processing state
        /// </summary>
        private enum ProcessingState
        {
            XmlDeclarationLine,
            LogEntriesElementStartNode,
            LogEntryElements,
            LogEntriesElementStopNode,
            EndOfFile
        }

        /// <summary>
        /// Delegate for obtaining bytes from a given string
        /// </summary>
        /// <param name="s">The string containing a set of characters to encode</param>
        /// <param name="charIndex">The index of the first character to encode</param>
        /// <param name="charCount">The number of characters to encode</param>
        /// <param name="bytes">The byte array used to store the output</param>
        /// <param name="byteIndex">The starting index of the bytes array where the bytes are written</param>
        /// <returns>The actual number of bytes written at the output array</returns>
        private delegate int GetBytesHandler(string s, int charIndex, int charCount, byte[] bytes,
            int byteIndex);

        /// <summary>
        /// Activity log file format
        /// </summary>
        private enum FileFormat
        {
            UTF8,
            UTF16
        }

        #endregion Private types
    }
}
