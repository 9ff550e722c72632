/*
 * Plain settable data for one check setting: an identifier, registry entries, the SpiEnabled flag
 * and backup registry entries.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Migration
{
	 [ExcludeFromCodeCoverage]
	 public sealed class CheckSettings
	 {
		 public string SettingId { get; set; }
		 public List<string> Registry { get; set; }
		 public bool SpiEnabled { get; set; }
		 public List<string> RegBackUp { get; set; }
	 }
}
