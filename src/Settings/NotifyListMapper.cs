/*
 * Builds and maintains a destination list whose entries are made from a source list's entries by a
 * creator callback, keeping the two aligned index for index. Nothing is mapped until BeginMapping,
 * which converts every existing source item in order and only then subscribes to add, removing and
 * change events. An optional updater edits an existing entry in place instead of replacing it, and
 * an optional deleter sees each entry before it is removed. Dispose unsubscribes and clears the
 * destination.
 */
using System;

namespace Velletra.Base.Settings
{
    /// <summary>
    /// Copies the Add/Remove events of one collection and applies them to another which may be differently typed.
    /// /// </summary>
    public class NotifyListMapper<ST, DT> : IDisposable
    {
        public delegate void MappedDeletionDelegate(ST source, DT existingDestination);
        
        public delegate DT MappingCreationDelegate(ST source);

        public delegate void MappingUpdateDelegate(int index, ST source, DT existingDestination);

        IReadonlyNotifyList<ST> sourceCollection;
        NotifyList<DT> destinationCollection = new NotifyList<DT>();

        public IReadonlyNotifyList<DT> Result => destinationCollection;

        MappingCreationDelegate creatorDelegate;
        MappingUpdateDelegate updaterDelegate;
        MappedDeletionDelegate deletionDelegate;

        /// <summary>
        /// You must BeginMapping() after creating the converter
        /// </summary>
        public NotifyListMapper(IReadonlyNotifyList<ST> sourceMap)
        {
            sourceCollection = sourceMap;
        }

        /// <summary>
        /// Lets the caller supply the destination list; BeginMapping appends to it, so any entries
        /// it already holds come before the mapped ones.
        /// </summary>
        public NotifyListMapper(IReadonlyNotifyList<ST> sourceMap, NotifyList<DT> destMap)
        {
            sourceCollection = sourceMap;
            destinationCollection = destMap;
        }

        /// <summary>
        /// Delivers the creator method, which the user should use to quickly convert between the two
        /// </summary>
        public void BeginMapping(MappingCreationDelegate creator, MappingUpdateDelegate updater = null, MappedDeletionDelegate deleter = null)
        {
            creatorDelegate = creator;
            updaterDelegate = updater;
            deletionDelegate = deleter;

            for (int i = 0; i < sourceCollection.Count; i++)
            {
                var mapped = creatorDelegate(sourceCollection[i]);
                destinationCollection.Add(mapped);
            }

            sourceCollection.ItemAddedEvent += SourceCollectionOnItemAddedEvent;
            sourceCollection.ItemRemovingEvent += SourceCollectionOnItemRemovingEvent;
            sourceCollection.ItemChangedEvent += SourceCollectionOnItemChangedEvent;
        }

        /// <summary>
        /// Without an updater, a change rebuilds the entry through the creator and replaces the
        /// destination item at the same index.
        /// </summary>
        private void SourceCollectionOnItemChangedEvent(IReadonlyNotifyList<ST> list, int index)
        {
            if (updaterDelegate != null)
            {
                updaterDelegate(index, sourceCollection[index], destinationCollection[index]);
                return;
            }

            var mapped = creatorDelegate(sourceCollection[index]);
            destinationCollection[index] = mapped;
        }

        private void SourceCollectionOnItemAddedEvent(IReadonlyNotifyList<ST> list, ST item, int index)
        {
            var converted = creatorDelegate(item);
            destinationCollection.Insert(index, converted);
        }

        /// <summary>
        /// Uses the source item's index to find its paired destination entry, hands both to the
        /// deleter if one is set, then removes that entry.
        /// </summary>
        private void SourceCollectionOnItemRemovingEvent(IReadonlyNotifyList<ST> list, ST item, int index)
        {
            if (destinationCollection.Count > index)
            {
                deletionDelegate?.Invoke(item, destinationCollection[index]);
            }
            
            destinationCollection.RemoveAt(index);
        }

        public void Dispose()
        {
            sourceCollection.ItemAddedEvent -= SourceCollectionOnItemAddedEvent;
            sourceCollection.ItemRemovingEvent -= SourceCollectionOnItemRemovingEvent;
            sourceCollection.ItemChangedEvent -= SourceCollectionOnItemChangedEvent;
            
            destinationCollection.Clear();
        }
    }
}
