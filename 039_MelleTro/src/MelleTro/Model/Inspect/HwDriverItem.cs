/*
 * Builds the driver inspect item. IsShowHomePageKey is never set, so it stays false. The
 * constructor fetches this scenario's test items, attaches its own HwInspect_TestUtils and
 * computes initial progress. An exception is logged, and the properties after the failing step
 * stay unset.
 */
using SolveZa.Manager;
using MelleTro.Model.HwTest;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace MelleTro.Model.Inspect
{
    [DataContract]
    class HwDriverItem : InspectItem
    {

        private const string className = "Driver";

        public HwDriverItem(int index)
        {
            try
            {
                Index = index;
                MainBtnText = ScenarioName.Driver;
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
        /// Averages item progress and rounds to even. For example, 20 and 40 give 30. An empty
        /// collection gives NaN.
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
