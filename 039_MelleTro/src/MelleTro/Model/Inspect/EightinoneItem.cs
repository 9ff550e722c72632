/*
 * Builds the customized scenario item, shown with the home page key. It gets its own test items,
 * an empty history and a HwInspect_TestUtils for running them. An exception is logged and
 * swallowed, so a half-built item can be returned.
 */
using SolveZa.Manager;
using MelleTro.Model.HwTest;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace MelleTro.Model.Inspect
{
    [DataContract]
    class EightinoneItem : InspectItem
    {
        private const string className = "Customized";

        public EightinoneItem(int index)
        {
            try
            {
                IsShowHomePageKey = true;
                Index = index;
                MainBtnText = ScenarioName.Customized;
                TestItemColle = HwInspect_TestItemUtils.GetInstance().GetTestColle(this);
                TestItemColleHistory = new ObservableCollection<HwTestItem>();
                TestUtils = new HwInspect_TestUtils(index);
                TotalProgress = GetTotalProgress(TestItemColle);
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, "Message = " + ex.Message + ", StackTrace = " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Mean item progress rounded half to even. For example, 33 and 34 average 33.5, which
        /// rounds to 34. An empty collection divides zero by zero and gives NaN.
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
