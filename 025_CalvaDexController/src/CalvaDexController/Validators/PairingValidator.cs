using System;
using CdmController;
using MimeLio.Pairing;
using MimeLio.Pairing.In;
using App.Registries;

namespace CalvaDexController.Validators
{
    /// <summary>
    /// Validator class that validates pairing message
    /// </summary>
    public class PairingValidator : AbstractValidator
    {
        /// <summary>
        /// Validates the verification code message
        /// </summary>
        /// <param name="message">Message that contains the job id</param>
        /// <returns>true or false</returns>
        public ValidationResult ValidateVerificationCodeResponse(MigrationMessage message)
        {
            uint jobId = 0;
            // The JobID must parse as an unsigned 32-bit number, so values like "-1", "" or
            // "4294967296" fail with error 2469.
            if (message != null && UInt32.TryParse(((VerificationCodeResponse)message).JobID, out jobId))
            {
                return new ValidationResult { Status = true };
            }
            else
            {
                // A null message and an unparsable JobID both produce the same 2469 error.
                return new ValidationResult() { Status = false, ErrorDetails = new ErrorDetails {
                    ErrorNumber = 2469, Description = ErrorMessageLookup.GetErrorMessage(2469) } };
            }
        }
    }
}
