using System;
using System.Diagnostics;
using System.IO;
using Torritix.ServiceOS.Exceptions;
using Torritix.Services.SupportAssist.CommunicationPipe;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.SupportAssistAgentCore.Communications;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

namespace Torritix.Services.SupportAssist.SupportAssistWebServer.Tests
{
    /// <summary>
    /// The agent's Excalibur handler with the helper (029) started as the handler starts it, from this folder; the helper
    /// asks the agent's pipe (served here by the agent's ApiMessageCommunicator under the run's own TMPDIR, see
    /// tests/Directory.Build.props) for its launch arguments.
    /// </summary>
    public class ExcaliburHandlerTests
    {
        [Fact]
        public void UIRequest_StartsTheHelper_AndItsReplyGoesBackToTheUI()
        {
            Directory.CreateDirectory(Path.GetTempPath());
            var pipe = new CommunicationPipeServer(new ApiMessageCommunicator(Agent.Sessions));
            pipe.Start();
            try
            {
                using (var ui = new Agent.Client(ClientSource.UIClient))
                {
                    BaseModel request = ui.Send("Excalibur", "ExcaliburInitialization", sequence: 3);
                    Assert.Equal(MessageType.Ack, ui.Next().MetaData.MessageType);

                    BaseModel reply = ui.Next(90);
                    Assert.NotNull(reply);
                    Assert.Equal(MessageType.Response, reply.MetaData.MessageType);
                    Assert.Equal(ClientSource.UIClient, reply.MetaData.Target);
                    Assert.Equal(3, reply.MetaData.SequenceNumber);
                    Assert.Equal("ExcaliburInitialization", reply.MessageHeader.Command);
                    Assert.True(Agent.Sessions.IsClientConnected(ClientSource.Core)); // the helper joined as Core
                    // Here 007 refuses ServiceOS before Windows 10 (Utils.IsServiceOSSupported): the not-supported reply.
                    Assert.False(reply.MessageHeader.Status);
                    Assert.False((bool)reply.MessageHeader.Message[EExcaliburMessage.IsExcaliburSupported.ToString()]);
                    Assert.Contains(nameof(NotSupportedSystemException), (string)reply.MessageHeader.ErrorDetails.ErrorNumber);
                    Assert.False(reply.MessageHeader.Message.ContainsKey(EExcaliburMessage.MessageID.ToString()));
                }
            }
            finally
            {
                pipe.Stop();
                StopHelper();
            }
        }

        /// <summary>Ends the helper this process started (it would wait two minutes for a UI process).</summary>
        private static void StopHelper()
        {
            string helper = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SupportAssistExcalibur.exe");
            string self = Process.GetCurrentProcess().Id.ToString();
            foreach (string folder in Directory.GetDirectories("/proc"))
            {
                try
                {
                    string stat = File.ReadAllText(Path.Combine(folder, "stat"));
                    if (stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1] == self && File.ReadAllText(Path.Combine(folder, "cmdline")).Contains(helper))
                    {
                        Process.GetProcessById(int.Parse(Path.GetFileName(folder))).Kill();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
