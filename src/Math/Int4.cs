/*
 * Holds four ints, each mirrored by a property. Unlike Int2 and Int3, it defines no equality,
 * hashing or binary serialization.
 */
namespace Velletra.Base.Math
{
    /// <summary>
    /// Four ints with public fields.
    /// </summary>
    public struct Int4
    {
        /// <summary>
        /// The fields can be written directly; the properties add nothing over them.
        /// </summary>
        public int x;
        public int y;
        public int z;
        public int w;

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

        public int W
        {
            get { return w; }
            set { w = value; }
        }
    }
}
