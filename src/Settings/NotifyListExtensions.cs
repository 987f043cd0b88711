using System;
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Core;

namespace Velletra.Base.Settings;

public static class NotifyListExtensions
{
    // This assumes that the data is a hierarchy where items can be removed at any hierarchical level in the user interface preceeding their parent, etc.
    // In this case using the native notifylist events to clear and rebuild the list will be hard to track, best to just resync the full value each time.
    public static void UpdateToMatch<T>(this NotifyList<T> nl, IList<T> data)
    {
        if (data == null)
        {
            nl.Clear();
            return;
        }
        
        // Membership uses data.Contains, which relies on Equals.
        nl.RemoveAll(t => !data.Contains(t));
        
        // By this point when we had a hierarchical user interface pieces will have broke off forming new parents
        // E.G. nl could be [0,1,2,3,4,5,6,7,8], and data could be [0,1,6,3,4,2,6,7,8]
        
        for (var idx = 0; idx < data.Count; idx++)
        {
            if (idx >= nl.Count)
            {
                nl.Add(data[idx]);
            }
            else
            {
                // On a mismatch the expected item is inserted rather than moved, so a displaced
                // copy stays later and is removed by the trailing trim. For example, nl [0,1,2]
                // with data [0,2] becomes [0,1] after RemoveAll and then [0,2,1] after the insert,
                // and the trim leaves [0,2].
                if (!Equals(nl[idx], data[idx]))
                {
                    nl.Insert(idx, data[idx]);
                }
            }
        }

        while (nl.Count > data.Count)
        {
            nl.RemoveAt(nl.Count - 1);
        }
    }

    public static IReadonlySetting<V> Reductor<T, V>(this IReadonlyNotifyList<T> list, Func<IReadonlyNotifyList<T>, V> reductor) where T : class
    {
        return new NotifyListReductor<T, V>(list, reductor);
    }
    
    public static IReadonlySetting<V> Reductor<T, V>(this IReadonlySetting<IReadonlyNotifyList<T>> listSrc, Func<IReadonlyNotifyList<T>, V> reductor) where T : class
    {
        return new NotifyListDynamicReductor<T, V>(listSrc, reductor);
    }
    
    /// <summary>
    /// Runs present for every current item as well as future adds. Dispose unhooks both handlers.
    /// Hooks are attached before the replay, so an add during the replay is not lost.
    /// </summary>
    public static IDisposable BindAll<T>(this IReadonlyNotifyList<T> list, Action<T> present, Action<T> removed)
    {
        ListItemAddedDelegate<T> deleg = (notifyList, item, index) =>
        {
            present(item);
        };
        list.ItemAddedEvent += deleg;

        ListItemRemovedDelegate<T> remdel = (notifyList, item) =>
        {
            removed(item);
        };
        list.ItemRemovedEvent += remdel;

        foreach (var item in list)
        {
            present(item);
        }
        
        return new DelegatedDisposalHelper(() =>
        {
            list.ItemAddedEvent -= deleg;
            list.ItemRemovedEvent -= remdel;
        });
    }
    // Similar to above, but does not iterate existing items in the list first
    public static IDisposable HookAll<T>(this IReadonlyNotifyList<T> list, Action<T> present, Action<T> removed)
    {
        ListItemAddedDelegate<T> deleg = (notifyList, item, index) =>
        {
            present(item);
        };
        list.ItemAddedEvent += deleg;

        ListItemRemovedDelegate<T> remdel = (notifyList, item) =>
        {
            removed(item);
        };
        list.ItemRemovedEvent += remdel;
        
        return new DelegatedDisposalHelper(() =>
        {
            list.ItemAddedEvent -= deleg;
            list.ItemRemovedEvent -= remdel;
        });
    }

    /// <summary>
    /// Null is rejected, because containment of null cannot be tracked here.
    /// </summary>
    public static IReadonlySetting<bool> HasValueSetting<T>(this IReadonlyNotifyList<T> list, T val)
    {
        if (val == null)
        {
            throw new Exception("Cannot track a null value in a list.");
        }
        
        return new NotifyListContainsSetting<T>(list, val);
    }
    
    public static IReadonlySetting<bool> HasAnySetting<T>(this IReadonlyNotifyList<T> list, Func<T, bool> fnc) where T : class
    {
        return new NotifyListReductor<T, bool>(list, l => l.Any(li => fnc(li)));
    }
    public static IReadonlySetting<T> GetFirstSetting<T>(this IReadonlyNotifyList<T> list, Func<T, bool> fnc) where T : class
    {
        return new NotifyListReductor<T, T>(list, l => l.FirstOrDefault(fnc));
    }
}
