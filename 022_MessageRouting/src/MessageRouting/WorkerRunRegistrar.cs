/*
 * Registers the public methods of this object as worker callbacks, from the constructor. Only a
 * runtime class name ending in "Worker" is processed. Each public method named "Run" plus a suffix
 * is bound to this instance as a MessageCallback. It is stored in MigrationState.Instance.Workers
 * under "prefix.baseName.suffix", paired with the types of that method's attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MessageRouting
{
  public class WorkerRunRegistrar
  {
    public WorkerRunRegistrar()
    {
      RegisterWorkers();
    }
    private static readonly ILogger logger = LogManager.Instance.GetLogger(ComponentName.Label);
    private static readonly System.Type loggerType = typeof(MessageRouting.WorkerRunRegistrar);
    private void RegisterWorkers()
    {
      // The first namespace segment is kept, minus "Cdm" and "Controller".
      var prefix = this.GetType().Namespace.Split('.')[0].Replace("Cdm", "").Replace("Controller", "");
      var className = this.GetType().FullName.Substring(this.GetType().FullName.LastIndexOf(".") + 1);

      if (className.EndsWith("Worker"))
      {
        logger.Info(loggerType, "Processing {0} class", className);
        // Strips the "Worker" ending: "CDMJobStatusWorker" gives "CDMJobStatus".
        var baseName = className.Substring(0, className.Length-"Worker".Length);
        var methods = this.GetType().GetMethods();

        for(int i = 0; i < methods.Count(); i++)
        {
          var method = methods[i];

          logger.Info(loggerType, "Processing {0} method", method.Name);
          if(method.Name.StartsWith("Run"))
          {
            var messageName = method.Name.Remove(0, "Run".Length);
            // A method named just "Run" has an empty suffix and is skipped silently.
            if(messageName.Length > 0)
            {
              // Reflection returns the attribute types in its own order; a method with no
              // attributes gets an empty list.
              var msgTypes = method.GetCustomAttributes(true).Select(x => x.GetType()).ToList();
              // CreateDelegate throws if the method's signature does not fit MessageCallback.
              MigrationState.Instance.Workers.Add($"{prefix}.{baseName}.{messageName}", new Tuple<MessageCallback, List<Type>>((MessageCallback)Delegate.CreateDelegate(typeof(MessageCallback), this, method), msgTypes));
              logger.Info(loggerType, "Added {0} executor", method.Name);
            }
          }
          else
          {
            logger.Info(loggerType, "Skipping {0} method", method.Name);
          }
        }
      } else
      {
        logger.Info(loggerType, "Skipping {0} class", className);
      }
    }


  }
}
