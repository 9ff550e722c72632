/*
 * Registers the public methods of a subclass instance as acknowledgement validators, from the base
 * constructor. The runtime type is read by reflection, so the subclass's name and methods are
 * already visible before the subclass constructor body runs. Each public method named "Process"
 * plus a suffix is bound to this instance. It is stored in MigrationState.Instance.AckProcessors
 * under "prefix.baseName.suffix".
 */
using System;
using System.Linq;
using System.Reflection;

namespace MessageRouting {
  class AssemblyInfoAttribute: Attribute {
    public AssemblyInfoAttribute(string str) { }
  }

  public abstract class ExecutorRegistrarBase {

    public ExecutorRegistrarBase()
    {
      RegisterProcessors();
    }
    private static readonly ILogger logger = LogManager.Instance.GetLogger(ComponentName.Label);
    private static readonly System.Type loggerType = typeof(MessageRouting.ExecutorRegistrarBase);
    private void RegisterProcessors()
    {
      // Keeps the first namespace segment minus "Cdm" and "Controller"; "CdmFooController.X" gives
      // "Foo", and a namespace without a dot is kept whole.
      var prefix = this.GetType().Namespace.Split('.')[0].Replace("Cdm", "").Replace("Controller", "");
      var className = this.GetType().FullName.Substring(this.GetType().FullName.LastIndexOf(".") + 1);

      if (className.Contains("AckProcessor"))
      {
        logger.Info(loggerType, "Processing {0} class", className);
        // Drops as many trailing characters as "AckProcessor" has: "OrderAckProcessor" gives
        // "Order".
        var baseName = className.Substring(0, className.Length - "AckProcessor".Length);
        var methods = this.GetType().GetMethods();

        for (int i = 0; i < methods.Count(); i++)
        {
          var method = methods[i];

          logger.Info(loggerType, "Processing {0} method", method.Name);
          if (method.Name.StartsWith("Process"))
          {
            var messageName = method.Name.Remove(0, "Process".Length);
            // A method named just "Process" has an empty suffix and is skipped without any log
            // line.
            if(messageName.Length> 0)
            {
              // CreateDelegate throws if the method's signature does not fit MessageValidator,
              // which aborts the constructor.
              MigrationState.Instance.AckProcessors.Add($"{prefix}.{baseName}.{messageName}", (MessageValidator)Delegate.CreateDelegate(typeof(MessageValidator), this, method));
              logger.Info(loggerType, "Added {0} executor", method.Name);

            }
              } else
          {
            logger.Info(loggerType, "Skipping {0} method", method.Name);
          }
        }
      }
      else
      {
        logger.Info(loggerType, "Skipping {0} class", className);
      }
    }
  }
}
