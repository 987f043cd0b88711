/*
 * Keeps Result equal to the concatenation of several notify lists, in the order they were passed.
 * The constructor copies the current items and then subscribes to each source's added and removing
 * events. Each event is mapped to a position in Result by adding the counts of the sources that
 * come before the source that raised it. CeaseCombining detaches the handlers and empties Result.
 */
using System.Collections.Generic;
using System.Linq;

namespace Velletra.Base.Settings
{
    public class NotifyListCombiner<ST>
    {
        private List<IReadonlyNotifyList<ST>> sourceCollections;

        public IReadonlyNotifyList<ST> Result => destinationCollection;
        private NotifyList<ST> destinationCollection = new NotifyList<ST>();
        
        public string Id;
        
        public NotifyListCombiner(params IReadonlyNotifyList<ST>[] sourceMaps)
        {
            sourceCollections = sourceMaps.ToList();

            foreach (var map in this.sourceCollections)
            {
                foreach (var val in map)
                {
                    destinationCollection.Add(val);
                }
            }

            foreach (var collection in this.sourceCollections)
            {
                collection.ItemAddedEvent += SourceCollectionOnItemAddedEvent;
                collection.ItemRemovingEvent += SourceCollectionOnItemRemovingEvent;
            }
        }

        /// <summary>
        /// The source raises this after the change, with the item's index inside that source.
        /// </summary>
        private void SourceCollectionOnItemAddedEvent(IReadonlyNotifyList<ST> list, ST item, int index)
        {
            destinationCollection.Insert(GetAdjustedIndex(list, index), item);
        }
        /// <summary>
        /// The removing event is used because it carries the index, which the removed event does
        /// not; Result drops the element at the matching position.
        /// </summary>
        private void SourceCollectionOnItemRemovingEvent(IReadonlyNotifyList<ST> list, ST item, int index)
        {
            destinationCollection.RemoveAt(GetAdjustedIndex(list, index));
        }
        
        /// <summary>
        /// Sources are compared by reference. For example, with sources of 2 and 3 items, index 1
        /// in the second source maps to 2 + 1 = 3 in Result.
        /// </summary>
        private int GetAdjustedIndex(IReadonlyNotifyList<ST> list, int index)
        {
            var sum = 0;
            foreach (var map in sourceCollections)
            {
                if (map == list)
                {
                    break;
                }

                sum += map.Count;
            }

            sum += index;
            return sum;
        }

        public void CeaseCombining()
        {
            foreach (var map in this.sourceCollections)
            {
                map.ItemAddedEvent -= SourceCollectionOnItemAddedEvent;
                map.ItemRemovingEvent -= SourceCollectionOnItemRemovingEvent;
            }
            // Clear removes Result's items one by one, so listeners on Result receive a removal
            // event for each item.
            destinationCollection.Clear();
        }
    }
}
