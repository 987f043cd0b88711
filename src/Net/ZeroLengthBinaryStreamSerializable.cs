/*
 * Serializes to nothing, so its messages carry only the type-and-length header.
 */
namespace Velletra.Base.Net
{
    public class ZeroLengthBinaryStreamSerializable : IBinaryStreamSerializable
    {
        public void Write(IBinaryWriter writer)
        { }

        public void Read(IBinaryReader reader)
        { }
    }
}
