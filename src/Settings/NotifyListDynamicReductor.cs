/*
 * Reduces whatever list a setting currently holds to one value through a caller-supplied function,
 * and exposes the result as a read-only setting. It subscribes to the source setting and to its
 * list only while this object has listeners, counted by CountedBool. During that time the reduced
 * value is cached and refreshed on each list event or list swap, and listeners hear of it only
 * when the new value differs from the cached one. With no listeners, Value recomputes on every
 * read.
 */
using System;
using Velletra.Base.Math;

namespace Velletra.Base.Settings
{
    public class NotifyListDynamicReductor<T1, T2> : IReadonlySetting<T2> where T1 : class
    {
        public string Identifier { get; set; }

        #region Common
        private IReadonlySetting<IReadonlyNotifyList<T1>> srcListSrc;
        private Func<IReadonlyNotifyList<T1>, T2> reductor;
        private T2 cachedReducedValue;
        private readonly CountedBool internalHooked = new CountedBool();

        public NotifyListDynamicReductor(IReadonlySetting<IReadonlyNotifyList<T1>> src, Func<IReadonlyNotifyList<T1>, T2> reduce)
        {
            srcListSrc = src;
            reductor = reduce;
        }

        private T2 Compute()
        {
            return reductor(srcListSrc.Value);
        }
        #endregion

        #region Event Handling
        private event SettingChangeEvent<T2> internalChangedEvent;
        public event SettingChangeEvent<T2> ChangedEvent
        {
            add
            {
                internalChangedEvent += value;
                // Only the add that turns the counter on hooks the sources and seeds the cache;
                // later adds just join the delegate list.
                if (internalHooked.Set())
                {
                    srcListSrc.ChangedEvent += SrcListSrcOnChangedEvent;
                    if (srcListSrc.Value != null)
                    {
                        srcListSrc.Value.ItemChangedEvent += SrcListOnItemChangedEvent;
                        srcListSrc.Value.ItemAddedEvent += SrcListOnItemAddedEvent;
                        srcListSrc.Value.ItemRemovedEvent += SrcListOnItemRemovedEvent;
                    }
                    cachedReducedValue = Compute();
                }
            }
            remove
            {
                internalChangedEvent -= value;
                // Mirrors the add path: the hooks are dropped and the cache is reset only when the
                // counter turns off.
                if (internalHooked.Unset())
                {
                    srcListSrc.ChangedEvent -= SrcListSrcOnChangedEvent;
                    if (srcListSrc.Value != null)
                    {
                        srcListSrc.Value.ItemChangedEvent -= SrcListOnItemChangedEvent;
                        srcListSrc.Value.ItemAddedEvent -= SrcListOnItemAddedEvent;
                        srcListSrc.Value.ItemRemovedEvent -= SrcListOnItemRemovedEvent;
                    }
                    cachedReducedValue = default;
                }
            }
        }

        /// <summary>
        /// Moves the item subscriptions from the old list to the new one, either of which may be
        /// null, then recomputes.
        /// </summary>
        private void SrcListSrcOnChangedEvent(IReadonlyNotifyList<T1> newvalue, IReadonlyNotifyList<T1> oldvalue)
        {
            if (oldvalue != null)
            {
                oldvalue.ItemChangedEvent -= SrcListOnItemChangedEvent;
                oldvalue.ItemAddedEvent -= SrcListOnItemAddedEvent;
                oldvalue.ItemRemovedEvent -= SrcListOnItemRemovedEvent;
            }
                    
            if (newvalue != null)
            {
                newvalue.ItemChangedEvent += SrcListOnItemChangedEvent;
                newvalue.ItemAddedEvent += SrcListOnItemAddedEvent;
                newvalue.ItemRemovedEvent += SrcListOnItemRemovedEvent;
            }
                    
            HandleChanged();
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

            // Uses object.Equals, so a reductor that returns a new reference-type instance with
            // default equality fires on every event, even when the content is unchanged.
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
                // The cached value is trusted only while hooked, since nothing updates it
                // otherwise.
                if (internalHooked.IsSet) return cachedReducedValue;
                return Compute();
            }
        }
    }
}
