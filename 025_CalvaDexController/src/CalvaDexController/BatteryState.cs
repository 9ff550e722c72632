namespace CalvaDexController
{
    /// <summary>The last battery charge reported by the battery worker.</summary>
    public sealed class BatteryState
    {
        public static BatteryState Instance { get; } = new BatteryState();

        public int? PreviousBatteryCharge { get; set; }
    }

    /// <summary>The battery worker's coded errors.</summary>
    public enum BatteryErrorCode
    {
        PercentageFetchFailure = 2461,
        StatusFetchFailure = 2496
    }

    /// <summary>Coded errors with their texts from the foundation's message table.</summary>
    public sealed class ErrorCatalog
    {
        public static ErrorCatalog Default { get; } = new ErrorCatalog();

        public CdmException GetError(BatteryErrorCode code)
        {
            return new CdmException((int)code);
        }
    }
}
