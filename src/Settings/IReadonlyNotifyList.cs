/*
 * Defines the read-only list view and the delegate shapes for its events. Each delegate receives
 * the list first, so one handler can serve several lists.
 */
using System.Collections.Generic;

namespace Velletra.Base.Settings
{
    /// <summary>
    /// Read-only view of a NotifyList: the items, and the events raised around each mutation.
    /// </summary>
    public interface IReadonlyNotifyList<out T> : IReadOnlyList<T>
    {
        event ListItemAddedDelegate<T> ItemAddedEvent;
        event ListItemAddingDelegate<T> ItemAddingEvent;
        event ListItemRemovingDelegate<T> ItemRemovingEvent;
        event ListItemRemovedDelegate<T> ItemRemovedEvent;
        event ListItemChangedDelegate<T> ItemChangedEvent;
        event ListItemChangingDelegate<T> ItemChangingEvent;
        event ListItemIndexChangedDelegate<T> ItemIndexChangedEvent;
    }

    /// <summary>
    /// Added carries the index the item took, while Adding has no index.
    /// </summary>
    public delegate void ListItemAddedDelegate<in T>(IReadonlyNotifyList<T> list, T item, int index);
    public delegate void ListItemAddingDelegate<in T>(IReadonlyNotifyList<T> list, T item);
    public delegate void ListItemRemovingDelegate<in T>(IReadonlyNotifyList<T> list, T item, int index);
    public delegate void ListItemRemovedDelegate<in T>(IReadonlyNotifyList<T> list, T item);
    /// <summary>
    /// Changed gives only the index, so a handler reads the list to get the new item.
    /// </summary>
    public delegate void ListItemChangedDelegate<in T>(IReadonlyNotifyList<T> list, int index);
    /// <summary>
    /// Changing gives both new and old items along with their index.
    /// </summary>
    public delegate void ListItemChangingDelegate<in T>(IReadonlyNotifyList<T> list, T newItem, T oldItem, int index);
    /// <summary>
    /// Reports a move as the index before and the index after.
    /// </summary>
    public delegate void ListItemIndexChangedDelegate<in T>(IReadonlyNotifyList<T> list, T item, int prevIndex, int index);
}
