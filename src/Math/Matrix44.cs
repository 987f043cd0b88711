/*
 * A 4x4 float matrix stored as four rows a to d. Vectors are rows multiplied on the left: a point
 * v becomes v times the matrix, and row d carries the translation. Products compose left to right,
 * so for Multiply(m1, m2) a vector is transformed by m1 first and then by m2. Converting to and
 * from Matrix34 adds or drops the fourth column, and d.w is set to 1 on the way in. Static
 * builders create perspective, orthographic and post-projection shift matrices; the two
 * projections map view depth from the near plane to the far plane onto 0..1.
 */
using Velletra.Base;
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using System;

namespace Velletra.Base.Math
{
    public struct Matrix44
    {
        /// <summary>
        /// The public fields are the storage. Because this is a struct, single components must be
        /// changed through these fields: assigning through a property, as in A.x, would modify a
        /// returned copy, and the compiler rejects it.
        /// </summary>
        public Float4 a;
        public Float4 b;
        public Float4 c;
        public Float4 d;

        public Float4 A { get => a; set => a = value; }
        public Float4 B { get => b; set => b = value; }
        public Float4 C { get => c; set => c = value; }
        public Float4 D { get => d; set => d = value; }

        /// <summary>
        /// A new value is built on every access, so callers may change the returned matrix freely.
        /// </summary>
        public static Matrix44 Identity
        {
            get =>
                new Matrix44(
                    new Float4(1, 0, 0, 0),
                    new Float4(0, 1, 0, 0),
                    new Float4(0, 0, 1, 0),
                    new Float4(0, 0, 0, 1));
        }

        public Matrix44(Float4 a, Float4 b, Float4 c, Float4 d)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }
        public Matrix44(float ax, float ay, float az, float aw, float bx, float by, float bz, float bw, float cx, float cy, float cz, float cw, float dx, float dy, float dz, float dw)
        {
            a = new Float4(ax, ay, az, aw);
            b = new Float4(bx, by, bz, bw);
            c = new Float4(cx, cy, cz, cw);
            d = new Float4(dx, dy, dz, dw);
        }

        public override string ToString()
        {
            return $"({a.ToString()}), ({b.ToString()}), ({c.ToString()}), ({d.ToString()})";
        }

        /// <summary>
        /// The Matrix34 rows become the first three columns. Rows a, b and c get w = 0 and row d
        /// gets w = 1, so d stays a translation that affects points only.
        /// </summary>
        public static Matrix44 FromMatrix34(Matrix34 mat)
        {
            return new Matrix44() { a = new Float4(mat.A, 0), b = new Float4(mat.B, 0), c = new Float4(mat.C, 0), d = new Float4(mat.D, 1) };
        }

        /// <summary>
        /// The w column is dropped without being checked, so any projective part is lost.
        /// FromMatrix34 followed by this call returns the original values.
        /// </summary>
        public static Matrix34 ToMatrix34(Matrix44 matrix)
        {
            return new Matrix34(
                matrix.a.x, matrix.a.y, matrix.a.z,
                matrix.b.x, matrix.b.y, matrix.b.z,
                matrix.c.x, matrix.c.y, matrix.c.z,
                matrix.d.x, matrix.d.y, matrix.d.z);
        }

        /// <summary>
        /// Each output component is the input dotted with one column. An input w of 0 cancels row
        /// d, so direction vectors pass through without translation.
        /// </summary>
        public Float4 Transform(Float4 input)
        {
            return new Float4()
            {
                x = input.x * a.x + input.y * b.x + input.z * c.x + input.w * d.x,
                y = input.x * a.y + input.y * b.y + input.z * c.y + input.w * d.y,
                z = input.x * a.z + input.y * b.z + input.z * c.z + input.w * d.z,
                w = input.x * a.w + input.y * b.w + input.z * c.w + input.w * d.w
            };
        }

        /// <summary>
        /// The point is treated as having w = 1, so row d is added. The w column is ignored and
        /// there is no divide, so this overload suits affine matrices, not projections.
        /// </summary>
        public Float3 Transform(Float3 input)
        {
            return new Float3()
            {
                X = input.X * a.x + input.Y * b.x + input.Z * c.x + d.x,
                Y = input.X * a.y + input.Y * b.y + input.Z * c.y + d.y,
                Z = input.X * a.z + input.Y * b.z + input.Z * c.z + d.z
            };
        }

        /// <summary>
        /// Negating row c flips the sign of every input z contribution, which mirrors input z
        /// before the rest of the transform applies.
        /// </summary>
        public void FlipZ()
        {
            c.x = -c.x;
            c.y = -c.y;
            c.z = -c.z;
            c.w = -c.w;
        }

        /// <summary>
        /// Compares every component exactly, with no tolerance. Use Matches for values that came
        /// out of arithmetic.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is Matrix44) && (this == (Matrix44)obj);
        }

        public override int GetHashCode()
        {
            // XORs the row hashes. Equal matrices always get equal hashes because == compares
            // every row.
            return a.GetHashCode() ^ b.GetHashCode() ^ c.GetHashCode() ^ d.GetHashCode();
        }

        public static bool operator ==(Matrix44 m1, Matrix44 m2)
        {
            return m1.a == m2.a && m1.b == m2.b && m1.c == m2.c && m1.d == m2.d;
        }
        public static bool operator !=(Matrix44 m1, Matrix44 m2)
        {
            return !(m1 == m2);
        }

        /// <summary>
        /// Every row must pass Float4.Matches with the same epsilon.
        /// </summary>
        public static bool Matches(Matrix44 m1, Matrix44 m2, float epsilon)
        {
            return m1.a.Matches(m2.a, epsilon) &&
                   m1.b.Matches(m2.b, epsilon) &&
                   m1.c.Matches(m2.c, epsilon) &&
                   m1.d.Matches(m2.d, epsilon);
        }

        public bool Matches(Matrix44 m, float epsilon)
        {
            return Matches(this, m, epsilon);
        }

        /// <summary>
        /// Standard row-by-column product. The result starts unassigned, which compiles only
        /// because all 16 components are written before the return.
        /// </summary>
        public static Matrix44 Multiply(Matrix44 m1, Matrix44 m2)
        {
            Matrix44 result;

            result.a.x = m1.a.x * m2.a.x + m1.a.y * m2.b.x + m1.a.z * m2.c.x + m1.a.w * m2.d.x;
            result.a.y = m1.a.x * m2.a.y + m1.a.y * m2.b.y + m1.a.z * m2.c.y + m1.a.w * m2.d.y;
            result.a.z = m1.a.x * m2.a.z + m1.a.y * m2.b.z + m1.a.z * m2.c.z + m1.a.w * m2.d.z;
            result.a.w = m1.a.x * m2.a.w + m1.a.y * m2.b.w + m1.a.z * m2.c.w + m1.a.w * m2.d.w;

            result.b.x = m1.b.x * m2.a.x + m1.b.y * m2.b.x + m1.b.z * m2.c.x + m1.b.w * m2.d.x;
            result.b.y = m1.b.x * m2.a.y + m1.b.y * m2.b.y + m1.b.z * m2.c.y + m1.b.w * m2.d.y;
            result.b.z = m1.b.x * m2.a.z + m1.b.y * m2.b.z + m1.b.z * m2.c.z + m1.b.w * m2.d.z;
            result.b.w = m1.b.x * m2.a.w + m1.b.y * m2.b.w + m1.b.z * m2.c.w + m1.b.w * m2.d.w;

            result.c.x = m1.c.x * m2.a.x + m1.c.y * m2.b.x + m1.c.z * m2.c.x + m1.c.w * m2.d.x;
            result.c.y = m1.c.x * m2.a.y + m1.c.y * m2.b.y + m1.c.z * m2.c.y + m1.c.w * m2.d.y;
            result.c.z = m1.c.x * m2.a.z + m1.c.y * m2.b.z + m1.c.z * m2.c.z + m1.c.w * m2.d.z;
            result.c.w = m1.c.x * m2.a.w + m1.c.y * m2.b.w + m1.c.z * m2.c.w + m1.c.w * m2.d.w;

            result.d.x = m1.d.x * m2.a.x + m1.d.y * m2.b.x + m1.d.z * m2.c.x + m1.d.w * m2.d.x;
            result.d.y = m1.d.x * m2.a.y + m1.d.y * m2.b.y + m1.d.z * m2.c.y + m1.d.w * m2.d.y;
            result.d.z = m1.d.x * m2.a.z + m1.d.y * m2.b.z + m1.d.z * m2.c.z + m1.d.w * m2.d.z;
            result.d.w = m1.d.x * m2.a.w + m1.d.y * m2.b.w + m1.d.z * m2.c.w + m1.d.w * m2.d.w;

            return result;
        }

        /// <summary>
        /// Equals Multiply(FromMatrix34(m1), m2) without building the intermediate matrix. The
        /// implied w column of m1 is 0, 0, 0, 1, which the literal 0.0f and 1.0f factors spell out.
        /// </summary>
        public static Matrix44 Multiply(Matrix34 m1, Matrix44 m2)
        {
            Matrix44 result;

            result.a.x = m1.a.X * m2.a.x + m1.a.Y * m2.b.x + m1.a.Z * m2.c.x + 0.0f * m2.d.x;
            result.a.y = m1.a.X * m2.a.y + m1.a.Y * m2.b.y + m1.a.Z * m2.c.y + 0.0f * m2.d.y;
            result.a.z = m1.a.X * m2.a.z + m1.a.Y * m2.b.z + m1.a.Z * m2.c.z + 0.0f * m2.d.z;
            result.a.w = m1.a.X * m2.a.w + m1.a.Y * m2.b.w + m1.a.Z * m2.c.w + 0.0f * m2.d.w;

            result.b.x = m1.b.X * m2.a.x + m1.b.Y * m2.b.x + m1.b.Z * m2.c.x + 0.0f * m2.d.x;
            result.b.y = m1.b.X * m2.a.y + m1.b.Y * m2.b.y + m1.b.Z * m2.c.y + 0.0f * m2.d.y;
            result.b.z = m1.b.X * m2.a.z + m1.b.Y * m2.b.z + m1.b.Z * m2.c.z + 0.0f * m2.d.z;
            result.b.w = m1.b.X * m2.a.w + m1.b.Y * m2.b.w + m1.b.Z * m2.c.w + 0.0f * m2.d.w;

            result.c.x = m1.c.X * m2.a.x + m1.c.Y * m2.b.x + m1.c.Z * m2.c.x + 0.0f * m2.d.x;
            result.c.y = m1.c.X * m2.a.y + m1.c.Y * m2.b.y + m1.c.Z * m2.c.y + 0.0f * m2.d.y;
            result.c.z = m1.c.X * m2.a.z + m1.c.Y * m2.b.z + m1.c.Z * m2.c.z + 0.0f * m2.d.z;
            result.c.w = m1.c.X * m2.a.w + m1.c.Y * m2.b.w + m1.c.Z * m2.c.w + 0.0f * m2.d.w;

            result.d.x = m1.d.X * m2.a.x + m1.d.Y * m2.b.x + m1.d.Z * m2.c.x + 1.0f * m2.d.x;
            result.d.y = m1.d.X * m2.a.y + m1.d.Y * m2.b.y + m1.d.Z * m2.c.y + 1.0f * m2.d.y;
            result.d.z = m1.d.X * m2.a.z + m1.d.Y * m2.b.z + m1.d.Z * m2.c.z + 1.0f * m2.d.z;
            result.d.w = m1.d.X * m2.a.w + m1.d.Y * m2.b.w + m1.d.Z * m2.c.w + 1.0f * m2.d.w;

            return result;
        }

        public static Matrix44 operator *(Matrix44 left, Matrix44 right)
        {
            return Multiply(left, right);
        }

        /// <summary>
        /// Swapping rows and columns converts between this row-vector layout and a column-vector
        /// layout.
        /// </summary>
        public static Matrix44 Transpose(Matrix44 m)
        {
            Matrix44 result;
            result.a = new Float4(m.a.x, m.b.x, m.c.x, m.d.x);
            result.b = new Float4(m.a.y, m.b.y, m.c.y, m.d.y);
            result.c = new Float4(m.a.z, m.b.z, m.c.z, m.d.z);
            result.d = new Float4(m.a.w, m.b.w, m.c.w, m.d.w);
            return result;
        }

        public static Matrix44 PerspectiveFov(float fovY, float aspectRatio, float zNearPlane, float zFarPlane)
        {
            // fovY is in radians, because Math.Tan expects radians, and s is the cotangent of half
            // the angle. For example, fovY = π/2 gives s = 1, and an aspect ratio of 2 then gives
            // w = 0.5.
            float s = (float)(1.0 / System.Math.Tan(fovY / 2.0));
            float w = s / aspectRatio;

            // For input (x, y, z, 1), w' is -z and z' is -f·z/(f-n) - n·f/(f-n). At z = -n, z' is
            // 0. At z = -f, z' and w' both equal f. After the divide, depth therefore runs from 0
            // to 1 while the view looks down -Z. Near and far must differ.
            return new Matrix44()
            {
                a = new Float4(w, 0, 0, 0),
                b = new Float4(0, s, 0, 0),
                c = new Float4(0, 0, -zFarPlane / (zFarPlane - zNearPlane), -1),
                d = new Float4(0, 0, -zNearPlane * zFarPlane / (zFarPlane - zNearPlane), 0),
            };
        }

        /// <summary>
        /// The skew term adds y times skew into x. The offsets in row c are multiplied by z, and
        /// since w' is -z, after the divide they shift the projected x and y by exactly offsetX and
        /// offsetY.
        /// </summary>
        public static Matrix44 PerspectiveFov(float fovY, float aspectRatio, float zNearPlane, float zFarPlane, float offsetX, float offsetY, float skew)
        {
            float s = (float)(1.0 / System.Math.Tan(fovY / 2.0));
            float w = s / aspectRatio;

            return new Matrix44()
            {
                a = new Float4(w, 0, 0, 0),
                b = new Float4(skew, s, 0, 0),
                c = new Float4(-offsetX, -offsetY, -zFarPlane / (zFarPlane - zNearPlane), -1),
                d = new Float4(0, 0, -zNearPlane * zFarPlane / (zFarPlane - zNearPlane), 0),
            };
        }

        /// <summary>
        /// orthoHeight acts as a half height: an x of orthoHeight·aspectRatio maps to 1. Depth
        /// becomes -(z+n)/(f-n), which is 0 at z = -n and 1 at z = -f, and w stays 1, so no divide
        /// is needed.
        /// </summary>
        public static Matrix44 OrthoProjection(float orthoHeight, float aspectRatio, float nearPlane, float farPlane)
        {
            float orthoWidth = orthoHeight * aspectRatio;
            return new Matrix44()
            {
                a = new Float4(1.0f / orthoWidth, 0, 0, 0),
                b = new Float4(0, 1.0f / orthoHeight, 0, 0),
                c = new Float4(0, 0, -1.0f / (farPlane - nearPlane), 0),
                d = new Float4(0, 0, -nearPlane / (farPlane - nearPlane), 1),
            };
        }

        /// <summary>
        /// This is applied after projection. Row d is scaled by the input w, so after the divide x
        /// ends as (x/w - center.x)/size.x and y as (y/w + center.y)/size.y. For example, center
        /// (0.5, 0.5) and size (0.5, 0.5) send NDC x 0.5 and NDC y -0.5 both to 0.
        /// </summary>
        public static Matrix44 GetPostProjectionShiftOffsetMatrix(Float2 center, Float2 size)
        {
            Matrix44 result = Matrix44.Identity;

            result.d.x = -center.x / size.x;
            result.d.y = center.y / size.y;
            result.d.z = 0.0f;
            result.d.w = 1.0f;

            result.a.x = 1.0f / size.x;
            result.b.y = 1.0f / size.y;

            return result;
        }
        /// <summary>
        /// Cofactor expansion down the first column (a.x, b.x, c.x, d.x) with alternating signs.
        /// The identity gives 1, and a result of 0 means the matrix has no inverse.
        /// </summary>
        public float CalculateDeterminant()
        {
            return a.x *
                   (
                       b.y * (c.z * d.w - c.w * d.z) +
                       c.y * (b.w * d.z - b.z * d.w) +
                       d.y * (b.z * c.w - b.w * c.z)
                   )
                   -
                   b.x *
                   (
                       a.y * (c.z * d.w - c.w * d.z) +
                       c.y * (a.w * d.z - a.z * d.w) +
                       d.y * (a.z * c.w - a.w * c.z)
                   )
                   +
                   c.x *
                   (
                       a.y * (b.z * d.w - b.w * d.z) +
                       b.y * (a.w * d.z - a.z * d.w) +
                       d.y * (a.z * b.w - a.w * b.z)
                   )
                   -
                   d.x *
                   (
                       a.y * (b.z * c.w - b.w * c.z) +
                       b.y * (a.w * c.z - a.z * c.w) +
                       c.y * (a.z * b.w - a.w * b.z)
                   );
        }
    }
}
