using System;
using Velletra.Base.Net;

namespace Velletra.Base.Math
{
    /// <summary>
    /// Three ints with public fields; equal triples hash alike, so it can serve as a key.
    /// </summary>
    public struct Int3 : IBinaryStreamSerializable
    {
        public int x;
        public int y;
        public int z;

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

        public int Z
        {
            get { return z; }
            set { z = value; }
        }

        /// <summary>
        /// Returns (x, z, y): the last two swapped.
        /// </summary>
        public Int3 XZY => new Int3(x, z, y);

        public Int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Int3 operator +(Int3 a, Int3 b) => new Int3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Int3 operator -(Int3 a, Int3 b) => new Int3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static bool operator ==(Int3 i1, Int3 i2)
        {
            return i1.x == i2.x && i1.y == i2.y && i1.z == i2.z;
        }
        public static bool operator !=(Int3 i1, Int3 i2)
        {
            return !(i1 == i2);
        }
        public override bool Equals(object obj)
        {
            return obj is Int3 && this == (Int3)obj;
        }
        public override int GetHashCode()
        {
            return ((x.GetHashCode() * 17) + y.GetHashCode()) * 17 + z.GetHashCode();
        }

        /// <summary>
        /// Writes three Int32 in x, y, z order, and Read must match.
        /// </summary>
        public void Write(IBinaryWriter writer)
        {
            writer.Write(x);
            writer.Write(y);
            writer.Write(z);
        }

        public void Read(IBinaryReader reader)
        {
            x = reader.ReadInt32();
            y = reader.ReadInt32();
            z = reader.ReadInt32();
        }
    }
}
