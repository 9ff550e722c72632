namespace Migration
{
    /// <summary>This PC's power state for the battery pre-check: "1" on mains power, "0" on battery.</summary>
    public sealed class BatteryRequest
    {
        public string PowerLineStatus { get; set; }

        public string BatteryLifePercent { get; set; }
    }
}
