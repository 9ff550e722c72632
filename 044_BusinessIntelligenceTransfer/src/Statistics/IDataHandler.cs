/*
 * Declares a handler that receives a successor and a ConfigUtils through setters; Handle takes a
 * BIFileInfo and asynchronously yields a BIUploadStatus.
 */
using TellaVik.Statistics.ControlConfig;
using BusinessIntelligence.ProtoBuf;
using BusinessIntelligenceTransfer.Uploader;
using System.Threading.Tasks;

namespace BusinessIntelligenceTransfer.Statistics
{
    public interface IDataHandler
    {
        void SetNext(IDataHandler next);

        void SetConfigUtils(ConfigUtils configUtils);

        Task<BIUploadStatus> Handle(BIFileInfo fileInfo);
    }
}
