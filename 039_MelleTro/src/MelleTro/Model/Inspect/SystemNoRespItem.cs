/*
 * Builds the system-not-responding inspect item, hidden from the home page key. The constructor
 * fetches this scenario's test items, attaches its own HwInspect_TestUtils and computes starting
 * progress. An exception is logged and swallowed, leaving later properties unset.
 */
using SolveZa.Manager;
using MelleTro.Model.HwTest;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace MelleTro.Model.Inspect
{
    [DataContract]
    class SystemNoRespItem : InspectItem
    {
        private const string className = "SystemNotResp";

        public SystemNoRespItem(int index)
        {
            try
            {
                IsShowHomePageKey = false;
                Index = index;
                MainBtnText = ScenarioName.SystemNotResp;
                TestItemColle = HwInspect_TestItemUtils.GetInstance().GetTestColle(this);
                TestUtils = new HwInspect_TestUtils(index);
                TestItemColleHistory = new ObservableCollection<HwTestItem>();
                TotalProgress = GetTotalProgress(TestItemColle);
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }

        }
        /// <summary>
        /// Averages item progress and rounds half to even. For example, 0 and 5 give 2.5, which
        /// rounds to 2. An empty collection gives NaN.
        /// </summary>
        private double GetTotalProgress(ObservableCollection<HwTestItem> testItemColle)
        {
            double total = 0;
            foreach (var item in testItemColle)
            {
                total += item.progress;
            }
            return Math.Round(total / testItemColle.Count);
        }
    }
}
