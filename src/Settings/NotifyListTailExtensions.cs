/*
 * Tracks the last element of a notify list by wrapping the list in a NotifyListTailSetting and
 * attaching a handler to its change event. Each method returns a disposable that detaches that
 * handler. The three methods differ only in what they replay before that: the current tail when
 * the list is non-empty, every existing item in list order, or nothing at all.
 */
using Velletra.Base.Core;

namespace Velletra.Base.Settings
{
	public static class NotifyListTailExtensions 
	{
		public static System.IDisposable BindEndOfList<T>(this IReadonlyNotifyList<T> t, System.Action<T> action) 
		{
			var tail = new NotifyListTailSetting<T>(t);

			// An empty list would report default(T) as its tail, so the first call is skipped
			// instead.
			if(t.Count > 0)
			{
				action?.Invoke(tail.Value);
			}

			var hook = new SettingChangeEvent<T>((n, o) =>
			{
				action?.Invoke(n);
			});

			tail.ChangedEvent += hook;

			return new DelegatedDisposalHelper(() =>
			{
				tail.ChangedEvent -= hook;
			});
		}

		public static System.IDisposable BindListSequence<T>(this IReadonlyNotifyList<T> t, System.Action<T> action) 
		{
			var tail = new NotifyListTailSetting<T>(t);

			foreach(var c in t)
			{
				action?.Invoke(c);
			}


			var hook = new SettingChangeEvent<T>((n, o) =>
			{
				action?.Invoke(n);
			});

			tail.ChangedEvent += hook;


			return new DelegatedDisposalHelper(() =>
			{
				tail.ChangedEvent -= hook;
			});
		}

		public static System.IDisposable HookEndOfList<T>(this IReadonlyNotifyList<T> t, System.Action<T> action) 
		{
			var tail = new NotifyListTailSetting<T>(t);

			var hook = new SettingChangeEvent<T>((n, o) =>
			{
				action?.Invoke(n);
			});

			tail.ChangedEvent += hook;

			return new DelegatedDisposalHelper(() =>
			{
				tail.ChangedEvent -= hook;
            });
		}
    }
}
