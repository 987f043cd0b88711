/*
 * Stores objects in a sparse octree of cubes, each node holding its centre and a size that halves
 * per level. AddObject walks down from a node by octant, creating missing children through the
 * overridable CreateChild, and stores the object only at the first node whose size is no larger
 * than minCellSize; GetCell and GetObjectsNearLocation follow the same path without creating
 * anything. Whole-subtree queries use the nested Iterator, a depth-first pre-order walk that reads
 * each node's children array directly.
 */
using Velletra.Base.Math;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Velletra.Base.Graphics
{
    public class Octree<T> : IEnumerable, IDisposable
    {
        protected Float3 domainOrigin;
        protected float domainSize;
        protected Octree<T>[] children = null;
        protected Octree<T> parent = null;
        protected List<T> objects = null;

        public Octree(Float3 domainOrigin, float domainSize)
        {
            if (domainSize <= 0)
            {
                throw new ApplicationException("Domain Size must be greater than zero.");
            }

            this.domainOrigin = domainOrigin;
            this.domainSize = domainSize;
        }

        public Octree<T> Parent
        {
            get
            {
                return parent;
            }
        }

        /// <summary>
        /// Returns a fresh list, so callers may change it without touching the node.
        /// </summary>
        public IList<T> GetAllObjectsAttachedToThisNode()
        {
            List<T> allObjects = new List<T>();

            if (objects != null)
            {
                allObjects.AddRange(objects);
            }

            return allObjects;
        }

        /// <summary>
        /// Includes this node's own objects, since the iterator yields the starting node first.
        /// </summary>
        public IList<T> GetAllObjectsWithinThisDomain()
        {
            List<T> allObjects = new List<T>();

            foreach (Octree<T> dom in this)
            {
                if (dom.objects != null)
                {
                    allObjects.AddRange(dom.objects);
                }
            }

            return allObjects;
        }

        /// <summary>
        /// Example: size 16 with minCellSize 2 descends through sizes 8, 4 and 2, storing at the
        /// size-2 node three levels down. Nodes above the last never test the location, so a point
        /// outside the root still follows the nearest octants and only the final IsInDomain can
        /// reject it with false.
        /// </summary>
        public bool AddObject(T obj, Float3 location, double minCellSize)
        {
            if (minCellSize < domainSize)
            {
                int octant = GetOctant(location);

                if (children == null)
                {
                    children = new Octree<T>[8];
                }

                if (children[octant] == null)
                {
                    Float3 childDomainOrigin = domainOrigin;
                    // Bit 1 of the octant picks +X, bit 2 +Y and bit 4 +Z, matching GetOctant;
                    // each child centre moves a quarter of the parent size along every axis.
                    // Octant 5, for instance, lies at +X, -Y, +Z.
                    childDomainOrigin.X += domainSize * ((octant % 2 == 1) ? .25f : -.25f);
                    childDomainOrigin.Y += domainSize * ((octant % 4 >= 2) ? .25f : -.25f);
                    childDomainOrigin.Z += domainSize * ((octant >= 4) ? .25f : -.25f);

                    children[octant] = CreateChild(this, childDomainOrigin, domainSize * .5f);
                }

                return children[octant].AddObject(obj, location, minCellSize);
            }

            if (IsInDomain(location))
            {
                if (objects == null)
                {
                    objects = new List<T>();
                }

                objects.Add(obj);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts a point within domainSize of the centre on every axis, boundary included.
        /// </summary>
        public bool IsInDomain(Float3 position)
        {
            Float3 delta = Float3.Subtract(position, domainOrigin);

            if(System.Math.Abs(delta.X) > domainSize) { return false; }
            if(System.Math.Abs(delta.Y) > domainSize) { return false; }
            if(System.Math.Abs(delta.Z) > domainSize) { return false; }

            return true;
        }

        /// <summary>
        /// Returns the deepest existing node on the location's path; null comes back only when a
        /// node at the minimum size does not contain the location.
        /// </summary>
        public Octree<T> GetCell(Float3 location, double minCellSize)
        {
            if (minCellSize < domainSize)
            {
                int octant = GetOctant(location);

                if (children == null)
                {
                    return this;
                } 
                else if (children[octant] == null) 
                {
                    return this;
                }

                return children[octant].GetCell(location, minCellSize);
            }
            else if (IsInDomain(location))
            {
                return this;
            }

            return null;
        }

        /// <summary>
        /// Gathers objects from every descendant in pre-order but leaves out this node's own.
        /// </summary>
        public IList<T> GetAllDescendantCellObjects()
        {
            List<T> descendantObjects = new List<T>();
            GetAllDescendantCellObjects(descendantObjects);
            return descendantObjects;
        }

        private void GetAllDescendantCellObjects(List<T> objects)
        {
            if (children != null)
            {
                for (int i = 0; i < 8; ++i)
                {
                    if (children[i] != null)
                    {
                        objects.AddRange(children[i].GetAllObjectsAttachedToThisNode());
                        children[i].GetAllDescendantCellObjects(objects);
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the minimum-size node on the path, giving an empty list when any node on the
        /// way is missing; no containment test is made.
        /// </summary>
        private IList<T> GetObjectsNearLocation(Float3 location, float minCellSize)
        {
            if (minCellSize < domainSize)
            {
                int octant = GetOctant(location);

                if (children == null)
                {
                    return new List<T>();
                }
                else if (children[octant] == null)
                {
                    return new List<T>();
                }

                return children[octant].GetObjectsNearLocation(location, minCellSize);
            }
            else
            {
                return GetAllObjectsAttachedToThisNode();
            }
        }

        /// <summary>
        /// A coordinate equal to the centre counts as the lower half on that axis.
        /// </summary>
        private int GetOctant(Float3 position)
        {
            int octant = 0;

            if (position.X > domainOrigin.X)
            {
                octant += 1;
            }

            if (position.Y > domainOrigin.Y)
            {
                octant += 2;
            }

            if (position.Z > domainOrigin.Z)
            {
                octant += 4;
            }

            return octant;
        }

        /// <summary>
        /// Subclasses can override this to grow the tree with derived nodes; the parent link set
        /// here is what Parent returns.
        /// </summary>
        protected virtual Octree<T> CreateChild(Octree<T> parent, Float3 domainOrigin, float domainSize)
        {
            Octree<T> child = new Octree<T>(domainOrigin, domainSize);
            child.parent = parent;
            return child;
        }

        public IEnumerator GetEnumerator()
        {
            return new Iterator<T>(this);
        }

        /// <summary>
        /// Disposes children depth first; the children and object lists stay in place.
        /// </summary>
        public void Dispose()
        {
            if (children != null)
            {
                foreach (Octree<T> child in children)
                {
                    if (child != null)
                    {
                        child.Dispose();
                    }
                }
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Depth-first pre-order walk over the subtree. The first MoveNext makes the root Current.
        /// The stacks hold each ancestor and the child index to resume from.
        /// </summary>
        public class Iterator<IteratorType> : IEnumerator
        {
            protected Octree<IteratorType> octreeRoot;
            protected Octree<IteratorType> currentOctree;
            protected List<Octree<IteratorType>> octreeStack = new List<Octree<IteratorType>>();
            protected List<int> childIndexStack = new List<int>();
            protected int nextChildIndex = 0;

            public Iterator(Octree<IteratorType> octreeRoot)
            {
                this.octreeRoot = octreeRoot;
                Reset();
            }

            public void Reset()
            {
                octreeStack.Clear();
                childIndexStack.Clear();
                currentOctree = null;
                nextChildIndex = 0;
            }

            public Object Current
            {
                get
                {
                    return currentOctree;
                }
            }
    
            public bool MoveNext()
            {
                // Before the first call Current is null; the first call yields the root itself.
                if (currentOctree == null) { currentOctree = octreeRoot; return true; }
                if (currentOctree.children != null)
                {
                    int childIndex = nextChildIndex;
                    while (childIndex < 8)
                    {
                        if (currentOctree.children[childIndex++] != null)
                        {
                            octreeStack.Add(currentOctree);
                            // Saves the index after the chosen child, since childIndex has already
                            // moved past it, so returning to this parent resumes at the next
                            // sibling.
                            childIndexStack.Add(childIndex);
                            currentOctree = currentOctree.children[childIndex - 1];
                            nextChildIndex = 0;
                            return true;
                        }
                    }
                }

                if (octreeStack.Count == 0)
                {
                    return false;
                }

                // No child is left here: pop the parent with its saved index and scan again.
                // Example: a root with children in slots 0 and 3 yields root, child 0, then pops
                // to resume at 1 and yields child 3; the next call pops with index 4, finds
                // nothing and, with the stack empty, returns false.
                currentOctree = octreeStack[octreeStack.Count - 1];
                nextChildIndex = childIndexStack[childIndexStack.Count - 1];
                octreeStack.RemoveAt(octreeStack.Count - 1);
                childIndexStack.RemoveAt(childIndexStack.Count - 1);
                return MoveNext();
            }
        }
    }
}
