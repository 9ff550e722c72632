using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Org.BouncyCastle.Crypto.Agreement.JPake;

namespace Migration
{
	public sealed partial class PairingSession : IMessageSender, IDisposable
	{
		private void OnClientDisconnected(string clientId)
		{
			log.Debug(LogSource, "NetworkTransport_ClientDisconnected - deregistering listerners");
			// Unsubscribing first means no more data is handled for a peer that is already gone.
			transport.StatusChanged -= new DataHandler(OnTransportDataReceived);
			// The phase is set to Complete before the failure event runs, so anything reacting to
			// the event already sees the finished phase.
			state = PairingPhase.Complete;
			// The failure event is raised on a separate task and is not awaited. The disconnect
			// handler returns without waiting for subscribers.
			Task task = Task.Run(new Action(OnNetworkClientDisconnected));
		}

#if DECOMPILED_STATE_MACHINE_WRAPPERS
		// These wrappers start state-machine types that are not in the tree and have no callers:
		// the Initiator and Responder handlers in the other PairingSession pieces do the same work as plain async methods.
		[AsyncStateMachine(typeof(GoAwayHandlerStateMachine))]
		private Task StartPairingAsync(string payload)
		{
			GoAwayHandlerStateMachine stateMachine = default(GoAwayHandlerStateMachine);
			stateMachine.Owner = this;
			stateMachine.GoAwayPayload = payload;
			stateMachine.Builder = AsyncTaskMethodBuilder.Create();
			// -1 is the starting state. Start runs MoveNext synchronously on this thread until the
			// first await that has not completed.
			stateMachine.State = -1;
			AsyncTaskMethodBuilder builder = stateMachine.Builder;
			builder.Start(ref stateMachine);
			// The Task is read from the field on the struct, not from the copy, so it is the one
			// the running machine completes.
			return stateMachine.Builder.Task;
		}

		[AsyncStateMachine(typeof(Phase4HandlerStateMachine))]
		private Task SendRound4PayloadAsync(string payload)
		{
			Phase4HandlerStateMachine stateMachine = default(Phase4HandlerStateMachine);
			stateMachine.Owner = this;
			stateMachine.Payload = payload;
			stateMachine.Builder = AsyncTaskMethodBuilder.Create();
			stateMachine.State = -1;
			AsyncTaskMethodBuilder builder = stateMachine.Builder;
			builder.Start(ref stateMachine);
			return stateMachine.Builder.Task;
		}

		[AsyncStateMachine(typeof(Phase3HandlerStateMachine))]
		private Task SendRound4CertificateAsync(string payload)
		{
			Phase3HandlerStateMachine stateMachine = default(Phase3HandlerStateMachine);
			stateMachine.Owner = this;
			stateMachine.Payload = payload;
			stateMachine.Builder = AsyncTaskMethodBuilder.Create();
			stateMachine.State = -1;
			AsyncTaskMethodBuilder builder = stateMachine.Builder;
			builder.Start(ref stateMachine);
			return stateMachine.Builder.Task;
		}

		[AsyncStateMachine(typeof(FallbackStateMachine))]
		private Task SendRound3PayloadAsync(string payload)
		{
			FallbackStateMachine stateMachine = default(FallbackStateMachine);
			stateMachine.Owner = this;
			stateMachine.Payload = payload;
			stateMachine.Builder = AsyncTaskMethodBuilder.Create();
			stateMachine.State = -1;
			AsyncTaskMethodBuilder builder = stateMachine.Builder;
			builder.Start(ref stateMachine);
			return stateMachine.Builder.Task;
		}

		[AsyncStateMachine(typeof(Phase1PayloadState))]
		private Task SendRound2PayloadAsync(string payload)
		{
			Phase1PayloadState stateMachine = default(Phase1PayloadState);
			stateMachine.Owner = this;
			stateMachine.Payload = payload;
			stateMachine.Builder = AsyncTaskMethodBuilder.Create();
			stateMachine.State = -1;
			AsyncTaskMethodBuilder builder = stateMachine.Builder;
			builder.Start(ref stateMachine);
			return stateMachine.Builder.Task;
		}
#endif

		private Task GetCompletedTask()
		{
			return FinishAsync();
		}

		private void HandleInitiatorGoAway()
		{
			log.Debug(LogSource, "InitiatorGoAwayHandler - START: raise event for pairing completed failed");
			// The handler is copied to a local so a concurrent unsubscribe between the null check
			// and Raise cannot cause a null call.
			PairingRequestHandler handler = eventSource;
			DateTime? completedTime = null;
			if (handler != null)
			{
				string deviceName = localDeviceName;
				long bytesTransferred = 0L;
				// stopped is true here, which sets a go-away apart from a plain disconnect, where
				// it is false.
				bool stopped = true;
				handler(null, deviceName, null, bytesTransferred, stopped, completedTime, null, false);
			}
			log.Debug(LogSource, "InitiatorGoAwayHandler - END: raise event for pairing completed failed");
		}

		private void StopPairing()
		{
			log.Debug(LogSource, "StopPairing - START: raise event for pairing completed failed");
			PairingRequestHandler handler = eventSource;
			if (handler != null)
			{
				// Unlike the go-away and disconnect paths, this path passes lastPairAttempt and
				// isCompleted instead of null and false.
				handler(null, localDeviceName, null, 0L, true, lastPairAttempt, null, isCompleted);
			}
			log.Debug(LogSource, "StopPairing - END: raise event for pairing completed failed");
		}

		private Task CompleteImmediately()
		{
			return FinishAsync();
		}

		private void OnNetworkClientDisconnected()
		{
			log.Debug(LogSource, "NetworkTransport_ClientDisconnected - START: raise event for pairing completed failed");
			PairingRequestHandler handler = eventSource;
			DateTime? completedTime = null;
			if (handler != null)
			{
				string deviceName = localDeviceName;
				long bytesTransferred = 0L;
				bool stopped = false;
				handler(null, deviceName, null, bytesTransferred, stopped, completedTime, null, false);
			}
			log.Debug(LogSource, "NetworkTransport_ClientDisconnected - END: raise event for pairing completed failed");
		}

#if DECOMPILED_STATE_MACHINE_WRAPPERS
		[StructLayout(LayoutKind.Auto)]
		private struct RunKeyExchangeStateMachine : IAsyncStateMachine
		{
			public int state;

			public AsyncTaskMethodBuilder builder;

			public PairingSession owner;

			private TaskAwaiter<bool> awaiter;

			void IAsyncStateMachine.MoveNext()
			{
				int num = state;
				PairingSession session = owner;
				try
				{
					TaskAwaiter<bool> currentAwaiter;
					if (num != 0)
					{
						log.Debug(LogSource, "SendRound4Payload - Generate Certificate");
						PairingSession target = session;
						ITimeProvider provider = session.timeProvider;
						string certificateFolder = Holder11.Combine(FolderPaths.GetSupportAssistFolder(), "DevicePairing");
						string remoteEndpoint = session.transport.RemoteEndpoint;
						// The endpoint is split on ':' and only the first part is kept, so a
						// "host:port" value yields just the host for the certificate.
						char[] separators = CharArrayCreator.CreateArray(1);
						separators[0] = ':';
						string publicKeyHash;
						// The certificate call fills sessionToken and, through out parameters,
						// peerDeviceName and the public key hash that the packet is built from.
						// All three must be set before the packet is built.
						target.sessionToken = provider.GenerateCertificates(certificateFolder, StringSplitter.Split(remoteEndpoint, separators)[0], Holder12.Concat(SharedInstanceHolder33.GetHostName(), ".local"), out session.peerDeviceName, out publicKeyHash);
						log.Debug(LogSource, "SendRound4Payload - Construct Packet With Hash Of Public Key");
						string packet = session.BuildRound4Packet(publicKeyHash);
						log.Debug(LogSource, "SendRound4Payload - Encrypt Packet");
						// The packet is normalized before it is encrypted under a key taken from
						// sessionSecret, so both ends must derive that key from the same secret.
						byte[] buffer = session.EncryptPacket(SentinelHolder042.GetBytes(session.sessionSecret), PathNormalizer2.Normalize(packet, DefaultCharProvider.Get()));
						log.Debug(LogSource, "SendRound4Payload - Send Data Async");
						currentAwaiter = session.transport.SendDataAsync(buffer).GetAwaiter();
						if (!currentAwaiter.IsCompleted)
						{
							// State 0 means the machine is suspended on the send. The awaiter is
							// kept in a field so the resumed MoveNext can collect the result.
							num = (state = 0);
							awaiter = currentAwaiter;
							// The struct is passed by ref, so the builder boxes it on the first
							// real suspension. After that the boxed copy runs, not this local one.
							builder.AwaitUnsafeOnCompleted(ref currentAwaiter, ref this);
							return;
						}
					}
					else
					{
						currentAwaiter = awaiter;
						awaiter = default(TaskAwaiter<bool>);
						// Resetting to -1 and clearing the stored awaiter before GetResult means a
						// second resume cannot reuse a finished awaiter.
						num = (state = -1);
					}
					// The boolean from the send is discarded. Only an exception from the send
					// makes the task fail.
					currentAwaiter.GetResult();
				}
				catch (Exception exception)
				{
					// -2 marks the machine finished. The exception goes to the returned Task, not
					// to the caller of MoveNext.
					state = -2;
					builder.SetException(exception);
					return;
				}
				state = -2;
				builder.SetResult();
			}

			[System.Diagnostics.DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}
		}

		[StructLayout(LayoutKind.Auto)]
		private struct ProcessRound4StateMachine : IAsyncStateMachine
		{
			public int state;

			public AsyncTaskMethodBuilder builder;

			public PairingSession owner;

			public string payloadText;

			private TaskAwaiter<bool> awaiter;

			void IAsyncStateMachine.MoveNext()
			{
				int num = state;
				PairingSession session = owner;
				try
				{
					TaskAwaiter<bool> currentAwaiter;
					if (num != 0)
					{
						log.Debug(LogSource, "SendRound4Payload - Construct Packet With Hash Of Public Key");
						string packet = session.BuildRound4Packet(payloadText);
						log.Debug(LogSource, "SendRound4Payload - Encrypt Packet");
						byte[] buffer = session.EncryptPacket(SentinelHolder042.GetBytes(session.sessionSecret), PathNormalizer2.Normalize(packet, DefaultCharProvider.Get()));
						log.Debug(LogSource, "SendRound4Payload - Send Data Async");
						currentAwaiter = session.transport.SendDataAsync(buffer).GetAwaiter();
						if (!currentAwaiter.IsCompleted)
						{
							num = (state = 0);
							awaiter = currentAwaiter;
							builder.AwaitUnsafeOnCompleted(ref currentAwaiter, ref this);
							return;
						}
					}
					else
					{
						currentAwaiter = awaiter;
						awaiter = default(TaskAwaiter<bool>);
						num = (state = -1);
					}
					currentAwaiter.GetResult();
				}
				catch (Exception exception)
				{
					state = -2;
					builder.SetException(exception);
					return;
				}
				state = -2;
				builder.SetResult();
			}

			[System.Diagnostics.DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}
		}

		[StructLayout(LayoutKind.Auto)]
		private struct ExchangeRound3StateMachine : IAsyncStateMachine
		{
			public int state;

			public AsyncTaskMethodBuilder builder;

			public PairingSession owner;

			private TaskAwaiter awaiter;

			void IAsyncStateMachine.MoveNext()
			{
				int num = state;
				PairingSession session = owner;
				try
				{
					TaskAwaiter currentAwaiter;
					if (num != 0)
					{
						log.Debug(LogSource, "SendRound3Payload - creating round 3 payload");
						// The participant must already have finished rounds one and two, or
						// BouncyCastle rejects creating round three.
						JPakeRound3Payload round3Payload = Round3PayloadBuilder.Create(session.participant, session.sessionSecret);
						currentAwaiter = session.ExchangeRound3Async(round3Payload).GetAwaiter();
						if (!currentAwaiter.IsCompleted)
						{
							num = (state = 0);
							awaiter = currentAwaiter;
							builder.AwaitUnsafeOnCompleted(ref currentAwaiter, ref this);
							return;
						}
					}
					else
					{
						currentAwaiter = awaiter;
						awaiter = default(TaskAwaiter);
						num = (state = -1);
					}
					currentAwaiter.GetResult();
				}
				catch (Exception exception)
				{
					state = -2;
					builder.SetException(exception);
					return;
				}
				state = -2;
				builder.SetResult();
			}

			[System.Diagnostics.DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				builder.SetStateMachine(stateMachine);
			}
		}

		[StructLayout(LayoutKind.Auto)]
		private partial struct SendRound3PayloadLocals : IAsyncStateMachine
		{
			public int State;

			public AsyncTaskMethodBuilder Builder;

			public PairingSession Owner;

			public JPakeRound3Payload Round3Payload;

			private TaskAwaiter<bool> awaiter;
		}
#endif
		/// <summary>
		/// Round 4 of the initiator: makes this PC's certificate and sends the hash of its public key,
		/// encrypted with the session key.
		/// </summary>
		private async Task RunKeyExchangeAsync()
		{
			log.Debug(LogSource, "SendRound4Payload - Generate Certificate");
			string certificateFolder = System.IO.Path.Combine(FolderPaths.GetSupportAssistFolder(), "DevicePairing");
			string remoteEndpoint = transport.Address;
			string publicKeyHash;
			sessionToken = timeProvider.GenerateCertificates(certificateFolder, remoteEndpoint.Split(':')[0], string.Concat(System.Net.Dns.GetHostName(), ".local"), out peerDeviceName, out publicKeyHash);
			log.Debug(LogSource, "SendRound4Payload - Construct Packet With Hash Of Public Key");
			string packet = BuildRound4Packet(publicKeyHash);
			log.Debug(LogSource, "SendRound4Payload - Encrypt Packet");
			byte[] buffer = EncryptPacket(sessionSecret.ToByteArray(), packet);
			log.Debug(LogSource, "SendRound4Payload - Send Data Async");
			await transport.SendAsync(buffer);
		}

		/// <summary>Round 4 of the responder: sends the hash of its certificate, encrypted with the session key.</summary>
		private async Task ProcessRound4Async(string payloadText)
		{
			log.Debug(LogSource, "SendRound4Payload - Construct Packet With Hash Of Public Key");
			string packet = BuildRound4Packet(payloadText);
			log.Debug(LogSource, "SendRound4Payload - Encrypt Packet");
			byte[] buffer = EncryptPacket(sessionSecret.ToByteArray(), packet);
			log.Debug(LogSource, "SendRound4Payload - Send Data Async");
			await transport.SendAsync(buffer);
		}

		/// <summary>Round 3 of the initiator: sends the key confirmation for the session secret.</summary>
		private async Task ExchangeRound3Async()
		{
			log.Debug(LogSource, "SendRound3Payload - creating round 3 payload");
			JPakeRound3Payload round3Payload = participant.CreateRound3PayloadToSend(sessionSecret);
			await ExchangeRound3Async(round3Payload);
		}

	}
}
