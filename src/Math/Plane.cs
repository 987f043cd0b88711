/*
 * A general plane stored as a normal and a distance term. A point p lies on it when dot(p, normal)
 * + distance is 0, and the sign of that sum tells which side p is on. Factories build planes from
 * a normal and a point, from a viewer and a location, or from an unnormalized equation. Transform
 * and Invert return new planes and leave this one as it is. Side tests, ray hits, the reflection
 * matrix and plane-plane lines all work from the same two fields.
 */
using System;

using System.ComponentModel;


namespace Velletra.Base.Math
{
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class Plane : IPlane, IRayIntersection, ICloneable
    {
        /// <summary>
        /// The setter stores the value as given, without normalizing. Distances and reflections are
        /// true lengths only when the normal has unit length.
        /// </summary>
        public Float3 Normal
        {
            get
            {
                return normal;
            }
            set
            {
                normal = value;
            }
        }

        public Float3 Point
        {
            get { return CenterPoint; }
        }

        public float Distance
        {
            get
            {
                return distance;
            }
            set
            {
                distance = value;
            }
        }

        /// <summary>
        /// By default this is the plane y = 0 with normal +Y.
        /// </summary>
        private Float3 normal = Float3.YAxis;
        private float distance;

        public Plane()
        {
        }

        /// <summary>
        /// Gives -distance times the normal, which is the point on the plane nearest the origin
        /// when the normal has unit length. For example, normal +Y with distance -5 gives (0, 5,
        /// 0).
        /// </summary>
        public Float3 CenterPoint
        {
            get { return normal * -distance; }
        }

        public float CalcDistanceFromPlane(Float3 pt)
        {
            // Signed: positive on the side the normal points to, negative on the other.
            return Float3.Dot(pt, normal) + distance;
        }

        /// <summary>
        /// Solves dot(start + t·direction, normal) + distance = 0 for t. Unlike the axial planes,
        /// hits count from either side.
        /// </summary>
        public bool CalcRayIntersection(Ray r, float maxDistance, out float collisionRayDistance, out Float3 collisionNormal)
        {
            collisionNormal = normal;
            collisionRayDistance = -1;
            float NDotD = -Float3.Dot(r.Direction, normal);
            if (System.Math.Abs(NDotD) < 0.0001f)
            {
                return false;
            }
            // For example, normal +Y, distance -5, start y 2 and direction +Y give NDotD = -1 and
            // t = (-5 + 2) / -1 = 3.
            collisionRayDistance = (distance + Float3.Dot(normal, r.Start)) / NDotD;
            // Both bounds are strict, so a ray that starts on the plane (t = 0) misses, and so
            // does a hit at exactly maxDistance.
            return collisionRayDistance > 0f && collisionRayDistance < maxDistance;
        }

        /// <summary>
        /// Reflection across the plane: the 3x3 part is I - 2nnᵀ, and row d works out to
        /// -2·distance·normal. For the plane y = 5, b.Y is -1 and d.Y is 10, so y 7 maps to 3.
        /// </summary>
        public Matrix34 BuildFlipMatrix()
        {
            Matrix34 flipmat = Matrix34.Identity;

            Float3 n = -normal;

            flipmat.a.X = 1 - 2 * n.X * n.X;
            flipmat.b.X = -2 * n.X * n.Y;
            flipmat.c.X = -2 * n.X * n.Z;
            flipmat.d.X = 2 * distance * n.X;

            flipmat.a.Y = -2 * n.Y * n.X;
            flipmat.b.Y = 1 - 2 * n.Y * n.Y;
            flipmat.c.Y = -2 * n.Y * n.Z;
            flipmat.d.Y = 2 * distance * n.Y;

            flipmat.a.Z = -2 * n.Z * n.X;
            flipmat.b.Z = -2 * n.Z * n.Y;
            flipmat.c.Z = 1 - 2 * n.Z * n.Z;
            flipmat.d.Z = 2 * distance * n.Z;

            return flipmat;
        }

        /// <summary>
        /// The normal points from facingpt toward planelocation, so facingpt lies on the lesser
        /// side of the result.
        /// </summary>
        public static Plane CalcFacingPlane(Float3 facingpt, Float3 planelocation)
        {
            Plane result = new Plane();
            result.normal = Float3.Normalize(Float3.Subtract(planelocation, facingpt));
            result.distance = -Float3.Dot(planelocation, result.normal);
            return result;
        }

        /// <summary>
        /// The normal is used as given; distance is chosen so that point satisfies the plane
        /// equation.
        /// </summary>
        public static Plane FromNormalAndPoint(Float3 normal, Float3 point)
        {
            Plane p =  new Plane();
            p.normal = normal;
            p.distance = -Float3.Dot(point, p.normal);
            return p;
        }
        /// <summary>
        /// Both parts are divided by the normal's length, so normal (0, 2, 0) with distance -10
        /// becomes (0, 1, 0) with -5, the same plane.
        /// </summary>
        public static Plane FromNormalizedPlaneEquation(Float3 normal, float distance)
        {
            float mag = normal.Magnitude();
            return new Plane() { normal = normal * (1.0f / mag), distance = distance / mag };
        }

        /// <summary>
        /// The normal goes through only the 3x3 part, since directions take no translation, and is
        /// then rescaled to unit length. The center point takes the full transform and anchors the
        /// new plane.
        /// </summary>
        public Plane Transform(Matrix34 matrix)
        {
            Float3 transformedNormal = matrix.Transform3x3(this.normal);
            Float3 transformedPoint = matrix.Transform(this.CenterPoint);
            float scale = transformedNormal.Magnitude();
            transformedNormal = transformedNormal * (1.0f / scale);

            return FromNormalAndPoint(transformedNormal, transformedPoint);
        }
        /// <summary>
        /// Same surface with the normal reversed, so the sign of distance flips.
        /// </summary>
        public Plane Invert()
        {
            return FromNormalAndPoint(-normal, CenterPoint);
        }

        public override bool Equals(object obj)
        {
            Plane other = obj as Plane;
            if (other == null)
                return false;

            // Both fields must match exactly, with no tolerance.
            if (this.distance != other.distance)
                return false;

            if (this.normal != other.normal)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return this.normal.GetHashCode() ^ this.distance.GetHashCode();
        }

        public object Clone()
        {
            // MemberwiseClone copies both fields into a new Plane.
            return this.MemberwiseClone();
        }

        public bool TestIsOnLesserSide(AxisAlignedBoundingBox bounds)
        {
            // The center's signed distance minus the box's radius along the normal is below zero
            // when any part of the box is strictly on the negative side. A box that straddles the
            // plane passes both box tests.
            float axialRadius = bounds.CalculateAxialRadius(this.Normal);
            return Float3.Dot(bounds.GetCenter(), this.Normal) - axialRadius + this.Distance < 0.0f;
        }
        public bool TestIsOnGreaterSide(AxisAlignedBoundingBox bounds)
        {
            float axialRadius = bounds.CalculateAxialRadius(this.Normal);
            return Float3.Dot(bounds.GetCenter(), this.Normal) + axialRadius + this.Distance > 0.0f;
        }

        /// <summary>
        /// Maps a point to the plane surface, optionally offset by a distance along the normal
        /// The resultant point will be the projection of the input on the plane, offset by the distance along
        /// the normal
        /// </summary>
        public Float3 ProjectToPlane(Float3 start, float distanceOffset = 0)
        {
            // For example, plane y = 5, start y 8 and offset 1 give a distance of 3, so the result
            // is y = 8 - (3 - 1) = 6.
            return start - Normal * (CalcDistanceFromPlane(start) - distanceOffset);
        }

        public bool TestIsOnLesserSide(Float3 p)
        {
            // The point tests are inclusive, so a point on the plane is on both sides.
            return Float3.Dot(p, Normal) + Distance <= 0;
        }

        public bool TestIsOnGreaterSide(Float3 p)
        {
            return Float3.Dot(p, Normal) + Distance >= 0;
        }

        public static IPlane FromNormalAndPointWithAxialOverrides(Float3 normal, Float3 splitAt)
        {
            // A normal with any component above 0.999 in size becomes an axial plane at splitAt's
            // coordinate, with X checked first, then Y, then Z. That plane's Normal is the
            // positive axis whatever the sign of the input.
            if (System.Math.Abs(normal.X) > 0.999f)
            {
                return new AxialPlaneYZ() { X = splitAt.X };
            }
            else if (System.Math.Abs(normal.Y) > 0.999f)
            {
                return new AxialPlaneXZ() { Y = splitAt.Y };
            }
            else if (System.Math.Abs(normal.Z) > 0.999f)
            {
                return new AxialPlaneXY() { Z = splitAt.Z };
            }

            return FromNormalAndPoint(normal, splitAt);
        }

        public static Ray PlanePlaneIntersection(IPlane p1, IPlane p2)
        {
            Float3 planeLineDir = Float3.Cross(p1.Normal, p2.Normal);

            // Returns null for parallel or coincident planes, detected when the cross product's
            // length is under 0.000001.
            if (planeLineDir.Magnitude() < 0.000001f)
            {
                return null;
            }

            float planeOffset1 = -Float3.Dot(p1.Point, p1.Normal);
            float planeOffset2 = -Float3.Dot(p2.Point, p2.Normal);

            // Divides cross(n1·offset2 - n2·offset1, dir) by |dir|². The result lies on both
            // planes and, being perpendicular to dir, is the line's point nearest the origin. For
            // example, planes y = 0 and x = 3 give dir (0, 0, -1) and point (3, 0, 0).
            Float3 point = Float3.Cross(p1.Normal * planeOffset2 - p2.Normal * planeOffset1, planeLineDir) / planeLineDir.Magnitude2();

            // The direction is normalized only here, because the point formula above needs the
            // unnormalized squared magnitude.
            planeLineDir = planeLineDir.Normalize();
            return new Ray(point, planeLineDir);
        }
    }
}
