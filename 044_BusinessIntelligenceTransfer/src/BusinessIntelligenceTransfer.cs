/*
 * Shared enums: a two-value In/Out flag and the status codes that SqliteHelper and
 * IDataHandler.Handle return.
 */
namespace BusinessIntelligenceTransfer
{
    public enum BIInAndOut
    {
        In = 0,
        Out = 1
    }

    public enum BIUploadStatus
    {
        Success = 0,
        Fail = 1,
        PathFail = 2,
        NoRecords = 3,
        SendFail = 4
    }
}
