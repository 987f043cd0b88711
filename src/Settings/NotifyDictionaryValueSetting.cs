/*
 * Exposes one dictionary entry as a setting whose value falls back to a default when the key is
 * absent. There are three variants: read-only with a fixed key, writable with a fixed key, and
 * read-only with a key taken from another setting. Each caches the entry's value and attaches
 * handlers to the dictionary's add, remove and change events only while it has its own
 * subscribers; the Set and Unset results of internalHooked decide when that happens. While hooked,
 * Value returns the cache that those handlers refresh. While unhooked, Value reads the dictionary
 * on each call, because no handler keeps the cache current then.
 */
using Velletra.Base.Math;

namespace Velletra.Base.Settings;

public class NotifyDictionaryValueSetting<K, T> : IReadonlySetting<T>
{
    private IReadonlyNotifyDictionary<K, T> internalDictionary;
    private K key;
    /// <summary>
    /// Returned whenever the dictionary is null or does not hold key.
    /// </summary>
    private T ifNotPresent;
    /// <summary>
    /// Last value seen for key. It is only kept current while hooked, and HandleChanged compares
    /// against it to decide whether to raise ChangedEvent.
    /// </summary>
    private T cachedValue;
    /// <summary>
    /// Its Set and Unset results decide when the dictionary handlers are attached and detached;
    /// IsSet chooses between the cache and a direct read in Value.
    /// </summary>
    private readonly CountedBool internalHooked = new CountedBool();
    
    public NotifyDictionaryValueSetting(IReadonlyNotifyDictionary<K, T> internalDictionary, K key, T ifNotPresent)
    {
        this.internalDictionary = internalDictionary;
        this.key = key;
        this.ifNotPresent = ifNotPresent;

        // A null dictionary is accepted, and the setting then behaves as a constant holding
        // ifNotPresent.
        if (internalDictionary == null)
        {
            cachedValue = ifNotPresent;
        }
        else if(!internalDictionary.TryGetValue(key, out cachedValue))
        {
            cachedValue = ifNotPresent;
        }
    }

    private event SettingChangeEvent<T> internalChangedEvent;
    public event SettingChangeEvent<T> ChangedEvent
    {
        add
        {
            internalChangedEvent += value;
            // The dictionary is hooked only when Set reports true, so repeated subscriptions do
            // not attach its handlers more than once.
            if (internalHooked.Set())
            {
                // If our src dictionary changed, update accordingly
                if(internalDictionary != null)
                {
                    internalDictionary.ItemChangedEvent += InternalDictionaryOnItemChangedEvent;
                    internalDictionary.ItemAddedEvent += InternalDictionaryOnItemAddedEvent;
                    internalDictionary.ItemRemovedEvent += InternalDictionaryOnItemRemovedEvent;
                }
                
                // The cache may be stale from time spent unhooked, so it is reread now. If it
                // moved, for example from 3 at construction to 5 now, the subscriber just added
                // receives (5, 3).
                HandleChanged();
            }
        }
        remove
        {
            internalChangedEvent -= value;
            if (internalHooked.Unset())
            {
                if(internalDictionary != null)
                {
                    internalDictionary.ItemChangedEvent -= InternalDictionaryOnItemChangedEvent;
                    internalDictionary.ItemAddedEvent -= InternalDictionaryOnItemAddedEvent;
                    internalDictionary.ItemRemovedEvent -= InternalDictionaryOnItemRemovedEvent;
                }
            }
        }
    }

    /// <summary>
    /// Events for other keys are ignored; the static Equals also handles a null key without
    /// throwing.
    /// </summary>
    private void InternalDictionaryOnItemAddedEvent(K k, T v)
    {
        if (Equals(k, key))
        {
            HandleChanged();
        }
    }
    private void InternalDictionaryOnItemRemovedEvent(K k, T v)
    {
        if (Equals(k, key))
        {
            HandleChanged();
        }
    }
    private void InternalDictionaryOnItemChangedEvent(K k, T v, T o)
    {
        if (Equals(k, key))
        {
            HandleChanged();
        }
    }
    
    /// <summary>
    /// Rereads the entry into the cache and raises ChangedEvent with (new, previous) only when the
    /// two differ, so an add or change that stores the same value stays silent. Removing the key
    /// falls back to ifNotPresent; for example, 7 becoming a default of 0 raises (0, 7).
    /// </summary>
    private void HandleChanged()
    {
        var prev = cachedValue;
        if(internalDictionary == null)
        {
            cachedValue = ifNotPresent;
        }
        else if (!internalDictionary.TryGetValue(key, out cachedValue))
        {
            cachedValue = ifNotPresent;
        }
        
        if(!Equals(prev, cachedValue))
        {
            internalChangedEvent?.Invoke(cachedValue, prev);
        }
    }

    public T Value
    {
        get
        {
            // Unhooked reads skip the cache because no handler has been refreshing it.
            if (internalHooked.IsSet) { return cachedValue; }

            if(internalDictionary != null)
            {
                if (internalDictionary.TryGetValue(key, out var v))
                {
                    return v;
                }
            }
            
            return ifNotPresent;
        }
    }
    public string Identifier { get; set; }

}

/// <summary>
/// Writable form of the fixed-key setting. Writes go to the dictionary, and they reach the cache
/// only through the dictionary's item events.
/// </summary>
public class NotifyDictionaryValueSettingWritable<K, T> : ISetting<T>
{
    private NotifyDictionary<K, T> internalDictionary;
    private K key;
    private T ifNotPresent;
    private T cachedValue;
    
    
    private readonly CountedBool internalHooked = new CountedBool();
    public NotifyDictionaryValueSettingWritable(NotifyDictionary<K, T> internalDictionary, K key, T ifNotPresent)
    {
        this.internalDictionary = internalDictionary;
        this.key = key;
        this.ifNotPresent = ifNotPresent;

        // Same fallback as the read-only form in one condition; short-circuiting keeps TryGetValue
        // from running on a null dictionary.
        if (internalDictionary == null || !internalDictionary.TryGetValue(key, out cachedValue))
        {
            cachedValue = ifNotPresent;
        }
    }
    
    private event SettingChangeEvent<T> internalChangedEvent;
    public event SettingChangeEvent<T> ChangedEvent
    {
        add
        {
            internalChangedEvent += value;
            if (internalHooked.Set())
            {
                // If our src dictionary changed, update accordingly
                if(internalDictionary != null)
                {
                    internalDictionary.ItemChangedEvent += InternalDictionaryOnItemChangedEvent;
                    internalDictionary.ItemAddedEvent += InternalDictionaryOnItemAddedEvent;
                    internalDictionary.ItemRemovedEvent += InternalDictionaryOnItemRemovedEvent;
                }
                HandleChanged();
            }
        }
        remove
        {
            internalChangedEvent -= value;
            // Detaching needs both the Unset result and a dictionary, which matches the add side,
            // where handlers were only attached when a dictionary existed.
            if (internalHooked.Unset() && internalDictionary != null)
            {
                internalDictionary.ItemChangedEvent -= InternalDictionaryOnItemChangedEvent;
                internalDictionary.ItemAddedEvent -= InternalDictionaryOnItemAddedEvent;
                internalDictionary.ItemRemovedEvent -= InternalDictionaryOnItemRemovedEvent;
            }
        }
    }

    private void InternalDictionaryOnItemAddedEvent(K k, T v)
    {
        if (Equals(k, key))
        {
            HandleChanged();
        }
    }
    private void InternalDictionaryOnItemRemovedEvent(K k, T v)
    {
        if (Equals(k, key))
        {
            HandleChanged();
        }
    }
    private void InternalDictionaryOnItemChangedEvent(K k, T v, T o)
    {
        if (Equals(k, key))
        {
            HandleChanged();
        }
    }

    private void HandleChanged()
    {
        var prev = cachedValue;
        if (internalDictionary == null || !internalDictionary.TryGetValue(key, out cachedValue))
        {
            cachedValue = ifNotPresent;
        }

        if (!Equals(prev, cachedValue))
        {
            internalChangedEvent?.Invoke(cachedValue, prev);
        }
    }

    /// <summary>
    /// Raises ChangedEvent with the cached value as both new and previous, so callers can force
    /// listeners to refresh without a value change; no equality check gates it.
    /// </summary>
    public void NotifyChanged() 
    { 
        internalChangedEvent?.Invoke(cachedValue, cachedValue);
    }

    public T Value
    {
        // While hooked, or without a dictionary, the cache holds the value; otherwise the
        // dictionary is read directly, as the read-only view does.
        get => internalHooked.IsSet || internalDictionary == null ? cachedValue
            : internalDictionary.TryGetValue(key, out var v) ? v : ifNotPresent;
        // With a dictionary, the cache is not written here; it follows through HandleChanged when
        // the dictionary raises its item events while hooked.
        set
        {
            if (internalDictionary == null)
            {
                // Without a dictionary the cache is the only storage, and the getter reads it in
                // that case; no ChangedEvent is raised from here.
                cachedValue = value;
            }
            else
            {
                // ContainsKey decides between replacing an existing entry through the indexer and
                // adding a new one.
                if (internalDictionary.ContainsKey(key))
                {
                    internalDictionary[key] = value;
                }
                else
                {
                    internalDictionary.Add(key, value);
                }
            }
        }
    }
    public string Identifier { get; set; }
}

/// <summary>
/// Read-only setting for the entry whose key is the current value of another setting; a change of
/// key is handled like a change of the entry.
/// </summary>
public class NotifyDictionaryValueSettingDynamic<K, T> : IReadonlySetting<T>
{
    private NotifyDictionary<K, T> internalDictionary;
    /// <summary>
    /// Read each time a key is needed, so lookups and event filtering use the key's current value
    /// rather than one captured earlier.
    /// </summary>
    private IReadonlySetting<K> key;
    private T ifNotPresent;
    private T cachedValue;
    
    
    private readonly CountedBool internalHooked = new CountedBool();
    public NotifyDictionaryValueSettingDynamic(NotifyDictionary<K, T> internalDictionary, IReadonlySetting<K> key, T ifNotPresent)
    {
        this.internalDictionary = internalDictionary;
        this.key = key;
        this.ifNotPresent = ifNotPresent;

        if (!internalDictionary.TryGetValue(key.Value, out cachedValue))
        {
            cachedValue = ifNotPresent;
        }
    }
    
    private event SettingChangeEvent<T> internalChangedEvent;
    public event SettingChangeEvent<T> ChangedEvent
    {
        add
        {
            internalChangedEvent += value;
            if (internalHooked.Set())
            {
                // If our src dictionary changed, update accordingly
                internalDictionary.ItemChangedEvent += InternalDictionaryOnItemChangedEvent;
                internalDictionary.ItemAddedEvent += InternalDictionaryOnItemAddedEvent;
                internalDictionary.ItemRemovedEvent += InternalDictionaryOnItemRemovedEvent;
                // Subscribing to the key setting makes the entry follow key changes while hooked.
                key.ChangedEvent += InternalKeyChangedEvent;
                // The cache is refreshed here without comparing values or raising ChangedEvent,
                // whereas the fixed-key forms call HandleChanged at this point.
                if (!internalDictionary.TryGetValue(key.Value, out cachedValue))
                {
                    cachedValue = ifNotPresent;
                }
            }
        }
        remove
        {
            internalChangedEvent -= value;
            if (internalHooked.Unset())
            {
                internalDictionary.ItemChangedEvent -= InternalDictionaryOnItemChangedEvent;
                internalDictionary.ItemAddedEvent -= InternalDictionaryOnItemAddedEvent;
                internalDictionary.ItemRemovedEvent -= InternalDictionaryOnItemRemovedEvent;
                key.ChangedEvent -= InternalKeyChangedEvent;
            }
        }
    }

    /// <summary>
    /// The entry is reread at key.Value whatever values arrive. For example, switching from a key
    /// holding 1 to one holding 2 raises (2, 1), and switching to an absent key yields
    /// ifNotPresent.
    /// </summary>
    private void InternalKeyChangedEvent(K newvalue, K oldvalue)
    {
        HandleChanged();
    }

    /// <summary>
    /// Compared against the key's current value, so only events for the entry presently selected
    /// cause a reread.
    /// </summary>
    private void InternalDictionaryOnItemAddedEvent(K k, T v)
    {
        if (Equals(k, key.Value))
        {
            HandleChanged();
        }
    }
    private void InternalDictionaryOnItemRemovedEvent(K k, T v)
    {
        if (Equals(k, key.Value))
        {
            HandleChanged();
        }
    }
    private void InternalDictionaryOnItemChangedEvent(K k, T v, T o)
    {
        if (Equals(k, key.Value))
        {
            HandleChanged();
        }
    }
    
    private void HandleChanged()
    {
        var prev = cachedValue;
        if (!internalDictionary.TryGetValue(key.Value, out cachedValue))
        {
            cachedValue = ifNotPresent;
        }
        
        if(!Equals(prev, cachedValue))
        {
            internalChangedEvent?.Invoke(cachedValue, prev);
        }
    }

    public T Value
    {
        get
        {
            if (internalHooked.IsSet) { return cachedValue; }

            if (internalDictionary.TryGetValue(key.Value, out var val))
            {
                return val;
            }

            return ifNotPresent;
        }
    }
    public string Identifier { get; set; }
}
