/*
 * Pairs a MigrationCallback with a string identifier and compares instances by that identifier
 * alone. Two registrations with the same RegistrationId but different callbacks are equal under
 * Equals, ==, != and GetHashCode.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public struct CallbackRegistration : System.IEquatable<CallbackRegistration>
    {
        private MigrationCallback packetReceivedCallback;

        private string callbackId;

        public MigrationCallback Callback
        {
            get
            {
                return this.packetReceivedCallback;
            }
            set
            {
                this.packetReceivedCallback = value;
            }
        }

        public string RegistrationId
        {
            get
            {
                return this.callbackId;
            }
            set
            {
                this.callbackId = value;
            }
        }

        /// <summary>
        /// Any object that is not a CallbackRegistration, null included, gives false. string.Equals
        /// compares ordinally and treats two null ids as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is CallbackRegistration))
            {
                return false;
            }
            var id = this.RegistrationId;
            var other = (CallbackRegistration)obj;
            return string.Equals(id, other.RegistrationId);
        }
        public override int GetHashCode()
        {
            // Uses only RegistrationId, which keeps hashing consistent with Equals. It needs a
            // non-null id, while Equals accepts null ids.
            return this.RegistrationId.GetHashCode();
        }
        public static bool operator ==(CallbackRegistration left, CallbackRegistration right)
        {
            return left.Equals(right);
        }
        public static bool operator !=(CallbackRegistration left, CallbackRegistration right)
        {
            return !(left == right);
        }
        public bool Equals(CallbackRegistration other)
        {
            return string.Equals(this.RegistrationId, other.RegistrationId);
        }
    }
}
