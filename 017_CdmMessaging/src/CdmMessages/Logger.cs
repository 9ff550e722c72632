/*
 * Defines two mutable value holders, one for a numbered, leveled log entry with its date-time text
 * and one for a current-versus-maximum progress count, each rendering its fields as labelled text
 * through ToString.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace CdmMessages
{
    [ExcludeFromCodeCoverage]
    public sealed class LogRecord
    {
        /// <summary>
        /// A new record has line number 0 and null strings until the setters run.
        /// </summary>
        private int _lineNumber;
        private string _dateTime;
        private string _level;
        private string _logEntry;

        public int LineNumber
        {
            get { return _lineNumber; }
            set { _lineNumber = value; }
        }

        public string DateTime
        {
            get { return _dateTime; }
            set { _dateTime = value; }
        }

        public string Level
        {
            get { return _level; }
            set { _level = value; }
        }

        public string LogEntry
        {
            get { return _logEntry; }
            set { _logEntry = value; }
        }

        /// <summary>
        /// Null strings concatenate as empty text, so an unset level yields "Level: , "; the result
        /// always ends with a space.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append(string.Format("LineNumber: {0}, ", LineNumber));
            sb.Append("DateTime: " + DateTime + ", ");
            sb.Append("Level: " + Level + ", ");
            sb.Append("LogEntry: " + LogEntry + " ");

            return sb.ToString();
        }
    }

    [ExcludeFromCodeCoverage]
    public sealed class ProgressInfo
    {
        /// <summary>
        /// Defaults to 100, so a new instance reads as out of 100; no setter keeps CurrValue within
        /// 0 and MaxValue.
        /// </summary>
        private int _maxValue = 100;
        private int _currValue;

        public int MaxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; }
        }

        public int CurrValue
        {
            get { return _currValue; }
            set { _currValue = value; }
        }

        /// <summary>
        /// For example, MaxValue 100 and CurrValue 40 give "MaxValue: 100, CurrValue: 40 ".
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append(string.Format("MaxValue: {0}, ", MaxValue));
            sb.Append(string.Format("CurrValue: {0} ", CurrValue));

            return sb.ToString();
        }
    }
}
