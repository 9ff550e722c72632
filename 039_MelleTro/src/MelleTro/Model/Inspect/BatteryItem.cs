/*
 * Builds the battery-problem inspect item. The constructor sets its display fields, fetches this
 * scenario's test items, gives it its own HwInspect_TestUtils and computes its starting progress.
 * Any exception is logged and swallowed, leaving the later properties unset.
 */
using SolveZa.Manager;
using MelleTro.Model.HwTest;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace MelleTro.Model.Inspect
{
    [DataContract]
    class BatteryItem : InspectItem
    {
        private const string className = "BatteryProblem";

        public BatteryItem(int index)
        {
            try
            {
                MainBtnText = ScenarioName.BatteryProblem;
                IsShowHomePageKey = false;
                Index = index;
                TestItemColleHistory = new ObservableCollection<HwTestItem>();
                TestItemColle = HwInspect_TestItemUtils.GetInstance().GetTestColle(this);
                TestUtils = new HwInspect_TestUtils(index);
                TotalProgress = GetTotalProgress(TestItemColle);
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }

        }
        /// <summary>
        /// Averages item progress and rounds half to even. For example, progresses 0 and 25 give
        /// 12.5, which Math.Round turns into 12. An empty collection divides 0 by 0 and yields NaN.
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
