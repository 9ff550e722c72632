/*
 * Builds the one-click test item, shown with the home page key. It gets this scenario's test
 * items, an empty history and its own HwInspect_TestUtils. A constructor exception is logged and
 * swallowed, leaving later properties unset.
 */
using SolveZa.Manager;
using MelleTro.Model.HwTest;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace MelleTro.Model.Inspect
{
    [DataContract]
    class OneClickTestItem : InspectItem
    {
        private const string className = "OneClick";

        public OneClickTestItem(int index)
        {
            try
            {
                IsShowHomePageKey = true;
                Index = index;
                MainBtnText = ScenarioName.OneClick;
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
        /// Mean progress of the items rounded to even. For example, 0 and 100 give 50. An empty
        /// collection yields NaN from 0 divided by 0.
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
