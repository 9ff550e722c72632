using Newtonsoft.Json.Linq;
using SolveZa.Helper;
using SolveZa.Manager;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace MelleTro.Tests
{
    public class LocalServerTests : IClassFixture<LocalServer>
    {
        private readonly LocalServer server;
        public LocalServerTests(LocalServer server) { this.server = server; }

        private static object StartTest(string scenario, params string[] items) =>
            new { Method = "StartTest", website = "www", domain = "Global", Scenario = scenario, TestItems = items };

        /// <summary>Ends any test still running and waits until the manager takes a new one.</summary>
        private async Task Ready()
        {
            await server.Inspect(new { Method = "StopTest" });
            var clock = Stopwatch.StartNew();
            while ((string)(await server.Inspect(new { Method = "GetScenarios" }))["Result"]["Action"] != "SUCCESS" && clock.Elapsed < TimeSpan.FromSeconds(30))
            {
                await server.Inspect(new { Method = "GetTestResult" });
                await Task.Delay(300);
            }
        }

        /// <summary>Polls GetTestResult until the finished result has been read; returns the polls.</summary>
        private async Task<JObject[]> RunToEnd(TimeSpan limit)
        {
            var polls = new System.Collections.Generic.List<JObject>();
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed < limit)
            {
                JObject r = (JObject)(await server.Inspect(new { Method = "GetTestResult" }))["Result"];
                if ((string)r["Action"] != "SUCCESS") return polls.ToArray();
                polls.Add(r);
                await Task.Delay(300);
            }
            throw new TimeoutException("test did not finish");
        }

        [Fact]
        public async Task Diagnosis_RunsTheScenarioItemsOneAtATimeAndCanBeStopped()
        {
            await Ready();
            JObject scenarios = (JObject)(await server.Inspect(new { Method = "GetScenarios" }))["Result"];
            Assert.Equal("SUCCESS", (string)scenarios["Action"]);
            Assert.Contains("SCENARIO_CUSTOMIZED", scenarios["ScenarioList"].Select(s => (string)s["Name"]));

            JObject start = await server.Inspect(StartTest("SCENARIO_SLOWBOOT", "TESTITEM_BOOTTIMECHECK", "TESTITEM_TASKSCHEDULERCHECK"));
            Assert.Equal("SUCCESS", (string)start["Result"]["Action"]);
            JObject[] polls = await RunToEnd(TimeSpan.FromSeconds(30));
            Assert.All(polls, p => Assert.True(p["TestItems"].Count(i => (string)i["Status"] == "Run") <= 1));
            JObject last = polls.Last();
            Assert.Equal(new[] { "TESTITEM_BOOTTIMECHECK", "TESTITEM_TASKSCHEDULERCHECK" }, last["TestItems"].Select(i => (string)i["Name"]));
            Assert.All(last["TestItems"], i => Assert.Equal("Finish", (string)i["Status"]));

            Assert.Equal("SUCCESS", (string)(await server.Inspect(StartTest("SCENARIO_CUSTOMIZED", "TESTITEM_MEMORY")))["Result"]["Action"]);
            Assert.Equal("SUCCESS", (string)(await server.Inspect(new { Method = "StopTest" }))["Result"]["Action"]);
            Assert.Equal("FAIL_TestStopping", (string)(await server.Inspect(new { Method = "GetScenarios" }))["Result"]["Action"]);
            await RunToEnd(TimeSpan.FromSeconds(20));
            Assert.Equal("FAIL_StateError", (string)(await server.Inspect(new { Method = "StopTest" }))["Result"]["Action"]);
        }

        [Fact]
        public async Task Diagnosis_StopsWhenTheCallingBrowserExits()
        {
            await Ready();
            string expires = LocalServer.Expires(TimeSpan.FromMinutes(10));
            string url = $"{server.BaseUrl}web/Diagnosis/Inspect?expires={expires}&signature={LocalServer.Sign("Inspect", expires)}";
            string body = JObject.FromObject(StartTest("SCENARIO_CUSTOMIZED", "TESTITEM_MEMORY", "TESTITEM_SYSTEMCHECK")).ToString(Newtonsoft.Json.Formatting.None);
            string script = Path.Combine(Path.GetTempPath(), $"melletro-browser-{Guid.NewGuid():N}.cs");
            File.WriteAllText(script, "var c = new System.Net.WebClient(); c.Headers.Add(\"Origin\", \"" + LocalServer.Origin + "\");\n" +
                "c.Headers.Add(\"Content-Type\", \"application/json\"); System.Console.Out.Write(c.UploadString(\"" + url + "\", " + Newtonsoft.Json.JsonConvert.ToString(body) + "));\n");
            try
            {
                // a short-lived trusted peer (the same runtime as this test) starts the test and exits
                var browser = Process.Start(new ProcessStartInfo("csharp", script) { UseShellExecute = false, RedirectStandardOutput = true });
                string reply = browser.StandardOutput.ReadToEnd();
                browser.WaitForExit();
                JObject started = JObject.Load(new Newtonsoft.Json.JsonTextReader(new StringReader(reply))); // the reply, without what the runtime adds
                Assert.Equal("SUCCESS", (string)started["Result"]["Action"]);

                string stopped = $"ProcessID({browser.Id}) not exist, stop test.";
                var clock = Stopwatch.StartNew();
                while (!File.ReadAllText(server.TraceLog).Contains(stopped) && clock.Elapsed < TimeSpan.FromSeconds(15))
                    await Task.Delay(200);
                Assert.Contains(stopped, File.ReadAllText(server.TraceLog));
                while ((string)(await server.Inspect(new { Method = "GetScenarios" }))["Result"]["Action"] != "SUCCESS" && clock.Elapsed < TimeSpan.FromSeconds(30))
                    await Task.Delay(300);
                Assert.Equal("FAIL_StateError", (string)(await server.Inspect(new { Method = "GetTestResult" }))["Result"]["Action"]);
            }
            finally
            {
                File.Delete(script);
            }
        }

        [Fact]
        public async Task TestItems_ComputeTheirResultsFromTheMeasurements()
        {
            await Ready();
            JObject start = await server.Inspect(StartTest("SCENARIO_CUSTOMIZED", "TESTITEM_MEMORY", "TESTITEM_BLUETOOTH", "TESTITEM_SYSTEMCHECK"));
            Assert.Equal("SUCCESS", (string)start["Result"]["Action"]);
            JObject last = (await RunToEnd(TimeSpan.FromSeconds(90))).Last();
            var items = last["TestItems"].ToDictionary(i => (string)i["Name"]);

            // SYSTEMCHECK runs as its own items
            Assert.Contains("TESTITEM_DRIVER", items.Keys);
            Assert.Contains("TESTITEM_BOOTTIMECHECK", items.Keys);
            Assert.Contains("TESTITEM_APPUSAGE", items.Keys);
            Assert.DoesNotContain("TESTITEM_SYSTEMCHECK", items.Keys);
            Assert.All(items.Values, i => Assert.Equal("Finish", (string)i["Status"]));
            Assert.All(items.Values, i => Assert.NotEqual("ServiceError", (string)i["Result"]));

            Assert.Equal("Normal", (string)items["TESTITEM_MEMORY"]["Result"]);
            bool hasBluetooth = Directory.Exists("/sys/class/bluetooth") && Directory.GetFileSystemEntries("/sys/class/bluetooth", "hci*").Any();
            Assert.Equal(hasBluetooth ? "Normal" : "Error", (string)items["TESTITEM_BLUETOOTH"]["Result"]);
            Assert.True((int)items["TESTITEM_BOOTTIMECHECK"]["ExtraInfo"]["DIAG_HEADER_BOOTTIME"] >= 0);
        }

        [Fact]
        public async Task Diagnosis_UnknownTestItemsAreRefused_AndTheManagerStaysReady()
        {
            await Ready();
            JObject start = await server.Inspect(StartTest("SCENARIO_CUSTOMIZED", "TESTITEM_NONE"));
            Assert.Equal("FAIL_WrongParamter", (string)start["Result"]["Action"]);
            Assert.Equal("SUCCESS", (string)(await server.Inspect(new { Method = "GetScenarios" }))["Result"]["Action"]);
        }

        [Fact]
        public async Task Diagnosis_RefusesWhileAnotherClientOccupiesTheService()
        {
            const string occupancy = "/tmp/ASHWTestWin32.occupied"; // the stand-in's cross-process lock
            await Ready();
            File.WriteAllText(occupancy, $"1 {DateTimeOffset.UtcNow.AddMinutes(1).ToUnixTimeSeconds()}\n");
            try
            {
                JObject start = await server.Inspect(StartTest("SCENARIO_CUSTOMIZED", "TESTITEM_MEMORY"));
                Assert.Equal("FAIL_ServiceOccupied", (string)start["Result"]["Action"]);
            }
            finally
            {
                File.Delete(occupancy);
            }
        }

        [Fact]
        public async Task Update_ScansInstallsAndDeclinesAnUnneededReboot()
        {
            JObject scan = await server.Call(HttpMethod.Post, "Update", "StartScan", new { website = "www", domain = "Global" });
            Assert.Equal("SUCCESS", (string)scan["Result"]["Result"]);
            JObject result = null;
            for (int i = 0; i < 300; i++)
            {
                result = (JObject)(await server.Call(HttpMethod.Get, "Update", "GetScanResult"))["Result"];
                if ((string)result["ScanStatus"] != "SCANNING") break;
                await Task.Delay(100);
            }
            Assert.Equal("SCANCOMPLETE", (string)result["ScanStatus"]);
            Assert.Equal(0, (int)result["UpdateCount"]);

            Assert.Equal("SUCCESS", (string)(await server.Call(HttpMethod.Post, "Update", "StartInstall"))["Result"]["Result"]);
            Assert.Equal("INSTALLED", (string)(await server.Call(HttpMethod.Get, "Update", "GetInstallResult"))["Result"]["InstallStatus"]);
            Assert.Equal("REJECT_NONEED", (string)(await server.Call(HttpMethod.Get, "Update", "StartReboot"))["Result"]["Result"]);

            JObject bad = await server.Call(HttpMethod.Post, "Update", "StartScan", new { website = "www", domain = "Mars" });
            Assert.Equal("REJECT_INVALIDREQUEST", (string)bad["Result"]["Result"]);
        }

        [Fact]
        public async Task MachineStatus_ReportsTheDiagnosisAndUpdateServices()
        {
            JObject diagnosis = await server.Call(HttpMethod.Get, "MachineStatus", "Diagnosis");
            Assert.Equal("SUCCESS", (string)diagnosis["Status"]);
            Assert.Equal("AVAILABLE", (string)diagnosis["Result"]["Status"]);
            Assert.Equal("AVAILABLE", (string)(await server.Call(HttpMethod.Get, "MachineStatus", "Update"))["Result"]["Status"]);
        }

        [Theory]
        [InlineData(-60, true, "SIGNATUREEXPIRED")]
        [InlineData(7 * 3600, true, "SIGNATUREEXPIRED")]
        [InlineData(600, false, "SIGNATUREINVALID")]
        public async Task Token_OutsideTheWindowOrBadlySignedIsRefused(int expiresIn, bool validSignature, string message)
        {
            string expires = LocalServer.Expires(TimeSpan.FromSeconds(expiresIn));
            string signature = validSignature ? LocalServer.Sign("StartScan", expires) : LocalServer.Sign("StartInstall", expires);
            var response = await server.Send(HttpMethod.Post, "web/Update/StartScan", "{}", query: $"expires={expires}&signature={signature}");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            JObject reply = JObject.Parse(await response.Content.ReadAsStringAsync());
            Assert.Equal("FAIL", (string)reply["Status"]);
            Assert.Equal(message, (string)reply["Message"]);
        }

        [Fact]
        public async Task Token_MissingIsABadRequest()
        {
            var response = await server.Send(HttpMethod.Post, "web/Diagnosis/Inspect", "{\"Method\":\"GetScenarios\"}");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [Fact]
        public async Task Origin_NotListedOrMissingIsForbidden_ListedGetsCors()
        {
            Assert.Equal(HttpStatusCode.Forbidden, (await server.Send(HttpMethod.Get, "web/MachineStatus/Diagnosis", origin: "https://evil.example")).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await server.Send(HttpMethod.Get, "web/MachineStatus/Diagnosis", origin: null)).StatusCode);
            var preflight = await server.Send(HttpMethod.Options, "web/MachineStatus/Diagnosis");
            Assert.Equal(HttpStatusCode.OK, preflight.StatusCode);
            Assert.Equal(LocalServer.Origin, preflight.Headers.GetValues("Access-Control-Allow-Origin").Single());
        }

        [Fact]
        public async Task Peer_WhoseExecutableIsNotTrustedIsForbidden()
        {
            ProcessHelper.TrustedExecutables.Remove(server.SelfExe);
            try
            {
                Assert.Equal(HttpStatusCode.Forbidden, (await server.Send(HttpMethod.Get, "web/MachineStatus/Diagnosis")).StatusCode);
            }
            finally
            {
                ProcessHelper.TrustedExecutables.Add(server.SelfExe);
            }
            Assert.Equal(HttpStatusCode.OK, (await server.Send(HttpMethod.Get, "web/MachineStatus/Diagnosis")).StatusCode);
        }

        [Fact]
        public void Logging_GoesThroughTheLiveUpdateTraceChannel()
        {
            string marker = Guid.NewGuid().ToString("N");
            LogManager.WriteLine("LoggingTest", marker);
            Assert.Contains(File.ReadAllLines(server.TraceLog), l => l.Contains("[SolveZa][LoggingTest][") && l.EndsWith(marker));
        }
    }
}
