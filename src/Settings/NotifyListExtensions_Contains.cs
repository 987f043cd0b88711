/*
 * Boolean setting that reports whether a notify list contains a given value, using the list's own
 * Contains. While subscribed, it watches added, removed and changed events, recomputes containment
 * on each one and raises ChangedEvent only when the answer changes. Without subscribers it keeps
 * no cache, and Value checks the list on every read.
 */
using System;
using System.Linq;
using Velletra.Base.Math;

namespace Velletra.Base.Settings;

public class NotifyListContainsSetting<T> : IReadonlySetting<bool>
{
    private IReadonlyNotifyList<T> srcList;
    /// <summary>
    /// Matched through the list's Contains, so that method's equality rules decide membership.
    /// </summary>
    private T valueToTest;
    
    /// <summary>
    /// Null means unhooked; it holds the last answer only while the list handlers are attached.
    /// </summary>
    private bool? cachedValue;

    public string Identifier { get; set; }

    private readonly CountedBool internalHooked = new CountedBool();
    
    public NotifyListContainsSetting(IReadonlyNotifyList<T> src, T valueToTestContainment)
    {
        this.valueToTest = valueToTestContainment;
        this.srcList = src;
    }

    private bool Compute()
    {
        return srcList.Contains(valueToTest);
    }

    private event SettingChangeEvent<bool> internalChangedEvent;
    public event SettingChangeEvent<bool> ChangedEvent
    {
        add
        {
            internalChangedEvent += value;
            if (internalHooked.Set())
            {
                srcList.ItemAddedEvent += SrcListOnItemAddedEvent;
                srcList.ItemRemovedEvent += SrcListOnItemRemovedEvent;
                srcList.ItemChangedEvent += SrcListOnItemChangedEvent;
                
                // Computed when hooking so the first Update has an answer to compare against.
                cachedValue = Compute();
            }
        }
        remove
        {
            internalChangedEvent -= value;
            if (internalHooked.Unset())
            {
                srcList.ItemAddedEvent -= SrcListOnItemAddedEvent;
                srcList.ItemRemovedEvent -= SrcListOnItemRemovedEvent;
                srcList.ItemChangedEvent -= SrcListOnItemChangedEvent;
                cachedValue = null;
            }
        }
    }

    private void SrcListOnItemChangedEvent(IReadonlyNotifyList<T> list, int index)
    {
        Update();
    }

    private void SrcListOnItemRemovedEvent(IReadonlyNotifyList<T> list, T item)
    {
        Update();
    }

    private void SrcListOnItemAddedEvent(IReadonlyNotifyList<T> list, T item, int index)
    {
        Update();
    }

    private void Update()
    {
        var val = Compute();
        
        // For example, removing the only copy of the value turns true into false and raises
        // (false, true), while removing one of two copies leaves the answer at true and stays
        // silent.
        if (!cachedValue.HasValue || cachedValue.Value != val)
        {
            var prev = cachedValue.GetValueOrDefault();
            cachedValue = val;
            internalChangedEvent?.Invoke(cachedValue.Value, prev);
        }
    }

    /// <summary>
    /// Hooked reads return the cached answer; unhooked reads check the list each time.
    /// </summary>
    public bool Value => cachedValue ?? Compute();
}


public static class NotifyListContainsExtensions
{
    public static IReadonlySetting<bool> ListContains<T>(this IReadonlyNotifyList<T> t, T value)
    {
        return new NotifyListContainsSetting<T>(t, value);
    }

    /// <summary>
    /// Overload that takes a value instead of a predicate and binds the action to a ListContains
    /// setting for it.
    /// </summary>
    public static IDisposable BindListContains<T>(this IReadonlyNotifyList<T> t, T value, Action<bool> action)
    {
        return t.ListContains(value).Bind(action);
    }
}
