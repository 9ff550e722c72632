namespace Migration
{
    using App.Markers;

    /// <summary>This PC's connected wired and wireless adapters for the network pre-check (empty names: none).</summary>
    public sealed partial class NetworkRequest
    {
        public LanguageSetting Lan { get; set; }

        public WifiStatus Wifi { get; set; }
    }
}
