/*
 * Pair whose parts serialize themselves: Write emits A then B, and Read builds fresh instances and
 * reads them back in that same order.
 */
using Velletra.Base.Net;

namespace Velletra.Base.Collections
{
    public class PairBinarySerializable<Ta, Tb> : Pair<Ta,Tb>, IBinaryStreamSerializable where Ta : IBinaryStreamSerializable, new() where Tb : IBinaryStreamSerializable, new()
    {
        public void Write(IBinaryWriter writer)
        {
            A.Write(writer);
            B.Write(writer);
        }

        public void Read(IBinaryReader reader)
        {
            A = new Ta();
            A.Read(reader);
            B = new Tb();
            B.Read(reader);
        }
    }

}
