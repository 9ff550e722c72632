/*
 * Builds the wireless-connection inspection scenario. Its test items come from the shared
 * HwInspect_TestItemUtils instance for this item, with a HwInspect_TestUtils for the index and an
 * empty history, and TotalProgress is the rounded mean of the items' progress.
 */
using SolveZa.Manager;
using MelleTro.Model.HwTest;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace MelleTro.Model.Inspect
{
    [DataContract]
    internal class WifiConnItem : InspectItem
    {
        private static readonly string className = "Wireless";
        public WifiConnItem(int index)
        {
            // A failure is logged, and fields assigned before it keep their values.
            try
            {
                this.IsShowHomePageKey = true;
                this.Index = index;
                this.MainBtnText = ScenarioName.Wireless;
                this.TestItemColle = HwInspect_TestItemUtils.GetInstance().GetTestColle(this);
                this.TestUtils = new HwInspect_TestUtils(index);
                this.TestItemColleHistory = new ObservableCollection<HwTestItem>();
                // Runs after TestItemColle is assigned, since it reads that collection.
                TotalProgress = GetTotalProgress(this.TestItemColle);
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(WifiConnItem.className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Midpoints round to even, so progress values 100 and 5 give 52.5, which rounds to 52. An
        /// empty collection divides 0 by 0 and yields NaN.
        /// </summary>
        private double GetTotalProgress(ObservableCollection<HwTestItem> testItemColle)
        {
            double result = 0;
            foreach (var item in testItemColle)
            {
                result = result + item.progress;
            }
            return Math.Round(result / testItemColle.Count, 0);
        }
    }
}
