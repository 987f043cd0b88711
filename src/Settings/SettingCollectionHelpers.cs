/*
 * Keeps notify dictionaries in step with lists, and runs a callback whenever an observed
 * dictionary changes. BindAllCompletedChanges returns a handle that subscribes to the add, change
 * and remove events and calls the action once straight away. Disposing the handle unsubscribes.
 * Both align methods collect the stale keys first, then write the listed entries, then remove the
 * stale keys.
 */
using Velletra.Base.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velletra.Base.Settings
{
	public static class SettingCollectionHelpers
	{
		public static IDisposable BindAllCompletedChanges<K, V>(IReadonlyNotifyDictionary<K, V> dict, Action action)
		{
			return new BoundChangesHandle<K, V>(dict, action);
		}



		/// <summary>
		/// Each listed item becomes a key mapped to itself. For example, dict {a, b} and list [b,
		/// c] give toRemove [a] and toAdd [c]. Keys are collected into lists first, so the
		/// dictionary is not modified while its Keys are being enumerated.
		/// </summary>
		public static void AlignNotifyDictionaryWithList<T>(NotifyDictionary<T, T> dict, List<T> list)
		{
			List<T> toRemove = new List<T>();
			List<T> toAdd = new List<T>();

			foreach (T key in dict.Keys)
			{
				if (!list.Contains(key))
				{
					toRemove.Add(key);
				}
			}

			foreach (T item in list)
			{
				if (!dict.ContainsKey(item))
				{
					toAdd.Add(item);
				}
			}

			foreach (T item in toAdd)
			{
				dict[item] = item;
			}

			foreach (T item in toRemove)
			{
				dict.Remove(item);
			}
		}


		/// <summary>
		/// Every tuple is written, so existing keys take the listed value. If a key appears twice
		/// in the list, the later tuple wins.
		/// </summary>
		public static void AlignNotifyDictionaryWithList<T,V>(NotifyDictionary<T, V> dict, List<Tuple<T,V>> list)
		{
			List<T> toRemove = new List<T>();

			// The keys go into a set, so the check against each dictionary key is a lookup rather
			// than a list scan.
			Set<T> checkKeys = new Set<T>();
			checkKeys.Insert(list.Select(t => t.Item1));

			foreach (T key in dict.Keys)
			{
				if (!checkKeys.Contains(key))
				{
					toRemove.Add(key);
				}
			}

			foreach (Tuple<T,V> item in list)
			{
				dict[item.Item1] = item.Item2;
			}

			foreach (T item in toRemove)
			{
				dict.Remove(item);
			}
		}




		public class BoundChangesHandle<K, V> : IDisposable
		{
			IReadonlyNotifyDictionary<K, V> dict;
			Action action;
			public BoundChangesHandle(IReadonlyNotifyDictionary<K, V> dict, Action action)
			{
				this.dict = dict;
				this.action = action;

				dict.ItemAddedEvent += Dict_ItemAddedEvent;
				dict.ItemChangedEvent += Dict_ItemChangedEvent;
				dict.ItemRemovedEvent += Dict_ItemRemovedEvent;

				// Called once on construction, so the caller reacts to the current contents
				// without waiting for a first change.
				action.Invoke();
			}

			void Dict_ItemAddedEvent(K key, V val)
			{
				action.Invoke();
			}

			void Dict_ItemChangedEvent(K key, V val, V old)
			{
				action.Invoke();
			}

			void Dict_ItemRemovedEvent(K key, V val)
			{
				action.Invoke();
			}

			public void Dispose()
			{
				dict.ItemAddedEvent -= Dict_ItemAddedEvent;
				dict.ItemChangedEvent -= Dict_ItemChangedEvent;
				dict.ItemRemovedEvent -= Dict_ItemRemovedEvent;
			}
		}
	}
}
