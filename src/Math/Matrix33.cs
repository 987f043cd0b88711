/*
 * Represents a 3x3 float matrix as three Float3 rows a, b, c, where each row is the image of one
 * basis axis. Transform multiplies a row vector by the matrix, so the result is input.X*a +
 * input.Y*b + input.Z*c. Multiply composes matrices in that same row-vector order. Invert and
 * Untransform transpose the matrix, so they undo Transform only when the rows are orthonormal.
 * Rotation, Orthonormalize and the Is* checks create or test matrices that meet that condition.
 */
using System;

namespace Velletra.Base.Math
{
    public struct Matrix33
    {
        /// <summary>
        /// First row, which is the image of the X axis. ToMatrix44 emits it as the first Float4
        /// with w set to 0.
        /// </summary>
        public Float3 a;
        public Float3 b;
        public Float3 c;

        public Float3 A
        {
            get { return a; }
            set { a = value; }
        }

        public Float3 B
        {
            get { return b; }
            set { b = value; }
        }

        public Float3 C
        {
            get { return c; }
            set { c = value; }
        }

        /// <summary>
        /// Builds a new identity value on every get, so changing the returned copy never alters
        /// later results.
        /// </summary>
        public static Matrix33 Identity
        {
            get { return new Matrix33(new Float3(1, 0, 0), new Float3(0, 1, 0), new Float3(0, 0, 1)); }
        }

        public Matrix33(Float3 a, Float3 b, Float3 c)
        {
            this.a = a;
            this.b = b;
            this.c = c;
        }

        public Matrix33(float ax, float ay, float az, float bx, float by, float bz, float cx, float cy, float cz)
        {
            this.a = new Float3(ax, ay, az);
            this.b = new Float3(bx, by, bz);
            this.c = new Float3(cx, cy, cz);
        }

        /// <summary>
        /// Places the rows in the upper-left 3x3 block and zeroes each w, and the last row is
        /// (0,0,0,1), so the 4x4 result carries no translation.
        /// </summary>
        public Matrix44 ToMatrix44()
        {
            return new Matrix44(new Float4(a.X, a.Y, a.Z, 0), new Float4(b.X, b.Y, b.Z, 0), new Float4(c.X, c.Y, c.Z, 0), new Float4(0, 0, 0, 1));
        }

        public override string ToString()
        {
            return "(" + a.ToString() + "), (" + b.ToString() + "), (" + c.ToString() + ")";
        }

        /// <summary>
        /// Transform a column vector from local to world space
        /// </summary>
        public Float3 Transform(Float3 input)
        {
            // For example, input (1,0,0) returns row a unchanged, and (0,2,0) returns 2*b.
            return new Float3
            {
                X = input.X * a.X + input.Y * b.X + input.Z * c.X,
                Y = input.X * a.Y + input.Y * b.Y + input.Z * c.Y,
                Z = input.X * a.Z + input.Y * b.Z + input.Z * c.Z
            };
        }

        /// <summary>
        /// Transform a column vector from world space to local space
        /// </summary>
        public Float3 Untransform(Float3 input)
        {
            // Goes through Invert, which is a transpose, so this reverses Transform only when the
            // rows are orthonormal, as they are for matrices from Rotation.
            return Invert(this).Transform(input);
        }

        public Float4 Transform(Float4 input)
        {
            // Only xyz go through the 3x3 part, and w is copied as is, matching the zero fourth
            // column that ToMatrix44 produces.
            return new Float4
            {
                x = input.X * a.X + input.Y * b.X + input.Z * c.X,
                y = input.X * a.Y + input.Y * b.Y + input.Z * c.Y,
                z = input.X * a.Z + input.Y * b.Z + input.Z * c.Z,
                w = input.w
            };
        }

        /// <summary>
        /// Multiply a multiplicand matrix with multiplier matrix.
        /// </summary>
        public static Matrix33 Multiply(Matrix33 m1, Matrix33 m2)
        {
            // Each result row is a row of m1 transformed by m2, so transforming by m1 * m2 equals
            // transforming by m1 and then by m2. All nine entries are written, so starting from
            // default leaves no stale values.
            Matrix33 m = default(Matrix33);
            m.a.X = m1.a.X * m2.a.X + m1.a.Y * m2.b.X + m1.a.Z * m2.c.X;
            m.a.Y = m1.a.X * m2.a.Y + m1.a.Y * m2.b.Y + m1.a.Z * m2.c.Y;
            m.a.Z = m1.a.X * m2.a.Z + m1.a.Y * m2.b.Z + m1.a.Z * m2.c.Z;

            m.b.X = m1.b.X * m2.a.X + m1.b.Y * m2.b.X + m1.b.Z * m2.c.X;
            m.b.Y = m1.b.X * m2.a.Y + m1.b.Y * m2.b.Y + m1.b.Z * m2.c.Y;
            m.b.Z = m1.b.X * m2.a.Z + m1.b.Y * m2.b.Z + m1.b.Z * m2.c.Z;

            m.c.X = m1.c.X * m2.a.X + m1.c.Y * m2.b.X + m1.c.Z * m2.c.X;
            m.c.Y = m1.c.X * m2.a.Y + m1.c.Y * m2.b.Y + m1.c.Z * m2.c.Y;
            m.c.Z = m1.c.X * m2.a.Z + m1.c.Y * m2.b.Z + m1.c.Z * m2.c.Z;
            return m;
        }

        /// <summary>
        /// instance style call to Multiply(Matrix33, Matrix33).
        /// </summary>
        public Matrix33 Multiply(Matrix33 matrix)
        {
            return Multiply(this, matrix);
        }

        /// <summary>
        /// Inverts an orthonormal matrix by transposing it.
        /// </summary>
        public static Matrix33 InvertOrthonormal(Matrix33 matrix)
        {
            // Entry (i,j) takes entry (j,i). For orthonormal rows the transpose is the inverse,
            // because the dot product of row i with row j is 1 when i equals j and 0 otherwise.
            Matrix33 m = default(Matrix33);
            m.a.X = matrix.a.X;
            m.a.Y = matrix.b.X;
            m.a.Z = matrix.c.X;

            m.b.X = matrix.a.Y;
            m.b.Y = matrix.b.Y;
            m.b.Z = matrix.c.Y;

            m.c.X = matrix.a.Z;
            m.c.Y = matrix.b.Z;
            m.c.Z = matrix.c.Z;
            return m;
        }

        /// <summary>
        /// instance style call to InvertOrthonormal
        /// </summary>
        public Matrix33 InvertOrthonormal()
        {
            return InvertOrthonormal(this);
        }

        /// <summary>
        /// Inverts an orthonormal matrix.
        /// </summary>
        public static Matrix33 Invert(Matrix33 matrix)
        {
            // Returns the transpose, so the result is the true inverse only for orthonormal input.
            // A Scale matrix with any factor other than 1 does not meet that condition.
            return InvertOrthonormal(matrix);
        }

        /// <summary>
        /// instance style call to Invert.
        /// </summary>
        public Matrix33 Invert()
        {
            return Invert(this);
        }

        /// <summary>
        /// Transpose the rows and columns of a matrix.
        /// </summary>
        public static Matrix33 Transpose(Matrix33 m)
        {
            return new Matrix33()
            {
                a = new Float3(m.a.X, m.b.X, m.c.X),
                b = new Float3(m.a.Y, m.b.Y, m.c.Y),
                c = new Float3(m.a.Z, m.b.Z, m.c.Z)
            };
        }

        /// <summary>
        /// Create a matrix that scales each axis by the same input value.
        /// </summary>
        public static Matrix33 Scale(float scale)
        {
            return new Matrix33()
            {
                a = new Float3(scale, 0, 0),
                b = new Float3(0, scale, 0),
                c = new Float3(0, 0, scale)
            };
        }

        /// <summary>
        /// Scales each axis by its own factor: Scale(new Float3(2,3,4)).Transform((1,1,1)) gives
        /// (2,3,4).
        /// </summary>
        public static Matrix33 Scale(Float3 scale)
        {
            return new Matrix33()
            {
                a = new Float3(scale.X, 0, 0),
                b = new Float3(0, scale.Y, 0),
                c = new Float3(0, 0, scale.Z)
            };
        }

        /// <summary>
        /// Builds an axis-angle rotation from the normalized axis, so the axis length has no
        /// effect. For axis (0,0,1) and radians pi/2, fC=0, fS=1 and invFC=1, so a=(0,1,0),
        /// b=(-1,0,0) and c=(0,0,1), and Transform maps (1,0,0) to (0,1,0).
        /// </summary>
        public static Matrix33 Rotation(float radians, Float3 axis)
        {
            // Declared without an initializer, so the struct is definitely assigned only because
            // all three rows are set before the return.
            Matrix33 result;
            float fC = (float)System.Math.Cos(radians);
            float fS = (float)System.Math.Sin(radians);
            float invFC = 1f - fC;

            Float3 normAxis = Float3.Normalize(axis);
            result.a = new Float3(invFC * normAxis.X * normAxis.X + fC, invFC * normAxis.X * normAxis.Y + fS * normAxis.Z, invFC * normAxis.X * normAxis.Z - fS * normAxis.Y);
            result.b = new Float3(invFC * normAxis.X * normAxis.Y - fS * normAxis.Z, invFC * normAxis.Y * normAxis.Y + fC, invFC * normAxis.Y * normAxis.Z + fS * normAxis.X);
            result.c = new Float3(invFC * normAxis.X * normAxis.Z + fS * normAxis.Y, invFC * normAxis.Y * normAxis.Z - fS * normAxis.X, invFC * normAxis.Z * normAxis.Z + fC);
            return result;
        }

        public static bool operator ==(Matrix33 m1, Matrix33 m2)
        {
            // Compares floats exactly through Float3 equality. Use Matches to compare within a
            // tolerance.
            return m1.a == m2.a && m1.b == m2.b && m1.c == m2.c;
        }

        public static bool operator !=(Matrix33 m1, Matrix33 m2)
        {
            return !(m1 == m2);
        }

        public override bool Equals(object obj)
        {
            // A null argument or one of another type yields false before the unboxing cast runs.
            return (obj is Matrix33) && this == (Matrix33)obj;
        }

        public static bool Matches(Matrix33 m1, Matrix33 m2, float epsilon)
        {
            return m1.a.Matches(m2.a, epsilon) && m1.b.Matches(m2.b, epsilon) && m1.c.Matches(m2.c, epsilon);
        }

        public bool Matches(Matrix33 m, float epsilon)
        {
            return Matches(this, m, epsilon);
        }
        
        public override int GetHashCode()
        {
            // XOR of the row hashes keeps equal matrices on equal hashes, though matrices with the
            // same rows in a different order also collide.
            return a.GetHashCode() ^ b.GetHashCode() ^ c.GetHashCode();
        }

        public float CalculateDeterminant()
        {
            // Expands along the first column by cofactors, so the identity gives 1 and Scale(2)
            // gives 8.
            return a.X * (b.Y * c.Z + c.Y * -b.Z) - b.X * (a.Y * c.Z + c.Y * -a.Z) + c.X * (a.Y * b.Z + b.Y * -a.Z);
        }


        public static Matrix33 operator *(Matrix33 left, Matrix33 right)
        {
            return Multiply(left, right);
        }

        /// <summary>
        /// Keeps a's direction and rebuilds b as c x a, which is perpendicular to both. The old c
        /// has to still be in place at that step, and c is then replaced by a x b. This is unit
        /// length because a and b are unit and perpendicular. The input's b is discarded.
        /// </summary>
        public void Orthonormalize()
        {
            a = a.Normalize();

            b = Float3.Cross(c, a);
            b = b.Normalize();

            c = Float3.Cross(a, b);
        }

        public bool IsOrthogonal()
        {
            int result = 1;
            // Normalizes a copy first, so row lengths do not matter: Scale(2) passes, and only the
            // pairwise dot products are tested against 0.0001.
            Matrix33 m = Normalize(this);

            result &= (System.Math.Abs(Float3.Dot(m.a, m.b)) < 0.0001f) ? 1 : 0;
            result &= (System.Math.Abs(Float3.Dot(m.b, m.c)) < 0.0001f) ? 1 : 0;
            result &= (System.Math.Abs(Float3.Dot(m.a, m.c)) < 0.0001f) ? 1 : 0;

            return result != 0;
        }

        public bool IsNormalized()
        {
            int result = 1;

            // Each row's length must lie within 0.0001 of 1. The &= steps evaluate all three rows
            // instead of stopping at the first failure.
            result &= (System.Math.Abs(a.Magnitude() - 1.0f) < 0.0001f) ? 1 : 0;
            result &= (System.Math.Abs(b.Magnitude() - 1.0f) < 0.0001f) ? 1 : 0;
            result &= (System.Math.Abs(c.Magnitude() - 1.0f) < 0.0001f) ? 1 : 0;

            return result != 0;
        }

        /// <summary>
        /// Returns a new matrix and leaves the argument untouched, while the instance overload
        /// below normalizes this value in place.
        /// </summary>
        public static Matrix33 Normalize(Matrix33 matrix)
        {
            return new Matrix33(matrix.A.Normalize(), matrix.B.Normalize(), matrix.C.Normalize());
        }

        public void Normalize()
        {
            a = a.Normalize();
            b = b.Normalize();
            c = c.Normalize();
        }
    }
}
