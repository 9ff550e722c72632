using BusinessIntelligenceTransfer.Uploader;

namespace BusinessIntelligence.ProtoBuf
{
    /// <summary>
    /// Public face of the assembly's protobuf writer (ProtoBuffer): null on failure.
    /// </summary>
    public static class ProtobufSerializer
    {
        public static byte[] PBSerialize<T>(T record) where T : class
        {
            return ProtoBuffer.ProtoSerialize(record);
        }
    }
}
