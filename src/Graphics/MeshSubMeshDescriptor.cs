/*
 * Describes a sub-mesh as a range of indices and serializes it as two 32-bit integers, start then
 * count; Read must keep the same order as Write.
 */
using Velletra.Base.Net;

namespace Velletra.Base.Graphics
{
    public class MeshSubMeshDescriptor : IBinaryStreamSerializable
    {
        public int IndexStart { get; set; }
        public int IndexCount { get; set; }

        public void Write(IBinaryWriter writer)
        {
            writer.Write(IndexStart);
            writer.Write(IndexCount);
        }

        public void Read(IBinaryReader reader)
        {
            IndexStart = reader.ReadInt32();
            IndexCount = reader.ReadInt32();
        }
    }
}
