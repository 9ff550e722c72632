/*
 * Keeps one shared ServiceStateMonitor behind a single lock, created lazily by whichever Create
 * method runs first, and defines the event argument classes for state transitions, operation
 * progress, heartbeats and notifications. The boolean passed to the monitor's constructor is fixed
 * by that first call: true from CreateServiceInstance, false from CreateClientInstance. Later
 * Create calls of either kind return the existing instance unchanged. GetInstance only reads the
 * field, and Dispose disposes the monitor and clears it so the next Create call builds a new one.
 * The event argument classes are built only inside the assembly and set their properties only in
 * their constructors.
 */
using Torritix.Obviria.Logger;
using System;
using System.Runtime.Remoting;


namespace Torritix.Obviria.Configuration
{
   /// <summary>
   /// Class to create and coordinate a shared instance of the ServiceStateMonitor.
   /// </summary>
   public static class StateMonitorFactory
   {
      /// <summary>
      /// One lock guards every read and write of _Instance, so two threads cannot both see null and
      /// each build a monitor.
      /// </summary>
      private static readonly object _Lock = new object();
      /// <summary>
      /// Null until the first Create call and again after Dispose.
      /// </summary>
      private static ServiceStateMonitor _Instance;

      /// <summary>
      /// Creates the state monitor used inside the service
      /// </summary>
      public static ServiceStateMonitor CreateServiceInstance()
      {
         lock(_Lock)
         {
            // The first caller wins: if CreateClientInstance ran first, this returns that instance
            // built with false rather than a new one built with true.
            if( _Instance == null)
            {
               _Instance = new ServiceStateMonitor(true); // Running in the service
            }
            return _Instance;
         }
      }

      /// <summary>
      /// Shares the field with CreateServiceInstance, so calling this and then
      /// CreateServiceInstance yields one monitor built with false.
      /// </summary>
      public static ServiceStateMonitor CreateClientInstance()
      {
         lock(_Lock)
         {
            if (_Instance == null)
            {
               _Instance = new ServiceStateMonitor(false); // not running in the service
            }
            return _Instance;
         }
      }

      /// <summary>
      /// Never creates a monitor; it returns null before any Create call or after Dispose, so
      /// callers must handle null.
      /// </summary>
      public static ServiceStateMonitor GetInstance()
      {
         lock(_Lock)
         {
            return _Instance;
         }
      }

      /// <summary>
      /// Clean up the resources
      /// </summary>
      public static void Dispose()
      {
         lock (_Lock)
         {
            // The null check makes repeated Dispose calls harmless, and clearing the field lets a
            // later Create call build a fresh monitor.
            if(_Instance != null)
            {
               _Instance.Dispose();
            }
            _Instance = null;
         }
      }
   }

   /// <summary>
   /// Service State changed event Arg
   /// </summary>
   public class ServiceStateChangedEventArgs
   {
      /// <summary>
      /// Sequence and TransitionTime are stored as given; nothing here checks their order or that
      /// priorState differs from newState.
      /// </summary>
      internal ServiceStateChangedEventArgs( ServiceStateMonitor.ServiceStates priorState, ServiceStateMonitor.ServiceStates newState, Int64 sequence, DateTime transitionTime)
      {
         PriorState = priorState;
         NewState = newState;
         Sequence = sequence;
         TransitionTime = transitionTime; 
      }

      public ServiceStateMonitor.ServiceStates PriorState { get; private set; }
      public ServiceStateMonitor.ServiceStates NewState { get; private set; }
      public Int64 Sequence { get; private set; }
      public DateTime TransitionTime { get; private set; }
   }

   /// <summary>
   /// Progress changed event Argument
   /// </summary>
   public class OperationProgressChangedEventArgs
   {
      /// <summary>
      /// Values are stored without range checks, so Completion, StageCompletion, the item counts
      /// and the byte counts arrive exactly as the caller computed them.
      /// </summary>
      internal OperationProgressChangedEventArgs( Int64 progressSequence, 
                                                  string progressItemName,
                                                  int currentItem, 
                                                  int totalItems,
                                                  Int64 bytesDownloaded,
                                                  Int64 totalBytesToDownload,
                                                  float stageCompletion, 
                                                  float completion,
                                                  string stage,
                                                  ServiceStateMonitor.OperationCategory operationCategory,
                                                  ServiceStateMonitor.EstimatedDuration estimatedDuration,
                                                  bool completed, bool faulted, bool cancelRequested, bool canceled)
      {
         ProgressSequence = progressSequence;
         ProgressItemName = progressItemName;
         CurrentItem = currentItem;
         TotalItems = totalItems;
         BytesDownloaded = bytesDownloaded;
         TotalBytesToDownload = totalBytesToDownload;
         OperationCategory = operationCategory;
         EstimatedDuration = estimatedDuration;
         StageCompletion = stageCompletion;
         Completion = completion;
         Stage = stage; 
         Completed = completed;
         Faulted = faulted;
         CancelRequested = cancelRequested;
         Canceled = canceled;
      }

      public Int64 ProgressSequence { get; private set; }
      public string ProgressItemName { get; private set; }
      public int CurrentItem { get; private set; }
      public int TotalItems { get; private set; }
      public Int64 BytesDownloaded { get; private set; }
      public Int64 TotalBytesToDownload { get; private set; }
      public float StageCompletion { get; private set; }
      public ServiceStateMonitor.OperationCategory OperationCategory { get; private set; }
      public ServiceStateMonitor.EstimatedDuration EstimatedDuration { get; private set; }
      public float Completion { get; private set; }
      public string Stage { get; private set; }
      public bool Completed { get; private set; }
      public bool Faulted { get; private set; }
      public bool CancelRequested { get; private set; }
      public bool Canceled { get; private set; }
   }

   /// <summary>
   /// Service Heartbeat Event Argument
   /// </summary>
   public class HeatbeatEventArgs
   {
      /// <summary>
      /// The count is stored as given; the shown code does not check that it increases.
      /// </summary>
      internal HeatbeatEventArgs(Int64 heartbeatCount)
      {
         HeartbeatCount = heartbeatCount;
      }

      public Int64 HeartbeatCount { get; private set; }
   }

   /// <summary>
   /// A notification from the service.
   /// </summary>
   public class NotificationEventArgs
   {
      /// <summary>
      /// Content is stored as given and may be null or empty.
      /// </summary>
      internal NotificationEventArgs(Int64 notificationSequence, string content)
      {
         Sequence = notificationSequence;
         Content = content;
      }
      public Int64 Sequence { get; private set; }
      public string Content { get; private set; }
   }
}
