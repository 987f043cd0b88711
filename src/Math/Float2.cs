using System;
using Velletra.Base.Net;

namespace Velletra.Base.Math
{
    /// <summary>
    /// As in Float4, the fields are public and can be written directly.
    /// </summary>
    [JsBindInterface]
    public struct Float2 : IBinaryStreamSerializable
    {
        public float x;
        public float y;

        [JsBindProperty(JsName = "x")]
        public float X
        {
            get { return x; }
            set { x = value; }
        }

        [JsBindProperty(JsName = "y")]
        public float Y
        {
            get { return y; }
            set { y = value; }
        }

        /// <summary>
        /// Returns (x, 0, y): this point laid on the XZ plane.
        /// </summary>
        public Float3 X0Y => new Float3(x, 0f, y);

        public static Float2 Origin => new Float2(0f, 0f);
        public static Float2 Zero => Origin;

        public Float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
        public Float2(Int2 copy)
        {
            this.x = copy.x;
            this.y = copy.y;
        }

        public float Magnitude2() => (x * x + y * y);
        public float Magnitude() => (float)System.Math.Sqrt(Magnitude2());

        /// <summary>
        /// No zero check: a zero vector gives NaN components.
        /// </summary>
        public Float2 Normalize()
        {
            return this * (1f / Magnitude());
        }

        /// <summary>
        /// The perpendicular, a quarter turn counter-clockwise: (1,0) gives (0,1).
        /// </summary>
        public Float2 Rotate90()
        {
            return new Float2(-y, x);
        }

        public static float Dot(Float2 a, Float2 b)
        {
            return a.x * b.x + a.y * b.y;
        }

        public static Float2 FromTo(Float2 src, Float2 tar)
        {
            return tar - src;
        }

        /// <summary>
        /// Squared distance.
        /// </summary>
        public static float Distance2(Float2 a, Float2 b)
        {
            return (a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y);
        }

        public static Float2 operator +(Float2 a, Float2 b) => new Float2(a.x + b.x, a.y + b.y);
        public static Float2 operator -(Float2 a, Float2 b) => new Float2(a.x - b.x, a.y - b.y);
        public static Float2 operator *(Float2 a, float m) => new Float2(a.x * m, a.y * m);

        /// <summary>
        /// Writes two floats in x, y order, and Read must match.
        /// </summary>
        public void Write(IBinaryWriter writer)
        {
            writer.Write(x);
            writer.Write(y);
        }

        public void Read(IBinaryReader reader)
        {
            x = reader.ReadSingle();
            y = reader.ReadSingle();
        }
    }
}
