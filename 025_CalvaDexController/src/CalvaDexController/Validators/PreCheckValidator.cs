/*
 * Checks an incoming close-applications pre-check message before it is acted on. A null message
 * throws. A message whose application list is missing or empty gives a failed, non-recoverable
 * result with a description. Any list with at least one entry passes.
 */
using System;
using System.Linq;

using CdmController;
using MimeLio.PreCheck.In;
using App.Registries;


namespace CalvaDexController.Validators
{
    /// <summary>
    /// Validator class that validates prechecks message
    /// </summary>
    public class PreCheckValidator : AbstractValidator
    {
        /// <summary>
        /// Validates the close application messages
        /// </summary>
        /// <param name="message">close application message</param>
        /// <returns>true or false</returns>
        public ValidationResult ValidateCloseApplications(MigrationMessage message)
        {
            if (null == message)
            {
                throw new ArgumentNullException("message");
            }

            // Any other message type makes this explicit cast throw InvalidCastException instead
            // of returning a failed result.
            CloseApplications closeApplications = (CloseApplications)message;
            if (closeApplications.Applications == null)
            {
                return new ValidationResult()
                {
                    Status = false,
                    ErrorDetails = new ErrorDetails()
                    {
                        Recovery = false,
                        Description = "Applications is null"
                    }
                };
            }
            else
            if (!closeApplications.Applications.Any())
            {
                // Null and empty lists are reported with separate descriptions so the caller can
                // tell which case failed; neither sets an error number.
                return new ValidationResult()
                {
                    Status = false,
                    ErrorDetails = new ErrorDetails()
                    {
                        Recovery = false,
                        Description = "Applications is empty"
                    }
                };
            }
            else
            {
                return new ValidationResult() { Status = true };
            }
        }
    }
}
