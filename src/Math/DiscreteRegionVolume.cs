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
    public class DiscreteRegionVolume : IBinaryStreamSerializable
    {
        /// <summary>
        /// Bounds are inclusive, as in DiscreteRegionBox. The parameterless constructor starts min
        /// at int.MaxValue and max at int.MinValue, so the first ExpandToInclude sets both bounds
        /// to that point.
        /// </summary>
        public Int3 min;
        public Int3 max;

        /// <summary>
        /// Returns a new instance on every access, so callers may mutate the result.
        /// </summary>
        public static DiscreteRegionVolume Empty => NewEmpty();

        private static DiscreteRegionVolume NewEmpty()
        {
            var ret = new DiscreteRegionVolume();
            ret.SetAccumulationStartValues();
            return ret;
        }

        /// <summary>
        /// Creates an empty bounding box.
        /// </summary>
        public DiscreteRegionVolume()
        {
            SetAccumulationStartValues();
        }

        public DiscreteRegionVolume(Int3 mn, Int3 mx)
        {
            min = mn;
            max = mx;
        }

        public DiscreteRegionVolume(int minx, int miny, int minz, int maxx, int maxy, int maxz)
        {
            min = new Int3(minx, miny, minz);
            max = new Int3(maxx, maxy, maxz);
        }

        public void SetAccumulationStartValues()
        {
            min = new Int3(int.MaxValue,int.MaxValue,int.MaxValue);
            max = new Int3(int.MinValue, int.MinValue, int.MinValue);//to ensure correct bound expansion
        }

        /// <summary>
        /// sz is a half-extent per axis: center (0, 0, 0) with sz (1, 2, 0) gives (-1, -2, 0)-(1,
        /// 2, 0), a Size of 3 x 5 x 1.
        /// </summary>
        public static DiscreteRegionVolume FromCenterAndRadius(Int3 center, Int3 sz)
        {
            return new DiscreteRegionVolume(center-sz, center+sz);
        }
        
        /// <summary>
        /// Returns a vector containing the dimensions of the volume of this region.
        /// </summary>
        public Int3 Size => max - min + new Int3(1, 1, 1);
        
        public bool IncludesPoint(Int3 pt)
        {
            return (min.X <= pt.X && pt.X <= max.X) &&
                (min.Y <= pt.Y && pt.Y <= max.Y) &&
                (min.Z <= pt.Z && pt.Z <= max.Z);
        }

        /// <summary>
        /// This is an overlap test, not containment. Unlike DiscreteRegionBox.IncludesRegion, the
        /// comparisons are not strict and there is no buffer, so volumes sharing only a face still
        /// count: (0,0,0)-(5,5,5) and (5,0,0)-(9,5,5) give true.
        /// </summary>
        public bool IncludesRegion(DiscreteRegionVolume region)
        {
            return !(min.x > region.max.x || max.x < region.min.x
                                          || min.y > region.max.y || max.y < region.min.y
                                          || min.z > region.max.z || max.z < region.min.z);
        }

        /// <summary>
        /// Returns all 8 corners
        /// </summary>
        /// <returns></returns>
        public Int3[] GetCorners()
        {
            return new Int3[]
            {
                new Int3(min.X,min.Y,min.Z),
                new Int3(max.X,min.Y,min.Z),
                new Int3(min.X,max.Y,min.Z),
                new Int3(max.X,max.Y,min.Z),
                new Int3(min.X,min.Y,max.Z),
                new Int3(max.X,min.Y,max.Z),
                new Int3(min.X,max.Y,max.Z),
                new Int3(max.X,max.Y,max.Z)
            };
        }

        /// <summary>
        /// Returns true if this box has negative or zero volume. (max[i] precedes min[i] on at least one axis)
        /// </summary>
        /// <returns></returns>
        public bool IsInverted()
        {
            // True for the accumulation start values, so a freshly made volume is inverted.
            return min.X > max.X || min.Y > max.Y || min.Z > max.Z;
        }

        /// <summary>
        /// Example: (0, 0, 0)-(1, 2, 3) gives 2 * 3 * 4 = 24. The product can overflow int for
        /// large volumes.
        /// </summary>
        public int AllInternalPointsCount => (max.x - min.x + 1) * (max.y - min.y + 1) * (max.z - min.z + 1);

        /// <summary>
        /// The enumeration starts at the minimum value and runs through every Z value for each Y value, and every Y
        /// value for each X value. Every discrete point inside the region is returned once in this sequence,
        /// including corners. If the region is inverted, nothing is generated.
        /// </summary>
        public IEnumerable<Int3> AllInternalPoints
        {
            get
            {
                if (IsInverted())
                    yield break;

                // Z varies fastest and X slowest: (0,0,0), (0,0,1), and so on, then (0,1,0).
                for (var x = min.x; x <= max.x; ++x)
                    for (var y = min.y; y <= max.y; ++y)
                        for (var z = min.z; z <= max.z; ++z)
                            yield return new Int3(x,y,z);
            }
        }

        public override bool Equals(object obj)
        {
            // obj must be a DiscreteRegionVolume. Any other type throws InvalidCastException, and
            // null throws NullReferenceException.
            var other = (DiscreteRegionVolume) obj;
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
        public void Union(DiscreteRegionVolume aabb)
        {
            // An inverted volume simply takes the other volume's bounds, even when those are
            // inverted too.
            if (IsInverted())
            {
                min = aabb.min;
                max = aabb.max;
                return;
            }
            
            if(aabb.IsInverted())
                return;

            // Two opposite corners cover the whole axis-aligned volume.
            ExpandToInclude(aabb.min);
            ExpandToInclude(aabb.max);
        }

        /// <summary>
        /// Expands the box to contain the specified integer in 3D space.
        /// </summary>
        public void ExpandToInclude(Int3 pt)
        {
            min.X = pt.X < min.X ? pt.X : min.X;
            min.Y = pt.Y < min.Y ? pt.Y : min.Y;
            min.Z = pt.Z < min.Z ? pt.Z : min.Z;
            max.X = pt.X > max.X ? pt.X : max.X;
            max.Y = pt.Y > max.Y ? pt.Y : max.Y;
            max.Z = pt.Z > max.Z ? pt.Z : max.Z;
        }

        /// <summary>
        /// Pads the point by extra on every side: pt (0, 0, 0) with extra 1 covers (-1, -1, -1)-(1,
        /// 1, 1).
        /// </summary>
        public void ExpandToInclude(Int3 pt, int extra)
        {
            min.X = pt.X - extra < min.X ? pt.X - extra : min.X;
            min.Y = pt.Y - extra < min.Y ? pt.Y - extra : min.Y;
            min.Z = pt.Z - extra < min.Z ? pt.Z - extra : min.Z;
            max.X = pt.X + extra > max.X ? pt.X + extra : max.X;
            max.Y = pt.Y + extra > max.Y ? pt.Y + extra : max.Y;
            max.Z = pt.Z + extra > max.Z ? pt.Z + extra : max.Z;
        }

        public void ExpandToInclude(DiscreteRegionVolume Volume)
        {
            // Only the exact accumulation start values are skipped. Any other inverted volume
            // still has both corners added.
            if (Volume.Equals(Empty))
                return;

            ExpandToInclude(Volume.min);
            ExpandToInclude(Volume.max);
        }

        /// <summary>
        /// A negative boost shrinks the volume and can invert it.
        /// </summary>
        public void ExpandBy(int boost)
        {
            min = new Int3(min.x - boost, min.y - boost, min.z - boost);
            max = new Int3(max.x + boost, max.y + boost, max.z + boost);
        }

        /// <summary>
        /// Writes six ints, min then max, each in x, y, z order; Read must consume the same order.
        /// </summary>
        public void Write(IBinaryWriter writer)
        {
            writer.Write(min.x);
            writer.Write(min.y);
            writer.Write(min.z);
            
            writer.Write(max.x);
            writer.Write(max.y);
            writer.Write(max.z);
        }

        public void Read(IBinaryReader reader)
        {
            min.x = reader.ReadInt32();
            min.y = reader.ReadInt32();
            min.z = reader.ReadInt32();
            
            max.x = reader.ReadInt32();
            max.y = reader.ReadInt32();
            max.z = reader.ReadInt32();

        }
    }
}
