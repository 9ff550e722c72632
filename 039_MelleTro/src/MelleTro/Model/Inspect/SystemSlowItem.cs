/*
 * Builds the slow-system inspection scenario. The constructor gets its test items from the shared
 * HwInspect_TestItemUtils instance, creates test utilities for its index and an empty history, and
 * then averages the items' progress into TotalProgress.
 */
using SolveZa.Manager;
using MelleTro.Model.HwTest;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace MelleTro.Model.Inspect
{
    [DataContract]
    internal class SystemSlowItem : InspectItem
    {
        private static readonly string className = "SlowSystem";

        public SystemSlowItem(int index)
        {
            // Any exception is logged, and the item keeps whatever was assigned before the
            // failure.
            try
            {
                this.IsShowHomePageKey = true;
                this.Index = index;
                this.MainBtnText = ScenarioName.SlowSystem;
                this.TestItemColle = HwInspect_TestItemUtils.GetInstance().GetTestColle(this);
                this.TestUtils = new HwInspect_TestUtils(index);
                this.TestItemColleHistory = new ObservableCollection<HwTestItem>();
                // Comes last because it needs TestItemColle filled.
                TotalProgress = GetTotalProgress(this.TestItemColle);
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Math.Round sends midpoints to the even neighbour, so progress values 25 and 0 give 12.5,
        /// which rounds to 12. With no items the division is 0/0, so the result is NaN.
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
