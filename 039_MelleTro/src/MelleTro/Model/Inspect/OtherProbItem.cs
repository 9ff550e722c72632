/*
 * An inspect item marked as needing no test. Its button text is its own class-name constant, and
 * it gets a test collection but no TestUtils or progress.
 */
using System.Runtime.Serialization;

namespace MelleTro.Model.Inspect
{
    [DataContract]
    class OtherProbItem : InspectItem
    {
        private const string className = "Other";

        public OtherProbItem(int index)
        {
            IsShowHomePageKey = false;
            Index = index;
            NeedTest = false;
            MainBtnText = className;
            TestItemColle = HwInspect_TestItemUtils.GetInstance().GetTestColle(this);
        }
    }
}
