using System.Linq;
using System.Collections.Generic;

namespace Velletra.Base.Collections
{
    /// <summary>
    /// Binary min-heap held in a list with index 0 unused, so the parent of i is i/2 and its
    /// children are 2i and 2i+1.
    /// </summary>
    public class MinHeap<T>
    {
        private List<MinHeapEntry<T>> heapdata = new List<MinHeapEntry<T>>(); //Root node is heapdata[1]
        /// <summary>
        /// One past the last live entry; list slots at or beyond it are leftovers kept for reuse
        /// after Clear or Pop.
        /// </summary>
        private int heapLength;

        public MinHeap()
        {
            heapdata.Add(null);
            heapLength = 1;
        }

        public MinHeap(int capacity)
        {
            heapdata = new List<MinHeapEntry<T>>(capacity);
            heapdata.Add(null);
            heapLength = 1;
        }

        public IEnumerable<T> Values { get { return heapdata.Skip(1).Take(heapLength - 1).Select(e => e.Value); }}

        public int Count { get { return heapLength - 1;}}

        /// <summary>
        /// Only resets the length; old entries stay in the list and are overwritten by later
        /// inserts.
        /// </summary>
        public void Clear() { heapLength = 1; }

        public void Insert(double key, T value)
        {
            int i = heapLength;
            var newEntry = new MinHeapEntry<T> { Key = key, Value = value };

            //Set the new entry as the new value.
            if (heapdata.Count > heapLength)
            {
                heapdata[heapLength] = newEntry;
            }
            else
            {
                heapdata.Add(newEntry);
            }

            heapLength++;

            //While the parent is bigger, swap this value with the parent
            int p = FindParent(i);

            // Sift up stops at the root (index 1), whose parent is 0; equal keys do not swap, so
            // the newer entry stays below.
            while (p > 0)
            {
                if (heapdata[i].Key < heapdata[p].Key)
                {
                    //Swap
                    MinHeapEntry<T> tmp = heapdata[p];
                    heapdata[p] = heapdata[i];
                    heapdata[i] = tmp;

                    //Go up one level.
                    i = p;
                    p = FindParent(i);
                }
                else
                    break;
            }
        }

        public T Peek()
        {
            if (heapLength > 1)
                return heapdata[1].Value;

            return default(T);
        }

        public double PeekKey()
        {
            if (heapLength > 1)
                return heapdata[1].Key;

            // Returns -1 when empty, which cannot be told apart from a real key of -1.
            return -1;
        }

        public bool Find(System.Predicate<double> keyPredicate, out T foundValue)
        {
            // Scans only the live entries; leftovers at or past heapLength were popped or cleared.
            var found = heapdata.Take(heapLength).FirstOrDefault(k => k != null && keyPredicate(k.Key));
            if (found != null)
            {
                foundValue = found.Value;
                return true;
            }
            else
            {
                foundValue = default(T);
                return false;
            }
        }

        public bool FindValue(System.Predicate<T> valuePred)
        {
            var found = heapdata.Take(heapLength).FirstOrDefault(k => k != null && valuePred(k.Value));
            if (found != null)
                return true;

            return false;
        }

        public T Pop()
        {
            //If there is not anything in the heap, never mind.
            if (heapLength <= 1)
                return default(T);

            T retval = Peek();

            //Pop a value out of the heapdata
            //The new root node becomes the last node.
            heapdata[1] = heapdata[heapLength - 1];

            //One less element
            heapLength--;

            //Now sort down.
            int currLevel = 1;

            while (!IsLeaf(currLevel))
            {
                //Check if the current node is less than both children
                //If the left child is smaller, swap with the left child,
                //If the right child is smaller, swap with the right child
                int lchild = FindLeftChild(currLevel);
                int rchild = FindRightChild(currLevel);

                // Only a left child exists, which must be a leaf, so one comparison finishes the
                // sift.
                if (rchild >= heapLength)
                {
                    //Only compare to the left child
                    if (heapdata[lchild].Key < heapdata[currLevel].Key)
                    {
                        //Do a swap
                        MinHeapEntry<T> tmp = heapdata[currLevel];
                        heapdata[currLevel] = heapdata[lchild];
                        heapdata[lchild] = tmp;
                    }

                    //Otherwise we are done
                    break;
                }

                //Find the smaller of the 2 child nodes
                if (heapdata[lchild].Key < heapdata[rchild].Key)
                {
                    //Left Child is smaller.
                    if (heapdata[lchild].Key < heapdata[currLevel].Key)
                    {
                        //Do a swap
                        MinHeapEntry<T> tmp = heapdata[currLevel];
                        heapdata[currLevel] = heapdata[lchild];
                        heapdata[lchild] = tmp;

                        //Move to the left child level;
                        currLevel = lchild;
                    }
                    else
                        break; //Stop since we are already smaller than our child
                }
                else
                {
                    //If the child is smaller than this node,...
                    if (heapdata[rchild].Key < heapdata[currLevel].Key)
                    {
                        //Do a swap
                        MinHeapEntry<T> tmp = heapdata[currLevel];
                        heapdata[currLevel] = heapdata[rchild];
                        heapdata[rchild] = tmp;

                        //Move to the right child level;
                        currLevel = rchild;
                    }
                    else
                        break; //Stop since we are already smaller than our child
                }
            }

            return retval;
        }

        bool IsLeaf(int index)
        {
            // A node at index i is a leaf when its left child 2i lies past the live entries; for
            // heapLength 4 (three entries) index 2 is a leaf.
            return 2 * index >= heapLength;
        }

        int FindParent(int index)
        {
            return index / 2;
        }

        int FindRightChild(int index)
        {
            return (index * 2) + 1;
        }

        int FindLeftChild(int index)
        {
            return (index * 2);
        }

        class MinHeapEntry<V>
        {
            public double Key;
            public V Value;


            public override string ToString()
            {
                return Key + ": " + Value;
            }
        }
    }
}
