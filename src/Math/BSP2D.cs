/*
 * Wraps a tree of BSP2DNode objects as a 2D spatial index that maps shapes to tags. The root is
 * created on the first insert, split on the X axis. Every operation takes the shape's RegionBox
 * from GetBounds and passes it down to the root node, which does the work.
 */
namespace Velletra.Base.Math
{
    using System;
    using System.Collections.Generic;

    public class BSP2D<T, V> : ISpace2D<T,V>
        where T : IGeometricObject2D<T>
        where V : class
    {
        private BSP2DNode<T, V> root;

        public BSP2D()
        { }

        public void Insert(T geo, V tag)
        {
            // The root is created lazily, so samples, intersections and removals on a tree without
            // inserts return false, null or nothing.
            if(root == null)
            {
                root = new BSP2DNode<T, V>();
                root.IsXAxisSplit = true;
            }
            root.Insert(geo, tag, geo.GetBounds());
        }
        public void Remove(T geo, V tag)
        {
            if(root == null)
            {
                return;
            }
            root.Remove(geo, tag, geo.GetBounds());
        }

        public bool Sample(Float2 at, out T key, out V tag)
        {
            key = default(T);
            tag = default(V);

            if (root == null)
                return false;

            return root.Sample(at, out key, out tag);
        }

        public V IntersectAny(T geo)
        {
            if (root == null)
                return null;

            RegionBox box = geo.GetBounds();
            return root.IntersectAny(geo, box);
        }

        public IEnumerable<V> IntersectAll(T geo)
        {
            // As an iterator, this check runs only when enumeration starts, not when the method is
            // called.
            if (root == null)
                yield break;

            RegionBox box = geo.GetBounds();
            foreach (var vi in root.IntersectAll(geo, box))
            {
                yield return vi;
            }
        }
    }
}
