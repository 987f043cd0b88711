/*
 * Wraps a List and raises events around each mutation while mirroring its length into
 * CountSetting. Add and Insert raise ItemAddingEvent before the change and ItemAddedEvent with the
 * index after it. RemoveAt raises ItemRemovingEvent with the item and index before, and
 * ItemRemovedEvent after. Indexer writes raise changing and changed events. AddRange, Clear,
 * Remove and RemoveAll are built on the single-item calls, so listeners see one event pair per
 * item.
 */
using System.Collections;
using System.Collections.Generic;

namespace Velletra.Base.Settings;

public class NotifyList<T> :  IReadonlyNotifyList<T>, IReadOnlyList<T>, IList<T>
{
    public event ListItemAddedDelegate<T> ItemAddedEvent;
    public event ListItemAddingDelegate<T> ItemAddingEvent;
    public event ListItemRemovingDelegate<T> ItemRemovingEvent;
    public event ListItemRemovedDelegate<T> ItemRemovedEvent;
    public event ListItemChangedDelegate<T> ItemChangedEvent;
    public event ListItemChangingDelegate<T> ItemChangingEvent; 
    public event ListItemIndexChangedDelegate<T> ItemIndexChangedEvent;
    
    private List<T> internalList = new List<T>();
    
    /// <summary>
    /// Exposed read-only; each method that writes it casts back to Setting&lt;int&gt; after the
    /// list has changed, so listeners on it see the new length.
    /// </summary>
    public IReadonlySetting<int> CountSetting { get; } = new Setting<int>(0);

    public NotifyList(){}
    /// <summary>
    /// Seed values are copied in without raising any events; CountSetting starts at their count.
    /// </summary>
    public NotifyList(IEnumerable<T> values)
    {
        if (values != null)
        {
            internalList.AddRange(values);
            ((Setting<int>)CountSetting).Value = internalList.Count;
        }
    }
    
    public IEnumerator<T> GetEnumerator()
    {
        return internalList.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public void Add(T item)
    {
        OnItemAddingEvent(this, item);
        // The new item's index is the count before the add, for example 3 for a list of three
        // items.
        var index = internalList.Count;
        internalList.Add(item);
        ((Setting<int>)CountSetting).Value = internalList.Count;
        OnItemAddedEvent(this, item, index);
    }
    
    public void AddRange(IEnumerable<T> items)
    {
        if (items == null)
        {
            return;
        }
        
        foreach (var value in items)
        {
            Add(value);
        }
    }

    public void Clear()
    {
        // Removing from the end one at a time gives each item its own removing and removed events,
        // last item first.
        while (internalList.Count > 0)
        {
            RemoveAt(internalList.Count - 1);
        }
    }

    public bool Contains(T item)
    {
        return internalList.Contains(item);
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        internalList.CopyTo(array, arrayIndex);
    }

    public bool Remove(T item)
    {
        // Only the first equal item is removed; the result is false when there is none.
        var idx = IndexOf(item);
        if(idx >= 0 && idx < internalList.Count)
        {
            RemoveAt(idx);
            return true;
        }
        return false;
    }
    
    public void RemoveAll(System.Func<T, bool> shouldRemove)
    {
        // Matches are gathered first so the list is not modified while it is being enumerated.
        // Each Remove then deletes the first equal element, so duplicate matches are removed once
        // per occurrence.
        var toRemove = new List<T>();

        foreach (var l in internalList)
        {
            if (shouldRemove(l))
            {
                toRemove.Add(l);
            }
        }
        
        foreach (var r in toRemove)
        {
            Remove(r);
        }
    }

    public int Count => internalList.Count;
    
    /// <summary>
    /// Has no setter or initializer, so it reads false.
    /// </summary>
    public bool IsReadOnly { get; }

    public int IndexOf(T item)
    {
        return internalList.IndexOf(item);
    }

    public void Insert(int index, T item)
    {
        OnItemAddingEvent(this, item);
        internalList.Insert(index, item);
        ((Setting<int>)CountSetting).Value = internalList.Count;
        OnItemAddedEvent(this, item, index);
    }

    public void RemoveAt(int index)
    {
        // Out-of-range indexes are logged and ignored instead of thrown, and they raise no events.
        if (index < 0 || index >= internalList.Count)
        {
            Velletra.Base.Core.DebugOutput.Info($"Index out of bounds.  Attempting remove an item at index {index} when collection length is {internalList.Count}.");
            return;
        }
        OnItemRemovingEvent(this, internalList[index], index);
        var val = internalList[index];
        internalList.RemoveAt(index);
        ((Setting<int>)CountSetting).Value = internalList.Count;
        OnItemRemovedEvent(this, val);
    }

    public T this[int index]
    {
        get => internalList[index];
        set
        {
            // Listeners see the new item, the item being replaced and its index before the write;
            // the changed event afterwards carries only the index.
            OnItemChangingEvent(this, value, internalList[index], index); 
            internalList[index] = value;
            ((Setting<int>)CountSetting).Value = internalList.Count;
            OnItemChangedEvent(this, index);
        }
    }

    /// <summary>
    /// Moves item to index, counted after the item is taken out. An index outside 0..Count appends
    /// instead, but the event reports the requested index: [a, b, c] with SetIndex(a, 5) gives [b,
    /// c, a] and the event (a, 0, 5). prevIndex is -1 when the item was absent.
    /// </summary>
    public void SetIndex(T item, int index)
    {
        var prevIndex = internalList.IndexOf(item);
        
        internalList.Remove(item);
        if (index >= 0 && index <= internalList.Count)
        {
            internalList.Insert(index, item);
        }
        else
        {
            internalList.Add(item);
        }
        ((Setting<int>)CountSetting).Value = internalList.Count;
        
        OnItemIndexChangedEvent(this, item, prevIndex, index);
    }

    protected virtual void OnItemAddedEvent(IReadonlyNotifyList<T> list, T item, int index)
    {
        this.ItemAddedEvent?.Invoke(list, item, index);
    }
    
    protected virtual void OnItemAddingEvent(IReadonlyNotifyList<T> list, T item)
    {
        this.ItemAddingEvent?.Invoke(list, item);
    }

    protected virtual void OnItemRemovingEvent(IReadonlyNotifyList<T> list, T item, int index)
    {
        this.ItemRemovingEvent?.Invoke(list, item, index);
    }
    
    protected virtual void OnItemRemovedEvent(IReadonlyNotifyList<T> list, T item)
    {
        this.ItemRemovedEvent?.Invoke(list, item);
    }

    protected virtual void OnItemChangedEvent(NotifyList<T> list, int index)
    {
        this.ItemChangedEvent?.Invoke(list, index);
    }
    
    protected virtual void OnItemChangingEvent(NotifyList<T> list, T newItem, T oldItem, int index)
    {
        this.ItemChangingEvent?.Invoke(list, newItem, oldItem, index);
    }
    protected virtual void OnItemIndexChangedEvent(IReadonlyNotifyList<T> list, T item, int prevIndex, int index)
    {
        this.ItemIndexChangedEvent?.Invoke(list, item, prevIndex, index);
    }
    
}
