using Velletra.Base.Net;
using System;

namespace Velletra.Base.Math
{
    /// <summary>
    /// Represents an axis-aligned right bounding box with minimum and maximum values.
    /// </summary>
    [Serializable]
    public class RegionBox : IBinaryStreamSerializable
    {
        public Float2 min;
        public Float2 max;

        public void SetAccumulationStartValues()
        {
            // Huge reversed bounds make the box inverted, so the first ExpandToInclude snaps both
            // corners onto the point.
            min = new Float2(1e+15f, 1e+15f);
            max = new Float2(-1e+15f, -1e+15f);
        }

        private static RegionBox NewEmpty()
        {
            RegionBox newbox = new RegionBox();
            newbox.SetAccumulationStartValues();
            return newbox;
        }

        /// <summary>
        /// Shared and mutable instance; a change to its fields would change every comparison
        /// against Empty.
        /// </summary>
        public static readonly RegionBox Empty = NewEmpty();

        /// <summary>
        /// Construct a region bounding box with positive extents.
        /// </summary>
        public RegionBox()
        {
            SetAccumulationStartValues();
        }

        /// <summary>
        /// Construct a region bounding box with the given minimum and maximum values.
        /// </summary>
        public RegionBox(Float2 mn, Float2 mx)
        {
            min = mn;
            max = mx;
        }

        /// <summary>
        /// Construct from the passed in values.
        /// </summary>
        public RegionBox(float minx, float miny, float maxx, float maxy)
        {
            min = new Float2(minx, miny);
            max = new Float2(maxx, maxy);
        }

        /// <summary>
        /// Helper constructor to create an RB from a center point and the full x,y size.
        /// </summary>
        public static RegionBox FromCenterAndFullSize(Float2 center, Float2 size)
        {
            return new RegionBox(center - size * 0.5f, center + size * 0.5f);
        }

        /// <summary>
        /// Helper constructor to create an RB from a bottom left point and the full x,y size.
        /// </summary>
        public static RegionBox FromBLAndFullSize(Float2 bl, Float2 size)
        {
            return new RegionBox(bl.x, bl.y, bl.x + size.x, bl.y + size.y);
        }

        /// <summary>
        /// Helper constructor to create an RB from bottom right point and the full x,y size.
        /// This size should be created in an x-right, y-downward coordinate system.
        /// </summary>
        public static RegionBox FromBRAndFullSize(Float2 br, Float2 size)
        {
            // The y axis points downward, so the bottom edge br.y is max.y and the box grows in -y.
            return new RegionBox(br.x - size.x, br.y - size.y, br.x, br.y);
        }

        /// <summary>
        /// Compute and return the size of the region box.
        /// </summary>
        public Float2 Size
        {
            get
            {
                return max - min;
            }
        }

        public Float2 CalculateClosestPointTo(Float2 from)
        {
            float cX = from.X < min.X ? min.X : (from.X < max.X ? from.X : max.X);
            float cY = from.Y < min.Y ? min.Y : (from.Y < max.Y ? from.Y : max.Y);

            return new Float2(cX, cY);
        }

        public Float2 CalculateFurthestPointTo(Float2 from)
        {
            Float2 center = GetCenter();
            // Picks the corner on the far side of the center on each axis; a tie takes max.
            float cX = from.X > center.X ? min.X : max.X;
            float cY = from.Y > center.Y ? min.Y : max.Y;

            return new Float2(cX, cY);
        }

        public bool IncludesPoint(Float2 pt)
        {
            return min.X <= pt.X && pt.X <= max.X &&
                   min.Y <= pt.Y && pt.Y <= max.Y;
        }

        public bool IncludesRegion(RegionBox region)
        {
            // Returns true on any overlap, edge contact included, rather than only on full
            // containment.
            return !(
                min.x > region.max.x || max.x < region.min.x ||
                min.y > region.max.y || max.y < region.min.y
            );
        }

        /// <summary>
        /// Return the center location of the aabb.
        /// </summary>
        public Float2 GetCenter()
        {
            return new Float2() { X = (min.X + max.X) * 0.5f, Y = (min.Y + max.Y) * 0.5f };
        }

        public float GetCenterToCornerDistance()
        {
            Float2 d = (max - min);

            return d.Magnitude() * 0.5f;
        }

        public Float2[] GetCorners()
        {
            return new Float2[]{
                    new Float2(min.X, min.Y),
                    new Float2(max.X, min.Y),
                    new Float2(min.X, max.Y),
                    new Float2(max.X, max.Y)
                };
        }

        /// <summary>
        /// Take the size of the aabb and return the larger
        /// of the two dimension sizes.
        /// </summary>
        public float GetMaxEdgeSize()
        {
            return System.Math.Max(max.Y - min.Y, max.X - min.X);
        }

        public float GetMinEdgeSize()
        {
            return System.Math.Min(max.Y - min.Y, max.X - min.X);
        }

        public bool IsInverted()
        {
            return min.X > max.X || min.Y > max.Y;
        }

        public float CalculateAxialRadius(Float2 axis)
        {
            return (System.Math.Abs(axis.X) * (max.X - min.X) + System.Math.Abs(axis.Y) * (max.Y - min.Y)) * 0.5f;
        }

        public Matrix34 GetUnitBoxTransform()
        {
            Matrix34 r = Matrix34.Identity;

            float maxedge = GetMaxEdgeSize();

            // Scales uniformly by half the larger edge, so non-square regions are not fitted
            // exactly; the box center is placed in XZ.
            r.a.X = maxedge * 0.5f;
            r.b.Y = maxedge * 0.5f;
            r.c.Z = maxedge * 0.5f;

            r.d = GetCenter().X0Y;

            return r;
        }

        public Matrix34 GetTransformFromUnitBox()
        {
            Matrix34 r = Matrix34.Identity;

            // Full edge lengths are used here, unlike the half sizes above. The region lies in XZ,
            // so its y extent scales Z.
            r.a.X = max.X - min.X;
            r.b.Y = 1;
            r.c.Z = max.Y - min.Y;

            r.d = GetCenter().X0Y;

            return r;
        }
        /// <summary>
        /// Expand this box to include the bounding box to the given bounds.
        /// </summary>
        public void Union(RegionBox aabb)
        {
            // An inverted box has no content yet, so it copies the other box outright, even if
            // that one is inverted too.
            if (IsInverted())
            {
                // If I'm inverted, then let's just take the entire size of the provided one.
                this.min = aabb.min;
                this.max = aabb.max;
                return;
            }

            if (!aabb.IsInverted())
            {
                ExpandToInclude(aabb.min);
                ExpandToInclude(aabb.max);
            }
        }

        /// <summary>
        /// Expand this box to include the given point.
        /// </summary>
        public void ExpandToInclude(Float2 pt)
        {
            min.X = pt.X < min.X ? pt.X : min.X;
            min.Y = pt.Y < min.Y ? pt.Y : min.Y;

            max.X = pt.X > max.X ? pt.X : max.X;
            max.Y = pt.Y > max.Y ? pt.Y : max.Y;
        }

        /// <summary>
        /// Expand this box to include the given point padded on each side by the extra amount.
        /// </summary>
        public void ExpandToInclude(Float2 pt, float extra)
        {
            min.X = (pt.X - extra < min.X) ? pt.X - extra : min.X;
            min.Y = (pt.Y - extra < min.Y) ? pt.Y - extra : min.Y;

            max.X = (pt.X + extra > max.X) ? pt.X + extra : max.X;
            max.Y = (pt.Y + extra > max.Y) ? pt.Y + extra : max.Y;
        }

        public void ExpandToInclude(RegionBox box)
        {
            // Any inverted box, Empty or a new box still at its start values, has no content.
            if (box.IsInverted())
            {
                // Do not expand to include empty boxes.
                return;
            }
            ExpandToInclude(box.min);
            ExpandToInclude(box.max);
        }

        public void ExpandBy(float boost)
        {
            min -= new Float2(boost, boost);
            max += new Float2(boost, boost);
        }

        public float GetArea()
        {
            return (max.X - min.X) * (max.Y - min.Y);
        }

        public Float2 GetCenterToMaxCorner()
        {
            return Float2.FromTo(min, max) * 0.5f;
        }

        public Float2 GetLeftCenter()
        {
            return new Float2(min.x, (min.y + max.y) * 0.5f);
        }

        public Float2 CalculateDeviceCoordinatesOf(Float2 p)
        {
            // Maps to [-1, 1] with y flipped, e.g. the min corner becomes (-1, 1); a box of zero
            // width or height divides by zero.
            return new Float2((p.x - min.x) / (max.x - min.x) * 2 - 1, (p.y - min.y) / (max.y - min.y) * -2 + 1);
        }

        public Float2 CalculateInvLerpCoordinatesOf(Float2 p)
        {
            return new Float2((p.x - min.x) / (max.x - min.x), (p.y - min.y) / (max.y - min.y));
        }

        /// <summary>
        /// Order is min.x, min.y, max.x, max.y; Read must keep the same order.
        /// </summary>
        public void Write(IBinaryWriter writer)
        {
            writer.Write(min.x);
            writer.Write(min.y);

            writer.Write(max.x);
            writer.Write(max.y);
        }

        public void Read(IBinaryReader reader)
        {
            min.x = reader.ReadSingle();
            min.y = reader.ReadSingle();

            max.x = reader.ReadSingle();
            max.y = reader.ReadSingle();
        }

        /// <summary>
        /// Returns whether any edge of this region lies on the matching edge of the given bounds.
        /// </summary>
        public bool CalculateTouchesEdge(RegionBox toBounds)
        {
            return Helpers.Matches(min.x, toBounds.min.x) || Helpers.Matches(min.y, toBounds.min.y) || Helpers.Matches(max.x, toBounds.max.x) || Helpers.Matches(max.y, toBounds.max.y);
        }

        public RegionBox SampleArea(int x, int y, int xCells, int yCells)
        {
            Float2 cellSize = Size;

            // Cell (x, y) of an xCells by yCells grid; a cell count of zero divides by zero.
            cellSize = new Float2(cellSize.x / xCells, cellSize.y / yCells);

            return new RegionBox(min.x + cellSize.x * x, min.y + cellSize.y * y, min.x + cellSize.x * (x + 1), min.y + cellSize.y * (y + 1));
        }

        public bool Matches(RegionBox box)
        {
            return Helpers.Matches(min.x, box.min.x) && Helpers.Matches(min.y, box.min.y) && Helpers.Matches(max.x, box.max.x) && Helpers.Matches(max.y, box.max.y);
        }

        public override string ToString()
        {
            return "(" + min.x.ToString() + "," + min.y.ToString() + ")->(" + max.x.ToString() + "," + max.y.ToString() + ")";
        }
    }
}
