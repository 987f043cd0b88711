namespace Velletra.Base.Net
{
    /// <summary>
    /// An object that writes itself to, and reads itself back from, a binary stream.
    /// </summary>
    public interface IBinaryStreamSerializable
    {
        void Write(IBinaryWriter writer);
        void Read(IBinaryReader reader);
    }
}
