/*
 * Pairs a snapshot creation status with free-form detail text.
 */
namespace Torritix.ServiceOS
{
    public class SnapshotCreationStatusResult
    {
        public SnapshotCreationStatus Status { get; set; }
        public string Details { get; set; }
    }
}
