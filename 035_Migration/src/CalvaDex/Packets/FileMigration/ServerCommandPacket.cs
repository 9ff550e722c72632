/*
 * Bundles one server command, chosen from CommandKind at construction, with the settings that may
 * go with it: address, port, drive letter, filter rules, password and a cache time. Success and
 * ErrorMessage carry an outcome. Every member is a plain property over a backing field with no
 * checks, so the command is the only value set up front and the rest keep their type defaults
 * until assigned. The class has no ToString override of its own.
 */
namespace CalvaDex.Packets.FileMigration
{
    using System.Diagnostics.CodeAnalysis;

    using Migration;

    [ExcludeFromCodeCoverage]
    public class ServerCommandPacket : PacketBase
    {
        /// <summary>
        /// The members are numbered explicitly from 0 to 3, so each one keeps its numeric value if
        /// the enum is reordered or cast to int.
        /// </summary>
        public enum CommandKind
        {
            Value0 = 0,
            Value1 = 1,
            Value2 = 2,
            Value3 = 3
        }
        private string _ipAddress;
        /// <summary>
        /// As a char, an unset drive letter is '\0' rather than null, so "not set" cannot be
        /// detected with a null check.
        /// </summary>
        private char _driveLetter;
        private string _filterRules;
        /// <summary>
        /// Defaults to 0 when unset. Any int is accepted here, including 0 and negative values.
        /// </summary>
        private int _port;
        private string _password;
        /// <summary>
        /// Stays false until it is set, so an unassigned result reads as a failure.
        /// </summary>
        private bool _success;
        private string _errorMessage;
        private CommandKind _serverCommand;
        
        private string _dirCacheTime;

        /// <summary>
        /// There is no parameterless constructor, so every instance names its command. The value
        /// goes through the ServerCommand setter, which can also change it later.
        /// </summary>
        public ServerCommandPacket(CommandKind commandType)
        {
            this.ServerCommand = commandType;
        }
        public string IpAddress
        {
            get
            {
                return this._ipAddress;
            }

            set
            {
                this._ipAddress = value;
            }
        }
        public char DriveLetter
        {
            get
            {
                return this._driveLetter;
            }

            set
            {
                this._driveLetter = value;
            }
        }
        public string FilterRules
        {
            get
            {
                return this._filterRules;
            }

            set
            {
                this._filterRules = value;
            }
        }
        public int Port
        {
            get
            {
                return this._port;
            }

            set
            {
                this._port = value;
            }
        }
        public string Password
        {
            get
            {
                return this._password;
            }

            set
            {
                this._password = value;
            }
        }
        public bool Success
        {
            get
            {
                return this._success;
            }

            set
            {
                this._success = value;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return this._errorMessage;
            }

            set
            {
                this._errorMessage = value;
            }
        }
        public CommandKind ServerCommand
        {
            get
            {
                return this._serverCommand;
            }

            set
            {
                this._serverCommand = value;
            }
        }

        /// <summary>
        /// Kept as a string rather than a time type, so its format is whatever the setter was
        /// given.
        /// </summary>
        public string DirCacheTime
        {
            get
            {
                return this._dirCacheTime;
            }

            set
            {
                this._dirCacheTime = value;
            }
        }
    }
}
