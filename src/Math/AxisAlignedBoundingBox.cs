/*
 * Stores a 3D box as min and max corners and answers geometric queries about it: containment,
 * nearest and furthest points, ray hits, projections onto axes and transforms from a unit box. A
 * new box starts inverted at the ±1e15 sentinels, so the first ExpandToInclude sets both corners.
 * Being inverted marks a box with no contents, and Union, ExpandToInclude and the static Union
 * skip or replace inverted boxes. Ray tests use per-axis slabs. Serialization writes min then max.
 */
namespace Velletra.Base.Math
{
	using Velletra.Base.Net;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	[System.Serializable]
	public class AxisAlignedBoundingBox : IRayIntersection, IRayIntersectionSolid, IGeometricObjectSeparatingAxis, IGeometricObject, IBinaryStreamSerializable
	{
        public Float3 min;
        public Float3 max;

		/// <summary>
		/// Each read builds a new inverted box, so a caller can mutate the result without affecting
		/// anyone else.
		/// </summary>
		public static AxisAlignedBoundingBox Empty
		{
			get
			{
				return NewEmpty();
			}
		}

		private static AxisAlignedBoundingBox NewEmpty()
		{
			AxisAlignedBoundingBox aabb = new AxisAlignedBoundingBox();
			aabb.SetAccumulationStartValues();
			return aabb;
		}
		public AxisAlignedBoundingBox()
		{
			SetAccumulationStartValues();
		}
		public AxisAlignedBoundingBox(Float3 mn, Float3 mx)
		{
			min = mn;
			max = mx;
		}
		public AxisAlignedBoundingBox(AxisAlignedBoundingBox c)
		{
			min = c.min;
			max = c.max;
		}

		/// <summary>
		/// The sentinels put min above any realistic point and max below it, so the first point
		/// accumulated replaces both. The box stays inverted until then.
		/// </summary>
		public void SetAccumulationStartValues()
		{
			min = new Float3(1e15f, 1e15f, 1e15f);
			max = new Float3(-1e15f, -1e15f, -1e15f);
		}

		/// <summary>
		/// Clamps each coordinate into [min, max] on its own, so a point already inside comes back
		/// unchanged.
		/// </summary>
		public Float3 CalculateClosestPointTo(Float3 from)
		{
            float newX = from.X < min.X ? min.X : (from.X < max.X ? from.X : max.X);
            float newY = from.Y < min.Y ? min.Y : (from.Y < max.Y ? from.Y : max.Y);
            float newZ = from.Z < min.Z ? min.Z : (from.Z < max.Z ? from.Z : max.Z);
            return new Float3(newX, newY, newZ);
		}

		/// <summary>
		/// Returns false for points outside, with min faces inclusive and max faces exclusive. For
		/// an inside point, each axis picks the face on the point's side of the center, pushed
		/// outward by additionalOutEpsilon. Only the axis with the smallest distance to its face is
		/// moved, so closestSurfacePt is the nearest exit point. Ties favour the later axis.
		/// </summary>
		public bool IsInside(Float3 pt, float additionalOutEpsilon, out Float3 closestSurfacePt)
		{
			closestSurfacePt = pt;
			var center = this.GetCenter();

			if (pt.X < min.X)
				return false;

			float newX;
			if (pt.X < center.X)
            {
				newX = min.X - additionalOutEpsilon;
			}
			else if (pt.X < max.X)
            {
				newX = max.X + additionalOutEpsilon;
			}
			else
            {
				return false;
			}
			var newXDist = System.Math.Abs(pt.X - newX);

			if (pt.Y < min.Y)
				return false;

			float newY;
			if (pt.Y < center.Y)
            {
				newY = min.Y - additionalOutEpsilon;
			}
			else if (pt.Y < max.Y)
            {
				newY = max.Y + additionalOutEpsilon;
			}
			else
            {
				return false;
			}
			var newYDist = System.Math.Abs(pt.Y - newY);

			if (pt.Z < min.Z)
				return false;

			float newZ;
			if (pt.Z < center.Z)
			{
				newZ = min.Z - additionalOutEpsilon;
			}
			else if (pt.Z < max.Z)
			{
				newZ = max.Z + additionalOutEpsilon;
			}
			else
			{
				return false;
			}
			var newZDist = System.Math.Abs(pt.Z - newZ);

			closestSurfacePt = pt;
			if (newXDist < newYDist && newXDist < newZDist)
            {
				closestSurfacePt.X = newX;
            }
			else if (newYDist < newZDist)
            {
				closestSurfacePt.Y = newY;
			}
			else
            {
				closestSurfacePt.Z = newZ;
			}

			return true;
		}

		/// <summary>
		/// For each axis, picks the face on the far side of the center from the point; a coordinate
		/// equal to the center's picks max.
		/// </summary>
		public Float3 CalculateFurthestPointTo(Float3 from)
		{
			var ctr = this.GetCenter();
			float newX = from.X > ctr.X ? min.X : max.X;
			float newY = from.Y > ctr.Y ? min.Y : max.Y;
			float newZ = from.Z > ctr.Z ? min.Z : max.Z;
			return new Float3(newX, newY, newZ);
		}

		/// <summary>
		/// Inclusive on every face. IncludesPointXZ applies the same test but ignores Y.
		/// </summary>
		public bool IncludesPoint(Float3 pt)
		{
			return (
				this.min.X <= pt.X && pt.X <= this.max.X &&
				this.min.Y <= pt.Y && pt.Y <= this.max.Y &&
				this.min.Z <= pt.Z && pt.Z <= this.max.Z
			);
		}
		public bool IncludesPointXZ(Float3 pt)
		{
			return (
				this.min.X <= pt.X && pt.X <= this.max.X &&
				this.min.Z <= pt.Z && pt.Z <= this.max.Z
			);
		}
		public Float3 GetCenter()
		{
			return new Float3
			{
				X = (min.X + max.X) * 0.5f,
				Y = (min.Y + max.Y) * 0.5f,
				Z = (min.Z + max.Z) * 0.5f
			};
		}
		/// <summary>
		/// Gives the half-extents per axis: min (0,0,0) and max (2,4,6) give (1,2,3).
		/// </summary>
		public Float3 GetRadius()
		{
			return max - GetCenter();
		}
		public float GetCenterToCornerDistance()
		{
			return Float3.Subtract(max, min).Magnitude() * 0.5f;
		}
		public Float3[] GetCorners()
		{
			return new Float3[]
			{
				new Float3(min.X, min.Y, min.Z),
				new Float3(max.X, min.Y, min.Z),
				new Float3(min.X, max.Y, min.Z),
				new Float3(max.X, max.Y, min.Z),
				new Float3(min.X, min.Y, max.Z),
				new Float3(max.X, min.Y, max.Z),
				new Float3(min.X, max.Y, max.Z),
				new Float3(max.X, max.Y, max.Z),
			};
		}
		public float GetMaxEdgeSize()
		{
			return System.Math.Max(
				System.Math.Max(max.Z - min.Z, max.Y - min.Y),
				max.X - min.X);
		}
		public float GetMinEdgeSize()
		{
			return Math.Min(
				Math.Min(max.Z - min.Z, max.Y - min.Y),
				max.X - min.X);
		}

		/// <summary>
		/// True when any axis has min above max, as for a new or Empty box or a disjoint Intersect
		/// result. A zero-thickness box is not inverted.
		/// </summary>
		public bool IsInverted()
		{
			return (min.X > max.X || min.Y > max.Y || min.Z > max.Z);
		}

		/// <summary>
		/// Projects the box's extent onto axis and halves it: the sum of each absolute axis
		/// component times that edge length. A 2x4x6 box with axis (0,1,0) gives 2; a non-unit axis
		/// scales the result by its length.
		/// </summary>
		public float CalculateAxialRadius(Float3 axis)
		{
			float absX = System.Math.Abs(axis.X);
			float absY = System.Math.Abs(axis.Y);
			float absZ = System.Math.Abs(axis.Z);
			return (absX * (max.X - min.X) + absY * (max.Y - min.Y) + absZ * (max.Z - min.Z)) * 0.5f;
		}
		
		/// <summary>
		/// Scales uniformly by half the largest edge, so a non-cubic box maps to an enclosing cube
		/// centered on it rather than to its own shape.
		/// </summary>
		public Matrix34 GetUnitBoxTransform()
		{//returns the unit transform that constitutes this box i.e. return the Matrix34 to be used with the unit box transform
			Matrix34 mat = Matrix34.Identity;
			float mx = this.GetMaxEdgeSize();
			mat.a.X = mx * 0.5f; mat.b.Y = mx * 0.5f; mat.c.Z = mx * 0.5f;
			mat.d = this.GetCenter();
			return mat;
		}
		/// <summary>
		/// Scales each axis by the full edge length, so a box spanning -0.5 to 0.5 about the origin
		/// maps exactly onto this box.
		/// </summary>
		public Matrix34 GetTransformFromUnitBox()
		{//returns a transform that transforms to build the requested size, used with the unit box bounds (1,1,1)
			Matrix34 mat = Matrix34.Identity;
			mat.a.X = (max.X - min.X); mat.b.Y = (max.Y - min.Y); mat.c.Z = (max.Z - min.Z);
			mat.d = this.GetCenter();
			return mat;
		}

		/// <summary>
		/// Uses half edge lengths, so a box spanning -1 to 1 about the origin maps onto this box.
		/// </summary>
		public Matrix34 GetHalfTransformFromUnitBox()
		{//returns a transform that transforms to build the requested size, used with the unit box bounds (1,1,1)
			Matrix34 mat = Matrix34.Identity;
			mat.a.X = 0.5f * (max.X - min.X); mat.b.Y = 0.5f * (max.Y - min.Y); mat.c.Z = 0.5f * (max.Z - min.Z);
			mat.d = this.GetCenter();
			return mat;
		}

		//accumulation
		public void Union(AxisAlignedBoundingBox aabb)
		{
			// An inverted receiver takes aabb's corners outright, even when aabb is itself
			// inverted. Otherwise an inverted aabb leaves this box unchanged, and expanding by
			// both of aabb's corners covers all of it.
			if (this.IsInverted())
			{
				this.min = aabb.min;
				this.max = aabb.max;
				return;
			}
			if (aabb.IsInverted())
			{
				return;// choose the first
			}

			ExpandToInclude(aabb.min);
			ExpandToInclude(aabb.max);
		}

		/// <summary>
		/// Returns the overlapping region. Disjoint boxes give an inverted result, for which
		/// IsExtant returns false.
		/// </summary>
		public AxisAlignedBoundingBox Intersect(AxisAlignedBoundingBox aabb)
		{
			return new AxisAlignedBoundingBox(
				new Float3(
					System.Math.Max(this.min.X, aabb.min.X),
					System.Math.Max(this.min.Y, aabb.min.Y),
					System.Math.Max(this.min.Z, aabb.min.Z)),
				new Float3(
					Math.Min(this.max.X, aabb.max.X),
					Math.Min(this.max.Y, aabb.max.Y),
					Math.Min(this.max.Z, aabb.max.Z)));
		}

		/// <summary>
		/// Widens each axis independently. On an inverted start box, the first point sets both
		/// corners.
		/// </summary>
		public void ExpandToInclude(Float3 pt)
		{
			this.min.X = pt.X < this.min.X ? pt.X : this.min.X;
			this.min.Y = pt.Y < this.min.Y ? pt.Y : this.min.Y;
			this.min.Z = pt.Z < this.min.Z ? pt.Z : this.min.Z;

			this.max.X = pt.X > this.max.X ? pt.X : this.max.X;
			this.max.Y = pt.Y > this.max.Y ? pt.Y : this.max.Y;
			this.max.Z = pt.Z > this.max.Z ? pt.Z : this.max.Z;
		}
		public void ExpandToInclude(AxisAlignedBoundingBox box)
		{
			// Skips null, inverted and Empty-equal boxes; the Empty check goes through Equals with
			// its 1e-06 tolerance.
			if (box == null || box.IsInverted())
				return;
			if (box.Equals(Empty))
				return;
			ExpandToInclude(box.min);
			ExpandToInclude(box.max);
		}
		/// <summary>
		/// Returns a new box and leaves this one unchanged. The initializer overwrites the sentinel
		/// corners set by the constructor, and a negative boost shrinks the box and can invert it.
		/// </summary>
		public AxisAlignedBoundingBox ExpandBy(float boost)
		{
			return new AxisAlignedBoundingBox()
			{
				min = this.min - new Float3(boost, boost, boost),
				max = this.max + new Float3(boost, boost, boost)
			};
		}
		/// <summary>
		/// Returns a new box and leaves this one unchanged.
		/// </summary>
		public AxisAlignedBoundingBox MoveBy(Float3 offset)
		{
			return new AxisAlignedBoundingBox()
			{
				min = this.min + offset,
				max = this.max + offset
			};
		}

		public Float3 GetBottomCenter()
		{
			return new Float3(
				(min.X + max.X) * 0.5f,
				min.Y,
				(min.Z + max.Z) * 0.5f);
		}
		public Float3 GetTopCenter()
		{
			return new Float3(
				(min.X + max.X) * 0.5f,
				max.Y,
				(min.Z + max.Z) * 0.5f);
		}
		public float GetVolume()
        {
			return (max.X - min.X) * (max.Y - min.Y) * (max.Z - min.Z);
        }

		/**
		 * This method calculates the intersection of a ray with an AABB then calculates the normal pointing away from the intersection.
		 * 
		 * @param ray The ray that represents the line of travel to see if it intersects with the box.
		 * @return True if the box is hit in front of the ray start and within maxDistance; the hit distance and surface normal are given out.
		 */
		public bool CalcRayIntersection(Ray ray, float maxDistance, out float collisionRayDistance, out Float3 collisionNormal)
		{
			// Calculate the intersection of the X planes
			float tmin = (this.min.X - ray.Start.X) / ray.Direction.X;
			// Each axis gives the ray parameters where the ray crosses that axis's two planes. A
			// zero Direction component divides to ±infinity, so that axis puts no limit on t when
			// Start lies strictly between its planes and rules out a hit when Start lies outside
			// them. Entry t0 is the latest near crossing and exit t1 the earliest far crossing.
			float tmax = (this.max.X - ray.Start.X) / ray.Direction.X;

			// Calculate the intersection of the Y planes
			float tymin = (this.min.Y - ray.Start.Y) / ray.Direction.Y;
			float tymax = (this.max.Y - ray.Start.Y) / ray.Direction.Y;

			// Calculate the intersection of the Z planes
			float tzmin = (this.min.Z - ray.Start.Z) / ray.Direction.Z;
			float tzmax = (this.max.Z - ray.Start.Z) / ray.Direction.Z;

			// Use the farthest t0 min value
			float t0 = System.Math.Min(tmin, tmax);
			t0 = System.Math.Max(t0, System.Math.Min(tymin, tymax));
			t0 = System.Math.Max(t0, System.Math.Min(tzmin, tzmax));

			// Use they closest t1 max value
			float t1 = System.Math.Max(tmin, tmax);
			t1 = System.Math.Min(t1, System.Math.Max(tymin, tymax));
			t1 = System.Math.Min(t1, System.Math.Max(tzmin, tzmax));

			// The distance is set before the miss check, so it holds t0 even on a miss. A ray
			// starting inside has a negative t0 and returns false at the end, unlike the overload
			// that clamps t0 to zero.
			collisionRayDistance = t0;
			// if DNE, or "behind" ray.start, then return ORIGIN for normal
			if (t0 > t1 || t1 <= 0)
			{
				collisionNormal = Float3.Origin;
				return false;
			}
			// The normal comes from the plane that produced t0: entering through a min plane gives
			// the negative axis, and through a max plane the positive axis. Checks run X, Y, Z, so
			// an edge or corner hit takes the first axis that matches.
			if (t0 == tmin)
			{
				collisionNormal = -Float3.XAxis;
			}
			else if (t0 == tmax)
			{
				collisionNormal = Float3.XAxis;
			}
			else if (t0 == tymin)
			{
				collisionNormal = -Float3.YAxis;
			}
			else if (t0 == tymax)
			{
				collisionNormal = Float3.YAxis;
			}
			else if (t0 == tzmin)
			{
				collisionNormal = -Float3.ZAxis;
			}
			else if (t0 == tzmax)
			{
				collisionNormal = Float3.ZAxis;
			}
			else
			{
				collisionNormal = ray.Direction;
			}

			// Only survives to this statement if no miss
			return collisionRayDistance < maxDistance && collisionRayDistance >= 0.0f;
		}

		public AxisAlignedBoundingBox GetBounds()
		{
			return new AxisAlignedBoundingBox(this.min, this.max);
		}

		/// <summary>
		/// Wraps this box and the transform in an OrientedBox rather than recomputing axis-aligned
		/// bounds.
		/// </summary>
		public IGeometricObject TransformBy(Matrix34 trans)
		{
			return new OrientedBox(this, trans);
		}

		public bool IsExtant()
		{
			return !IsInverted();
		}

		/// <summary>
		/// Runs the same slab test, but clamps both distances at zero, so a ray starting inside
		/// reports a hit from 0 to the exit distance. maxDist limits only the entry distance, and
		/// inclusively.
		/// </summary>
		public bool CalcRayIntersection(Ray ray, float maxDist, out float collisionRayDistanceMin, out float collisionRayDistanceMax)
		{
			// Calculate the intersection of the X planes
			float tminX = (this.min.X - ray.Start.X) / ray.Direction.X;
			float tmaxX = (this.max.X - ray.Start.X) / ray.Direction.X;

			// Calculate the intersection of the Y planes
			float tminY = (this.min.Y - ray.Start.Y) / ray.Direction.Y;
			float tmaxY = (this.max.Y - ray.Start.Y) / ray.Direction.Y;

			// Calculate the intersection of the Z planes
			float tminZ = (this.min.Z - ray.Start.Z) / ray.Direction.Z;
			float tmaxZ = (this.max.Z - ray.Start.Z) / ray.Direction.Z;

			// Use the farthest t0 min value
			float t0 = System.Math.Min(tminX, tmaxX);
			t0 = System.Math.Max(t0, System.Math.Min(tminY, tmaxY));
			t0 = System.Math.Max(t0, System.Math.Min(tminZ, tmaxZ));

			// Use they closest t1 max value
			float t1 = System.Math.Max(tminX, tmaxX);
			t1 = System.Math.Min(t1, System.Math.Max(tminY, tmaxY));
			t1 = System.Math.Min(t1, System.Math.Max(tminZ, tmaxZ));

			if (t0 < 0)
				t0 = 0;
			if (t1 < 0)
				t1 = 0;

			collisionRayDistanceMin = t0;
			collisionRayDistanceMax = t1;

			return (t0 <= t1 && t1 > 0 && collisionRayDistanceMin <= maxDist);
		}

		public float GetAreaXZ()
		{
			return (max.Z - min.Z) * (max.X - min.X);
		}
		public RegionBox GetRegionXZ()
		{
			return new RegionBox(min.X, min.Z, max.X, max.Z);
		}
		public float GetAspectRatioXZ()
		{
			return (max.X - min.X) / (max.Z - min.Z);
		}

		/// <summary>
		/// radius is the half-extent per axis, the inverse of GetRadius.
		/// </summary>
		public static AxisAlignedBoundingBox FromCenterAndRadius(Float3 center, Float3 radius)
		{
			return new AxisAlignedBoundingBox
			(
				center - radius,
				center + radius
			);
		}

		/// <summary>
		/// Starts inverted and skips null or inverted boxes, so an empty or all-inverted input
		/// returns an inverted box.
		/// </summary>
		public static AxisAlignedBoundingBox Union(IEnumerable<AxisAlignedBoundingBox> boxes)
		{
			AxisAlignedBoundingBox res = new AxisAlignedBoundingBox();
			res.SetAccumulationStartValues();

			foreach (var vbb in boxes)
			{
				if (vbb == null || vbb.IsInverted()) continue;

				res.ExpandToInclude(vbb);
			}

			return res;
		}

		/// <summary>
		/// Seeds both corners with the first point, so the sentinels play no part in the result; no
		/// points returns Empty. The input is enumerated once, by ToList.
		/// </summary>
		public static AxisAlignedBoundingBox FromPoints(IEnumerable<Float3> pts)
		{
			AxisAlignedBoundingBox result = AxisAlignedBoundingBox.Empty;

			var ptList = pts.ToList();
			if (ptList == null || ptList.Count == 0)
				return result;

			result.min = ptList[0];
			result.max = ptList[0];
			for (int i = 1; i < ptList.Count; i++)
			{
				result.ExpandToInclude(ptList[i]);
			}


			return result;
        }

		#region IBinaryStreamSerializable
		/// <summary>
		/// Writes min then max. Read consumes them in the same order, so the two methods must
		/// change together.
		/// </summary>
		public void Write(IBinaryWriter writer)
		{
			this.min.Write(writer);
			this.max.Write(writer);
		}

		public void Read(IBinaryReader reader)
		{
			this.min.Read(reader);
			this.max.Read(reader);
		}
		#endregion

		#region Equals and HashCode
		public override string ToString()
        {
			return "(" + this.min.ToString() + ")->(" + this.max.ToString() + ")";
        }

		/// <summary>
		/// Compares corners through Float3.Matches with a tolerance of 1e-06 rather than exactly.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is AxisAlignedBoundingBox c))
				return false;

			return Float3.Matches(min, c.min, 1e-06f) && Float3.Matches(max, c.max, 1e-06f);
		}

		public override int GetHashCode()
		{
			int hashCode = -897720056;
			hashCode = hashCode * -1521134295 + EqualityComparer<Float3>.Default.GetHashCode(this.min);
			hashCode = hashCode * -1521134295 + EqualityComparer<Float3>.Default.GetHashCode(this.max);
			return hashCode;
		}

		#endregion

		/// <summary>
		/// A box's face normals are the three world axes, and each one serves for both opposing
		/// faces.
		/// </summary>
		public IEnumerable<Float3> GetAllPlaneNormals()
        {
			return new[] { Float3.XAxis, Float3.YAxis, Float3.ZAxis };
        }

		/// <summary>
		/// Calculate the span of the box's corners projected onto the axis
		/// </summary>
		public Span CalculateAxialProjection(Float3 axis)
		{
			// Dots each of the eight corners with axis and builds the span from those values. The
			// span scales with the length of axis.
			return Span.FromValues(this.GetCorners().Select(c => Float3.Dot(c, axis)));
		}


	}
}
