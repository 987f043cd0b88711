/*
 * Three plane types that each sit perpendicular to one world axis. Each stores only the coordinate
 * where it crosses that axis and answers the general plane queries by comparing a single component
 * instead of taking dot products. Normal reports the positive axis, and Point lies on that axis. A
 * ray hit is reported only when the ray moves toward the plane from the side where it starts. The
 * side tests come in two forms: strict for boxes and inclusive for points.
 */
using System;

namespace Velletra.Base.Math
{
    public class AxialPlaneXZ : IPlane, IRayIntersection
    {
        public float Y { get; set; }

        public Float3 Normal => Float3.YAxis;

        public Float3 Point => new Float3(0, Y, 0);

        /// <summary>
        /// The distance is unsigned, so points 3 below and 3 above the plane both give 3.
        /// Plane.CalcDistanceFromPlane, by contrast, keeps the sign.
        /// </summary>
        public float CalcDistanceFromPlane(Float3 pt)
        {
            return System.Math.Abs(pt.Y - Y);
        }

        /// <summary>
        /// The defaults here are what a caller reads back on every miss: distance -1 and the +Y
        /// normal.
        /// </summary>
        public bool CalcRayIntersection(Ray r, float maxDistance, out float collisionRayDistance, out Float3 collisionNormal)
        {
            collisionNormal = Float3.YAxis;
            collisionRayDistance = -1;
            // A ray whose Y direction is smaller than 0.0001 in size counts as parallel and
            // misses, which also keeps the later division away from zero.
            if (System.Math.Abs(r.Direction.Y) < 0.0001f)
            {
                return false;
            }
            // A ray moving up can hit only if it starts at or below the plane. The reported normal
            // is -Y, facing back toward the ray.
            if (r.Direction.Y > 0)
            {
                if (r.Start.Y > Y)
                    return false;
                collisionNormal = Float3.NegYAxis;
                // The distance is parametric, measured in lengths of the direction vector. For
                // example, start Y 2, plane Y 5 and direction Y 0.5 give 6, and a start exactly on
                // the plane gives 0 and a hit.
                collisionRayDistance = (Y - r.Start.Y) / r.Direction.Y;
                return collisionRayDistance <= maxDistance;
            }

            // A ray moving down must start at or above the plane, and the reported normal is then
            // +Y.
            if (r.Start.Y < Y)
                return false;
            collisionNormal = Float3.YAxis;
            collisionRayDistance = (Y - r.Start.Y) / r.Direction.Y;
            return collisionRayDistance <= maxDistance;
        }

        /// <summary>
        /// The box tests are strict and look only at the box's extreme toward each side. A box that
        /// straddles Y passes both tests, and a box whose min.Y equals Y is not on the lesser side.
        /// </summary>
        public bool TestIsOnLesserSide(AxisAlignedBoundingBox bounds)
        {
            return bounds.min.Y < Y;
        }

        public bool TestIsOnGreaterSide(AxisAlignedBoundingBox bounds)
        {
            return bounds.max.Y > Y;
        }

        /// <summary>
        /// The point tests are inclusive, so a point exactly at Y counts as being on both sides.
        /// </summary>
        public bool TestIsOnLesserSide(Float3 p)
        {
            return p.Y <= Y;
        }

        public bool TestIsOnGreaterSide(Float3 p)
        {
            return p.Y >= Y;
        }
    }

    /// <summary>
    /// Same rules as AxialPlaneXZ, with Z in place of Y and +Z as Normal.
    /// </summary>
    public class AxialPlaneXY : IPlane, IRayIntersection
    {
        public float Z { get; set; }

        public Float3 Normal => Float3.ZAxis;

        public Float3 Point => new Float3(0, 0, Z);

        public float CalcDistanceFromPlane(Float3 pt)
        {
            return System.Math.Abs(pt.Z - Z);
        }

        public bool CalcRayIntersection(Ray r, float maxDistance, out float collisionRayDistance, out Float3 collisionNormal)
        {
            collisionNormal = Float3.ZAxis;
            collisionRayDistance = -1;
            if (System.Math.Abs(r.Direction.Z) < 0.0001f)
            {
                return false;
            }
            // A ray moving toward +Z reports -Z as its normal. A ray moving toward -Z reports +Z.
            if (r.Direction.Z > 0)
            {
                if (r.Start.Z > Z)
                    return false;
                collisionNormal = Float3.NegZAxis;
                collisionRayDistance = (Z - r.Start.Z) / r.Direction.Z;
                return collisionRayDistance <= maxDistance;
            }

            if (r.Start.Z < Z)
                return false;
            collisionNormal = Float3.ZAxis;
            collisionRayDistance = (Z - r.Start.Z) / r.Direction.Z;
            return collisionRayDistance <= maxDistance;
        }

        public bool TestIsOnLesserSide(AxisAlignedBoundingBox bounds)
        {
            return bounds.min.Z < Z;
        }

        public bool TestIsOnGreaterSide(AxisAlignedBoundingBox bounds)
        {
            return bounds.max.Z > Z;
        }

        public bool TestIsOnLesserSide(Float3 p)
        {
            return p.Z <= Z;
        }

        public bool TestIsOnGreaterSide(Float3 p)
        {
            return p.Z >= Z;
        }
    }

    /// <summary>
    /// Same rules as AxialPlaneXZ, with X in place of Y and +X as Normal.
    /// </summary>
    public class AxialPlaneYZ : IPlane, IRayIntersection
    {
        public float X { get; set; }

        public Float3 Normal => Float3.XAxis;

        public Float3 Point => new Float3(X, 0, 0);

        public float CalcDistanceFromPlane(Float3 pt)
        {
            return System.Math.Abs(pt.X - X);
        }

        public bool CalcRayIntersection(Ray r, float maxDistance, out float collisionRayDistance, out Float3 collisionNormal)
        {
            collisionNormal = Float3.XAxis;
            collisionRayDistance = -1;
            if (System.Math.Abs(r.Direction.X) < 0.0001f)
            {
                return false;
            }
            // A ray moving toward +X must start at or below X. A ray moving toward -X must start
            // at or above it.
            if (r.Direction.X > 0)
            {
                if (r.Start.X > X)
                    return false;
                collisionNormal = Float3.NegXAxis;
                collisionRayDistance = (X - r.Start.X) / r.Direction.X;
                return collisionRayDistance <= maxDistance;
            }

            if (r.Start.X < X)
                return false;
            collisionNormal = Float3.XAxis;
            collisionRayDistance = (X - r.Start.X) / r.Direction.X;
            return collisionRayDistance <= maxDistance;
        }

        public bool TestIsOnLesserSide(AxisAlignedBoundingBox bounds)
        {
            return bounds.min.X < X;
        }

        public bool TestIsOnGreaterSide(AxisAlignedBoundingBox bounds)
        {
            return bounds.max.X > X;
        }

        public bool TestIsOnLesserSide(Float3 p)
        {
            return p.X <= X;
        }

        public bool TestIsOnGreaterSide(Float3 p)
        {
            return p.X >= X;
        }
    }
}
