/*
 * Sphere given by a center and a radius, exposed to JavaScript as center and radius and serialized
 * as a Float3 followed by a float. Both ray methods share one setup. They project the center
 * offset onto the ray direction and compare the squared perpendicular distance with the squared
 * radius. They then step back or forward by the half-chord to reach the near or far surface. Other
 * members give bounds, containment, sphere-to-sphere distance and transformation.
 */
using System;
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using Jint.Native;

namespace Velletra.Base.Math
{
    [JsBindInterface]
    public class Sphere : IGeometricObject, IRayIntersection, IBinaryStreamSerializable
    {
        [JsBindProperty(JsName="center")]
        public Float3 Center { get; set; } = Float3.Origin;

        [JsBindProperty(JsName = "radius")]
        public float Radius { get; set; } = 1.0f;

        public Sphere()
        {
        }

        public Sphere(Float3 center, float radius)
        {
            this.Center = center;
            this.Radius = radius;
        }

        /// <summary>
        /// tca is the distance along the ray to the point closest to the center, and d2 is the
        /// squared distance from that point to the center. With a unit direction, a ray from the
        /// origin along +X and a sphere at (5, 0, 0) with radius 1 give tca = 5, d2 = 0, half-chord
        /// 1 and a hit at 4.
        /// </summary>
        public bool CalcRayIntersection(Ray ray, float maxDist, out float distanceDownRay, out Float3 collisionNormal)
        {
            var oc = Center - ray.Start;
            double a = Float3.Dot(oc, oc);
            double r2 = Radius * Radius;
            double tca = Float3.Dot(ray.Direction, oc);
            var d2 = (a - tca * tca);
            // The ray's line passes outside the sphere, so there is no hit; the outputs get the
            // placeholder values -1 and the Y axis.
            if (d2 > r2)
            {
                distanceDownRay = -1;
                collisionNormal = Float3.YAxis;
                return false;
            }

            var thc2 = r2 - d2;
            if (thc2 < 0)
            {
                distanceDownRay = -1;
                collisionNormal = Float3.YAxis;
                return false;
            }

            var thc = System.Math.Sqrt(thc2);
            // With the ray starting inside the sphere, or the sphere wholly behind the start, this
            // distance is negative and there is no hit, as with a box.
            distanceDownRay = (float)(tca - thc);

            // The normal points from the center to the near surface point and is computed even
            // when the method then returns false.
            var pt = ray.CalcLocation(distanceDownRay);
            collisionNormal = Float3.Normalize(pt - this.Center);
            // A hit beyond maxDist returns false, but distanceDownRay still holds the computed
            // distance.
            return distanceDownRay <= maxDist && distanceDownRay >= 0;
        }



        /// Gets the collision point with ray
        public bool CalculateRearRayIntersection(Ray ray, out float distanceDownRay, out Float3 collisionPoint, out Float3 collisionNormal)
        {
            // http://stackoverflow.com/questions/1073336/circle-line-collision-detection

            var oc = Center - ray.Start;
            double a = Float3.Dot(oc, oc);
            double r2 = Radius * Radius;
            double tca = Float3.Dot(ray.Direction, oc);
            var d2 = (a - tca * tca);
            if (d2 > r2)
            {
                distanceDownRay = -1;
                collisionPoint = this.Center;
                collisionNormal = Float3.YAxis;
                return false;
            }

            var thc2 = r2 - d2;
            if (thc2 < 0)
            {
                distanceDownRay = -1;
                collisionPoint = this.Center;
                collisionNormal = Float3.YAxis;
                return false;
            }

            var thc = System.Math.Sqrt(thc2);
            // Adding the half-chord picks the far surface, where the ray leaves the sphere; in the
            // example above that is 6. There is no range check, so a far point behind the start
            // still returns true.
            distanceDownRay = (float)(tca + thc);

            collisionPoint = ray.CalcLocation(distanceDownRay);
            collisionNormal = Float3.Normalize(collisionPoint - this.Center);
            return true;
        }

        public Float3 CalculateClosestPointToRay(Ray ray)
        {
            var l = Center - ray.Start;
            // The center offset is projected onto the normalized direction, and the result steps
            // tca along Direction from the start. It is not clamped, so the point may lie behind
            // the start.
            var tca = Float3.Dot(ray.Direction.Normalize(), l);
            return ray.Start + ray.Direction * tca;
        }

        public AxisAlignedBoundingBox GetBounds()
        {
            return new AxisAlignedBoundingBox(Center - new Float3(Radius, Radius, Radius), Center + new Float3(Radius, Radius, Radius));
        }

        public IGeometricObject TransformBy(Math.Matrix34 trans)
        {
            // A single scalar taken from the matrix scales the radius, so the result stays a
            // sphere.
            return new Sphere(trans.Transform(Center), Radius * trans.A.Magnitude());
        }

        public bool IsExtant()
        {
            return Radius > 0;
        }

        public bool ContainsPoint(Float3 point)
        {
            return Float3.Distance(Center, point) <= Radius;
        }

        public bool CalcSphereIntersects(Sphere s)
        {
            // This comparison is strict, so spheres that only touch do not count. Intersects below
            // uses <= 0 and does count touching spheres.
            return Float3.Distance(Center, s.Center) < Radius + s.Radius;
        }

        /// <summary>
        /// The result is negative when the spheres overlap: centers 3 apart with radii 2 and 2 give
        /// -1.
        /// </summary>
        public static float DistanceBetween(Sphere a, Sphere b)
        {
            return Float3.Distance(a.Center, b.Center) - a.Radius - b.Radius;
        }

        public static bool Intersects(Sphere a, Sphere b)
        {
            return DistanceBetween(a, b) <= 0;
        }

        /// <summary>
        /// Write and Read must keep the same order, Center then Radius.
        /// </summary>
        public void Write(IBinaryWriter writer)
        {
            writer.Write<Float3>(this.Center);
            writer.Write(this.Radius);
        }

        public void Read(IBinaryReader reader)
        {
            this.Center = reader.Read<Float3>();
            this.Radius = reader.ReadSingle();
        }


        public override string ToString()
        {
            return $"Sphere @{Center}, radius {Radius}";
        }
    }
}
