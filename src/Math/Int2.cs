using System;
using Velletra.Base.Net;

namespace Velletra.Base.Math
{
    /// <summary>
    /// A pair of ints with public fields; equal pairs hash alike, so it can serve as a key.
    /// </summary>
    public struct Int2 : IBinaryStreamSerializable
    {
        public int x;
        public int y;

        public int X
        {
            get { return x; }
            set { x = value; }
        }

        public int Y
        {
            get { return y; }
            set { y = value; }
        }

        public Int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static Int2 operator +(Int2 a, Int2 b) => new Int2(a.x + b.x, a.y + b.y);
        public static Int2 operator -(Int2 a, Int2 b) => new Int2(a.x - b.x, a.y - b.y);

        public static bool operator ==(Int2 i1, Int2 i2)
        {
            return i1.x == i2.x && i1.y == i2.y;
        }
        public static bool operator !=(Int2 i1, Int2 i2)
        {
            return !(i1 == i2);
        }
        public override bool Equals(object obj)
        {
            return obj is Int2 && this == (Int2)obj;
        }
        public override int GetHashCode()
        {
            return (x.GetHashCode() * 17) + y.GetHashCode();
        }

        /// <summary>
        /// Writes two Int32 in x, y order, and Read must match.
        /// </summary>
        public void Write(IBinaryWriter writer)
        {
            writer.Write(x);
            writer.Write(y);
        }

        public void Read(IBinaryReader reader)
        {
            x = reader.ReadInt32();
            y = reader.ReadInt32();
        }
    }
}
