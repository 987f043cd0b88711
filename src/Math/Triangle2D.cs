/*
 * Triangle2D holds three 2D corners and offers bounds, overlap tests, circumcenter, barycentric
 * conversion and uniform random sampling. Overlap between triangles uses the separating axis test.
 * Each of the six edges gives a perpendicular axis, both triangles are projected onto it, and any
 * axis with disjoint ranges proves there is no overlap. The barycentric pair here weights the
 * edges AB and AC from A, and both FromBarycentricCoordinates and Sample use it.
 */
using System;
using System.Linq;

namespace Velletra.Base.Math
{
    public class Triangle2D : IGeometricObject2D<Triangle2D>
    {
        public Float2 A;
        public Float2 B;
        public Float2 C;

        public Triangle2D()
        {
        }

        public Triangle2D(Float2 a, Float2 b, Float2 c)
        {
            this.A = a;
            this.B = b;
            this.C = c;
        }

        public RegionBox GetBounds()
        {
            return new RegionBox(new Float2(System.Math.Min(A.x, System.Math.Min(B.x, C.x)), System.Math.Min(A.y, System.Math.Min(B.y, C.y))),
                                 new Float2(System.Math.Max(A.x, System.Math.Max(B.x, C.x)), System.Math.Max(A.y, System.Math.Max(B.y, C.y))));
        }

        /// <summary>
        /// Returns false at the first separating axis found. Triangles that only touch share a
        /// range endpoint and so count as intersecting.
        /// </summary>
        public bool Intersects(Triangle2D other)
        {
            if (!ProjectionOverlap(A, B, this, other))
                return false;
            if (!ProjectionOverlap(B, C, this, other))
                return false;
            if (!ProjectionOverlap(C, A, this, other))
                return false;

            if (!ProjectionOverlap(other.A, other.B, this, other))
                return false;
            if (!ProjectionOverlap(other.B, other.C, this, other))
                return false;
            if (!ProjectionOverlap(other.C, other.A, this, other))
                return false;

            return true;
        }

        public bool Intersects(Float2 at)
        {
            var ptBary = ToBarycentricCoordinates(at);
            // The small tolerances let points on an edge or a vertex count as inside despite
            // rounding.
            return ptBary.x >= -1e-06f && ptBary.y >= -1e-06f && (ptBary.x + ptBary.y) <= 1.000001f;
        }

        private static bool ProjectionOverlap(Float2 axisStart, Float2 axisEnd, Triangle2D p1, Triangle2D p2)
        {
            // Rotating the edge by 90 degrees gives its perpendicular. It need not be normalized,
            // because only the relative order of the projections matters.
            var axis = (axisEnd - axisStart).Rotate90();

            float minP1, maxP1, minP2, maxP2;

            // Project against first poly
            var p1a = Float2.Dot(axis, p1.A);
            var p1b = Float2.Dot(axis, p1.B);
            var p1c = Float2.Dot(axis, p1.C);

            var p2a = Float2.Dot(axis, p2.A);
            var p2b = Float2.Dot(axis, p2.B);
            var p2c = Float2.Dot(axis, p2.C);

            minP1 = System.Math.Min(p1a, System.Math.Min(p1b, p1c));
            maxP1 = System.Math.Max(p1a, System.Math.Max(p1b, p1c));

            minP2 = System.Math.Min(p2a, System.Math.Min(p2b, p2c));
            maxP2 = System.Math.Max(p2a, System.Math.Max(p2b, p2c));

            // The three cases cover every overlap of the two ranges: P2 starts within P1, P2 ends
            // within P1, or P1 starts within P2, which includes P1 lying inside P2. [0, 2] and [3,
            // 5] match none of them and are separate.
            if ((minP1 <= minP2 && minP2 <= maxP1) || (minP1 <= maxP2 && maxP2 <= maxP1) || (minP2 <= minP1 && minP1 <= maxP2))
            {
                return true;
            }

            return false;
        }


        public Float2 CalculateCircumCenter()
        {
            var ab = Float2.FromTo(A, B);
            var ac = Float2.FromTo(A, C);

            // The circumcenter is where the perpendicular bisectors of AB and AC meet. Each
            // bisector starts at an edge midpoint and runs along the rotated edge direction.
            var ctrAB = A + ab * 0.5f;
            var ctrAC = A + ac * 0.5f;

            var abNormal = ab.Rotate90().Normalize();
            var acNormal = ac.Rotate90().Normalize();

            return LineSegment2D.CalculateLineIntersection(ctrAB, abNormal, ctrAC, acNormal);
        }

        public Float2 FromBarycentricCoordinates(Float2 barycentricAB)
        {
            return A + Float2.FromTo(A, B) * barycentricAB.x + Float2.FromTo(A, C) * barycentricAB.y;
        }

        public Float2 ToBarycentricCoordinates(Float2 pt)
        {
            // https://codeplea.com/triangular-interpolation

            // Compute 2D vector cross hat
            // See https://mathinsight.org/cross_product_zero_triangle (taking only relevant values for cross product in for Z in P1XP2)

            var detT = (C.y - A.y) * (B.x - A.x) + (A.x - C.x) * (B.y - A.y);

            // first barycentric coordinate
            var w1 = ((C.y - A.y) * (pt.x - A.x) + (A.x - C.x) * (pt.y - A.y)) / detT;
            // detT is twice the signed area. w1 weights edge AB and w2 weights edge AC, so A maps
            // to (0, 0), B to (1, 0) and C to (0, 1).
            var w2 = ((A.y - B.y) * (pt.x - A.x) + (B.x - A.x) * (pt.y - A.y)) / detT;

            return new Float2(w1, w2);
        }

        public Float2 Sample()
        {
            var sample = new Float2(Rand.RandomF(0, 1), Rand.RandomF(0, 1));
            // Points from the unit square with x + y > 1 are mirrored into the lower half, so
            // every sample lands inside the triangle with uniform density. For example, (0.8, 0.6)
            // becomes (0.4, 0.2).
            if (sample.x + sample.y > 1.0f)
            {
                // these are samples from the "other", triangle. Still pick a point within this one though.
                return FromBarycentricCoordinates(new Float2(1 - sample.y, 1 - sample.x));
            }
            else
            {
                return FromBarycentricCoordinates(sample);
            }
        }
    }
}
