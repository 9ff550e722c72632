/*
 * Holds the serializable state shared by every inspect scenario: display text and images, the test
 * and history collections, date fields, and flags for test and report state. The KnownType entries
 * let DataContractSerializer rebuild the listed subclasses from data typed as InspectItem.
 * TestUtils has no DataMember, so it is not saved and is null after deserialization.
 */
using MelleTro.Model.HwTest;
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Windows.UI.Xaml;

namespace MelleTro.Model.Inspect
{
    [DataContract]
    [KnownType(typeof(BatteryItem))]
    [KnownType(typeof(BlueScreenItem))]
    [KnownType(typeof(BootSlowItem))]
    [KnownType(typeof(HwDriverItem))]
    [KnownType(typeof(SystemNoRespItem))]
    [KnownType(typeof(SystemSlowItem))]
    [KnownType(typeof(WifiConnItem))]
    [KnownType(typeof(EightinoneItem))]
    [KnownType(typeof(OneClickTestItem))]
    public abstract class InspectItem
    {
        [DataMember]
        public bool IsShowHomePageKey { get; set; }
        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public String AppbarImgUrl { get; set; }

        [DataMember]
        public String MainBtnText { get; set; }

        [DataMember]
        public String MainBtnImgUrl { get; set; }

        [DataMember]
        public string MainPageEventCatlog { get; set; }

        [DataMember]
        public String TestDescText { get; set; }

        [DataMember]
        public String HintText { get; set; }

        [DataMember]
        public ObservableCollection<HwTestItem> TestItemColle { get; set; }

        [DataMember]
        public ObservableCollection<HwTestItem> TestItemColleHistory { get; set; }

        [DataMember]
        public String Date { get; set; }

        [DataMember]
        public Visibility DateVisibility { get; set; }

        [DataMember]
        public DateTime Datetime { get; set; }

        [DataMember]
        public bool IsHistoryRecord { get; set; }

        [DataMember]
        public Visibility IsShowDate { get; set; }

        [DataMember]
        public Visibility MainPageOtherProblem { get; set; }

        [DataMember]
        public String ProbImgPth { get; set; }

        [DataMember]
        public bool IsEnable { get; set; }

        [DataMember]
        public bool IsStartFromMainPage { get; set; }

        [DataMember]
        public bool IsStartTest { get; set; }

        [DataMember]
        public double CardWidth { get; set; }

        [DataMember]
        public bool IsTesting { get; set; }

        [DataMember]
        public bool IsTestComplete { get; set; }

        [DataMember]
        public bool? IsReportChecked { get; set; }

        /// <summary>
        /// DataContractSerializer skips constructors and field initializers, so a deserialized item
        /// takes NeedTest from the data. A missing value leaves it false; the initializer applies
        /// only to items built with new.
        /// </summary>
        [DataMember]
        public bool NeedTest = true;

        [DataMember]
        public double TotalProgress { get; set; }

        [DataMember]
        public bool IsStoping { get; set; }

        /// <summary>
        /// Runs this scenario's tests. Subclass constructors create it, and it is not saved with
        /// the item.
        /// </summary>
        public HwInspect_TestUtils TestUtils { get; set; }

        /// <summary>
        /// Fills IsReportChecked only when the data left it null. An empty MainBtnText gives false;
        /// any other value, null included, gives true.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext c)
        {
            if (!IsReportChecked.HasValue)
            {
                if (MainBtnText == "")
                {
                    IsReportChecked = false;
                }
                else
                {
                    IsReportChecked = true;
                }
            }
        }

    }

}
