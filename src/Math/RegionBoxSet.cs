/*
 * Keeps an unordered list of region boxes, overlaps and duplicates allowed, and tests points
 * against each.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velletra.Base.Math
{
    [Serializable]
    public class RegionBoxSet
    {
        public bool Empty
        {
            get { return boxes.Count == 0; }
        }

        public void Insert(RegionBox box)
        {
            boxes.Add(box);
        }

        public void Remove(RegionBox box)
        {
            // Removes every box that Matches the argument, not just one copy.
            boxes.RemoveAll(b => b.Matches(box));
        }

        public bool ContainsPoint(Float2 pt)
        {
            return boxes.Where(b => b.IncludesPoint(pt)).Any();
        }

        List<RegionBox> boxes = new List<RegionBox>();
    }
}
