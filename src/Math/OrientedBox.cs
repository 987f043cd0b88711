/*
 * A box stored as a local axis-aligned box plus a Matrix34 that places it in the world. World
 * queries either push local corners, face centers or planes through that matrix, or pull a world
 * point into local space with the inverse and then map the answer back out. The corners feed the
 * bounding boxes, the plane-side test and the separating-axis projections. Ray hits are delegated
 * to TransformedRayIntersection. Serialization writes the matrix and then the box, and reads them
 * back in that same order.
 */
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velletra.Base.Math
{
    public class OrientedBox : IGeometricObjectSeparatingAxis, IGeometricObject, IRayIntersection, IBinaryStreamSerializable
    {
        /// <summary>
        /// aabb is in local coordinates, and only matrix places it in the world, so editing either
        /// field moves the box.
        /// </summary>
        public AxisAlignedBoundingBox aabb;
        public Matrix34 matrix;

        public OrientedBox()
        {
            this.aabb = AxisAlignedBoundingBox.FromCenterAndRadius(Float3.Origin, Float3.Ones);
            this.matrix = Matrix34.Identity;
        }
        public OrientedBox(AxisAlignedBoundingBox aabb, Matrix34 matrix)
        {
            this.aabb = aabb;
            this.matrix = matrix;
        }

        /// <summary>
        /// Inverts the matrix on every call, clamps the local point with the local box's own query,
        /// then transforms the result back to world space.
        /// </summary>
        public Float3 CalculateClosestPointTo(Float3 from)
        {
            Matrix34 imatrix = matrix.Invert();
            Float3 borderPt = imatrix.Transform(from);
            borderPt = aabb.CalculateClosestPointTo(borderPt);
            return matrix.Transform(borderPt);
        }
        public Float3 CalculateFurthestPointTo(Float3 from)
        {
            Matrix34 imatrix = matrix.Invert();
            Float3 borderPt = imatrix.Transform(from);
            borderPt = aabb.CalculateFurthestPointTo(borderPt);
            return matrix.Transform(borderPt);
        }

        public AxisAlignedBoundingBox GetBoundingBox()
        {
            //Inverted - the orientee box is not an extant volume
            if (this.aabb.IsInverted())
                return this.aabb;

            // Starts from corner 0 rather than an empty box and grows by the other seven corners,
            // so no sentinel extremes are needed.
            Float3[] points = GetCorners();

            AxisAlignedBoundingBox bounds = new AxisAlignedBoundingBox();
            bounds.min = points[0];
            bounds.max = points[0];

            for (int i = 1; i < 8; i++)
                bounds.ExpandToInclude(points[i]);

            return bounds;
        }
        /// <summary>
        /// The bits of a corner's index pick max over min per axis: bit 0 for X, bit 1 for Y, bit 2
        /// for Z. For example, index 5 (binary 101) is max X, min Y, max Z.
        /// </summary>
        public Float3[] GetCorners()
        {
            return new Float3[]
            {
                matrix.Transform(new Float3(aabb.min.X, aabb.min.Y, aabb.min.Z)),
                matrix.Transform(new Float3(aabb.max.X, aabb.min.Y, aabb.min.Z)),
                matrix.Transform(new Float3(aabb.min.X, aabb.max.Y, aabb.min.Z)),
                matrix.Transform(new Float3(aabb.max.X, aabb.max.Y, aabb.min.Z)),
                matrix.Transform(new Float3(aabb.min.X, aabb.min.Y, aabb.max.Z)),
                matrix.Transform(new Float3(aabb.max.X, aabb.min.Y, aabb.max.Z)),
                matrix.Transform(new Float3(aabb.min.X, aabb.max.Y, aabb.max.Z)),
                matrix.Transform(new Float3(aabb.max.X, aabb.max.Y, aabb.max.Z)),
            };
        }

        /// <summary>
        /// Returns the face centers in the order -Z, +Z, -Y, +Y, -X, +X. Each is the local center
        /// with one coordinate moved to the box's min or max.
        /// </summary>
        public Float3[] GetSides()
        {
            Float3 center = aabb.GetCenter();
            return new Float3[]
            {
                matrix.Transform(new Float3(center.X, center.Y, aabb.min.Z)),
                matrix.Transform(new Float3(center.X, center.Y, aabb.max.Z)),
                matrix.Transform(new Float3(center.X, aabb.min.Y, center.Z)),
                matrix.Transform(new Float3(center.X, aabb.max.Y, center.Z)),
                matrix.Transform(new Float3(aabb.min.X, center.Y, center.Z)),
                matrix.Transform(new Float3(aabb.max.X, center.Y, center.Z)),
            };
        }
        /// <summary>
        /// Entries 0, 2 and 4 use the normalized rows a, b and c as normals and pass through the
        /// transformed max corner. Entries 1, 3 and 5 use the opposite normals and pass through the
        /// transformed min corner.
        /// </summary>
        public Plane[] GetPlanes()
        {
            Float3 plus = matrix.Transform(aabb.max);
            Float3 minus = matrix.Transform(aabb.min);
            Plane[] planes = new Plane[6];

            planes[0] = Plane.FromNormalAndPoint(matrix.a.Normalize(), plus);
            planes[1] = Plane.FromNormalAndPoint(-planes[0].Normal, minus);
            planes[2] = Plane.FromNormalAndPoint(matrix.b.Normalize(), plus);
            planes[3] = Plane.FromNormalAndPoint(-planes[2].Normal, minus);
            planes[4] = Plane.FromNormalAndPoint(matrix.c.Normalize(), plus);
            planes[5] = Plane.FromNormalAndPoint(-planes[4].Normal, minus);

            return planes;
        }
        /// <summary>
        /// Fills the caller's array the same way GetPlanes does, without allocating. The array
        /// needs at least six slots.
        /// </summary>
        public void WritePlanes(Plane[] planes)
        {
            Float3 plus = matrix.Transform(aabb.max);
            Float3 minus = matrix.Transform(aabb.min);

            planes[0] = Plane.FromNormalAndPoint(matrix.a.Normalize(), plus);
            planes[1] = Plane.FromNormalAndPoint(-planes[0].Normal, minus);
            planes[2] = Plane.FromNormalAndPoint(matrix.b.Normalize(), plus);
            planes[3] = Plane.FromNormalAndPoint(-planes[2].Normal, minus);
            planes[4] = Plane.FromNormalAndPoint(matrix.c.Normalize(), plus);
            planes[5] = Plane.FromNormalAndPoint(-planes[4].Normal, minus);
        }
        /// <summary>
        /// Three planes through the world center, one for each normalized matrix row.
        /// </summary>
        public Plane[] GetCenterAxialPlanes()
        {
            Float3 center = GetCenter();

            Plane[] planes = new Plane[3];

            planes[0] = Plane.FromNormalAndPoint(matrix.a.Normalize(), center);
            planes[1] = Plane.FromNormalAndPoint(matrix.b.Normalize(), center);
            planes[2] = Plane.FromNormalAndPoint(matrix.c.Normalize(), center);

            return planes;
        }
        /// <summary>
        /// The world axis is carried into local space by the transposed matrix's 3x3 part, not by
        /// its inverse, before the local box measures it.
        /// </summary>
        public float CalculateAxialRadius(Float3 axis)
        {
            return (aabb.CalculateAxialRadius(Matrix34.Transpose(matrix).Transform3x3(axis)));
        }

        public Float3 GetCenter()
        {
            return matrix.Transform(aabb.GetCenter());
        }

        /// <summary>
        /// Half the world diagonal, measured from the center to the transformed max corner.
        /// </summary>
        public float GetCenterToCornerDistance()
        {
            return Float3.Distance(matrix.Transform(aabb.GetCenter()), matrix.Transform(aabb.max));
        }

        /// <summary>
        /// Returns 1 when the corners lie only on the positive side and -1 when they lie only on
        /// the negative side. Returns 0 as soon as corners on both sides are found. Corners with
        /// distance exactly 0 are skipped: distances 2, 0, 3 give 1, and a box lying wholly in the
        /// plane gives 0.
        /// </summary>
        public int CheckSideOfPlane(Plane p)
        {
            int side = 0;
            foreach (Float3 corner in GetCorners())
            {
                float d = p.CalcDistanceFromPlane(corner);
                if (d > 0)
                {
                    if (side == 0)
                        side = 1;
                    else if (side == -1)
                        return 0;
                }
                else if (d < 0)
                {
                    if (side == 0)
                        side = -1;
                    else if (side == 1)
                        return 0;
                }
            }

            return side;
        }

        /// <summary>
        /// Moves each axis scale into the local extents and local center, so the box stays in place.
        /// Example: |a| = 2 with a half size of 1 in X becomes a half size of 2 with a unit-length a.
        /// </summary>
        public void Normalize()
        {
            Float3 oldcenter = aabb.GetCenter();
            Float3 box_half_size = (aabb.max - aabb.GetCenter());

            float ascale = matrix.a.Magnitude();
            float bscale = matrix.b.Magnitude();
            float cscale = matrix.c.Magnitude();

            // The center is scaled along with the extents. For example, min.X 1, max.X 3 and
            // ascale 2 give center 2 and half size 1, then min 2 and max 6; a unit-length a maps
            // these to the same world span as before.
            aabb.min.X = (oldcenter.X - box_half_size.X) * ascale;
            aabb.max.X = (oldcenter.X + box_half_size.X) * ascale;
            aabb.min.Y = (oldcenter.Y - box_half_size.Y) * bscale;
            aabb.max.Y = (oldcenter.Y + box_half_size.Y) * bscale;
            aabb.min.Z = (oldcenter.Z - box_half_size.Z) * cscale;
            aabb.max.Z = (oldcenter.Z + box_half_size.Z) * cscale;

            // The rows are normalized only after their magnitudes were read above. Doing it
            // earlier would make every scale 1.
            matrix.a = matrix.a.Normalize();
            matrix.b = matrix.b.Normalize();
            matrix.c = matrix.c.Normalize();
        }

        /// <summary>
        /// The order of the two points makes no difference, since the second is merged in with
        /// ExpandToInclude.
        /// </summary>
        public static OrientedBox FromPoints(Float3 posA, Float3 posB)
        {
            AxisAlignedBoundingBox aabb = new AxisAlignedBoundingBox();
            aabb.min = aabb.max = posA;
            aabb.ExpandToInclude(posB);

            return new OrientedBox(aabb, Matrix34.Identity);
        }

        public bool CalcRayIntersection(Ray r, float boundedDistance, out float collisionRayDistance, out Float3 collisionNormal)
        {
            // A new helper holding the local box and the matrix is built on each call.
            TransformedRayIntersection tri = new TransformedRayIntersection(aabb) { Transform = matrix };
            return tri.CalcRayIntersection(r, boundedDistance, out collisionRayDistance, out collisionNormal);
        }

        public AxisAlignedBoundingBox GetBounds()
        {
            // Same corners as GetBoundingBox, but gathered through FromPoints and without the
            // shortcut for an inverted box.
            return AxisAlignedBoundingBox.FromPoints(this.GetCorners());
        }

        public IGeometricObject TransformBy(Matrix34 trans)
        {
            // The local box is reused unchanged; only the matrix is combined with trans.
            return new OrientedBox(aabb, matrix * trans);
        }

        public bool IsExtant()
        {
            // The box counts as extant only if it is not inverted and the matrix determinant's
            // magnitude exceeds 1e-16, so a matrix that flattens the box fails the test.
            return !this.aabb.IsInverted() && System.Math.Abs(this.matrix.CalculateDeterminant()) > 1e-16f;
        }

        /// <summary>
        /// Only three directions are returned because opposite faces share an axis, and an axis is
        /// all a separating-axis test needs.
        /// </summary>
        public IEnumerable<Float3> GetAllPlaneNormals()
        {
            return new Float3[]
            {
                matrix.a.Normalize(), matrix.b.Normalize(), matrix.c.Normalize()
            };
        }

        public Span CalculateAxialProjection(Float3 axis)
        {
            // All eight world corners are projected onto the axis. The axis is not normalized
            // here, so the span scales with the axis length.
            return Span.FromValues(from c in GetCorners() select Float3.Dot(c, axis));
        }

        public void Write(IBinaryWriter writer)
        {
            // The matrix comes first and then the box; Read must use the same order.
            BinaryStreamHelpers.Write<Matrix34>(writer, matrix);
            BinaryStreamHelpers.Write<AxisAlignedBoundingBox>(writer, aabb);
        }

        public void Read(IBinaryReader reader)
        {
            matrix = BinaryStreamHelpers.Read<Matrix34>(reader);
            aabb = BinaryStreamHelpers.Read<AxisAlignedBoundingBox>(reader);
        }

        public override string ToString()
        {
            return $"OBB {aabb} at {matrix}";
        }
    }
}
