namespace Migration
{
    /// <summary>Takes the file transfer's status lines (from the work queue) into the database.</summary>
    public interface IStatusSink
    {
        void Flush();
    }
}
