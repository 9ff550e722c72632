/*
 * Runs the Wi-Fi diagnostic in one of two modes, chosen by the service version and remembered in
 * Version. In mode '1', Start runs one hardware test, and Complete maps its HW codes to SW codes
 * and grades them with IsResultSuccess. In mode '2', Start runs ordered checks on a background
 * task that it waits on for up to 60 seconds, then starts a ping and reads signal quality and
 * standard match. Update later polls the ping until it finishes or times out and then calls
 * Complete. SetWifiResult merges all these results by a fixed priority.
 */
using System;
using System.Threading.Tasks;
using System.Timers;
using System.Runtime.Serialization;
using SolveZa.Manager;
using System.Runtime.InteropServices.ComTypes;

namespace MelleTro.Model.HwTest {
    [DataContract]
    class WifiTestItem : HwTestItem {

        private const string className = "WiFi";
        /// <summary>Host the Wi-Fi test pings: the setting "WifiPingHost", else the public host below.</summary>
        private static readonly string PingHost = System.Configuration.ConfigurationManager.AppSettings["WifiPingHost"] ?? "www.baidu.com";

        /// <summary>
        /// Raw result of the single mode '1' hardware test.
        /// </summary>
        [DataMember]
        private ASRTWifiTest resultData;

        [DataMember]
        private ASRTPingTest2 resultDataPing;

        [DataMember]
        private ASRTWifiStandardMatch2 resultDataWifeStand;

        /// <summary>
        /// Holds the latest mode '2' check result; each check overwrites it, so after an early stop
        /// it holds the failing check.
        /// </summary>
        [DataMember]
        private ASRTWifiTest2 resultData2;

        [DataMember]
        private ASWifiSignalQuality2 rTWifiSignalQuality2;

        /// <summary>
        /// Set by Start to '1' or '2'. At its default value, Complete only marks the item finished
        /// and grades nothing.
        /// </summary>
        private char Version;

        /// <summary>
        /// Counts ping polls in Update and is reset by each Start.
        /// </summary>
        private int count;

        public WifiTestItem(int _index = 0) {
            name = TestItemName.WIFI;
            progress = 0;
            index = _index;
            type = Type.Test;
            status = TestStatus.Init;
			result = ResultStatus.Normal;
		}

        public override void Complete() {
            try {
                status = TestStatus.Finish;
                progress = 100;
                // The remapping below runs before grading, so IsResultSuccess sees only the SW
                // codes. For example, "HW_WIFI_05" becomes "SW_WIFI_08", which grades as Error.
                if (Version == '1') {
                    if (symptomCode == "HW_WIFI_03") {
                        symptomCode = "SW_WIFI_09";
                    }

                    if (symptomCode == "HW_WIFI_04") {
                        symptomCode = "SW_WIFI_10";
                    }

                    if (symptomCode == "HW_WIFI_05") {
                        symptomCode = "SW_WIFI_08";
                    }

                    if (symptomCode == "HW_WIFI_07") {
                        symptomCode = "SW_WIFI_11";
                    }

                    if (symptomCode == "SW_WIFI_01") {
                        symptomCode = "SW_WIFI_12";
                    }

                    if (IsResultSuccess(symptomCode)) {
                        result = ResultStatus.Normal;
                    } else {
                        result = ResultStatus.Error;
                    }
                } else if (Version == '2') {
                    // In mode '2' the outcome comes entirely from SetWifiResult; the driver
                    // install is only triggered when the final code is "HW_WIFI_01".
                    SetWifiResult();

                    if (symptomCode == "HW_WIFI_01") {
                        InstallWifiDriver();
                    }
                    LogManager.WriteLine(className, "WifiTestItem Basic SymptomCode : " + symptomCode);
                    LogManager.WriteLine(className, "WifiTestItem StandardMatch SysptomCode : " + resultDataWifeStand?.SysptomCode);
                    LogManager.WriteLine(className, "WifiTestItem Signal Quality SysptomCode : " + rTWifiSignalQuality2?.SysptomCode);
                    LogManager.WriteLine(className, "WifiTestItem Ping SysptomCode : " + resultDataPing?.SysptomCode);
                }
            } catch (Exception e) {
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
        }

        /// <summary>
        /// The method is async void and does not block Complete. It runs the install on the
        /// platform thread pool using the service's shared instance rather than the test passed to
        /// Start, and logs any exception there.
        /// </summary>
        private async void InstallWifiDriver() {
            await Windows.System.Threading.ThreadPool.RunAsync(workItemHandler: (workItem) =>
            {
                try {
                    ASHWTest.GetInstance().InstallWIFIDriver2();
                } catch (Exception e) {
                    LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
                }
            });
        }

		public override void Start(ASHWTest hwTest) {
			try {
				type = Type.Test;
				status = TestStatus.Run;
				result = ResultStatus.Normal;
				count = 0;
				// Removing dots makes, for example, "2.0.8" into 208. A version that fails to
				// parse throws and ends in ServiceError below.
				if (Int32.Parse(hwTest.ServiceVersion().Replace(".", "")) == 208) {
					// old version
					Version = '1';
					resultData = new ASRTWifiTest(hwTest.WifiHWTestStart());
					symptomCode = resultData.SymptomCode;
					Complete();
				} else if (hwTest.ServiceVersionGet()[0] == '2') {
					// new version
					Version = '2';
                    // The checks run in the order 7, 5, 4, 6. The first result other than
                    // "HW_N_01" calls Complete and ends the task; the failing branch of
                    // SetWifiResult reads only resultData2, so the later results are not needed
                    // then.
                    var task = Task.Run(() => {
                        LogManager.WriteLine(className, ">>> WifiTestItem index = 7, WIFI_DRIVER_PROBLEM_CHECK");
                        resultData2 = new ASRTWifiTest2(hwTest.WifiHWTestStart2(7));
                        if (resultData2.SymptomCode != "HW_N_01") {
                            Complete();
                            return;
                        }
                        
                        LogManager.WriteLine(className, ">>> WifiTestItem index = 5, WIFI_AIRPLANE_CHECK");
                        resultData2 = new ASRTWifiTest2(hwTest.WifiHWTestStart2(5));
                        if (resultData2.SymptomCode != "HW_N_01") {
                            Complete();
                            return;
                        }

                        LogManager.WriteLine(className, ">>> WifiTestItem index = 4, WIFI_RADIO_SWITCH_CHECK");
                        resultData2 = new ASRTWifiTest2(hwTest.WifiHWTestStart2(4));
                        if (resultData2.SymptomCode != "HW_N_01") {
                            Complete();
                            return;
                        }

                        LogManager.WriteLine(className, ">>> WifiTestItem index = 6, WIFI_AP_CONNECT_CHECK");
                        resultData2 = new ASRTWifiTest2(hwTest.WifiHWTestStart2(6));
                        if (resultData2.SymptomCode != "HW_N_01") {
                            Complete();
                            return;
                        }

                        // Progress goes to 33 after the four checks and to 66 once the ping has
                        // started.
                        double startProgress = 33.0;
                        progress = double.Parse(Math.Round(startProgress, 0).ToString());
                        // A non-zero return from the first start retries with "-n 10 " put before
                        // the host.
                        if (hwTest.PingTestStartAsync2(PingHost) != 0) {
                            hwTest.PingTestStartAsync2("-n 10 " + PingHost);
                        }
                        progress += double.Parse(Math.Round(startProgress, 0).ToString());

                        LogManager.WriteLine(className, ">>> WifiTestItem wifi Signal Quality begin.");
                        rTWifiSignalQuality2 = new ASWifiSignalQuality2(hwTest.WifiOptimizationSignalQuality2());

                        LogManager.WriteLine(className, ">>> WifiTestItem wifi Standard Match begin.");
                        resultDataWifeStand = new ASRTWifiStandardMatch2(hwTest.WifiOptimizationStandardMatch2());

                        LogManager.WriteLine(className, ">>> WifiTestItem basic test completed.");
                    });

                    LogManager.WriteLine(className, $"Create a Task and Wait for wifi testing....");
                    // Wait blocks Start for up to 60 seconds. A faulted task makes Wait throw,
                    // which leads to ServiceError. A timeout does not stop the task, so it can
                    // still overwrite fields after the item is marked finished.
                    if (task.Wait(TimeSpan.FromSeconds(60))) {
                        LogManager.WriteLine(className, "WifiTestItem Completed within the allotted time.");
                    } else {
                        result = ResultStatus.Normal;
                        status = TestStatus.Finish;
                        progress = 100;
                        LogManager.WriteLine(className, "WifiTestItem timeout and be terminated.");
                    }
                } else {
					// old version
					Version = '1';
					resultData = new ASRTWifiTest(hwTest.WifiHWTestStart());
					symptomCode = resultData.SymptomCode;
					Complete();
				}
			} catch (Exception) {
				status = TestStatus.Finish;
				result = ResultStatus.ServiceError;
			}
		}

		public override async Task Stop(ASHWTest test) {
            try {
                await Task.Run(() => {
                    status = TestStatus.Finish;
                    result = ResultStatus.Stop;
                });
            } catch (Exception e) {
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
        }

        /// <summary>
        /// Polls only services whose version starts with '2'. The ping result is stored before
        /// Complete so that SetWifiResult can read its code.
        /// </summary>
        public override void Update(ASHWTest test) {
            try {
                if (test.ServiceVersionGet()[0] == '2') {
                    count++;
                    resultDataPing = new ASRTPingTest2(test.PingTestResultGet2());
                    if (resultDataPing.State == 1) {
                        // State 1 is polled until count passes 30, so Complete runs on the 31st
                        // poll. State 2 completes at once, and Complete always runs before the
                        // ping is stopped.
                        if (count > 30) {
                            LogManager.WriteLine(className, $"Ping test timeout and terminate test, count = {count}");
                            Complete();
                            test.PingTestStop2();
                        }
                    } else if (resultDataPing.State == 2) {
                        LogManager.WriteLine(className, $"Ping... State = {resultDataPing.State}");
                        Complete();
                        test.PingTestStop2();
                    }
                    LogManager.WriteLine(className, $"Ping... State = {resultDataPing.State}");
                }
            } catch (Exception e) {
                LogManager.WriteLine(className, "Message = " + e.Message + ", StackTrace = " + e.StackTrace);
            }
        }

        /// <summary>
        /// Only the listed codes fail and every other code passes, including "HW_N_01". A null code
        /// throws on Equals, which Complete's catch logs.
        /// </summary>
        protected override bool IsResultSuccess(string symptomCode = null) {
			if (symptomCode.Equals("HW_WIFI_01") ||
				symptomCode.Equals("SW_WIFI_09") ||
				symptomCode.Equals("SW_WIFI_10") ||
				symptomCode.Equals("SW_WIFI_08") ||
				symptomCode.Equals("SW_WIFI_11") ||
				symptomCode.Equals("SW_WIFI_12") ||
				symptomCode.Equals("SW_WIFI_03") ||
				symptomCode.Equals("SW_WIFI_05")) {
				return false;
			}
			return true;
		}

        /// <summary>
        /// When the basic checks passed ("HW_N_01"), the first match wins in this order: signal
        /// quality, standard match, ping, otherwise Normal. This branch reads all three later
        /// results, so a null one throws and Complete only logs it. For example, a signal code
        /// "HW_WIFI_08" gives Suggestion with "SW_WIFI_02" whatever the ping says.
        /// </summary>
        private void SetWifiResult() {
            if (resultData2.SymptomCode.Equals("HW_N_01")) {
                result = ResultStatus.Normal;
                symptomCode = resultData2.SymptomCode;
                // Records the signal code before branching; only the "HW_WIFI_08" branch below
                // rewrites it.
                wifisignalsymptomCode = rTWifiSignalQuality2.SysptomCode;
                if (rTWifiSignalQuality2.SysptomCode.Equals("SW_WIFI_02") || rTWifiSignalQuality2.SysptomCode.Equals("SW_WIFI_08")) {
                    result = ResultStatus.Suggestion;
                    symptomCode = rTWifiSignalQuality2.SysptomCode;
                } else if (rTWifiSignalQuality2.SysptomCode.Equals("HW_WIFI_08")) {
                    result = ResultStatus.Suggestion;
                    wifisignalsymptomCode = "SW_WIFI_02";
                    symptomCode = "SW_WIFI_02";
                } else if (resultDataWifeStand.SysptomCode.Equals("SW_WIFI_05") || resultDataWifeStand.SysptomCode.Equals("SW_WIFI_08")) {
                    result = ResultStatus.Suggestion;
                    wifiMatchsymptomCode = resultDataWifeStand.SysptomCode;
                    symptomCode = resultDataWifeStand.SysptomCode;
                } else if (resultDataPing.SysptomCode.Equals("SW_WIFI_04")) {
                    result = ResultStatus.Suggestion;
                    symptomCode = resultDataPing.SysptomCode;
                } else {
                    result = ResultStatus.Normal;
                    symptomCode = resultData2.SymptomCode;
                }
            } else {
                // A failed basic check gives Error only for these three codes; every other failing
                // code gives Suggestion.
                if (resultData2.SymptomCode.Equals("HW_WIFI_01") || resultData2.SymptomCode.Equals("HW_WIFI_02") || resultData2.SymptomCode.Equals("HW_WIFI_06")) {
                    result = ResultStatus.Error;
                    symptomCode = resultData2.SymptomCode;
                } else {
                    result = ResultStatus.Suggestion;
                    symptomCode = resultData2.SymptomCode;
                }
            }
        }
    }
}
