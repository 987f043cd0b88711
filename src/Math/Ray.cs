/*
 * Represents a ray as Start plus Direction times t and answers point and ray queries from that
 * form. The closest-point methods share one dot-product projection and differ only in how they
 * clamp t; the intersection test builds a plane holding this ray's line; the intercepts solve for
 * t where one coordinate reaches a fixed value.
 */
using System;

namespace Velletra.Base.Math
{
    /// <summary>
    /// A class that models a half line in 3-space.
    /// </summary>
    /// <remarks>
    /// Kept public fields to keep things as fast as possible.
    /// </remarks>
    public class Ray
    {
        /// <summary>
        /// Construct a unit-length ray originating from the origin pointing down. 
        /// </summary>
        public Ray() { }

        /// <summary>
        /// A ray between these points.
        /// </summary>
        public Ray(Float3 start, Float3 direction)
        {
            Start = start;
            Direction = direction;
        }

        public Float3 CalcLocation(float t)
        {
            return (Direction * t) + Start;
        }

        public Float3 CalcClosestPointUnbounded(Float3 point)
        {
            float unboundedt = CalcClosestPointRayDistance(point);
            return CalcLocation(unboundedt);
        }

        public Float3 CalcClosestPointOneDirectional(Float3 point)
        {
            float unboundedt = CalcClosestPointRayDistance(point);
            // Points projecting behind Start snap to Start, giving half-line behavior; a projected
            // t of -3 returns Start.
            return unboundedt > 0 ? CalcLocation(unboundedt) : Start;
        }

        public Float3 CalcClosestPointBounded(Float3 point, float minpt, float maxpt)
        {
            float unboundedt = CalcClosestPointRayDistance(point);
            unboundedt = System.Math.Max(minpt, unboundedt);
            // The two clamps keep t in [minpt, maxpt]; if minpt exceeds maxpt the result is at
            // maxpt.
            unboundedt = System.Math.Min(maxpt, unboundedt);

            return CalcLocation(unboundedt);
        }

        private float CalcClosestPointRayDistance(Float3 point)
        {
            // This equals the closest-point t only when Direction has unit length; for length L
            // the value is L squared times larger.
            return Float3.Dot(point - Start, Direction);
        }

        public bool IsOnRay(Float3 point)
        {
            Float3 dir = (point - Start);

            if (dir.Magnitude() < 1e-06f) return true;

            // A cosine threshold of 0.999999 allows about 0.08 degrees of deviation, and points
            // behind Start give a negative dot and fail.
            if (Float3.Dot(dir.Normalize(), Direction.Normalize()) >= 0.999999f) return true;

            return false;
        }

        public bool CalcRayIntersection(Ray ray, out Float3 collidepoint)
        {
            collidepoint = Float3.Origin;

            // get the direction orthogonal to both ray directions
            Float3 j = Float3.Cross(Direction, Float3.Cross(Direction, ray.Direction));

            // check to see if the rays are parallel
            if (j.Magnitude2() < 0.00001f) return false;

            Float3 junk;
            // The normal j is perpendicular to Direction, so this plane contains the whole line of
            // this ray, and the other ray must cross it to meet that line.
            Plane p = Plane.FromNormalAndPoint(j, Start);
            float t;

            bool intersects = p.CalcRayIntersection(ray, float.PositiveInfinity, out t, out junk);

            if (intersects)
            {
                collidepoint = ray.CalcLocation(t);
            }
            else
            {
                // If the other ray points away from the plane, its reverse is tried, so the
                // reported point may lie behind the other ray's start.
                Ray revray = new Ray();
                revray.Start = ray.Start;
                revray.Direction = -ray.Direction;

                intersects = p.CalcRayIntersection(revray, float.PositiveInfinity, out t, out junk);
                if (intersects)
                {
                    collidepoint = revray.CalcLocation(t);
                }
            }

            // The crossing only counts when it also lies forward along this ray within the IsOnRay
            // tolerance.
            if (intersects && IsOnRay(collidepoint))
                return true;

            return false;
        }

        // from a "ray" on the first line, what is the closest
        // distance on the second line.
        public static bool CalculateClosestApproachUnbounded(Ray r1, Ray r2, out Float3 r1p, out Float3 r2p, out float distance)
        {
            r1p = r1.Start;
            r2p = r2.Start;
            distance = -1;

            // Not certain this is the correct requirement for parallelism
            if (Float3.Cross(r1.Direction, r2.Direction).Magnitude() < 1e-06)
            {
                return false;
            }

            Float3 w0 = r1.Start - r2.Start;
            float a = r1.Direction.Magnitude2();
            float b = Float3.Dot(r1.Direction, r2.Direction);
            float c = r2.Direction.Magnitude2();
            float d = Float3.Dot(r1.Direction, w0);
            float e = Float3.Dot(r2.Direction, w0);

            // The denominator a*c - b*b equals the squared length of the directions' cross
            // product, which the parallel check keeps away from zero; sc and tc are unclamped, so
            // the points may lie behind either start.
            float sc = (b * e - c * d) / (a * c - b * b);
            float tc = (a * e - b * d) / (a * c - b * b);

            r1p = r1.CalcLocation(sc);
            r2p = r2.CalcLocation(tc);
            distance = Float3.Distance(r1p, r2p);
            return true;
        }
        public Float3 XZIntercept()
        {
            // Solves Start.Y + t*Direction.Y = 0; e.g. Start (1,4,0) and Direction (1,-2,0) give t
            // = 2 and the point (3,0,0).
            return new Float3(
                    Start.X - (Start.Y / Direction.Y) * Direction.X,
                    0,
                    Start.Z - (Start.Y / Direction.Y) * Direction.Z);
        }
        public Float3 XZIntercept(float y)
        {
            return new Float3(
                    Start.X - ((Start.Y - y) / Direction.Y) * Direction.X,
                    y,
                    Start.Z - ((Start.Y - y) / Direction.Y) * Direction.Z);
        }
        public Float3 YZIntercept()
        {
            return new Float3(0,
                    Start.Y - (Start.X / Direction.X) * Direction.Y,
                    Start.Z - (Start.X / Direction.X) * Direction.Z);
        }
        public Float3 XYIntercept()
        {
            return new Float3(
                    Start.X - (Start.Z / Direction.Z) * Direction.X,
                    Start.Y - (Start.Z / Direction.Z) * Direction.Y,
                    0);
        }

        // Members
        public Float3 Start = Float3.Origin;
        public Float3 Direction = Float3.NegZAxis;
    }
}
