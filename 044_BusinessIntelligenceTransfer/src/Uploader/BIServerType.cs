/*
 * Selects a server region: only 0 and 1 exist, and the other four names alias them.
 */
namespace BusinessIntelligenceTransfer.Uploader
{
    enum BIServerType
    {
        WorldWide = 0,
        China = 1,
        WW = WorldWide,
        CN = China,
        LinearDC = WorldWide,
        SGP = China
    }
}
