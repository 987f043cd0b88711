/*
 * Affine transform stored as four Float3 rows and used with row vectors. Rows a, b and c hold the
 * images of the X, Y and Z axes, and d holds the translation, so a point p maps to p.X*a + p.Y*b +
 * p.Z*c + d. Factory methods build scales, translations, axis and Euler rotations, camera frames
 * and view matrices. Multiply and operator * compose them with the left operand applied first, and
 * Invert or InvertOrthonormal undo them. The Factor methods and ToAxisAngleVector read angles back
 * out of the rows the rotation builders write, and the struct also converts to Matrix44, to and
 * from text, and to and from a binary stream.
 */
namespace Velletra.Base.Math
{
    using System;
    using System.Collections.Generic;
    using Velletra.Base.Net;

    public struct Matrix34 : IBinaryStreamSerializable
    {
        /// <summary>
        /// a, b and c are the linear rows and d is the translation row. They are public fields so
        /// single components can be set in place; setting a component through the A to D properties
        /// would change only a returned copy.
        /// </summary>
        public Float3 a;
        public Float3 b;
        public Float3 c;
        public Float3 d;

        public Float3 A
        {
            get => a;
            set { a = value; }
        }
        public Float3 B
        {
            get => b;
            set { b = value; }
        }
        public Float3 C
        {
            get => c;
            set { c = value; }
        }
        public Float3 D
        {
            get => d;
            set { d = value; }
        }

        /// <summary>
        /// Built fresh on every read. Callers such as Translation change their own copy without
        /// affecting later reads.
        /// </summary>
        public static Matrix34 Identity
        {
            get => new Matrix34(new Float3(1.0f, 0.0f, 0.0f), new Float3(0.0f, 1.0f, 0.0f), new Float3(0.0f, 0.0f, 1.0f), new Float3(0.0f, 0.0f, 0.0f));
        }

        public Matrix34(Float3 a, Float3 b, Float3 c, Float3 d)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }

        /// <summary>
        /// Arguments are in row order, so the first three form row a and the last three form d.
        /// </summary>
        public Matrix34(float ax, float ay, float az, float bx, float by, float bz, float cx, float cy, float cz, float dx, float dy, float dz)
        {
            this.a = new Float3(ax, ay, az);
            this.b = new Float3(bx, by, bz);
            this.c = new Float3(cx, cy, cz);
            this.d = new Float3(dx, dy, dz);
        }

        /// <summary>
        /// Rows a, b and c get w = 0 and d gets w = 1. This restores the implicit fourth column (0,
        /// 0, 0, 1) and keeps d as the translation row of the 4x4.
        /// </summary>
        public Matrix44 ToMatrix44()
        {
            return new Matrix44(new Float4(a.X, a.Y, a.Z, 0.0f), new Float4(b.X, b.Y, b.Z, 0.0f), new Float4(c.X, c.Y, c.Z, 0.0f),
                new Float4(d.X, d.Y, d.Z, 1.0f));
        }

        public override string ToString()
        {
            return "(" + a.ToString() + "), (" + b.ToString() + "), (" + c.ToString() + "), (" + d.ToString() + ")";
        }

        /// <summary>
        /// Splitting on parentheses and ", " with empty entries removed leaves the numbers in row
        /// order a, b, c, d. With fewer than twelve, the list index throws; numbers past the
        /// twelfth are ignored. float.Parse uses the current culture, so text must be read under
        /// the culture it was written in.
        /// </summary>
        public static Matrix34 FromString(string str)
        {
            Matrix34 result = new Matrix34();
            string[] separator = new string[] {  "(", ")", ", "};
            string[] splitArray = str.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            IList<string> parseStr = new List<string>();
            for (int i = 0; i < splitArray.Length; ++i)
            {
                // A lone comma remains when ")" and "(" are joined by "," with no space. This
                // skips it.
                if (splitArray[i] != "" && splitArray[i] != ",") { parseStr.Add(splitArray[i]); }
            }
            result.a = new Float3(float.Parse(parseStr[0]), float.Parse(parseStr[1]), float.Parse(parseStr[2]));
            result.b = new Float3(float.Parse(parseStr[3]), float.Parse(parseStr[4]), float.Parse(parseStr[5]));
            result.c = new Float3(float.Parse(parseStr[6]), float.Parse(parseStr[7]), float.Parse(parseStr[8]));
            result.d = new Float3(float.Parse(parseStr[9]), float.Parse(parseStr[10]), float.Parse(parseStr[11]));
            return result;
        }

        /// <summary>
        /// Treats input as a point: the row-vector product with a, b and c, plus d. Example:
        /// Translation(1, 2, 3).Transform((1, 1, 1)) gives (2, 3, 4).
        /// </summary>
        public Float3 Transform(Float3 input)
        {
            Float3 outf = new Float3();
            outf.X = input.X * this.a.X + input.Y * this.b.X + input.Z * this.c.X + this.d.X;
            outf.Y = input.X * this.a.Y + input.Y * this.b.Y + input.Z * this.c.Y + this.d.Y;
            outf.Z = input.X * this.a.Z + input.Y * this.b.Z + input.Z * this.c.Z + this.d.Z;
            return outf;
        }

        /// <summary>
        /// Goes through InvertOrthonormal, so this is the inverse mapping only when a, b and c are
        /// unit length and mutually perpendicular; scaled matrices do not round-trip. The inverse
        /// is rebuilt on every call.
        /// </summary>
        public Float3 Untransform(Float3 input)
        {
            return InvertOrthonormal(this).Transform(input);
        }

        /// <summary>
        /// Direction form of Transform with d ignored. Translation(5, 0, 0).Transform3x3((1, 0, 0))
        /// stays (1, 0, 0).
        /// </summary>
        public Float3 Transform3x3(Float3 input)
        {
            Float3 outf = new Float3();
            outf.X = input.X * this.a.X + input.Y * this.b.X + input.Z * this.c.X;
            outf.Y = input.X * this.a.Y + input.Y * this.b.Y + input.Z * this.c.Y;
            outf.Z = input.X * this.a.Z + input.Y * this.b.Z + input.Z * this.c.Z;
            return outf;
        }

        /// <summary>
        /// d is weighted by input.w, and w is copied through unchanged. So w = 1 acts like
        /// Transform and w = 0 acts like Transform3x3.
        /// </summary>
        public Float4 Transform(Float4 input)
        {
            Float4 outf = new Float4(0.0f, 0.0f, 0.0f, input.w);
            outf.x = input.X * this.a.X + input.Y * this.b.X + input.Z * this.c.X + input.w * this.d.X;
            outf.y = input.X * this.a.Y + input.Y * this.b.Y + input.Z * this.c.Y + input.w * this.d.Y;
            outf.z = input.X * this.a.Z + input.Y * this.b.Z + input.Z * this.c.Z + input.w * this.d.Z; 
            return outf;
        }

        /// <summary>
        /// Row-vector product m1 * m2 with an implicit fourth column (0, 0, 0, 1), so transforming
        /// by the result equals transforming by m1 and then by m2. The d row is m1.d run through
        /// m2's linear part, plus m2.d. Example: Translation(1, 0, 0) * RotationZ(pi/2) sends the
        /// origin to (0, 1, 0).
        /// </summary>
        public static Matrix34 Multiply(Matrix34 m1, Matrix34 m2)
        {
            Matrix34 m3 = new Matrix34();
            m3.a.X = m1.a.X * m2.a.X + m1.a.Y * m2.b.X + m1.a.Z * m2.c.X;
            m3.a.Y = m1.a.X * m2.a.Y + m1.a.Y * m2.b.Y + m1.a.Z * m2.c.Y;
            m3.a.Z = m1.a.X * m2.a.Z + m1.a.Y * m2.b.Z + m1.a.Z * m2.c.Z;

            m3.b.X = m1.b.X * m2.a.X + m1.b.Y * m2.b.X + m1.b.Z * m2.c.X;
            m3.b.Y = m1.b.X * m2.a.Y + m1.b.Y * m2.b.Y + m1.b.Z * m2.c.Y;
            m3.b.Z = m1.b.X * m2.a.Z + m1.b.Y * m2.b.Z + m1.b.Z * m2.c.Z;

            m3.c.X = m1.c.X * m2.a.X + m1.c.Y * m2.b.X + m1.c.Z * m2.c.X;
            m3.c.Y = m1.c.X * m2.a.Y + m1.c.Y * m2.b.Y + m1.c.Z * m2.c.Y;
            m3.c.Z = m1.c.X * m2.a.Z + m1.c.Y * m2.b.Z + m1.c.Z * m2.c.Z;

            m3.d.X = m1.d.X * m2.a.X + m1.d.Y * m2.b.X + m1.d.Z * m2.c.X + 1 * m2.d.X;
            m3.d.Y = m1.d.X * m2.a.Y + m1.d.Y * m2.b.Y + m1.d.Z * m2.c.Y + 1 * m2.d.Y;
            m3.d.Z = m1.d.X * m2.a.Z + m1.d.Y * m2.b.Z + m1.d.Z * m2.c.Z + 1 * m2.d.Z;
            return m3;
        }

        public Matrix34 Multiply(Matrix34 matrix)
        {
            return Multiply(this, matrix);
        }

        /// <summary>
        /// Returns the 3x3 part transposed, with the sign flipped on each entry whose row and
        /// column indices sum to an odd number. d is set to zero.
        /// </summary>
        public Matrix34 Adjoint3x3()
        {
            return new Matrix34(a.X, -b.X, c.X, -a.Y, b.Y, -c.Y, a.Z, -b.Z, c.Z, 0.0f, 0.0f, 0.0f);
        }

        /// <summary>
        /// The argument is a copy, so the caller's matrix is unchanged.
        /// </summary>
        public static Matrix34 Invert(Matrix34 matrix)
        {
            return matrix.Invert();
        }

        /// <summary>
        /// Inverse for rotation plus translation: the 3x3 part is transposed, and the new d is -d
        /// dotted with each old row, which sends the old d back to the origin. Example:
        /// Translation(1, 2, 3) becomes translation (-1, -2, -3). With scaled or skewed rows the
        /// result is not an inverse; use Invert there.
        /// </summary>
        public static Matrix34 InvertOrthonormal(Matrix34 matrix)
        {
            Matrix34 outm = new Matrix34();

            Float3 negdW = matrix.d.Negate();
            outm.d.X = negdW.Dot(matrix.a);
            outm.d.Y = negdW.Dot(matrix.b);
            outm.d.Z = negdW.Dot(matrix.c);

            outm.a.X = matrix.a.X;
            outm.a.Y = matrix.b.X;
            outm.a.Z = matrix.c.X;

            outm.b.X = matrix.a.Y;
            outm.b.Y = matrix.b.Y;
            outm.b.Z = matrix.c.Y;

            outm.c.X = matrix.a.Z;
            outm.c.Y = matrix.b.Z;
            outm.c.Z = matrix.c.Z;

            return outm;
        }
        public Matrix34 InvertOrthonormal()
        {
            return InvertOrthonormal(this);
        }

        /// <summary>
        /// Determinant of the 2x2 matrix with rows (ax, ay) and (bx, by). Invert uses it for the
        /// 3x3 cofactors.
        /// </summary>
        static float Det22(float ax, float ay, float bx, float by)
        {
            return ax * by - ay * bx;
        }

        /// <summary>
        /// General affine inverse by cofactors. mDet is the 3x3 determinant expanded along row a,
        /// and each imRC is a cofactor divided by it. The imR3 terms run -d through the inverse 3x3
        /// to cancel the old translation. A determinant of exactly zero returns Identity; nearly
        /// singular matrices still divide. Example: Scale(2) gives det1 = 4, mDet = 8, im00 = 0.5,
        /// which is Scale(0.5).
        /// </summary>
        public Matrix34 Invert()
        {
            float det1 = Det22(b.Y, b.Z, c.Y, c.Z);
            float det2 = Det22(b.X, b.Z, c.X, c.Z);
            float det3 = Det22(b.X, b.Y, c.X, c.Y);
            float mDet = a.X * det1 - a.Y * det2 + a.Z * det3;
            if (mDet == 0)
                return Identity;
            mDet = 1.0f / mDet;

            float im00 = det1 * mDet;
            float im01 = -det2 * mDet;
            float im02 = det3 * mDet;
            float im03 = -(d.X * im00 + d.Y * im01 + d.Z * im02);


            det1 = Det22(a.Y, a.Z, c.Y, c.Z);
            det2 = Det22(a.X, a.Z, c.X, c.Z);
            det3 = Det22(a.X, a.Y, c.X, c.Y);
            float im10 = -det1 * mDet;
            float im11 = det2 * mDet;
            float im12 = -det3 * mDet;
            float im13 = -(d.X * im10 + d.Y * im11 + d.Z * im12);


            det1 = Det22(a.Y, a.Z, b.Y, b.Z);
            det2 = Det22(a.X, a.Z, b.X, b.Z);
            det3 = Det22(a.X, a.Y, b.X, b.Y);
            float im20 = det1 * mDet;
            float im21 = -det2 * mDet;
            float im22 = det3 * mDet;
            float im23 = -(d.X * im20 + d.Y * im21 + d.Z * im22);

            // The im values are written transposed, with im00, im10, im20 going into row a,
            // because the inverse is the transposed cofactor matrix over the determinant.
            return new Matrix34(new Float3(im00, im10, im20), new Float3(im01, im11, im21), new Float3(im02, im12, im22), new Float3(im03, im13, im23));
        }
        /// <summary>
        /// Transposes only the 3x3 part and drops the translation to zero. For a pure rotation this
        /// equals InvertOrthonormal.
        /// </summary>
        public static Matrix34 Transpose(Matrix34 m)
        {
            return new Matrix34
            {
                a = new Float3(m.a.X, m.b.X, m.c.X),
                b = new Float3(m.a.Y, m.b.Y, m.c.Y),
                c = new Float3(m.a.Z, m.b.Z, m.c.Z),
                d = new Float3(0.0f, 0.0f, 0.0f),
            };
        }

        public static Matrix34 Scale(float scale)
        {
            return new Matrix34
            {
                a = new Float3(scale, 0.0f, 0.0f),
                b = new Float3(0.0f, scale, 0.0f),
                c = new Float3(0.0f, 0.0f, scale),
                d = new Float3(0.0f, 0.0f, 0.0f)
            };
        }

        /// <summary>
        /// Row a is scaled by scale.X, row b by scale.Y and row c by scale.Z, so the point (1, 1,
        /// 1) maps to scale itself.
        /// </summary>
        public static Matrix34 Scale(Float3 scale)
        {
            return new Matrix34
            {
                a = new Float3(scale.X, 0.0f, 0.0f),
                b = new Float3(0.0f, scale.Y, 0.0f),
                c = new Float3(0.0f, 0.0f, scale.Z),
                d = new Float3(0.0f, 0.0f, 0.0f)
            };
        }

        /// <summary>
        /// Scales by scaleamount along axis only, about centerOfScaling. trans is a frame whose
        /// first row is the unit axis and whose origin is centerOfScaling. With row vectors,
        /// invtrans * scalematrix * trans moves a point into that frame, scales its first
        /// coordinate, then moves it back. InvertOrthonormal is exact only if na, nb and nc are
        /// orthonormal.
        /// </summary>
        public static Matrix34 ScaleOnAxis(Float3 axis, float scaleamount, Float3 centerOfScaling)
        {
            Float3 na = axis.Normalize();
            Float3 nb = Float3.FindPerpendicular(axis).Normalize();
            Float3 nc = Float3.Cross(na, nb);
            Matrix34 trans = new Matrix34(na, nb, nc, centerOfScaling);
            Matrix34 invtrans = trans.InvertOrthonormal();
            Matrix34 scalematrix = Scale(new Float3(scaleamount, 1, 1));
            return invtrans * scalematrix * trans;
        }

        /// <summary>
        /// Identity 3x3 with d set, so Transform adds trans and Transform3x3 ignores it.
        /// </summary>
        public static Matrix34 Translation(Float3 trans)
        {
            Matrix34 m = Identity;
            m.d = trans;
            return m;
        }

        public static Matrix34 Translation(float x, float y, float z)
        {
            return Translation(new Float3(x, y, z));
        }

        /// <summary>
        /// Axis-angle rotation in the row layout used by Transform. The axis is normalized first,
        /// and angles under 1E-08 return Identity. Example: Rotation(pi/2, (0, 0, 1)) gives a = (0,
        /// 1, 0) and b = (-1, 0, 0), turning X onto Y, which is counterclockwise seen from +Z.
        /// </summary>
        public static Matrix34 Rotation(float radians, Float3 axis)
        {
            if (Math.Abs(radians) < 1E-08f)
                return Identity;

            Matrix34 m = new Matrix34();
            float cos = (float)Math.Cos(radians);
            float sin = (float)Math.Sin(radians);
            float C = 1.0f - cos;

            Float3 normalaxis = Float3.Normalize(axis);
            m.a = new Float3(C * normalaxis.X * normalaxis.X + cos, C * normalaxis.X * normalaxis.Y + sin * normalaxis.Z, C * normalaxis.X * normalaxis.Z - sin * normalaxis.Y);
            m.b = new Float3(C * normalaxis.X * normalaxis.Y - sin * normalaxis.Z, C * normalaxis.Y * normalaxis.Y + cos, C * normalaxis.Y * normalaxis.Z + sin * normalaxis.X);
            m.c = new Float3(C * normalaxis.X * normalaxis.Z + sin * normalaxis.Y, C * normalaxis.Y * normalaxis.Z - sin * normalaxis.X, C * normalaxis.Z * normalaxis.Z + cos);
            m.d = new Float3(0.0f, 0.0f, 0.0f);
            return m;
        }

        /// <summary>
        /// Euler rotation with a about X, b about Y and c about Z. Each case writes RotationX(a),
        /// RotationY(b) and RotationZ(c) multiplied in the order the enum name lists, which with
        /// row vectors is also the order they are applied. Example: XYZ row a is (cos b cos c, cos
        /// b sin c, -sin b). A value with no case returns Identity, since m starts as Identity and
        /// there is no default.
        /// </summary>
        public static Matrix34 Rotation(RotationOrderEnum orderEnum, float a, float b, float c)
        {
            float ca, cb, cc, sa, sb, sc;
            sa = (float)Math.Sin(a);
            ca = (float)Math.Cos(a);
            sb = (float)Math.Sin(b);
            cb = (float)Math.Cos(b);
            sc = (float)Math.Sin(c);
            cc = (float)Math.Cos(c);

            Matrix34 m = Matrix34.Identity;
            switch (orderEnum)
            {
                case RotationOrderEnum.XYZ:
                    m.a.X = cb * cc; m.a.Y = cb * sc; m.a.Z = -sb;
                    m.b.X = sa * sb * cc - ca * sc;
                    m.b.Y = sa * sb * sc + ca * cc;
                    m.b.Z = sa * cb;
                    m.c.X = ca * sb * cc + sa * sc;
                    m.c.Y = ca * sb * sc - sa * cc;
                    m.c.Z = ca * cb;
                    break;
                case RotationOrderEnum.XZY:
                    m.a.X = cc * cb; m.a.Y = sc;     m.a.Z = -cc * sb;
                    m.b.X = -ca * sc * cb + sa * sb;
                    m.b.Y = ca * cc;
                    m.b.Z = ca * sc * sb + sa * cb;
                    m.c.X = sa * sc * cb + ca * sb;
                    m.c.Y = -sa * cc;
                    m.c.Z = -sa * sc * sb + ca * cb;
                    break;
                case RotationOrderEnum.YXZ:
                    m.a.X = cb * cc - sb * sa * sc;
                    m.a.Y = cb * sc + sb * sa * cc;
                    m.a.Z = -sb * ca;
                    m.b.X = -ca * sc;
                    m.b.Y = ca * cc;
                    m.b.Z = sa;
                    m.c.X = sb * cc + cb * sa * sc;
                    m.c.Y = sb * sc - cb * sa * cc;
                    m.c.Z = cb * ca;
                    break;
                case RotationOrderEnum.YZX:
                    m.a.X = cb * cc; m.a.Y = cb * sc * ca + sb * sa; m.a.Z = cb * sc * sa - sb * ca;
                    m.b.X = -sc; m.b.Y = cc * ca; m.b.Z = cc * sa;
                    m.c.X = sb * cc; m.c.Y = sb * sc * ca - cb * sa; m.c.Z = sb * sc * sa + cb * ca;
                    break;
                case RotationOrderEnum.ZXY:
                    m.a.X = cc * cb + sc * sa * sb; m.a.Y = sc * ca; m.a.Z = -cc * sb + sc * sa * cb;
                    m.b.X = -sc * cb + cc * sa * sb; m.b.Y = cc * ca; m.b.Z = sc * sb + cc * sa * cb;
                    m.c.X = ca * sb; m.c.Y = -sa; m.c.Z = ca * cb;
                    break;
                case RotationOrderEnum.ZYX:
                    m.a.X = cc * cb; m.a.Y = sc * ca + cc * sb * sa; m.a.Z = sc * sa - cc * sb * ca;
                    m.b.X = -sc * cb; m.b.Y = cc * ca - sc * sb * sa; m.b.Z = cc * sa + sc * sb * ca;
                    m.c.X = sb; m.c.Y = -cb * sa; m.c.Z = cb * ca;
                    break;
            }
            return m;
        }

        /// <summary>
        /// Same matrix as Rotation(angle, XAxis): for a positive angle, Y turns toward +Z.
        /// </summary>
        public static Matrix34 RotationX(float angle)
        {
            float sa = (float)Math.Sin(angle);
            float ca = (float)Math.Cos(angle);
            return new Matrix34(new Float3(1, 0, 0), new Float3(0, ca, sa), new Float3(0, -sa, ca), new Float3(0, 0, 0));
        }

        /// <summary>
        /// Same layout as Rotation about Y: for a positive angle, Z turns toward +X and X toward
        /// -Z.
        /// </summary>
        public static Matrix34 RotationY(float angle)
        {
            float sa = (float) Math.Sin(angle);
            float ca = (float) Math.Cos(angle);
            return new Matrix34(new Float3(ca, 0, -sa), new Float3(0, 1, 0), new Float3(sa, 0, ca), new Float3(0, 0, 0));
        }

        /// <summary>
        /// Same layout as Rotation about Z: for a positive angle, X turns toward +Y.
        /// </summary>
        public static Matrix34 RotationZ(float angle)
        {
            float sa = (float)Math.Sin(angle);
            float ca = (float)Math.Cos(angle);
            return new Matrix34(new Float3(ca,  sa, 0), new Float3(-sa, ca, 0), new Float3(0, 0, 1), new Float3(0, 0, 0));
        }

        /// <summary>
        /// Turns srcVec toward tarVec about their cross product, scaled by percentOfAngle (1 for
        /// the full turn, 0.5 for half). Asin of the cross length only yields 0 to pi/2, so a
        /// negative dot switches to pi minus it. A cross length under 1E-5 returns Identity for
        /// both parallel and opposite vectors. Example: X to Y gives cross (0, 0, 1), angle pi/2,
        /// and a matrix mapping X onto Y.
        /// </summary>
        public static Matrix34 RotationFromTo(Float3 srcVec, Float3 tarVec, float percentOfAngle)
        {
            srcVec = srcVec.Normalize();
            tarVec = tarVec.Normalize();
            Float3 crossvec = Float3.Cross(srcVec, tarVec);
            if (crossvec.Magnitude() < 1E-5f)
                return Matrix34.Identity;
            float rotatedByRadians = (float)Math.Asin(crossvec.Magnitude());
            if (Float3.Dot(srcVec, tarVec) < 0.0f)
            {
                rotatedByRadians = (float)Math.PI - rotatedByRadians;
            }
            return Matrix34.Rotation(rotatedByRadians * percentOfAngle, crossvec.Normalize());
        }


        /// <summary>
        /// Converts a coordinate from XYZ to the basis in front of a camera with a given position and target.
        /// </summary>
        public static Matrix34 LookAtView(Float3 cameraPosition, Float3 cameraTarget, Float3 cameraUpVector)
        {
            // World-to-camera matrix: right, up and forwards are stored as columns, so
            // Transform(p) gives the dot products of p with them, minus those of cameraPosition.
            // This puts the camera at the origin. forwards points from target to camera, so the
            // target lands on negative Z. The result equals InvertOrthonormal(LookAt(...)), except
            // that up is replaced here only when the dot is exactly 1.
            Float3 forwards;
            Float3 postvecsub = Float3.Subtract(cameraPosition, cameraTarget);
            if (postvecsub == Float3.Origin)
                forwards = Float3.ZAxis;
            else
                forwards = Float3.Normalize(postvecsub);

            // The test assumes cameraUpVector has unit length like forwards; any other length
            // shifts or disables it.
            float dot = Math.Abs(Float3.Dot(forwards, cameraUpVector));
            if (dot == 1.0f)
            {
                cameraUpVector = Float3.NegZAxis; // If we are really close to our up, we need to recalibrate our up.
            }

            Float3 right = Float3.Normalize(Float3.Cross(cameraUpVector, forwards));
            Float3 up = Float3.Cross(forwards, right);

            Matrix34 result = new Matrix34();
            result.a.Set(right.X, up.X, forwards.X);
            result.b.Set(right.Y, up.Y, forwards.Y);
            result.c.Set(right.Z, up.Z, forwards.Z);
            result.d.Set(-right.Dot(cameraPosition), -up.Dot(cameraPosition), -forwards.Dot(cameraPosition));

            return result;
        }

        /// <summary>
        /// cameraUpVector will change to avoid division by zero error.
        /// </summary>
        public static Matrix34 LookAt(Float3 cameraPosition, Float3 cameraTarget)
        {
            // Uses +Y as the up vector.
            Float3 cameraUpVector = new Float3(0, 1, 0);
            return LookAt(cameraPosition, cameraTarget, cameraUpVector);
        }

        /// <summary>
        /// cameraUpVector will change to avoid division by zero error.
        /// </summary>
        public static Matrix34 LookAt(Float3 cameraPosition, Float3 cameraTarget, Float3 cameraUpVector)
        {
            // Camera-to-world counterpart of LookAtView: rows right, up and forwards, with d =
            // cameraPosition. Transform((0, 0, 0)) is the camera, and Transform((0, 0, -1)) is one
            // unit toward the target. Example: position (0, 0, 5), target at the origin and up Y
            // give right (1, 0, 0), up (0, 1, 0) and forwards (0, 0, 1).
            Float3 forwards;
            Float3 postvecsub = Float3.Subtract(cameraPosition, cameraTarget);
            if (postvecsub == Float3.Origin)
                forwards = Float3.ZAxis;
            else
                forwards = Float3.Normalize(postvecsub);

            float dot = Math.Abs(Float3.Dot(forwards, cameraUpVector));
            if (dot >= 0.999999f)
            {
                 cameraUpVector = Float3.NegZAxis; // If we are really close to our up, we need to recalibrate our up.
            }

            Float3 right = Float3.Normalize(Float3.Cross(cameraUpVector, forwards));
            // up is rebuilt from forwards and right, so all three rows are unit length and
            // perpendicular even when the given up was tilted or not unit length.
            Float3 up = Float3.Cross(forwards, right);
            return new Matrix34(right, up, forwards, cameraPosition);
        }

        /// <summary>
        /// cameraUpVector will change to avoid division by zero error.
        /// </summary>
        public static Matrix34 LookAtLH(Float3 cameraPosition, Float3 cameraTarget, Float3 cameraUpVector)
        {
            Float3 forwards;
            Float3 postvecsub = Float3.Subtract(cameraPosition, cameraTarget);
            if (postvecsub == Float3.Origin)
                forwards = Float3.ZAxis;
            else
                forwards = Float3.Normalize(postvecsub);

            float dot = Math.Abs(Float3.Dot(forwards, cameraUpVector));
            if (dot >= 0.999999f)
            {
                cameraUpVector = Float3.NegZAxis; // If we are really close to our up, we need to recalibrate our up.
            }

            Float3 right = Float3.Normalize(Float3.Cross(cameraUpVector, forwards));
            Float3 up = Float3.Cross(forwards, right);
            // Same frame as LookAt with right negated. This mirrors the X axis, so the basis
            // determinant becomes -1.
            return new Matrix34(-right, up, forwards, cameraPosition);
        }


        /// <summary>
        /// cameraUpVector will change to avoid division by zero error.
        /// </summary>
        public static Matrix34 LookAtNonNormalized(Float3 cameraPosition, Float3 cameraTarget)
        {
            Float3 cameraUpVector = new Float3(0, 1, 0);
            return LookAtNonNormalized(cameraPosition, cameraTarget, cameraUpVector);
        }

        /// <summary>
        /// cameraUpVector will change to avoid division by zero error.
        /// </summary>
        public static Matrix34 LookAtNonNormalized(Float3 cameraPosition, Float3 cameraTarget, Float3 cameraUpVector)
        {
            // Like LookAt, but forwards keeps the length of cameraPosition - cameraTarget, and up
            // = forwards cross right takes that length too, so rows b and c scale with the
            // distance. Example: position (0, 0, 5), target at the origin and up Y give rows (1,
            // 0, 0), (0, 5, 0), (0, 0, 5) and d (0, 0, 5).
            Float3 forwards;
            Float3 postvecsub = Float3.Subtract(cameraPosition, cameraTarget);
            if (postvecsub == Float3.Origin)
                forwards = Float3.ZAxis;
            else
                forwards = postvecsub;

            float dot = Math.Abs(Float3.Dot(forwards, cameraUpVector));
            // forwards is not unit length here, so the parallel threshold is scaled by its length
            // to stay relative.
            if (dot >= postvecsub.Magnitude() * 0.999f)
            {
                cameraUpVector = Float3.NegZAxis; // If we are really close to our up, we need to recalibrate our up.
            }

            Float3 right = Float3.Normalize(Float3.Cross(cameraUpVector, forwards));
            Float3 up = Float3.Cross(forwards, right);
            return new Matrix34(right, up, forwards, cameraPosition);
        }

        public static Matrix34 LookAtViewLH(Float3 cameraPosition, Float3 cameraTarget, Float3 cameraUpVector)
        {
            // Matches LookAtView with the X output negated, using -right in the columns and +right
            // dot position in d.X. Negating target - position gives the same forwards direction
            // LookAtView uses. The given up is used as is, with no replacement when it is parallel
            // to forwards.
            Float3 forwards;
            Float3 postvecsub = Float3.Subtract(cameraTarget, cameraPosition);
            if (postvecsub == Float3.Origin)
                forwards = Float3.ZAxis;
            else
                forwards = -Float3.Normalize(postvecsub);

            Float3 right = Float3.Normalize(Float3.Cross(cameraUpVector, forwards));
            Float3 up = Float3.Cross(forwards, right);

            Matrix34 result = new Matrix34();
            result.a.Set(-right.X, up.X, forwards.X);
            result.b.Set(-right.Y, up.Y, forwards.Y);
            result.c.Set(-right.Z, up.Z, forwards.Z);
            result.d.Set(right.Dot(cameraPosition), -up.Dot(cameraPosition), -forwards.Dot(cameraPosition));

            return result;
        }

        /// <summary>
        /// View matrix for the orbit camera from PolarCamera. InvertOrthonormal is exact because
        /// PolarCamera composes only rotations and translations.
        /// </summary>
        public static Matrix34 PolarView(Float3 cameraTarget, float distance, float azimuth, float incline, float twist)
        {
            return InvertOrthonormal(PolarCamera(cameraTarget, distance, azimuth, incline, twist));
        }

        /// <summary>
        /// Starts distance units out on +Z, then applies twist about Z, incline about X and azimuth
        /// about Y, each negated. The translation is already in result, so Multiply swings the
        /// position around the origin along with the axes. Adding cameraTarget last moves the orbit
        /// center onto the target. Example: all angles zero give the identity basis at cameraTarget
        /// + (0, 0, distance).
        /// </summary>
        public static Matrix34 PolarCamera(Float3 cameraTarget, float distance, float azimuth, float incline, float twist)
        {
            Matrix34 result = Identity;
            result.d.Z = distance;

            result = Multiply(result, Rotation(-twist, Float3.ZAxis));
            result = Multiply(result, Rotation(-incline, Float3.XAxis));
            result = Multiply(result, Rotation(-azimuth, Float3.YAxis));
            result.d = result.d.Add(cameraTarget);

            return result;
        }

        /// <summary>
        /// Projects points along dir onto the plane y = 0: Transform(p) gives (p.X -
        /// p.Y*dir.X/dir.Y, 0, p.Z - p.Y*dir.Z/dir.Y). Example: dir (1, -1, 0) and p (0, 2, 0) give
        /// (2, 0, 0). A dir.Y of zero makes the float divisions give infinity or NaN rather than
        /// throw.
        /// </summary>
        public static Matrix34 XZPlaneVectorProjection(Float3 dir)
        {
            return new Matrix34(1, 0, 0, -dir.X / dir.Y, 0, -dir.Z / dir.Y, 0, 0, 1, 0, 0, 0);
        }

        /// <summary>
        /// Row c is -forward, matching LookAt, where local -Z faces the target. right is forward
        /// cross Y and is not normalized, so it has unit length only when forward is unit and
        /// horizontal. Example: forward (0, 0, -1) gives right (1, 0, 0) and up (0, 1, 0).
        /// </summary>
        public static Matrix34 FromEyeAndForward(Float3 center, Float3 forward)
        {
            Float3 right = Float3.Cross(forward, Float3.YAxis);
            Float3 up = Float3.Cross(right, forward).Normalize();

            return new Matrix34(right, up, -forward, center);
        }

        /// <summary>
        /// q is read as (x, y, z, w) with w as the scalar part. Rows are laid out for the row-vector
        /// Transform, so the unit q for angle t about axis gives Rotation(t, axis). It is not
        /// normalized, so a non-unit q adds scale and skew.
        /// </summary>
        public static Matrix34 FromQuaternion(Float4 q)
        {
            // Translation is always zero, and q = (0, 0, 0, 1) gives Identity.
            return new Matrix34(1.0f - 2.0f * q.y * q.y - 2.0f * q.z * q.z,
                2.0f * q.x * q.y + 2.0f * q.z * q.w,
                2.0f * q.x * q.z - 2.0f * q.y * q.w,
                2.0f * q.x * q.y - 2.0f * q.z * q.w,
                1.0f - 2.0f * q.x * q.x - 2.0f * q.z * q.z,
                2.0f * q.y * q.z + 2.0f * q.x * q.w,
                2.0f * q.x * q.z + 2.0f * q.y * q.w,
                2.0f * q.y * q.z - 2.0f * q.x * q.w,
                1.0f - 2.0f * q.x * q.x - 2.0f * q.y * q.y,
                0.0f, 0.0f, 0.0f);
        }

        /// <summary>
        /// Negates row c in place, mirroring the local Z axis and flipping handedness; d is
        /// unchanged. As a struct method, it only affects the variable it is called on.
        /// </summary>
        public void FlipZ()
        {
            this.c.X = -this.c.X;
            this.c.Y = -this.c.Y;
            this.c.Z = -this.c.Z;
        }

        /// <summary>
        /// Exact comparison of all four rows through Float3 ==. For results of float arithmetic,
        /// Matches with an epsilon is the tolerant form.
        /// </summary>
        public static bool operator ==(Matrix34 m1, Matrix34 m2)
        {
            return m1.a == m2.a && m1.b == m2.b && m1.c == m2.c && m1.d == m2.d;
        }

        public static bool operator !=(Matrix34 m1, Matrix34 m2)
        {
            return !(m1 == m2);
        }

        public override bool Equals(object obj)
        {
            return obj is Matrix34 && this == (Matrix34)obj;
        }

        public static bool Matches(Matrix34 m1, Matrix34 m2, float epsilon)
        {
            return m1.a.Matches(m2.a, epsilon) && m1.b.Matches(m2.b, epsilon) && m1.c.Matches(m2.c, epsilon) && m1.d.Matches(m2.d, epsilon);
        }

        public bool Matches(Matrix34 m, float epsilon)
        {
            return Matches(this, m, epsilon);
        }

        public override int GetHashCode()
        {
            return this.a.GetHashCode() ^
                this.b.GetHashCode() ^
                this.c.GetHashCode() ^
                this.d.GetHashCode();
        }

        /// <summary>
        /// Steps a pose over timestep by a linear velocity and an axis-angle angular velocity,
        /// whose direction is the axis and whose length is radians per unit time. Below 1E-06 only
        /// d moves. Otherwise start is multiplied by the rotation, which turns all rows about the
        /// world origin, d included, before translation * timestep is added. Example:
        /// Translation(1, 0, 0) with (0, 0, pi/2) and timestep 1 ends at d = (0, 1, 0).
        /// </summary>
        public static Matrix34 AdvanceBy(Matrix34 start, Float3 translation, Float3 axisanglerotation, float timestep)
        {
            float angvelmagnituderads = axisanglerotation.Magnitude();//in rads

            if (angvelmagnituderads < 0.000001f)
            {
                return new Matrix34
                {
                    A = start.a,
                    B = start.b,
                    C = start.c,
                    D = start.d + translation * timestep
                };
            }
            else
            {
                Float3 normangvel = axisanglerotation.Normalize();
                Matrix34 newFinalRotation = Matrix34.Rotation(angvelmagnituderads * timestep, normangvel);

                Matrix34 rot = Matrix34.Multiply(start, newFinalRotation);
                rot.d = rot.d + translation * timestep;

                return rot;
            }
        }

        /// <summary>
        /// 3x3 determinant expanded along the X column, ignoring translation. Example: Scale(2)
        /// gives 8; a negative value means a mirrored basis, as after FlipZ or LookAtLH.
        /// </summary>
        public float CalculateDeterminant()
        {
            return a.X * (b.Y * c.Z + c.Y * -b.Z) - b.X * (a.Y * c.Z + c.Y * -a.Z) + c.X * (a.Y * b.Z + b.Y * -a.Z);
        }

        /// <summary>
        /// Trace = 1 + 2 cos(angle), clamped to [-1, 1] against rounding. The differences b.Z -
        /// c.Y, c.X - a.Z and a.Y - b.X equal 2 sin(angle) times the axis, so dividing by their
        /// length leaves the unit axis. Example: RotationZ(pi/2) has trace 1, angle pi/2 and
        /// differences (0, 0, 2), and returns (0, 0, pi/2).
        /// </summary>
        public static Float3 ToAxisAngleVector(Matrix34 mtx)
        {
            double cosangle = (mtx.a.X + mtx.b.Y + mtx.c.Z - 1) / 2;
            if (cosangle > 1)
                cosangle = 1;
            if (cosangle < -1)
                cosangle = -1;

            double angle = Math.Acos(cosangle);

            double sinangle = Math.Sqrt((mtx.b.Z - mtx.c.Y) * (mtx.b.Z - mtx.c.Y) + (mtx.c.X - mtx.a.Z) * (mtx.c.X - mtx.a.Z) + (mtx.a.Y - mtx.b.X) * (mtx.a.Y - mtx.b.X));
            if (Math.Abs(angle) < 1e-08)
            {
                //0 rotation, no axis
                return Float3.Origin;
            }
            // Near pi the differences also vanish, so a half-turn returns Origin just as no turn
            // does.
            if (Math.Abs(sinangle) < 1e-08)
            {
                return Float3.Origin;
            }


            double xAxis = (mtx.b.Z - mtx.c.Y) / sinangle;
            double yAxis = (mtx.c.X - mtx.a.Z) / sinangle;
            double zAxis = (mtx.a.Y - mtx.b.X) / sinangle;

            return new Float3((float)(xAxis * angle), (float)(yAxis * angle), (float)(zAxis * angle));
        }

        /// <summary>
        /// Same as Multiply, so a * b * c transforms by a, then b, then c.
        /// </summary>
        public static Matrix34 operator *(Matrix34 left, Matrix34 right)
        {
            return Multiply(left, right);
        }

        /// <summary>
        /// This will result in a matrix that is not translated.
        /// </summary>
        public void Orthonormalize()
        {
            // The old b is discarded. b is rebuilt as c cross a, then c as a cross b, so a keeps
            // its direction, c loses only its component along a, and a cross b = c holds. d is
            // left as it was.
            this.a = this.a.Normalize();
            this.b = Float3.Cross(this.c, this.a);
            this.b = this.b.Normalize();
            this.c = Float3.Cross(this.a, this.b);
            this.c = this.c.Normalize();
        }

        /// <summary>
        /// Normalizes a copy first so the dot products measure angles only. All three pairwise dots
        /// must be below 1E-4 in size; d is ignored.
        /// </summary>
        public bool IsOrthogonal()
        {
            const float ortho_threshold = 1E-4f;

            int isortho = 1;
            Matrix34 normalized = Normalize(this);
            isortho &= Math.Abs(Float3.Dot(normalized.a, normalized.b)) < ortho_threshold ? 1 : 0;
            isortho &= Math.Abs(Float3.Dot(normalized.b, normalized.c)) < ortho_threshold ? 1 : 0;
            isortho &= Math.Abs(Float3.Dot(normalized.a, normalized.c)) < ortho_threshold ? 1 : 0;
            return isortho != 0 ? true : false;
        }

        /// <summary>
        /// Checks only that each of a, b and c has length within 1E-4 of 1; the angles between them
        /// are IsOrthogonal's job.
        /// </summary>
        public bool IsNormalized()
        {
            const float normalize_threshold = 1E-4f;

            int isnormalized = 1;
            isnormalized &= Math.Abs(this.a.Magnitude() - 1) < normalize_threshold ? 1 : 0;
            isnormalized &= Math.Abs(this.b.Magnitude() - 1) < normalize_threshold ? 1 : 0;
            isnormalized &= Math.Abs(this.c.Magnitude() - 1) < normalize_threshold ? 1 : 0;
            return isnormalized != 0 ? true : false;
        }

        /// <summary>
        /// Returns a matrix with scale removed but rotation and translation remaining
        /// NOTE: This assumes the scale has been orthonormalized (i.e. distorted axes already pulled back into alignment)
        /// </summary>
        public static Matrix34 Normalize(Matrix34 matrix)
        {
            // Each row is scaled to unit length on its own, and d is copied. Example:
            // Translation(1, 0, 0) * Scale(2) becomes identity rows with d still (2, 0, 0).
            return new Matrix34(matrix.A.Normalize(), matrix.B.Normalize(), matrix.C.Normalize(), matrix.D);
        }

        /// <summary>
        /// In-place form of the static Normalize; d is untouched.
        /// </summary>
        public void Normalize()
        {
            this.a = this.a.Normalize();
            this.b = this.b.Normalize();
            this.c = this.c.Normalize();
        }

        /// <summary>
        /// Returns the euler rotations on the x y z axes through an x-z-y rotation matrix equation
        /// NOTE: This assumes the scale has been orthonormalized
        /// NOTE 2: This assumes this is rotation matrix... not viable for either rotation x translation or rotation x translation x scale
        /// </summary>
        public static Float3 FactorXZY(Matrix34 matrix)
        {
            // The parameter is a copy, so orthonormalizing it leaves the caller's matrix alone.
            // The entries read follow the layout Rotation writes for ZXY: c.Y = -sin x, c.X
            // against c.Z gives y, and a.Y against b.Y gives z. Example: Rotation(ZXY, 0.3, 0.2,
            // 0.1) returns (0.3, 0.2, 0.1).
            matrix.Orthonormalize();
            float rotx = (float)Math.Asin(-matrix.c.Y), roty, rotz;

            // Asin stays within plus or minus pi/2, so the outer branches run only when rotx
            // reaches that bound. There y and z cannot be separated, so z is set to 0 and y is
            // read from rows a and b.
            if (rotx < (Math.PI / 2))
            {
                if (rotx > -(Math.PI / 2))
                {
                    roty = (float)Math.Atan2(matrix.c.X, matrix.c.Z);
                    rotz = (float)Math.Atan2(matrix.a.Y, matrix.b.Y);
                }
                else
                {
                    roty = (float)Math.Atan2(-matrix.b.X, -matrix.a.X);
                    rotz = 0;
                }
            }
            else
            {
                roty = (float)Math.Atan2(matrix.b.X, matrix.a.X);
                rotz = 0;
            }

            return new Float3(rotx, roty, rotz);
        }

        /// <summary>
        /// Returns the euler rotations on the x y z axes through an fixed axes (x, to y, to z) rotation matrix equation
        /// NOTE: This assumes the scale has been orthonormalized
        /// NOTE 2: This assumes this is rotation matrix... not viable for either rotation x translation or rotation x translation x scale
        /// </summary>
        public static Float3 FactorFixed(Matrix34 matrix)
        {
            // Works on an orthonormalized copy. For the ZXY layout, the angle held in roty comes
            // from c.Y = -sin x and goes to X, while rotx, from c.X against c.Z, goes to Y.
            // Dividing by cosy changes neither atan2, because cosy is positive inside this branch.
            matrix.Orthonormalize();
            double rotx, roty, rotz;
            Float3 rowC = matrix.C;
            if (Math.Abs(rowC.Y) < 1)
            {
                roty = -1 * Math.Asin(rowC.Y);
                double cosy = Math.Cos(roty);
                double rotxdivcosy = rowC.X / cosy;
                rotx = Math.Atan2(rotxdivcosy, rowC.Z / cosy);

                Float3 rowA = matrix.A;
                Float3 rowB = matrix.B;
                double rotzdivcosy = rowA.Y / cosy;
                double rotydivcosy = rowB.Y / cosy;
                rotz = Math.Atan2(rotzdivcosy, rotydivcosy);
            }
            else
            {
                // At a c.Y of magnitude 1 the Z angle cannot be separated, so it is fixed at 0 and
                // the remaining angle is read from row b.
                rotz = 0;
                if (rowC.Y < 0)
                {
                    roty = Math.PI / 2;

                    Float3 rowB = matrix.B;
                    rotx = Math.Atan2(rowB.X, rowB.Z);
                }
                else
                {
                    roty = -Math.PI / 2;

                    Float3 rowB = matrix.B;
                    rotx = Math.Atan2(-1 * rowB.X, -1 * rowB.Z);
                }
            }

            Float3 outvect = Float3.Origin;
            outvect.X = (float)roty;
            outvect.Y = (float)rotx;
            outvect.Z = (float)rotz;
            return outvect;
        }

        /// <summary>
        /// Returns the euler rotations on the x y z axes through an x-y-z rotation matrix equation
        /// NOTE: This assumes the scale has been orthonormalized
        /// NOTE 2: This assumes this is rotation matrix... not viable for either rotation x translation or rotation x translation x scale
        /// </summary>
        public static Float3 FactorXYZ(Matrix34 matrix)
        {
            // Reverses the XYZ case of Rotation: b.Z against c.Z gives x, -a.Z against the length
            // of (b.Z, c.Z) gives y, and a.Y against a.X gives z. This method does not
            // orthonormalize, but a uniform scale cancels in every ratio. Example: Rotation(XYZ,
            // 0.3, 0.2, 0.1) returns (0.3, 0.2, 0.1).
            float rotx = (float)Math.Atan2(matrix.b.Z, matrix.c.Z);
            float rotz, roty;
            if (rotx < Math.PI / 2)
            {
                if (rotx > -(Math.PI / 2))
                {
                    roty = (float)Math.Atan2(-matrix.a.Z, Math.Sqrt(matrix.b.Z * matrix.b.Z + matrix.c.Z * matrix.c.Z));
                    rotz = (float)Math.Atan2(matrix.a.Y, matrix.a.X);
                }
                else
                {
                    roty = (float)-Math.Atan2(-matrix.a.Z, Math.Sqrt(matrix.b.Z * matrix.b.Z + matrix.c.Z * matrix.c.Z));
                    rotz = 0;
                }
            }
            else
            {
                roty = (float)Math.Atan2(-matrix.a.Z, Math.Sqrt(matrix.b.Z * matrix.b.Z + matrix.c.Z * matrix.c.Z));
                rotz = 0;
            }

            return new Float3(rotx, roty, rotz);
        }

        /// <summary>
        /// Writes twelve floats in row order a, b, c, d, with X, Y, Z inside each row. Read
        /// consumes the same order, so the two must change together.
        /// </summary>
        public void Write(IBinaryWriter writer)
        {
            writer.Write(a.X);
            writer.Write(a.Y);
            writer.Write(a.Z);

            writer.Write(b.X);
            writer.Write(b.Y);
            writer.Write(b.Z);

            writer.Write(c.X);
            writer.Write(c.Y);
            writer.Write(c.Z);

            writer.Write(d.X);
            writer.Write(d.Y);
            writer.Write(d.Z);
        }

        /// <summary>
        /// Fills this struct in place, so it must be called on a variable; called on a copy
        /// returned by a property or indexer, the values are lost.
        /// </summary>
        public void Read(IBinaryReader reader)
        {
            a.X = reader.ReadSingle();
            a.Y = reader.ReadSingle();
            a.Z = reader.ReadSingle();

            b.X = reader.ReadSingle();
            b.Y = reader.ReadSingle();
            b.Z = reader.ReadSingle();
            
            c.X = reader.ReadSingle();
            c.Y = reader.ReadSingle();
            c.Z = reader.ReadSingle();
            
            d.X = reader.ReadSingle();
            d.Y = reader.ReadSingle();
            d.Z = reader.ReadSingle();
        }

        /// <summary>
        /// Uses row lengths as per-axis scale. Signs are lost, so mirrored matrices still report
        /// positive scale, and skew is not separated out. Example: Scale((2, 3, 4)) * RotationZ(1)
        /// gives (2, 3, 4).
        /// </summary>
        public static Float3 FactorScale(Matrix34 trans)
        {
            return new Float3(trans.a.Magnitude(), trans.b.Magnitude(), trans.c.Magnitude());
        }
    }
}
