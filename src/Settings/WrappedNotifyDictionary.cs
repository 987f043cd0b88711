/*
 * Mirrors a source NotifyDictionary into a separate Vals dictionary. The constructor copies the
 * existing entries, and after that every add, change and remove on the source is applied to Vals.
 * Shutdown stops the mirroring, and Vals keeps whatever it holds at that point.
 */
using Velletra.Base.Collections;

namespace Velletra.Base.Settings
{
    public class WrappedNotifyDictionary<TKey, TVal>
    {
        NotifyDictionary<TKey, TVal> oldDic;
        public NotifyDictionary<TKey, TVal> Vals = new NotifyDictionary<TKey, TVal>();

        public WrappedNotifyDictionary(NotifyDictionary<TKey, TVal> dic)
        {
            oldDic = dic;

            oldDic.ItemAddedEvent += OldDicOnItemAddedEvent;
            oldDic.ItemChangedEvent += OldDicOnItemChangedEvent;
            oldDic.ItemRemovedEvent += OldDicOnItemRemovedEvent;

            foreach (var kvp in oldDic)
            {
                Vals.Add(kvp);
            }
        }

        private void OldDicOnItemAddedEvent(TKey key, TVal val)
        {
            // Indexer assignment is used, so the add writes the entry whether or not Vals already
            // has the key.
            Vals[key] = val;
        }

        private void OldDicOnItemChangedEvent(TKey key, TVal val, TVal old)
        {
            Vals[key] = val;
        }

        private void OldDicOnItemRemovedEvent(TKey key, TVal val)
        {
            Vals.Remove(key);
        }

        /// <summary>
        /// The source's events hold delegates to this object, so it stays reachable and keeps
        /// updating Vals until Shutdown unsubscribes.
        /// </summary>
        public void Shutdown()
        {
            oldDic.ItemAddedEvent -= OldDicOnItemAddedEvent;
            oldDic.ItemChangedEvent -= OldDicOnItemChangedEvent;
            oldDic.ItemRemovedEvent -= OldDicOnItemRemovedEvent;
        }
    }
}
