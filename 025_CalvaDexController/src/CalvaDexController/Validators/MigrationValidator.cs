using CdmController;
using MimeLio.Migration.In;
using App.Registries;

namespace CalvaDexController.Validators
{
    /// <summary>
    /// Validator class that validates migration message
    /// </summary>
    public class MigrationValidator : AbstractValidator
    {
        /// <summary>
        /// Validates the stop message
        /// </summary>
        /// <param name="message">Message that contains the stop request</param>
        /// <returns>true or false</returns>
        public ValidationResult ValidateStop(MigrationMessage message)
        {
            // The cast throws when the message is not a Stop; any Stop is accepted as valid.
            Stop stop = (Stop)message;
            return new ValidationResult { Status = true, ErrorDetails = PayloadHolder.Payload };
        }
    }
}
