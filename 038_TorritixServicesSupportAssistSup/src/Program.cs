/*
 * Entry point of the command-line tool. It installs handlers that log unhandled exceptions, parses
 * the arguments, and runs the operation only when it is recognised and the SupportAssistAgent
 * service is running. Dependency configuration happens just before execution, and the
 * executioner's reply is written to standard output. Exceptions raised inside Main's try block are
 * logged, not rethrown.
 */
using System;
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.UnityConfig;
using Unity;
using Torritix.Services.SupportAssist.SupportAssistAgentCore;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ServiceProcess;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.WebsocketConnection;

namespace Torritix.Services.SupportAssist.SupportAssist
{
   public class Program
   {
      static readonly Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(Program));
      static void Main(string[] args)
      {
         Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
         AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
         Logger.Info("SupportAssist Command Line : Invocation Started");
         bool isExecutionTerminated = false;
         try
         {
            OperationArgument argument = OperationAnalyser.Analyse(args);
            // Only the first two values are logged. For None the first value is empty, so no
            // argument text is appended.
            string message = string.Format("SupportAssist Command Line invoked for operation {0}", argument.OperationValue);
            if (!string.IsNullOrEmpty(argument.FirstArgumentValue))
            {
               message += " with argument '" + argument.FirstArgumentValue + "'";
            }
            if (!string.IsNullOrEmpty(argument.SecondArgumentValue))
            {
               message += " & '" + argument.SecondArgumentValue + "'";
            }
            Logger.Info(message);
            // Both checks run even when the first fails, so an invalid call made while the service
            // is stopped logs both reasons.
            if (!IsSupportAssistAgentServiceRunning())
            {
               isExecutionTerminated = true;
               Logger.Info("SupportAssist Agent Service is not running. Start the service and try again");
            }
            if (argument.OperationValue == EOperation.None)
            {
               isExecutionTerminated = true;
               Logger.Info("Invalid Operation is specified");
            }
            if (!isExecutionTerminated && argument.OperationValue != EOperation.None)
            {
               // The container is configured only on this path, so rejected calls never build it.
               // An empty line is printed when execution fails.
               DependencyConfig.Configure(ApplicationConfiguration.AppSettings);   
               OperationExecutioner executioner = new OperationExecutioner(DependencyConfig.UnityContainer.Resolve<ICommunication>());   
               Console.WriteLine(executioner.Execute(argument));
            }
         }
         catch (Exception err)
         {
            Logger.Error("Unexpected error occurred in SupportAssist Command line : ", err);
         }
         Logger.Info("SupportAssist Command Line : Invocation Completed");
      }
      /// <summary>
      /// Returns true only when the service named SupportAssistAgent reports Running. Under Mono,
      /// detected by Type.GetType finding Mono.Runtime, it asks MonoServiceController instead of
      /// the Windows Service Control Manager. A missing service or any other exception is logged
      /// and yields false.
      /// </summary>
      private static bool IsSupportAssistAgentServiceRunning()
      {
         try
         {
            if (Type.GetType("Mono.Runtime") != null) // no Service Control Manager: the agent runs under mono-service
            {
               return new Torritix.Services.SupportAssist.SystemDetailsProvider.Stubs.MonoServiceController().IsRunning("SupportAssistAgent");
            }
            ServiceController service = new ServiceController("SupportAssistAgent");
            ServiceControllerStatus status = service.Status;
            return status.Equals(ServiceControllerStatus.Running);
         }
         catch (Exception ex)
         {
            Logger.Error("Exception Occured while checking Service status: ", ex);
         }
         return false;
      }
      /// <summary>
      /// Logs the exception object as text; handling this event does not stop the runtime from
      /// ending the process afterwards.
      /// </summary>
      private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
      {
         Logger.Error(string.Format("Unhandled exception caught with exception details {0}", Convert.ToString(e.ExceptionObject)));
      }

      /// <summary>
      /// Logs the message and stack trace of exceptions that Windows Forms reports on its UI
      /// threads.
      /// </summary>
      private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
      {
         Logger.Error(string.Format("Unhandled exception caught. Message : {0}. Stack trace : {1}", e.Exception.Message, e.Exception.StackTrace));
      }
   }
}
