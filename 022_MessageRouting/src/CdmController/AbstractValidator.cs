/*
 * Registers validator methods by naming convention whenever a derived validator is constructed.
 * The constructor reads the concrete type's full name to get a controller prefix and a message
 * name. It then binds each public method whose name starts with "Validate" to the new instance as
 * a MessageHandler. Each one goes into the shared MigrationState.Instance.Validators dictionary
 * under the key "Controller.Message.Method", so nothing is registered until a subclass is
 * instantiated.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using CdmMessaging;
using MessageRouting;

namespace CdmController
{
    public abstract class AbstractValidator
    {
        private static readonly ILogger Logger = LogManager.Instance.GetLogger(ComponentName.Label);


        private readonly static Type mType = typeof(AbstractValidator);
        public AbstractValidator()
        {
            // Derives the map prefix from the first namespace segment with "Cdm" and "Controller"
            // removed, as the worker and ack processor registrars do: CalvaDexController.X gives
            // "CalvaDex", CdmController.X gives "".
            string ControllerName = this.GetType().FullName.Substring(0, this.GetType().FullName.IndexOf('.')).Replace("Cdm", "").Replace("Controller", "");
            int lastPoint = this.GetType().FullName.LastIndexOf('.');
            string valClassName = this.GetType().FullName.Substring(lastPoint+1);
            // Only types whose name ends in "Validator" register anything; for any other name the
            // constructor just logs and returns.
            if (valClassName.EndsWith("Validator"))
            {
                Logger.Debug(mType, "Processing {0} class", valClassName);
                //Remove Validator from name
                string messageName = valClassName.Substring(0, valClassName.Length - "Validator".Length);

                // GetMethods returns all public methods, inherited ones included, so a public
                // Validate method on a base class is registered as well.
                MethodInfo[] methodInfos = this.GetType().GetMethods();
                for (int i = 0; i < methodInfos.Length; i++)
                {
                    MethodInfo methodInfo = methodInfos[i];
                    Logger.Debug(mType, "Processing {0} method", methodInfo.Name);
                    if (methodInfo.Name.StartsWith("Validate"))
                    {
                        string methodName = methodInfo.Name.Substring("Validate".Length).Trim();
                        // A method named exactly "Validate" leaves an empty suffix and is skipped.
                        if (methodName.Length > 0)
                        {
                            Dictionary<string, MessageHandler> Map = MigrationState.Instance.Validators;
                            string[] Keys = { ControllerName, ".", messageName, ".", methodName };
                            // Example: CdmController.X.JobValidator with ValidateStart gives the
                            // key ".Job.Start". Dictionary.Add throws on an existing key, so a
                            // second instance of the same validator cannot register.
                            Map.Add(string.Concat(Keys), Delegate.CreateDelegate(typeof(MessageHandler), this, methodInfo) as MessageHandler);
                            Logger.Debug(mType, "Added {0} validator", methodInfo.Name);
                        }
                    }
                    else
                    {
                        Logger.Debug(mType, "Skipping {0} method", methodInfo.Name);
                    }
                }
            }
            else
            {
                Logger.Debug(mType, "Skipping {0} class", valClassName);
            }
        }
    }
}
