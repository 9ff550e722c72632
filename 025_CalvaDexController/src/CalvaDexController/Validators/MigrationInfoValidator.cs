using System.Linq;

using CdmController;
using MimeLio.MigrationInfo.In;
using App.Registries;

namespace CalvaDexController.Validators
{
    /// <summary>
    /// Validator class that validates migration info message
    /// </summary>
    public class MigrationInfoValidator : AbstractValidator
    {
        /// <summary>
        /// Validates the migration info init message (registered as MigrationInfo.Init)
        /// </summary>
        /// <param name="message">migration info message</param>
        /// <returns>true or false</returns>
        public ValidationResult ValidateInit(MigrationMessage message)
        {
            // A null message yields a null result, not an invalid ValidationResult, so callers
            // must check for null.
            if (message != null)
            {
                // The cast throws InvalidCastException when the message is not an Init.
                Init init = (Init)message;
                // A null Details list and an empty one are reported with separate descriptions,
                // both with ErrorId 0.
                if(init.Details==null)
                {
                    return new ValidationResult { Status = false, ErrorDetails = new ErrorDetails {
                        Recovery = false, ErrorNumber = 0, Description = "Details is null" } };
                }
                else if(init.Details.Any() == false) 
                {
                    return new ValidationResult { Status = false, ErrorDetails = new ErrorDetails {
                        Recovery = false, ErrorNumber = 0, Description = "Details is empty" } };
                }
                else 
                {
                    return new ValidationResult { Status=true };
                }
            }
            return null;
        }
    }
}
