/*
 * A three-component float vector value type with arithmetic, geometry helpers, text parsing and
 * formatting, and binary serialization, whose JsBind attributes expose x, y and z to script under
 * lowercase names. Most instance helpers and operators call a static method of the same family
 * (operator + calls Add, Normalize() calls Normalize(Float3)), so a change to a static method
 * reaches every alias. Results come back as new values; only the property setters, Set and Read
 * change the receiver. Float2 and Float4 conversions copy fields, dropping w or supplying the
 * missing component.
 */
using System;
using Velletra.Base.Collections;
using Velletra.Base.Net;
using Jint;

namespace Velletra.Base.Math
{
    [JsBindInterface]
    public struct Float3 : IBinaryStreamSerializable
    {
        private float x;
        private float y;
        private float z;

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
        [JsBindProperty(JsName = "z")]
        public float Z
        {
            get { return z; }
            set { z = value; }
        }

        /// <summary>
        /// Two-component swizzles; each builds a new Float2 from the components in the order its
        /// name lists them.
        /// </summary>
        public Float2 XY => new Float2(x, y);
        public Float2 XZ => new Float2(x, z);
        public Float2 YZ => new Float2(y, z);

        /// <summary>
        /// The fourth component is padded with 0 or 1; with w = 1, Float4.ProjectHomogeneous
        /// divides by 1 and returns the same x, y, z.
        /// </summary>
        public Float4 XYZ0 => new Float4(x, y, z, 0f);
        public Float4 XYZ1 => new Float4(x, y, z, 1f);
        public Float4 XYZw(float w) => new Float4(x, y, z, w);

        /// <summary>
        /// Each static property builds a fresh value on every read, and Zero returns the same value
        /// as Origin.
        /// </summary>
        public static Float3 Origin => new Float3(0f, 0f, 0f);
        public static Float3 Zero => Origin;
        public static Float3 XAxis => new Float3(1f, 0f, 0f);
        public static Float3 YAxis => new Float3(0f, 1f, 0f);
        public static Float3 ZAxis => new Float3(0f, 0f, 1f);
        public static Float3 NegXAxis => new Float3(-1f, 0f, 0f);
        public static Float3 NegYAxis => new Float3(0f, -1f, 0f);
        public static Float3 NegZAxis => new Float3(0f, 0f, -1f);
        public static Float3 Ones => new Float3(1f, 1f, 1f);

        public Float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        public Float3(Float2 copy, float z)
        {
            this.x = copy.x;
            this.y = copy.y;
            this.z = z;
        }
        public Float3(Float3 copy)
        {
            this.x = copy.x;
            this.y = copy.y;
            this.z = copy.z;
        }
        public Float3(Float4 copy)
        {
            this.x = copy.x;
            this.y = copy.y;
            this.z = copy.z;
        }
        /// <summary>
        /// Each double is narrowed to float, so precision beyond float is lost and magnitudes
        /// beyond float range become infinity.
        /// </summary>
        public Float3(double x, double y, double z)
        {
            this.x = (float)x;
            this.y = (float)y;
            this.z = (float)z;
        }

        /// <summary>
        /// The "n3" format gives three decimals with the current culture's group separators, so
        /// 1234.5f prints as 1,234.500 under an en-US culture.
        /// </summary>
        public override string ToString()
        {
            return x.ToString("n3") + ", " + y.ToString("n3") + ", " + z.ToString("n3");
        }
        public string ToStringSpaces()
        {
            return x.ToString("n3") + " " + y.ToString("n3") + " " + z.ToString("n3");
        }
        public Float4 ToFloat4(float w = 0f)
        {
            return new Float4(x, y, z, w);
        }

        /// <summary>
        /// Returns null for null or whitespace input, for any token count other than three, or when
        /// a token fails ParseSingle. Spaces, tabs, commas and parentheses all separate tokens and
        /// empty entries are dropped, so "(1, 2, 3)" yields tokens 1, 2, 3 and Float3(1, 2, 3),
        /// while "1,2" yields two tokens and null.
        /// </summary>
        public static Float3? Parse(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return null;

            var subst = str.Split(new char[] { ' ', '\t', ',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);

            if (subst.Length != 3)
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

            return new Float3(xv.Value, yv.Value, zv.Value);
        }

        /// <summary>
        /// Theta turns around the y axis and psi lifts toward +y: theta = 0, psi = 0 gives (0, 0,
        /// dist), theta = π/2 gives (-dist, 0, 0), and psi = π/2 gives about (0, dist, 0).
        /// CalculateTheta and CalculatePsi undo this for a non-zero vector.
        /// </summary>
        public static Float3 FromPolar(float theta, float psi, float dist)
        {
            return new Float3
            (
                -(float)System.Math.Sin(theta) * (float)System.Math.Cos(psi) * dist,
                (float)System.Math.Sin(psi) * dist,
                (float)System.Math.Cos(theta) * (float)System.Math.Cos(psi) * dist
            );
        }

        /// <summary>
        /// Returns the horizontal azimuth angle in radians.
        /// </summary>
        public static float CalculateTheta(Float3 vec)
        {
            // Negating x matches FromPolar's -sin(theta) term, so (-1, 0, 0) gives Atan2(1, 0) =
            // π/2; the result lies in (-π, π].
            return (float)System.Math.Atan2(-vec.x, vec.z);
        }
        /// <summary>
        /// Returns the vertical declination angle in radians.
        /// </summary>
        public static float CalculatePsi(Float3 vec)
        {
            // The horizontal length is never negative, so Atan2 yields a value in [-π/2, π/2],
            // with positive values above the xz plane.
            float xzMag = (float)System.Math.Sqrt(vec.x * vec.x + vec.z * vec.z);
            return (float)System.Math.Atan2(vec.y, xzMag);
        }

        /// <summary>
        /// Generates a random normalized vector.
        /// </summary>
        public static Float3 RandomDirection(Random random)
        {
            // Rejection sampling: candidates are drawn from the cube [-1, 1) on each axis and kept
            // only inside the unit ball and away from the exact origin, which keeps the normalized
            // direction uniform over the sphere instead of clustering toward cube corners.
            Float3 raw;
            do
            {
                // Random gives components in [0, 1); subtracting 0.5 and doubling maps each to
                // [-1, 1).
                raw = (Random(random) - Ones * 0.5f) * 2f;
            }
            while (raw.Magnitude() > 1f || raw.Magnitude() <= 0f);

            return Normalize(raw);
        }
        /// <summary>
        /// Generates a random vector with components [0..1].
        /// </summary>
        public static Float3 Random(Random random)
        {
            return new Float3((float)random.NextDouble(), (float)random.NextDouble(), (float)random.NextDouble());
        }

        public void Set(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        public void Set(Float2 copy, float z)
        {
            this.x = copy.x;
            this.y = copy.y;
            this.z = z;
        }
        public void Set(Float3 copy)
        {
            this.x = copy.x;
            this.y = copy.y;
            this.z = copy.z;
        }
        public void Set(Float4 copy)
        {
            this.x = copy.x;
            this.y = copy.y;
            this.z = copy.z;
        }

        /// <summary>
        /// Squared length skips the square root and suits comparisons; for (1, 2, 2) Magnitude2 is
        /// 9 and Magnitude is 3.
        /// </summary>
        public float Magnitude2() => (x * x + y * y + z * z);
        public float Magnitude() => (float)System.Math.Sqrt(x * x + y * y + z * z);

        public static Float3 Add(Float3 a, Float3 b)
        {
            // The uninitialized struct local is legal only because every field is assigned before
            // return; a new field would need assigning here and in every similar method or
            // compilation fails.
            Float3 res;
            res.x = a.x + b.x;
            res.y = a.y + b.y;
            res.z = a.z + b.z;
            return res;
        }
        public static Float3 Add(Float3 a, float b)
        {
            Float3 res;
            res.x = a.x + b;
            res.y = a.y + b;
            res.z = a.z + b;
            return res;
        }
        public static Float3 Add(float a, Float3 b)
        {
            Float3 res;
            res.x = a + b.x;
            res.y = a + b.y;
            res.z = a + b.z;
            return res;
        }
        /// <summary>
        /// Adds b scaled by scale to a in one pass, so (1, 0, 0) plus (0, 2, 0) at scale 0.5 gives
        /// (1, 1, 0).
        /// </summary>
        public static Float3 AddScaled(Float3 a, Float3 b, float scale)
        {
            Float3 res;
            res.x = a.x + b.x * scale;
            res.y = a.y + b.y * scale;
            res.z = a.z + b.z * scale;
            return res;
        }

        public static Float3 Subtract(Float3 a, float b)
        {
            Float3 res;
            res.x = a.x - b;
            res.y = a.y - b;
            res.z = a.z - b;
            return res;
        }
        public static Float3 Subtract(float a, Float3 b)
        {
            Float3 res;
            res.x = a - b.x;
            res.y = a - b.y;
            res.z = a - b.z;
            return res;
        }
        public static Float3 Subtract(Float3 a, Float3 b)
        {
            Float3 res;
            res.x = a.x - b.x;
            res.y = a.y - b.y;
            res.z = a.z - b.z;
            return res;
        }

        public static Float3 Scale(Float3 a, float m)
        {
            Float3 res;
            res.x = m * a.x;
            res.y = m * a.y;
            res.z = m * a.z;
            return res;
        }
        public static Float3 Scale(Float3 a, Float3 b)
        {
            Float3 res;
            res.x = a.x * b.x;
            res.y = a.y * b.y;
            res.z = a.z * b.z;
            return res;
        }

        /// <summary>
        /// Multiplies by the reciprocal; m = 0 gives infinite components, or NaN where a component
        /// is 0, and no exception is thrown.
        /// </summary>
        public static Float3 Divide(Float3 a, float m)
        {
            return Float3.Scale(a, 1f / m);
        }
        /// <summary>
        /// Per-component float division; a zero divisor component yields infinity or NaN for that
        /// component only.
        /// </summary>
        public static Float3 Divide(Float3 a, Float3 b)
        {
            Float3 res;
            res.x = a.x / b.x;
            res.y = a.y / b.y;
            res.z = a.z / b.z;
            return res;
        }
        public static Float3 Divide(float n, Float3 b)
        {
            Float3 res;
            res.x = n / b.x;
            res.y = n / b.y;
            res.z = n / b.z;
            return res;
        }

        /// <summary>
        /// The zero vector gives 1 / 0 = infinity and 0 × infinity = NaN in every component;
        /// SafeNormalize avoids this.
        /// </summary>
        public static Float3 Normalize(Float3 a)
        {
            return Float3.Scale(a, 1f / a.Magnitude());
        }
        public static Float3 SafeNormalize(Float3 a, Float3 ifZero)
        {
            // The float squared length is compared to a double threshold of 1e-30, so any vector
            // shorter than about 1e-15 returns ifZero unchanged.
            if (a.Magnitude2() < 1e-30)
                return ifZero;

            return Float3.Normalize(a);
        }
        /// <summary>
        /// interp is not clamped: 0 gives a, 1 gives b, and values outside [0, 1] extrapolate; from
        /// (0, 0, 0) to (10, 0, 0) at 0.25 gives (2.5, 0, 0).
        /// </summary>
        public static Float3 Lerp(Float3 a, Float3 b, float interp)
        {
            float invInt = 1f - interp;
            return new Float3(a.x * invInt + b.x * interp, a.y * invInt + b.y * interp, a.z * invInt + b.z * interp);
        }

        /// <summary>
        /// The result points from src toward tar, so src plus the result equals tar.
        /// </summary>
        public static Float3 FromTo(Float3 src, Float3 tar)
        {
            return tar - src;
        }
        public Float3 Normalize()
        {
            return Float3.Normalize(this);
        }
        public Float3 SafeNormalize(Float3 ifZero)
        {
            return Float3.SafeNormalize(this, ifZero);
        }
        public Float3 FlipX()
        {
            return new Float3(-x, y, z);
        }
        public Float3 FlipY()
        {
            return new Float3(x, -y, z);
        }
        public Float3 FlipZ()
        {
            return new Float3(x, y, -z);
        }
        public static float Distance(Float3 a, Float3 b)
        {
            return (float)System.Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        }
        public static float Distance2(Float3 a, Float3 b)
        {
            return (a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z);
        }
        /// <summary>
        /// The XZ variants ignore y, measuring horizontal separation only.
        /// </summary>
        public static float DistanceXZ(Float3 a, Float3 b)
        {
            return (float)System.Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.z - b.z) * (a.z - b.z));
        }
        public static float DistanceXZ2(Float3 a, Float3 b)
        {
            return (a.x - b.x) * (a.x - b.x) + (a.z - b.z) * (a.z - b.z);
        }
        /// <summary>
        /// Sums absolute component differences, so (0, 0, 0) to (1, -2, 3) gives 6.
        /// </summary>
        public static float DistanceManhattan(Float3 center, Float3 targetLoc)
        {
            var dist = center - targetLoc;
            return System.Math.Abs(dist.x) + System.Math.Abs(dist.y) + System.Math.Abs(dist.z);
        }

        public static Float3 Negate(Float3 a)
        {
            return new Float3(-a.x, -a.y, -a.z);
        }
        public Float3 Negate()
        {
            return Negate(this);
        }

        /// <summary>
        /// Instance forms call the static methods; Sub and Subtract do the same thing, as do the
        /// Mul and Scale pairs.
        /// </summary>
        public float Dot(Float3 f) => Float3.Dot(this, f);
        public Float3 Add(Float3 f) => Float3.Add(this, f);
        public Float3 Sub(Float3 t2) => Float3.Subtract(this, t2);
        public Float3 Mul(Float3 t2) => Float3.Scale(this, t2);
        public Float3 Mul(float scalar) => Float3.Scale(this, scalar);
        public Float3 Subtract(Float3 f) => Float3.Subtract(this, f);
        public Float3 Scale(float s) => Float3.Scale(this, s);
        public Float3 Scale(Float3 f) => Float3.Scale(this, f);
        public static Float3 operator *(Float3 a, float m) => Float3.Scale(a, m);
        public static Float3 operator *(float m, Float3 a) => Float3.Scale(a, m);
        /// <summary>
        /// Float3 × Float3 multiplies component by component and is neither Dot nor Cross.
        /// </summary>
        public static Float3 operator *(Float3 a, Float3 b) => Float3.Scale(a, b);
        public static Float3 operator /(Float3 a, float d) => Float3.Divide(a, d);
        /// <summary>
        /// Divides the scalar by each component, so 1 / (2, 4, 0) gives (0.5, 0.25, infinity).
        /// </summary>
        public static Float3 operator /(float n, Float3 d) => Float3.Divide(n, d);
        public static Float3 operator -(Float3 a, Float3 b) => Float3.Subtract(a, b);
        public static Float3 operator -(Float3 a, float b) => Float3.Subtract(a, b);
        public static Float3 operator -(float a, Float3 b) => Float3.Subtract(a, b);
        public static Float3 operator -(Float3 a) => Float3.Negate(a);
        public static Float3 operator +(Float3 a, Float3 b) => Float3.Add(a, b);
        public static Float3 operator +(Float3 a, float b) => Float3.Add(a, b);
        public static Float3 operator +(float a, Float3 b) => Float3.Add(a, b);

        public static float Dot(Float3 a, Float3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }
        public static float DotXZ(Float3 a, Float3 b)
        {
            return a.x * b.x + a.z * b.z;
        }
        /// <summary>
        /// Right-handed cross product: Cross(XAxis, YAxis) gives z = 1·1 − 0·0 = 1, with x and y 0,
        /// which is ZAxis.
        /// </summary>
        public static Float3 Cross(Float3 a, Float3 b)
        {
            Float3 res;
            res.x = a.y * b.z - a.z * b.y;
            res.y = a.z * b.x - a.x * b.z;
            res.z = a.x * b.y - a.y * b.x;
            return res;
        }

        /// <summary>
        /// The input is normalized first, so the zero vector produces NaN. The result is not
        /// normalized; its length is the sine of the angle between forward and the chosen axis.
        /// </summary>
        public static Float3 FindPerpendicular(Float3 forward)
        {
            forward = forward.Normalize();

            var abs = new Float3(System.Math.Abs(forward.x), System.Math.Abs(forward.y), System.Math.Abs(forward.z));
            // When x is strictly the largest absolute component the Y axis is used, otherwise X;
            // in that branch |x| is below 1, so forward is never parallel to X and the cross
            // product is non-zero. For forward (1, 0, 0) the result is Cross(YAxis, XAxis) = (0,
            // 0, -1).
            if (abs.x > abs.y && abs.x > abs.z)
                return Cross(YAxis, forward);
            else
                // If somehow its the Y axis, then we flow into here
                return Cross(XAxis, forward);
        }

        /// <summary>
        /// Rotate around a vertical axis by this angle (in radians)
        /// </summary>
        public Float3 RotateAroundY(float radians)
        {
            // (1, 0, 0) rotated by π/2 becomes (0, 0, 1); rotating a vector here adds radians to
            // its CalculateTheta value.
            float sin = (float)System.Math.Sin(radians);
            float cos = (float)System.Math.Cos(radians);

            return new Float3(x * cos - z * sin, y, z * cos + x * sin);
        }
        /// <summary>
        /// Rotate around the X axis (right to left) by the angle (in radians) given
        /// </summary>
        public Float3 RotateAroundX(float radians)
        {
            // (0, 1, 0) rotated by π/2 becomes (0, 0, 1), turning y toward z.
            float sin = (float)System.Math.Sin(radians);
            float cos = (float)System.Math.Cos(radians);

            return new Float3(x, y * cos - z * sin, z * cos + y * sin);
        }

        public Float3 Rotate(Float3 axis, float radians)
        {
            // A rotation matrix is built on every call, taking the angle first and the axis
            // second.
            return Matrix33.Rotation(radians, axis).Transform(this);
        }
        public Float3 SetAxisTo0(Float3 normal)
        {
            // Removes the component along normal; normal must be unit length because the dot is
            // not divided by its squared length. (1, 2, 3) with YAxis gives (1, 0, 3).
            return this - Float3.Dot(normal, this) * normal;
        }

        /// <summary>
        /// Exact IEEE comparison, so tiny rounding differences count as unequal and a NaN component
        /// makes the result false; Matches allows a tolerance.
        /// </summary>
        public static bool operator ==(Float3 f1, Float3 f2)
        {
            return f1.x == f2.x &&
                f1.y == f2.y &&
                f1.z == f2.z;
        }
        public static bool operator !=(Float3 f1, Float3 f2)
        {
            return !(f1 == f2);
        }
        public override bool Equals(object obj)
        {
            return obj is Float3 && this == (Float3)obj;
        }

        /// <summary>
        /// For each individual field, if they are within epsilon of each other, return true.
        /// </summary>
        public static bool Matches(Float3 f1, Float3 f2, float epsilon)
        {
            // An inclusive per-component tolerance, a box rather than a sphere, so (1, 1, 1) and
            // (1.1, 0.95, 1) match at epsilon 0.2.
            return f1.x + epsilon >= f2.x && f1.x - epsilon <= f2.x &&
                f1.y + epsilon >= f2.y && f1.y - epsilon <= f2.y &&
                f1.z + epsilon >= f2.z && f1.z - epsilon <= f2.z;
        }
        public static float AbsoluteAngleBetween(Float3 a, Float3 b)
        {
            // The threshold applies to squared lengths, so either vector shorter than 1e-3 returns
            // 0 instead of a NaN from normalizing. Clamping the dot into [-1, 1] keeps Acos away
            // from NaN caused by rounding, and the result is an unsigned angle in [0, π].
            const float EPSILON = 1e-6f;

            if (a.Magnitude2() < EPSILON || b.Magnitude2() < EPSILON)
                return 0f;

            return (float)System.Math.Acos(Helpers.Clamp(Float3.Dot(a.Normalize(), b.Normalize()), -1f, 1f));
        }
        public bool Matches(Float3 f, float epsilon) => Float3.Matches(this, f, epsilon);
        public override int GetHashCode()
        {
            return ((x.GetHashCode() * 17) + y.GetHashCode()) * 17 + z.GetHashCode();
        }

        /// <summary>
        /// Writes x, y, z in that order, which Read must match.
        /// </summary>
        public void Write(IBinaryWriter writer)
        {
            writer.Write(x);
            writer.Write(y);
            writer.Write(z);
        }

        /// <summary>
        /// Overwrites the receiver; called on a copy, such as a value returned by a property, the
        /// read values are lost.
        /// </summary>
        public void Read(IBinaryReader reader)
        {
            x = reader.ReadSingle();
            y = reader.ReadSingle();
            z = reader.ReadSingle();
        }

        /// <summary>
        /// Each returns a copy with one component replaced: the first x, the second y, the third z.
        /// </summary>
        public Float3 xYZ(float nx) => new Float3(nx, y, z);
        public Float3 XxZ(float ny) => new Float3(x, ny, z);
        public Float3 XYx(float nz) => new Float3(x, y, nz);

        public static Float3 Reflect(Float3 dir, Float3 nrm)
        {
            // Computes dir − 2(n·dir)n for unit nrm; dir (1, -1, 0) off normal (0, 1, 0) becomes
            // (1, 1, 0).
            return dir + nrm * Float3.Dot(-nrm, dir) * 2f;
        }
        public static Float3 ReflectWithDamping(Float3 dir, Float3 nrm, float reflectivity, float tangential)
        {
            // Splits dir into a normal projection and a tangential remainder, scales the remainder
            // by tangential and reverses the projection scaled by reflectivity. With both at 1
            // this equals Reflect. dir (1, -1, 0), normal (0, 1, 0), reflectivity 0.5 and
            // tangential 0.8 give (0.8, 0.5, 0).
            var projection = nrm * Float3.Dot(nrm, dir);
            return (dir - projection) * tangential - projection * reflectivity;
        }

        /// <summary>
        /// Max compares signed values and AbsMax compares magnitudes, so (-5, 1, 2) gives 2 and 5.
        /// </summary>
        public float Max()
        {
            return System.Math.Max(System.Math.Max(x, y), z);
        }
        public Float3 Abs() => new Float3(System.Math.Abs(x), System.Math.Abs(y), System.Math.Abs(z));
        public float AbsMax() => System.Math.Max(System.Math.Max(System.Math.Abs(x), System.Math.Abs(y)), System.Math.Abs(z));
    }
}
