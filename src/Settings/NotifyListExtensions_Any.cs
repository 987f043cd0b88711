/*
 * Boolean setting that reports whether any element of a notify list satisfies a predicate. While
 * it has subscribers, it listens to the list's added, removed and changed events, recomputes on
 * each one, and raises ChangedEvent only when the answer flips. Without subscribers it holds no
 * cache, and Value scans the list on every read.
 */
using System;
using System.Linq;
using Velletra.Base.Math;

namespace Velletra.Base.Settings;

internal class NotifyListAnySetting<T> : IReadonlySetting<bool>
{
    private IReadonlyNotifyList<T> srcList;
    private Func<T, bool> predicate;

    /// <summary>
    /// Null means unhooked; a value is held only between attaching and detaching the list handlers.
    /// </summary>
    private bool? cachedValue;

    public string Identifier { get; set; }

    private readonly CountedBool internalHooked = new CountedBool();

    public NotifyListAnySetting(IReadonlyNotifyList<T> src, Func<T, bool> testFunc)
    {
        this.predicate = testFunc;
        this.srcList = src;
    }

    private bool Compute()
    {
        return srcList.Any(predicate);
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
                // Item replacements are watched as well, because a new item can change the
                // predicate's result without any add or remove.
                srcList.ItemChangedEvent += SrcListOnItemChangedEvent;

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
                // Cleared so that Value computes afresh instead of returning an answer that no
                // handler keeps current.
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

        // prev becomes false when nothing was cached; for example, a list going from no matching
        // item to one raises (true, false).
        if (!cachedValue.HasValue || cachedValue.Value != val)
        {
            var prev = cachedValue.GetValueOrDefault();
            cachedValue = val;
            internalChangedEvent?.Invoke(cachedValue.Value, prev);
        }
    }

    public bool Value => cachedValue ?? Compute();
}

public static class NotifyListAnyExtensions
{
    public static IReadonlySetting<bool> ListHasAny<T>(this IReadonlyNotifyList<T> t, Func<T, bool> value)
    {
        return new NotifyListAnySetting<T>(t, value);
    }

    /// <summary>
    /// Builds a ListHasAny setting and hands the action to its Bind; the returned disposable comes
    /// from Bind.
    /// </summary>
    public static IDisposable BindListContains<T>(this IReadonlyNotifyList<T> t, Func<T, bool> value,
        Action<bool> action)
    {
        return t.ListHasAny(value).Bind(action);
    }
}
