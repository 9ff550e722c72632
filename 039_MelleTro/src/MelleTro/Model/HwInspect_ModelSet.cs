/*
 * Builds the list of inspection items offered for the current machine from global values held in
 * DiagnosisRoot. Nothing is added when g_serVersion is null or empty. Otherwise the items depend
 * on g_isMB, the PC type and WLAN hex codes, the battery hex code and the model name. Each item
 * receives items.Count when it is created, which is its zero-based position in the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using MelleTro.Model.Inspect;
using SolveZa.DiagnosisService;

namespace MelleTro.Model
{
    public class HwInspect_ModelSet
    {
        private String className = "HwInspect_ModelSet";

        /// <summary>
        /// Creates a new collection on every call, so the result reflects the DiagnosisRoot values
        /// at the time of the call.
        /// </summary>
        public ObservableCollection<InspectItem> GetCollection()
        {
            ObservableCollection<InspectItem> items = new ObservableCollection<InspectItem>();

            if (!string.IsNullOrEmpty(DiagnosisRoot.g_serVersion))
            {
                // When g_isMB is 1, only the Wi-Fi item is added here, so the list is Wi-Fi,
                // EightinOne and OneClick at indices 0 to 2.
                if (DiagnosisRoot.g_isMB == 1)
                {
                    items.Add(new WifiConnItem(items.Count));
                }
                else
                {
                    items.Add(new BlueScreenItem(items.Count));
                    items.Add(new SystemSlowItem(items.Count));
                    // The Wi-Fi item is skipped only when the PC type is "3" and the WLAN code is
                    // "3001"; every other combination adds it.
                    if (DiagnosisRoot.g_pcTypeHex.Equals("3"))
                    {
                        if (!DiagnosisRoot.g_wlanInfoHex.Equals("3001"))
                        {
                            items.Add(new WifiConnItem(items.Count));
                        }
                    }
                    else
                    {
                        items.Add(new WifiConnItem(items.Count));
                    }

                    // If Wi-Fi was skipped, later items shift down by one: the driver item gets
                    // index 2 instead of 3.
                    items.Add(new HwDriverItem(items.Count));
                    items.Add(new SystemNoRespItem(items.Count));
                    items.Add(new BootSlowItem(items.Count));
                    // The battery item is left out if the battery code is "6001" or the model name
                    // contains any of the four listed substrings; Contains is case-sensitive.
                    if (!(DiagnosisRoot.g_strBatteryHex.Equals("6001")) &&
                    !(DiagnosisRoot.g_modelName.Contains("X571")) && !(DiagnosisRoot.g_modelName.Contains("UX325JA")) &&
                    !(DiagnosisRoot.g_modelName.Contains("UX425JA")) && !(DiagnosisRoot.g_modelName.Contains("MJ401TA")))
                    {
                        items.Add(new BatteryItem(items.Count));
                    }
                }
                // Both branches end with these two items, so with every optional item present the
                // full branch gives indices 0 to 8.
                items.Add(new EightinoneItem(items.Count));
                items.Add(new OneClickTestItem(items.Count));
            }

            return items;
        }
    }
}
