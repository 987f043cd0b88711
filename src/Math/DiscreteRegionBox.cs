using System;
using System.Collections.Generic;
using Velletra.Base.Net;

namespace Velletra.Base.Math
{
    /// <summary>
    /// An inclusive AABB defined by two integer vectors. 
    /// All sizes are the distance between Min and Max inclusive. If Min == Max, then its a 1 pixel wide region.
    /// </summary>
    [Serializable]
    public class DiscreteRegionBox : IBinaryStreamSerializable
    {
        /// <summary>
        /// Bounds are inclusive. The parameterless constructor starts min at int.MaxValue and max
        /// at int.MinValue, so the box stays inverted until the first ExpandToInclude sets both
        /// bounds to that point.
        /// </summary>
        public Int2 min;
        public Int2 max;

        /// <summary>
        /// Returns a new instance on every access, so callers may mutate the result.
        /// </summary>
        public static DiscreteRegionBox Empty => NewEmpty();

        private static DiscreteRegionBox NewEmpty()
        {
            var ret = new DiscreteRegionBox();
            ret.SetAccumulationStartValues();
            return ret;
        }

        /// <summary>
        /// Creates an empty bounding box.
        /// </summary>
        public DiscreteRegionBox()
        {
            SetAccumulationStartValues();
        }

        public DiscreteRegionBox(Int2 mn, Int2 mx)
        {
            min = mn;
            max = mx;
        }

        public DiscreteRegionBox(int minx, int miny, int maxx, int maxy)
        {
            min = new Int2(minx,miny);
            max = new Int2(maxx,maxy);
        }

        public void SetAccumulationStartValues()
        {
            min = new Int2(int.MaxValue,int.MaxValue);
            max = new Int2(int.MinValue, int.MinValue);//to ensure correct bound expansion
        }

        /// <summary>
        /// sz is a half-extent per axis: center (5, 5) with sz (2, 1) gives (3, 4)-(7, 6), a Size
        /// of 5 x 3.
        /// </summary>
        public static DiscreteRegionBox FromCenterAndRadius(Int2 center, Int2 sz)
        {
            return new DiscreteRegionBox(center-sz, center+sz);
        }
        
        /// <summary>
        /// Returns a vector containing the dimensions of the volume of this region.
        /// </summary>
        public Int2 Size => max - min + new Int2(1,1);
        
        public bool IncludesPoint(Int2 pt)
        {
            return (min.X <= pt.X && pt.X <= max.X) &&
                (min.Y <= pt.Y && pt.Y <= max.Y);
        }

        /// <summary>
        /// This is an overlap test, not containment, and its comparisons are strict: the boxes must
        /// overlap by more than pixelBuffer on each axis. With a buffer of 0, (0,0)-(10,10) and
        /// (10,0)-(20,10) share column 10 but give false.
        /// </summary>
        public bool IncludesRegion(DiscreteRegionBox region, int pixelBuffer)
        {
            return !(min.x >= region.max.x - pixelBuffer || max.x <= region.min.x + pixelBuffer
                                                         || min.y >= region.max.y - pixelBuffer || max.y <= region.min.y + pixelBuffer);
        }

        /// <summary>
        /// Returns all 4 corners
        /// </summary>
        /// <returns></returns>
        public Int2[] GetCorners()
        {
            return new Int2[]
            {
                new Int2(min.X,min.Y),
                new Int2(max.X,min.Y),
                new Int2(min.X,max.Y),
                new Int2(max.X,max.Y)
            };
        }

        /// <summary>
        /// Returns true if this box has negative or zero volume. (max[i] precedes min[i] on at least one axis)
        /// </summary>
        /// <returns></returns>
        public bool IsInverted()
        {
            // True for the accumulation start values, so a freshly made box is inverted.
            return min.X > max.X || min.Y > max.Y;
        }

        /// <summary>
        /// Example: (0, 0)-(2, 1) gives 3 * 2 = 6. The product can overflow int for very large
        /// boxes.
        /// </summary>
        public int AllInternalPointsCount => (max.x - min.x + 1) * (max.y - min.y + 1);

        /// <summary>
        /// The enumeration starts at the minimum value and runs through every Y value for each X value.
        /// Every discrete point inside the region is returned once in this sequence, including corners.
        /// If the region is inverted, nothing is generated.
        /// </summary>
        public IEnumerable<Int2> AllInternalPoints
        {
            get
            {
                if (IsInverted())
                    yield break;

                // X is the outer loop, so points come column by column: (0,0), (0,1), and so on,
                // before (1,0).
                for (var x = min.x; x <= max.x; ++x)
                    for (var y = min.y; y <= max.y; ++y)
                        yield return new Int2(x, y);
            }
        }

        /// <summary>
        /// The four Enumerate variants differ only in the direction of each axis. This one runs x
        /// and y ascending.
        /// </summary>
        public IEnumerable<Int2> EnumerateRightUp => AllInternalPoints;

        /// <summary>
        /// X ascending, Y descending.
        /// </summary>
        public IEnumerable<Int2> EnumerateRightDown
        {
            get
            {
                if (IsInverted())
                    yield break;

                for (var x = min.x; x <= max.x; ++x)
                    for (var y = max.y; y >= min.y; --y)
                        yield return new Int2(x, y);
            }
        }

        /// <summary>
        /// X descending, Y ascending.
        /// </summary>
        public IEnumerable<Int2> EnumerateLeftUp
        {
            get
            {
                if (IsInverted())
                    yield break;

                for (var x = max.x; x >= min.x; --x)
                    for (var y = min.y; y <= max.y; ++y)
                        yield return new Int2(x, y);
            }
        }

        /// <summary>
        /// Both axes descending.
        /// </summary>
        public IEnumerable<Int2> EnumerateLeftDown
        {
            get
            {
                if (IsInverted())
                    yield break;

                for (var x = max.x; x >= min.x; --x)
                    for (var y = max.y; y >=min.y; --y)
                        yield return new Int2(x, y);
            }
        }

        public override bool Equals(object obj)
        {
            // obj must be a DiscreteRegionBox. Any other type throws InvalidCastException, and
            // null throws NullReferenceException.
            var other = (DiscreteRegionBox) obj;
            return min == other.min && max == other.max;
        }

        public override int GetHashCode()
        {
            return min.GetHashCode()*17 + max.GetHashCode();
        }

        /// <summary>
        /// Grows this AABB to contain the specified AABB.
        /// </summary>
        /// <param name="aabb">The AABB to union with this one.</param>
        public void Union(DiscreteRegionBox aabb)
        {
            // An inverted box simply takes the other box's bounds, even when those are inverted
            // too.
            if (IsInverted())
            {
                min = aabb.min;
                max = aabb.max;
                return;
            }
            
            if(aabb.IsInverted())
                return;

            // For an axis-aligned box, the two opposite corners are enough to cover it.
            ExpandToInclude(aabb.min);
            ExpandToInclude(aabb.max);
        }

        /// <summary>
        /// Expands the box to contain the specified integer in 2D space.
        /// </summary>
        public void ExpandToInclude(Int2 pt)
        {
            min.X = pt.X < min.X ? pt.X : min.X;
            min.Y = pt.Y < min.Y ? pt.Y : min.Y;
            max.X = pt.X > max.X ? pt.X : max.X;
            max.Y = pt.Y > max.Y ? pt.Y : max.Y;
        }

        /// <summary>
        /// Pads the point by extra on every side: pt (5, 5) with extra 2 covers (3, 3)-(7, 7).
        /// </summary>
        public void ExpandToInclude(Int2 pt, int extra)
        {
            min.X = pt.X - extra < min.X ? pt.X - extra : min.X;
            min.Y = pt.Y - extra < min.Y ? pt.Y - extra : min.Y;
            max.X = pt.X + extra > max.X ? pt.X + extra : max.X;
            max.Y = pt.Y + extra > max.Y ? pt.Y + extra : max.Y;
        }

        public void ExpandToInclude(DiscreteRegionBox box)
        {
            // Only the exact accumulation start values are skipped. Any other inverted box still
            // has both corners added.
            if (box.Equals(Empty))
                return;

            ExpandToInclude(box.min);
            ExpandToInclude(box.max);
        }

        /// <summary>
        /// A negative boost shrinks the box and can invert it.
        /// </summary>
        public void ExpandBy(int boost)
        {
            min -= new Int2(boost, boost);
            max += new Int2(boost, boost);
        }

        /// <summary>
        /// Writes four ints in min.x, min.y, max.x, max.y order; Read must consume the same order.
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
            min.x = reader.ReadInt32();
            min.y = reader.ReadInt32();
            
            max.x = reader.ReadInt32();
            max.y = reader.ReadInt32();

        }
    }
}
