/*
 * Distances between pairs of geometric shapes, chosen by the runtime types of both arguments:
 * spheres, axis-aligned boxes and oriented boxes. Each pair is routed to one helper whatever the
 * argument order, so (sphere, box) and (box, sphere) give the same result. Any type outside these
 * three, on either side, yields 1f. Box-to-box overlap tests use the separating-axis helper unless
 * both boxes are axis-aligned.
 */
using System;
using System.Linq;

namespace Velletra.Base.Math
{
    public static class GeometryIntersection
    {
        /// <summary>
        /// Mixed pairs swap arguments as needed to match each helper's parameter order.
        /// </summary>
        public static float DistanceBetween(IGeometricObject a, IGeometricObject b)
        {
            if (a is Sphere sp)
            {
                if (b is Sphere sb)
                    return Sphere.DistanceBetween(sp, sb);
                else if (b is AxisAlignedBoundingBox aabb2)
                    return DistanceBetweenSphereAABB(sp, aabb2);
                else if (b is OrientedBox obb2)
                    return DistanceBetweenSphereOBB(sp, obb2);
                else
                    return 1f;
            }
            else if (a is AxisAlignedBoundingBox aabb)
            {
                if (b is Sphere sph)
                    return DistanceBetweenSphereAABB(sph, aabb);
                else if (b is AxisAlignedBoundingBox aabb2)
                    return AABBDistance(aabb, aabb2);
                else if (b is OrientedBox obb2)
                    return DistanceBetweenSeparatingAxis(aabb, obb2);
                else
                    return 1f;
            }
            else if (a is OrientedBox obb)
            {
                if (b is Sphere sph)
                    return DistanceBetweenSphereOBB(sph, obb);
                else if (b is AxisAlignedBoundingBox aabb2)
                    return DistanceBetweenSeparatingAxis(obb, aabb2);
                else if (b is OrientedBox obb2)
                    return DistanceBetweenSeparatingAxis(obb, obb2);
                else
                    return 1f;
            }
            else
                return 1f;
        }

        /// <summary>
        /// When the intersection is inverted the boxes are apart: axes where max − min is positive
        /// already overlap and are zeroed, leaving only the gaps, whose length is returned as a
        /// positive distance. When not inverted, the overlap extent's length is returned negated.
        /// </summary>
        private static float AABBDistance(AxisAlignedBoundingBox aa, AxisAlignedBoundingBox ab)
        {
            var intersection = aa.Intersect(ab);

            Float3 distances = intersection.max - intersection.min;

            if (intersection.IsInverted())
            {
                //No overlap, return positive
                if (distances.X > 0f)
                    distances.X = 0f;
                if (distances.Y > 0f)
                    distances.Y = 0f;
                if (distances.Z > 0f)
                    distances.Z = 0f;
                return distances.Magnitude();
            }
            else
                return -distances.Magnitude(); //Overlap
        }

        /// <summary>
        /// The distance from the sphere center to the box's closest point, minus the radius.
        /// </summary>
        public static float DistanceBetweenSphereAABB(Sphere s, AxisAlignedBoundingBox aabb)
        {
            return Float3.Distance(aabb.CalculateClosestPointTo(s.Center), s.Center) - s.Radius;
        }
        private static float DistanceBetweenSphereOBB(Sphere sa, OrientedBox ob)
        {
            return Float3.Distance(ob.CalculateClosestPointTo(sa.Center), sa.Center) - sa.Radius;
        }

        /// <summary>
        /// Each face normal from both shapes serves as a test axis; both shapes are projected onto
        /// it and the largest absolute separation is kept. Starting at -1 means -1 comes back when
        /// neither shape supplies an axis, and the absolute value makes the result non-negative
        /// whenever at least one axis exists.
        /// </summary>
        private static float DistanceBetweenSeparatingAxis(IGeometricObjectSeparatingAxis a, IGeometricObjectSeparatingAxis b)
        {
            float greatest = -1f;

            foreach (var axis in a.GetAllPlaneNormals().Concat(b.GetAllPlaneNormals()).ToList())
            {
                var spanA = a.CalculateAxialProjection(axis);
                var spanB = b.CalculateAxialProjection(axis);

                float distance = System.Math.Abs(Span.CalculateSpanningSeparation(spanA, spanB));
                greatest = System.Math.Max(greatest, distance);
            }

            return greatest;
        }
    }
}
