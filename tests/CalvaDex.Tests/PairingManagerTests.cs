using System;
using System.Threading;
using System.Threading.Tasks;
using Migration;
using Xunit;

namespace CalvaDex.Tests
{
    /// <summary>
    /// The pairing job as the program runs it: the old PC's manager discovers the new PC and shows
    /// a verification code, the new PC's manager asks for it, the code is entered and both managers
    /// report pairing finished with a control channel.
    /// </summary>
    public class PairingManagerTests
    {
        private static PairingManager NewManager()
        {
            // The program has one manager per PC (PairingManager.Instance); this test runs both PCs.
            return (PairingManager)Activator.CreateInstance(typeof(PairingManager), true);
        }

        [Fact]
        public void EnteredVerificationCodePairsBothManagers()
        {
            Loggers.Ensure();
            Database.Ensure();
            var responder = NewManager();
            var initiator = NewManager();
            var code = new TaskCompletionSource<uint>();
            var codeRequested = new TaskCompletionSource<bool>();
            var responderDone = new TaskCompletionSource<IPeerConnection>();
            var initiatorDone = new TaskCompletionSource<IPeerConnection>();
            responder.VerificationCodeGenerated += c => code.TrySetResult(c);
            initiator.VerificationCodeRequested += () => codeRequested.TrySetResult(true);
            responder.PairingFinished += (connection, attempts, delay, kind, lost, entered) => responderDone.TrySetResult(connection);
            initiator.PairingFinished += (connection, attempts, delay, kind, lost, entered) => initiatorDone.TrySetResult(connection);

            using (var cts = new CancellationTokenSource())
            {
                var responderTask = Task.Run(() => responder.Start(cts.Token));
                initiator.Cancel(cts.Token);

                Assert.True(code.Task.Wait(30000), "the old PC shows a verification code");
                Assert.True(codeRequested.Task.Wait(30000), "the new PC asks for the code");
                initiator.SetPriority(code.Task.Result);

                Assert.True(Task.WaitAll(new Task[] { responderDone.Task, initiatorDone.Task }, 60000), "both PCs finish pairing");
                Assert.NotNull(responderDone.Task.Result);
                Assert.NotNull(initiatorDone.Task.Result);
                cts.Cancel();
                responderDone.Task.Result.Dispose();
                initiatorDone.Task.Result.Dispose();
                responderTask.Wait(10000);
                responder.Dispose();
                initiator.Dispose();
            }
        }
    }
}
