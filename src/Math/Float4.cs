/*
 * A four-component float vector value type with public fields, an index accessor, arithmetic,
 * homogeneous projection to Float3, parsing and binary serialization. JsBind attributes expose x,
 * y, z and w to script, marking z and w optional with w's default given as 1f, the same default
 * Parse uses when w is absent. Float3 reads these public fields directly when converting from a
 * Float4. Operators call the static methods, and double overloads narrow their scalar to float
 * first.
 */
using System;
using Velletra.Base.Collections;
using Velletra.Base.Net;
using Jint;

namespace Velletra.Base.Math
{
    [JsBindInterface]
    public struct Float4 : IBinaryStreamSerializable
    {
        /// <summary>
        /// Public fields allow direct writes from outside; the properties below change the same
        /// storage.
        /// </summary>
        public float x;
        public float y;
        public float z;
        public float w;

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
        [JsBindProperty(JsName = "z", Optional = true)]
        public float Z
        {
            get { return z; }
            set { z = value; }
        }
        [JsBindProperty(JsName = "w", Optional = true, Default = "1f")]
        public float W
        {
            get { return w; }
            set { w = value; }
        }
        /// <summary>
        /// Index 0 through 3 maps to x, y, z, w, and any other index throws
        /// IndexOutOfRangeException. The setter changes the receiver, so a write made through a
        /// copy is lost.
        /// </summary>
        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return x;
                    case 1:
                        return y;
                    case 2:
                        return z;
                    case 3:
                        return w;
                    default:
                        throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0:
                        x = value;
                        break;
                    case 1:
                        y = value;
                        break;
                    case 2:
                        z = value;
                        break;
                    case 3:
                        w = value;
                        break;
                    default:
                        throw new IndexOutOfRangeException();
                }
            }
        }
        /// <summary>
        /// Returns THIS objects XYZ as a Float3 object.
        /// </summary>
        public Float3 XYZ => new Float3(x, y, z);

        public static Float4 Origin => new Float4(0f, 0f, 0f, 0f);
        public static Float4 XAxis => new Float4(1f, 0f, 0f, 0f);
        public static Float4 YAxis => new Float4(0f, 1f, 0f, 0f);
        public static Float4 ZAxis => new Float4(0f, 0f, 1f, 0f);
        public static Float4 WAxis => new Float4(0f, 0f, 0f, 1f);
        public static Float4 Ones => new Float4(1f, 1f, 1f, 1f);
        public static Float4 BasicRect => new Float4(0f, 0f, 1f, 1f);

        public Float4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
        public Float4(Float2 copy, float z, float w)
        {
            this.x = copy.x;
            this.y = copy.y;
            this.z = z;
            this.w = w;
        }
        public Float4(Float3 copy, float w)
        {
            this.x = copy.X;
            this.y = copy.Y;
            this.z = copy.Z;
            this.w = w;
        }
        public Float4(double x, double y, double z, double w)
        {
            this.x = (float)x;
            this.y = (float)y;
            this.z = (float)z;
            this.w = (float)w;
        }

        public override string ToString()
        {
            return x.ToString("n3") + ", " + y.ToString("n3") + ", " + z.ToString("n3") + ", " + w.ToString("n3");
        }

        /// <summary>
        /// Accepts three or four tokens using the same separators as Float3.Parse. x, y and z must
        /// parse or null is returned, but w falls back to 1 both when absent and when its token
        /// fails to parse: "1 2 3" and "1 2 3 abc" both give (1, 2, 3, 1).
        /// </summary>
        public static Float4? Parse(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return null;

            var subst = str.Split(new char[] { ' ', '\t', ',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);

            if (subst.Length != 3 && subst.Length != 4) //Allow 4 for the w
                return null;


            var xv = subst[0].ParseSingle();
            if (!xv.HasValue)
                return null;

            var yv = subst[1].ParseSingle();
            if (!yv.HasValue)
                return null;

            var zv = subst[2].ParseSingle();
            if (!zv.HasValue)
                return null;

            var w = subst.Length >= 4 ? subst[3].ParseSingle() ?? 1f : 1f;

            return new Float4(xv.Value, yv.Value, zv.Value, w);
        }

        public void Set(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
        public void Set(Float2 copy, float z, float w)
        {
            this.x = copy.x;
            this.y = copy.y;
            this.z = z;
            this.w = w;
        }
        public void Set(Float3 copy, float w)
        {
            this.x = copy.X;
            this.y = copy.Y;
            this.z = copy.Z;
            this.w = w;
        }

        public float Magnitude2() => (x * x + y * y + z * z + w * w);
        /// <summary>
        /// The length includes w, so for a point with w = 1 it is not the spatial length;
        /// XYZ.Magnitude() gives that.
        /// </summary>
        public float Magnitude() => (float)System.Math.Sqrt(Magnitude2());
        /// <summary>
        /// Divides x, y and z by w, so (2, 4, 6, 2) gives (1, 2, 3); w = 0 yields infinite or NaN
        /// components.
        /// </summary>
        public Float3 ProjectHomogeneous()
        {
            return new Float3(x / w, y / w, z / w);
        }

        public static Float4 Add(Float4 a, Float4 b)
        {
            Float4 res;
            res.x = a.x + b.x;
            res.y = a.y + b.y;
            res.z = a.z + b.z;
            res.w = a.w + b.w;
            return res;
        }
        public static Float4 Subtract(Float4 a, Float4 b)
        {
            Float4 res;
            res.x = a.x - b.x;
            res.y = a.y - b.y;
            res.z = a.z - b.z;
            res.w = a.w - b.w;
            return res;
        }

        public static Float4 Scale(Float4 a, float m)
        {
            Float4 res;
            res.x = m * a.x;
            res.y = m * a.y;
            res.z = m * a.z;
            res.w = m * a.w;
            return res;
        }
        public static Float4 Scale(Float4 a, Float4 b)
        {
            Float4 res;
            res.x = a.x * b.x;
            res.y = a.y * b.y;
            res.z = a.z * b.z;
            res.w = a.w * b.w;
            return res;
        }

        public static Float4 Divide(Float4 a, float m)
        {
            return Float4.Scale(a, 1f / m);
        }
        /// <summary>
        /// m is narrowed to float before the reciprocal is taken.
        /// </summary>
        public static Float4 Divide(Float4 a, double m)
        {
            return Float4.Scale(a, 1f / (float)m);
        }
        public static Float4 Divide(Float4 a, Float4 b)
        {
            Float4 res;
            res.x = a.x / b.x;
            res.y = a.y / b.y;
            res.z = a.z / b.z;
            res.w = a.w / b.w;
            return res;
        }

        public static Float4 Negate(Float4 a)
        {
            return new Float4(-a.x, -a.y, -a.z, -a.w);
        }

        /// <summary>
        /// A zero vector yields NaN components, as in Float3.Normalize.
        /// </summary>
        public static Float4 Normalize(Float4 a)
        {
            return Float4.Scale(a, 1f / a.Magnitude());
        }

        public static float Distance(Float4 a, Float4 b) => Float4.Subtract(a, b).Magnitude();
        public static float Distance2(Float4 a, Float4 b) => Float4.Subtract(a, b).Magnitude2();

        public static float Dot(Float4 a, Float4 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        }

        /// <summary>
        /// Normalizes only x, y, z and keeps w: (3, 0, 4, 7) becomes (0.6, 0, 0.8, 7). Zero xyz
        /// yields NaN.
        /// </summary>
        public static Float4 Normalize3(Float4 a)
        {
            Float3 xyz = a.XYZ;
            xyz = xyz.Normalize();
            return xyz.ToFloat4(a.w);
        }
        public Float4 Normalize3()
        {
            return Normalize3(this);
        }

        /// <summary>
        /// Exact IEEE comparison of all four components; Matches allows a tolerance.
        /// </summary>
        public static bool operator ==(Float4 f1, Float4 f2)
        {
            return f1.x == f2.x &&
                f1.y == f2.y &&
                f1.z == f2.z &&
                f1.w == f2.w;
        }
        public static bool operator !=(Float4 f1, Float4 f2)
        {
            return !(f1 == f2);
        }
        public static Float4 operator *(Float4 a, float m) => Float4.Scale(a, m);
        public static Float4 operator *(Float4 a, double m) => Float4.Scale(a, (float)m);
        public static Float4 operator *(float m, Float4 a) => Float4.Scale(a, m);
        public static Float4 operator *(double m, Float4 a) => Float4.Scale(a, (float)m);
        /// <summary>
        /// Float4 × Float4 and Float4 / Float4 work component by component.
        /// </summary>
        public static Float4 operator *(Float4 a, Float4 b) => Float4.Scale(a, b);
        public static Float4 operator -(Float4 a, Float4 b) => Float4.Subtract(a, b);
        public static Float4 operator -(Float4 a) => Float4.Negate(a);
        public static Float4 operator +(Float4 a, Float4 b) => Float4.Add(a, b);
        public static Float4 operator /(Float4 a, float d) => Divide(a, d);
        public static Float4 operator /(Float4 a, double d) => Divide(a, d);
        public static Float4 operator /(Float4 a, Float4 b) => Divide(a, b);
        public override bool Equals(object obj)
        {
            return obj is Float4 && this == (Float4)obj;
        }
        public override int GetHashCode()
        {
            return ((((x.GetHashCode() * 17) + y.GetHashCode()) * 17) + z.GetHashCode()) * 17 + w.GetHashCode();
        }

        /// <summary>
        /// For each individual field, if they are within epsilon of each other, return true.
        /// </summary>
        public static bool Matches(Float4 f1, Float4 f2, float epsilon)
        {
            return f1.x + epsilon >= f2.x && f1.x - epsilon <= f2.x &&
                f1.y + epsilon >= f2.y && f1.y - epsilon <= f2.y &&
                f1.z + epsilon >= f2.z && f1.z - epsilon <= f2.z &&
                f1.w + epsilon >= f2.w && f1.w - epsilon <= f2.w;
        }
        public bool Matches(Float4 f, float epsilon)
        {
            return Float4.Matches(this, f, epsilon);
        }

        /// <summary>
        /// Writes x, y, z, w in that order, which Read must match; Read overwrites the receiver.
        /// </summary>
        public void Write(IBinaryWriter writer)
        {
            writer.Write(x);
            writer.Write(y);
            writer.Write(z);
            writer.Write(w);
        }

        public void Read(IBinaryReader reader)
        {
            x = reader.ReadSingle();
            y = reader.ReadSingle();
            z = reader.ReadSingle();
            w = reader.ReadSingle();
        }

        /// <summary>
        /// Scale(a, b).Sum() equals Dot(a, b).
        /// </summary>
        public float Sum() => x + y + z + w;
    }
}
