/*
 * Reduces a fixed source list to a single value through a caller-supplied function and exposes it
 * as a read-only setting. While at least one listener is attached, tracked by CountedBool, it
 * caches the value, recomputes on item add, remove and change events, and notifies listeners only
 * when the result differs by object.Equals. With no listeners it holds no subscriptions, and Value
 * computes afresh on each read.
 */
using System;
using Velletra.Base.Math;

namespace Velletra.Base.Settings
{
    public class NotifyListReductor<T1, T2> : IReadonlySetting<T2> where T1 : class
    {
        public string Identifier { get; set; }

        #region Common
        private IReadonlyNotifyList<T1> srcList;
        private Func<IReadonlyNotifyList<T1>, T2> reductor;
        private T2 cachedReducedValue;
        private readonly CountedBool internalHooked = new CountedBool();
        
        public NotifyListReductor(IReadonlyNotifyList<T1> src, Func<IReadonlyNotifyList<T1>, T2> reduce)
        {
            srcList = src;
            reductor = reduce;
        }

        private T2 Compute()
        {
            return reductor(srcList);
        }
        #endregion

        #region Event Handling
        private event SettingChangeEvent<T2> internalChangedEvent;
        public event SettingChangeEvent<T2> ChangedEvent
        {
            add
            {
                internalChangedEvent += value;
                // Only the first subscriber hooks the list and seeds the cache, so the initial
                // value is the baseline that later changes are compared against.
                if (internalHooked.Set())
                {
                    srcList.ItemChangedEvent += SrcListOnItemChangedEvent;
                    srcList.ItemAddedEvent += SrcListOnItemAddedEvent;
                    srcList.ItemRemovedEvent += SrcListOnItemRemovedEvent;
                    cachedReducedValue = Compute();
                }
            }
            remove
            {
                internalChangedEvent -= value;
                // When the last subscriber leaves, the list is unhooked and the cache cleared,
                // because the cache would go stale without events.
                if (internalHooked.Unset())
                {
                    srcList.ItemChangedEvent -= SrcListOnItemChangedEvent;
                    srcList.ItemAddedEvent -= SrcListOnItemAddedEvent;
                    srcList.ItemRemovedEvent -= SrcListOnItemRemovedEvent;
                    cachedReducedValue = default;
                }
            }
        }

        private void SrcListOnItemChangedEvent(IReadonlyNotifyList<T1> list, int index)
        {
            HandleChanged();
        }

        private void SrcListOnItemAddedEvent(IReadonlyNotifyList<T1> list, T1 item, int index)
        {
            HandleChanged();
        }
        
        private void SrcListOnItemRemovedEvent(IReadonlyNotifyList<T1> list, T1 item)
        {
            HandleChanged();
        }

        private void HandleChanged()
        {
            var oldVal = cachedReducedValue;
            var newVal = Compute();

            // For example, a count reductor that stays at 3 after an item change raises no event;
            // it raises (4, 3) after an add.
            if (!Equals(oldVal, newVal))
            {
                cachedReducedValue = newVal;
                internalChangedEvent?.Invoke(newVal, oldVal);
            }
        }
        #endregion
        
        public T2 Value
        {
            get
            {
                if (internalHooked.IsSet) return cachedReducedValue;
                return Compute();
            }
        }
    }
}
