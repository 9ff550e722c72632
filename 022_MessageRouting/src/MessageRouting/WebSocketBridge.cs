/*
 * Hosts a SuperSocket WebSocket server, tracks one client session, and relays events between that
 * client and in-process subscribers. Connect builds the server from ServerConfig, wires its
 * new-session, message and close handlers, then starts it with a bounded retry loop. Each incoming
 * text message is parsed into a dictionary and handed to a fresh MessageRouter on a thread-pool
 * task. Outgoing event objects go through Broadcast, which chooses one of four handler fields by
 * the object's runtime type name. Send, State and Disconnect read Session and Server, which stay
 * null until Connect and the first connection set them, unless a caller assigns them directly.
 */
using CdmMessaging;
using IxviDex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SuperSocket.WebSocket;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase;
using System.Threading;

namespace MessageRouting
{
	public sealed class WebSocketBridge : IWebSocketHost, ISocketOperations
	{
		/// <summary>
		/// Backing delegates for the six custom events below; the add and remove accessors update
		/// them without a lock, and raisers copy them to a local before invoking.
		/// </summary>
		private EventHandler<CdmMessaging.Events.ViewModelEventArgs> ViewModelEvent;
		private EventHandler<EventArgs> BIScommonEvent;
		private EventHandler<IxviDex.Events.BatteryEventArgs> BatteryEvent;
		private EventHandler<IxviDex.Events.NetworkEventArgs> NetworkEvent;
		private EventHandler<IxviDex.Events.AppCloseEventArgs> CloseEvent;
		private EventHandler<SuperSocket.SocketBase.CloseReason> SocketCloseEvent;
		/// <summary>
		/// Set to true only when Connect gives up after its retries; IsReady returns this value.
		/// </summary>
		private bool iShallExitRetry = false;
		private ServerConfig packageConfig;
		private WebSocketSession socketServerClientSession;
		private WebSocketServer socketServer;
		private bool isConnected;
		/// <summary>
		/// Not reset anywhere, so the count carries over across repeated Connect calls on the same
		/// instance.
		/// </summary>
		private int retryAttempts = 0;
		private static ILogger logger = LogManager.Instance.GetLogger(ComponentName.Label);
		private static readonly Type pType = typeof(WebSocketBridge);

		public WebSocketBridge(ServerConfig config)
		{
			ServerConfig = config;
			// The static logger is fetched again here, replacing the instance set by the field
			// initializer.
			logger = LogManager.Instance.GetLogger(ComponentName.Label);
		}

		public event EventHandler<CdmMessaging.Events.ViewModelEventArgs> ViewModelChanged
		{
			add
			{
				// Lock-free compare-and-swap loop: combine the handler into a snapshot, then
				// CompareExchange stores it only if the field still holds that snapshot. If
				// another thread changed the field in between, the returned value differs, becomes
				// the new snapshot, and the loop retries, so no concurrent add is lost.
				EventHandler<CdmMessaging.Events.ViewModelEventArgs> viEvent = ViewModelEvent;
				EventHandler<CdmMessaging.Events.ViewModelEventArgs> viEventTemp;
				do
				{
					viEventTemp = viEvent;
					EventHandler<CdmMessaging.Events.ViewModelEventArgs> newEvent = (EventHandler<CdmMessaging.Events.ViewModelEventArgs>)Delegate.Combine(viEventTemp, value);
					viEvent = System.Threading.Interlocked.CompareExchange(ref ViewModelEvent, newEvent, viEventTemp);
				} while (viEvent != viEventTemp);
			}
			remove
			{
				// Same loop with Delegate.Remove; removing the last handler leaves the field null,
				// which is what the raisers test for.
				EventHandler<CdmMessaging.Events.ViewModelEventArgs> viEvent = ViewModelEvent;
				EventHandler<CdmMessaging.Events.ViewModelEventArgs> viEventTemp;
				do
				{
					viEventTemp = viEvent;
					EventHandler<CdmMessaging.Events.ViewModelEventArgs> newEvent = (EventHandler<CdmMessaging.Events.ViewModelEventArgs>)Delegate.Remove(viEventTemp, value);
					viEvent = System.Threading.Interlocked.CompareExchange(ref ViewModelEvent, newEvent, viEventTemp);
				} while (viEvent != viEventTemp);
			}
		}
		/// <summary>
		/// Raised by StartEventForWebSocketServer each time a client connects, with empty args.
		/// </summary>
		public event EventHandler<EventArgs> StatusChanged
		{
			add
			{
				EventHandler<EventArgs> viEvent = BIScommonEvent;
				EventHandler<EventArgs> viEventTemp;
				do
				{
					viEventTemp = viEvent;
					EventHandler<EventArgs> newEvent = (EventHandler<EventArgs>)Delegate.Combine(viEventTemp, value);
					viEvent = System.Threading.Interlocked.CompareExchange(ref BIScommonEvent, newEvent, viEventTemp);
				} while (viEvent != viEventTemp);
			}
			remove
			{
				EventHandler<EventArgs> viEvent = BIScommonEvent;
				EventHandler<EventArgs> viEventTemp;
				do
				{
					viEventTemp = viEvent;
					EventHandler<EventArgs> newEvent = (EventHandler<EventArgs>)Delegate.Remove(viEventTemp, value);
					viEvent = System.Threading.Interlocked.CompareExchange(ref BIScommonEvent, newEvent, viEventTemp);
				} while (viEvent != viEventTemp);
			}
		}
		/// <summary>
		/// Raised only through Broadcast when its argument's type name is BatteryEventArgs.
		/// </summary>
		public event EventHandler<IxviDex.Events.BatteryEventArgs> BatteryChanged
		{
			add
			{
				EventHandler<IxviDex.Events.BatteryEventArgs> viEvent = BatteryEvent;
				EventHandler<IxviDex.Events.BatteryEventArgs> viEventTemp;
				do
				{
					viEventTemp = viEvent;
					EventHandler<IxviDex.Events.BatteryEventArgs> newEvent = (EventHandler<IxviDex.Events.BatteryEventArgs>)Delegate.Combine(viEventTemp, value);
					viEvent = System.Threading.Interlocked.CompareExchange(ref BatteryEvent, newEvent, viEventTemp);
				} while (viEvent != viEventTemp);
			}
			remove
			{
				EventHandler<IxviDex.Events.BatteryEventArgs> viEvent = BatteryEvent;
				EventHandler<IxviDex.Events.BatteryEventArgs> viEventTemp;
				do
				{
					viEventTemp = viEvent;
					EventHandler<IxviDex.Events.BatteryEventArgs> newEvent = (EventHandler<IxviDex.Events.BatteryEventArgs>)Delegate.Remove(viEventTemp, value);
					viEvent = System.Threading.Interlocked.CompareExchange(ref BatteryEvent, newEvent, viEventTemp);
				} while (viEvent != viEventTemp);
			}
		}
		public event EventHandler<IxviDex.Events.NetworkEventArgs> NetworkChanged
		{
			add
			{
				EventHandler<IxviDex.Events.NetworkEventArgs> viEvent = NetworkEvent;
				EventHandler<IxviDex.Events.NetworkEventArgs> viEventTemp;
				do
				{
					viEventTemp = viEvent;
					EventHandler<IxviDex.Events.NetworkEventArgs> newEvent = (EventHandler<IxviDex.Events.NetworkEventArgs>)Delegate.Combine(viEventTemp, value);
					viEvent = System.Threading.Interlocked.CompareExchange(ref NetworkEvent, newEvent, viEventTemp);
				} while (viEvent != viEventTemp);
			}
			remove
			{
				EventHandler<IxviDex.Events.NetworkEventArgs> viEvent = NetworkEvent;
				EventHandler<IxviDex.Events.NetworkEventArgs> viEventTemp;
				do
				{
					viEventTemp = viEvent;
					EventHandler<IxviDex.Events.NetworkEventArgs> newEvent = (EventHandler<IxviDex.Events.NetworkEventArgs>)Delegate.Remove(viEventTemp, value);
					viEvent = System.Threading.Interlocked.CompareExchange(ref NetworkEvent, newEvent, viEventTemp);
				} while (viEvent != viEventTemp);
			}
		}
		public event EventHandler<IxviDex.Events.AppCloseEventArgs> AppClosing
		{
			add
			{
				EventHandler<IxviDex.Events.AppCloseEventArgs> viEvent = CloseEvent;
				EventHandler<IxviDex.Events.AppCloseEventArgs> viEventTemp;
				do
				{
					viEventTemp = viEvent;
					EventHandler<IxviDex.Events.AppCloseEventArgs> newEvent = (EventHandler<IxviDex.Events.AppCloseEventArgs>)Delegate.Combine(viEventTemp, value);
					viEvent = System.Threading.Interlocked.CompareExchange(ref CloseEvent, newEvent, viEventTemp);
				} while (viEvent != viEventTemp);
			}
			remove
			{
				EventHandler<IxviDex.Events.AppCloseEventArgs> viEvent = CloseEvent;
				EventHandler<IxviDex.Events.AppCloseEventArgs> viEventTemp;
				do
				{
					viEventTemp = viEvent;
					EventHandler<IxviDex.Events.AppCloseEventArgs> newEvent = (EventHandler<IxviDex.Events.AppCloseEventArgs>)Delegate.Remove(viEventTemp, value);
					viEvent = System.Threading.Interlocked.CompareExchange(ref CloseEvent, newEvent, viEventTemp);
				} while (viEvent != viEventTemp);
			}
		}
		/// <summary>
		/// Raised from SessionClosedEventForWebSocketServer with the server's CloseReason.
		/// </summary>
		public event EventHandler<SuperSocket.SocketBase.CloseReason> SessionClosed
		{
			add
			{
				EventHandler<SuperSocket.SocketBase.CloseReason> viEvent = SocketCloseEvent;
				EventHandler<SuperSocket.SocketBase.CloseReason> viEventTemp;
				do
				{
					viEventTemp = viEvent;
					EventHandler<SuperSocket.SocketBase.CloseReason> newEvent = (EventHandler<SuperSocket.SocketBase.CloseReason>)Delegate.Combine(viEventTemp, value);
					viEvent = System.Threading.Interlocked.CompareExchange(ref SocketCloseEvent, newEvent, viEventTemp);
				} while (viEvent != viEventTemp);
			}
			remove
			{
				EventHandler<SuperSocket.SocketBase.CloseReason> viEvent = SocketCloseEvent;
				EventHandler<SuperSocket.SocketBase.CloseReason> viEventTemp;
				do
				{
					viEventTemp = viEvent;
					EventHandler<SuperSocket.SocketBase.CloseReason> newEvent = (EventHandler<SuperSocket.SocketBase.CloseReason>)Delegate.Remove(viEventTemp, value);
					viEvent = System.Threading.Interlocked.CompareExchange(ref SocketCloseEvent, newEvent, viEventTemp);
				} while (viEvent != viEventTemp);
			}
		}
		public ServerConfig ServerConfig
		{
			get { return packageConfig; }
			private set { packageConfig = value; }
		}
		public WebSocketSession Session
		{
			get { return socketServerClientSession; }
			set { socketServerClientSession = value; }
		}
		public WebSocketServer Server
		{
			get { return socketServer; }
			set { socketServer = value; }
		}
		public bool IsConnected
		{
			get { return isConnected; }
			set { isConnected = value; }
		}
		public ServerState State
		{
			// Dereferences Server, so reading this before Connect or Server is assigned throws
			// NullReferenceException.
			get { return Server.State; }
		}
		public bool IsReady
		{
			get { return iShallExitRetry; }
		}
		public void Send(string messageString)
		{
			// Writes to the one stored session only, not to every session the server holds.
			Session.Send(messageString);
		}
		public void Connect()
		{
			// Each call creates a new server and replaces the previous reference without stopping
			// it.
			Server = new WebSocketServer();

			// On setup failure the method returns before any handler is wired, and iShallExitRetry
			// stays false.
			if (!Server.Setup(ServerConfig, null, null, null, null, CommandLoaderHolder.CommandLoaders))
			{
				logger.Info(pType, "Server Setup Failed.");
				return;
			}
			//Setup the appropriate RequestHandler
			Server.NewSessionConnected += new SessionHandler<WebSocketSession>(StartEventForWebSocketServer);
			Server.NewMessageReceived += new SessionHandler<WebSocketSession, string>(SendMessage);
			Server.SessionClosed += new SessionHandler<WebSocketSession, CloseReason>(SessionClosedEventForWebSocketServer);

			logger.Info(pType, "Attempting to start Server");
			bool ret = Server.Start();

			// Trace with a server that never reaches Running: after the first Start, passes 1 to
			// 10 each retry Start and sleep one second; on the eleventh pass retryAttempts is 11,
			// so it logs and exits. That is one start plus ten retries, blocking the caller for
			// about ten seconds.
			while (Server.State != SuperSocket.SocketBase.ServerState.Running)
			{
				logger.Info(pType, "Failed to start!");
				retryAttempts++;
				if (retryAttempts > 10)
				{
					logger.Error(pType, $"Max retry attempts crossed {retryAttempts}: exiting server start loop");
					iShallExitRetry = true;
					return;
				}
				bool ret2 = Server.Start();
				logger.Debug(pType, $"Retry Starting the server  Retry attempts :  {retryAttempts}");
				Thread.Sleep(1000);
			}

		}

		void SessionClosedEventForWebSocketServer(WebSocketSession session, CloseReason value)
		{
			// The local copy keeps an unsubscribe on another thread from nulling the field between
			// the check and the call.
			var CloseEvent = SocketCloseEvent;

			if (CloseEvent != null)
			{
				CloseEvent(this, value);
			}
			// The stored session is replaced after subscribers run, with whatever SessionStore
			// holds at that moment.
			Session = SessionStore.Session;
		}

		void StartEventForWebSocketServer(WebSocketSession session)
		{
			// Registers this bridge as EventForwarder's target on every new connection.
			EventForwarder.Instance.SetTarget(this);
			WebSocketBridge client = this;
			// An already stored session wins, so a later client replaces Session only after a
			// close has set it to a null SessionStore value.
			WebSocketSession mySession = Session ?? session;
			client.Session = mySession;
			// The handler is copied before the call so that a concurrent unsubscribe cannot change
			// it between reading and invoking. With no subscriber to StatusChanged, binEvent is
			// null and the call is skipped.
			var binEvent = BIScommonEvent;
			if (binEvent != null)
				binEvent(this, EventArgs.Empty);

		}

		public void SendMessage(WebSocketSession session, string value)
		{
			// Parsing runs on the server's receive path, so a deserialization exception surfaces
			// there; routing then runs on the thread pool.
			Dictionary<object,object> lookupList = CdmUtilities.JsonHelper.Deserialize(value);
			// Each message gets its own task and router, so messages arriving close together may
			// be handled out of order, and an exception from Handle stays inside the task.
			Task.Run(() =>
			{
				MessageRouter messageRouter = new MessageRouter();
				messageRouter.Handle(lookupList);

			});
		}

		public void Broadcast(object viewModelEventArgs)
		{

			// A null argument fails fast instead of falling through to the default branch.
			if (viewModelEventArgs == null)
			{
				throw new ArgumentNullException("viewModelEventArgs");
			}
			var args = viewModelEventArgs.GetType();
			logger.Info(pType, "Args type " + args + "  TypeName " + args.Name);
			// Dispatch keys on the simple type name only, so a subclass such as a type derived
			// from BatteryEventArgs has a different Name, falls to default, and raises nothing.
			var eventName = args.Name;

			switch (eventName)
			{
				// ViewModelChanged subscribers get the same object cast back to its concrete type;
				// with no subscriber nothing happens.
				case "ViewModelEventArgs":
					System.EventHandler<CdmMessaging.Events.ViewModelEventArgs> viewModelEvent = ViewModelEvent;
					if (viewModelEvent != null)
						viewModelEvent(this, viewModelEventArgs as CdmMessaging.Events.ViewModelEventArgs);
					break;

				case "BatteryEventArgs":
					{
						EventHandler<IxviDex.Events.BatteryEventArgs> battEvent = BatteryEvent;
						if (battEvent != null)
							battEvent(this, viewModelEventArgs as IxviDex.Events.BatteryEventArgs);
					}
					break;

				case "NetworkEventArgs":
					{
						EventHandler<IxviDex.Events.NetworkEventArgs> netEvent = NetworkEvent;
						if (netEvent != null)
							netEvent(this, viewModelEventArgs as IxviDex.Events.NetworkEventArgs);
					}
					break;

				case "AppCloseEventArgs":
					{
						EventHandler<IxviDex.Events.AppCloseEventArgs> closeEvent = CloseEvent;
						if (closeEvent != null)
							closeEvent(this, viewModelEventArgs as IxviDex.Events.AppCloseEventArgs);
					}
					break;
				// Any other argument type is logged above and otherwise ignored.
				default: break;

			}
		}

		public void Disconnect()
		{
			// Stops the server but leaves Session, Server and the wired handlers in place, so a
			// later Connect builds and wires a fresh server.
			Server.Stop();
		}
	}
}
