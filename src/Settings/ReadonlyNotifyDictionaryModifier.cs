/*
 * Builds Result from two parts combined by a combiner: a filtered view of the source that hides
 * keys listed in removedElements, and a local addedElements dictionary. AddElement and
 * RemoveElement edit those two collections and replace the filter whenever the removed set
 * changes. Dispose disposes the filterer and the combiner. The source itself is never written.
 */
using System;
using System.Collections.Generic;

namespace Velletra.Base.Settings
{
	/// <summary>
	/// This is an easy way to get a custom view of a NotifyDictionary (that will automatically update when the source does)
	/// It does not modify the underlying source
	/// </summary>
	/// <typeparam name="TK"></typeparam>
	/// <typeparam name="TV"></typeparam>
	public class ReadonlyNotifyDictionaryModifier<TK, TV> : IDisposable
	{
		public readonly IReadonlyNotifyDictionary<TK, TV> Result;

		private readonly IReadonlyNotifyDictionary<TK, TV> source;
		
		private readonly NotifyDictionaryFiltererDynamic<TK, TV> filterOutRemovals;
		private readonly NotifyDictionaryCombiner<TK, TV> combineWithAdds;

		private NotifyDictionary<TK, TV> result = new NotifyDictionary<TK, TV>();
		private NotifyDictionary<TK, TV> addedElements = new NotifyDictionary<TK, TV>();
		private List<TK> removedElements = new List<TK>();

		public ReadonlyNotifyDictionaryModifier(IReadonlyNotifyDictionary<TK, TV> source)
		{
			this.source = source;

			// The third argument returns an empty array for every entry.
			filterOutRemovals = new NotifyDictionaryFiltererDynamic<TK, TV>(source, (key, val) => !removedElements.Contains(key)
				, (tk, tv, hook) => new IDisposable[] {});

			combineWithAdds = new NotifyDictionaryCombiner<TK, TV>(addedElements, filterOutRemovals.Result);

			Result = combineWithAdds.Result;
        }

		public void AddElement(TK key, TV val)
		{
			if (removedElements.Contains(key))
			{
				removedElements.Remove(key);
				
				// The filter is replaced only when removedElements actually changed, with a lambda
				// over that same list.
				filterOutRemovals.ReplaceFilter((k, v) => !removedElements.Contains(k));
			}

			// The indexer overwrites any earlier added value for the same key.
			addedElements[key] = val;
        }
		
		/// <summary>
		/// A removal drops any local addition for the key and hides the source key. A later
		/// AddElement for the same key un-hides it again and stores the new value.
		/// </summary>
		public void RemoveElement(TK key)
		{
			if (addedElements.ContainsKey(key))
			{
				addedElements.Remove(key);
            }
			
			if (!removedElements.Contains(key))
			{
				removedElements.Add(key);
				
				filterOutRemovals.ReplaceFilter((k, v) => !removedElements.Contains(k));
            }
        }
		
		#region IDisposable Members

		public void Dispose()
		{
			filterOutRemovals.Dispose();
			combineWithAdds.Dispose();
		}

		#endregion
	}
}
