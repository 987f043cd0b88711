/*
 * Triangle stored as corner A plus edge vectors AB and AC, with their unnormalized cross product
 * cached as Normal at construction. The normal's length is twice the area, and its squared length
 * is the divisor for barycentric coordinates. Ray intersection, bounds, transformation and
 * barycentric conversion all rebuild corners as A + AB and A + AC.
 */
using System;
using Velletra.Base.Net;

namespace Velletra.Base.Math
{
    public class Triangle : IGeometricObject, IRayIntersection
    {
        Float3 A;
        Float3 AB;
        Float3 AC;

        Float3 Normal;

        public Triangle(Float3 a, Float3 b, Float3 c)
        {
            this.A = a;
            this.AB = Float3.FromTo(a, b);
            this.AC = Float3.FromTo(a, c);
            // Normal's direction follows the winding a, b, c by the right-hand rule. The fields
            // have no setters, so the cached normal stays in step with the edges.
            this.Normal = Float3.Cross(AB, AC);
        }

        public Float3 ComputeNormal()
        {
            return Normal;
        }

        /// Möller–Trumbore intersection algorithm
        public bool CalcRayIntersection(Ray r, float maxDist, out float collisionRayDistance, out Float3 collisionNormal)
        {
            collisionRayDistance = -1;
            collisionNormal = Float3.Origin;

            var dir_neg = -r.Direction;
            var dist_vec = r.Start - A;

            // Find angle of normal relative to ray
            var denom = Float3.Dot(dir_neg, Normal);
            // A near-zero denominator means the ray is parallel to the triangle's plane, so there
            // is no single hit point.
            if (System.Math.Abs(denom) < 1e-8)
                return false;

            // t is the distance along the ray in units of Direction's length. u and v weight AB
            // and AC, and the hit lies inside only when both are non-negative and sum to at most
            // 1.
            var t = Float3.Dot(dist_vec, Normal) / denom;

            var u = Float3.Dot(dir_neg, Float3.Cross(dist_vec, AC)) / denom;
            if (u < 0 || u > 1f)
                return false;

            var v = Float3.Dot(dir_neg, Float3.Cross(AB, dist_vec)) / denom;
            if (v < 0 || u + v > 1f)
                return false;

            // The distance and normal are set before the range test, so a caller sees them even
            // when t is negative or past maxDist.
            collisionRayDistance = t;
            collisionNormal = Normal.Normalize();

            return t >= 0 && t <= maxDist;
        }


        public AxisAlignedBoundingBox GetBounds()
        {
            // The box starts with zero size at A and grows to the other two corners.
            var bounds = new AxisAlignedBoundingBox
            {
                min = A,
                max = A
            };
            bounds.ExpandToInclude(A + AB);
            bounds.ExpandToInclude(A + AC);

            return bounds;
        }

        public IGeometricObject TransformBy(Math.Matrix34 trans)
        {
            return new Triangle(trans.Transform(A), trans.Transform(A + AB), trans.Transform(A + AC));
        }

        public bool IsExtant()
        {
            return true;
        }

        public bool IsPointOnSurface(Float3 pt)
        {
            var b = ToBarycentricCoordinates(pt);
            var sumABC = b.X + b.Y;
            // The third coordinate is the height above the plane divided by the normal's length.
            // The 1e-6 tolerance therefore scales with triangle size, and it applies on top of the
            // inside-the-edges test.
            return b.X >= 0 && b.Y >= 0 && sumABC <= 1 && System.Math.Abs(b.Z) < 1e-6f;
        }

        public Float3 FromBarycentricCoordinates(Float2 barycentric)
        {
            return A + AB * barycentric.x + AC * barycentric.y ;
        }
        
        public Float3 FromBarycentricCoordinates(Float3 barycentric)
        {
            // The third coordinate offsets the point along the unit normal.
            return A + AB * barycentric.X + AC * barycentric.Y + this.Normal.Normalize() * barycentric.Z;
        }

        public Float3 ToBarycentricCoordinates(Float3 pt)
        {
            var PA = Float3.FromTo(this.A, pt);
            // The squared length of Normal is the divisor in each coordinate.
            var normalMagnitude2 = this.Normal.Magnitude2();
            return new Float3(
                Float3.Dot(this.Normal, Float3.Cross(PA, AC)) / normalMagnitude2,
                Float3.Dot(this.Normal, Float3.Cross(AB, PA)) / normalMagnitude2,
                Float3.Dot(PA, this.Normal) / normalMagnitude2);
        }

        public float ComputeArea()
        {
            return this.Normal.Magnitude() * 0.5f;
        }
    }
}
