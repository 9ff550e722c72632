using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Migration;
using Xunit;

namespace CalvaDex.Tests
{
    /// <summary>
    /// Code regeneration and the back-off after wrong codes, through the two PCs' managers: the old
    /// PC regenerates its code, the new PC keeps entering the stale one and is refused, with a
    /// back-off from the second failure on (capped by MaximumBackoffDurationInSeconds = 5 in
    /// App.config); once it has passed, the regenerated code pairs.
    /// </summary>
    public class PairingBackoffTests
    {
        [Fact]
        public void StaleCodeIsRefusedWithBackoffAndRegeneratedCodePairs()
        {
            Loggers.Ensure();
            Database.Ensure();
            var responder = (PairingManager)Activator.CreateInstance(typeof(PairingManager), true);
            var initiator = (PairingManager)Activator.CreateInstance(typeof(PairingManager), true);
            var codes = new BlockingCollection<uint>();
            var requested = new ManualResetEventSlim();
            var results = new BlockingCollection<Tuple<IPeerConnection, int, long>>();
            var responderDone = new TaskCompletionSource<IPeerConnection>();
            responder.VerificationCodeGenerated += c => codes.Add(c);
            initiator.VerificationCodeRequested += () => requested.Set();
            initiator.PairingFinished += (connection, attempts, delay, kind, lost, entered) => results.Add(Tuple.Create(connection, attempts, delay));
            responder.PairingFinished += (connection, attempts, delay, kind, lost, entered) => { if (connection != null) responderDone.TrySetResult(connection); };

            using (var cts = new CancellationTokenSource())
            {
                var responderTask = Task.Run(() => responder.Start(cts.Token));
                initiator.Cancel(cts.Token);
                Assert.True(codes.TryTake(out uint staleCode, 30000), "the old PC shows a verification code");
                Assert.True(requested.Wait(30000), "the new PC asks for the code");

                responder.Stop();
                Assert.True(codes.TryTake(out uint newCode, 10000), "the old PC shows a regenerated code");

                // Attempts 1 and 2 come back at once; the back-off set after the second failure
                // (2^3 s, capped at 5 s) comes with the third refusal and blocks code entry.
                var expectedBackoffs = new long[] { 0, 0, 5 };
                for (int attempt = 1; attempt <= 3; attempt++)
                {
                    initiator.SetPriority(staleCode);
                    Assert.True(results.TryTake(out var refused, 30000), "the new PC hears the refusal");
                    Assert.Null(refused.Item1);
                    Assert.Equal(attempt, refused.Item2);
                    Assert.Equal(expectedBackoffs[attempt - 1], refused.Item3);
                }

                Assert.Throws<CalvaDexException>(() => initiator.SetPriority(newCode));
                // Code entry opens again once the back-off has passed.
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    try { initiator.SetPriority(newCode); return true; }
                    catch (CalvaDexException) { Thread.Sleep(200); return false; }
                }, 30000), "code entry opens again after the back-off");
                Assert.True(results.TryTake(out var paired, 30000), "the new PC hears the outcome");
                Assert.NotNull(paired.Item1);
                Assert.True(responderDone.Task.Wait(30000), "the old PC finishes pairing");

                cts.Cancel();
                paired.Item1.Dispose();
                responderDone.Task.Result.Dispose();
                responderTask.Wait(10000);
                responder.Dispose();
                initiator.Dispose();
            }
        }
    }
}
