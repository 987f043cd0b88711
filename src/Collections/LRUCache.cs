/*
 * Holds a fixed set of slots in a linked list ordered from least to most recently used, plus a map
 * from stored data to slot id. Store overwrites the head slot and moves it to the tail; MoveToLast
 * marks later use, Lookup reads by id and Find by data.
 */
using System.Collections.Generic;


namespace Velletra.Base.Collections
{
    public class LRUCache<T> where T:class
    {
        /// <summary>
        /// Each entry keeps its own listNode so MoveToLast can unlink it directly instead of
        /// searching the list.
        /// </summary>
        private LRUCacheEntry[] lruEntries;
        private LinkedList<LRUCacheEntry> lruList;
        private Dictionary<T, int> cachedData = new Dictionary<T,int>();

        public LRUCache(int lruCount)
        {
            lruEntries = new LRUCacheEntry[lruCount];
            lruList = new LinkedList<LRUCacheEntry>();

            for (int i = 0; i < lruCount; i++)
            {
                lruEntries[i] = new LRUCacheEntry { Data = default(T), Id = i };
                lruEntries[i].listNode = lruList.AddLast(lruEntries[i]);
            }
        }

        public T Lookup(int cacheId)
        {
            return lruEntries[cacheId].Data;
        }

        public int? Find(T data)
        {
            int r;
            if (cachedData.TryGetValue(data, out r))
            {
                return r;
            }

            return null;
        }

        public void MoveToLast(int id)
        {
            if (id < 0)
                return;

            lruList.Remove(lruEntries[id].listNode);
            lruEntries[id].listNode = lruList.AddLast(lruEntries[id]);
        }

        /// <summary>
        /// Two slots: Store(a) gives 0, Store(b) gives 1, MoveToLast(0) leaves slot 1 at the head,
        /// so Store(c) evicts b and returns 1. Needs at least one slot, since it reads
        /// lruList.First.
        /// </summary>
        public int Store(T data)
        {
            int id = lruList.First.Value.Id;

            //Get the head of the lru list
            // The evicted data's mapping is removed only if it still names this slot, not a newer one.
            int mapped;
            if (lruEntries[id].Data != null && cachedData.TryGetValue(lruEntries[id].Data, out mapped) && mapped == id)
                cachedData.Remove(lruEntries[id].Data);

            cachedData[data] = id;
            lruEntries[id].Data = data;

            MoveToLast(id);
            return id;
        }

        class LRUCacheEntry
        {
            public int Id;
            public T Data;
            public LinkedListNode<LRUCacheEntry> listNode;


            public override string ToString()
            {
                return "ID: " + Id + " '" + Data + "'";
            }
        }
    }

}
