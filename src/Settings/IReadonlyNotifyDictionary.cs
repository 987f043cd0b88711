using System;
using System.Collections.Generic;

namespace Velletra.Base.Settings
{
    /// <summary>
    /// Read-only view of a NotifyDictionary. Each event fires after the change is made.
    /// </summary>
    public interface IReadonlyNotifyDictionary<K, V> : IReadOnlyDictionary<K, V>
    {
        event Action<K, V> ItemAddedEvent;
        event Action<K, V> ItemRemovedEvent;

        /// <summary>
        /// Receives the key, the new value and the old value.
        /// </summary>
        event Action<K, V, V> ItemChangedEvent;
    }
}
