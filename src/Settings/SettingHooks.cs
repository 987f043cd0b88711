/*
 * Small disposable subscriptions to a setting's ChangedEvent, together with extension methods that
 * build them. Bind attaches a handler and calls it at once. Hook attaches only. BindUntilTrue
 * detaches itself once its predicate returns true. BindSubHook keeps a single disposable built
 * from the current value and replaces it on each change. Every extension method returns null for a
 * null setting.
 */
using System;

namespace Velletra.Base.Settings
{
	#region Bind

	public class SettingBind<T> : IHook
	{
		private readonly IReadonlySetting<T> _set;
		private readonly SettingChangeEvent<T> _onChange;

		public SettingBind(IReadonlySetting<T> set, SettingChangeEvent<T> onChange)
		{
			_set = set;
			_onChange = onChange;

			set.ChangedEvent += onChange;
			// The initial call passes default(T) as the old value, for example 0 for int.
			onChange(set.Value, default);
		}

		public void Dispose()
		{
			_set.ChangedEvent -= _onChange;
		}
	}

	public class SettingMappedDisposable<T> : IHook
	{
		private readonly IReadonlySetting<T> _set;
		private readonly Func<T, IDisposable> _subHook;
		private IDisposable liveHook;
		public SettingMappedDisposable(IReadonlySetting<T> set, Func<T, IDisposable> subHook)
		{
			_set = set;
			_subHook = subHook;

			_set.ChangedEvent += HandleChange;
			HandleChange(set.Value, default);
		}

		private void HandleChange(T newvalue, T oldvalue)
		{
			// The previous sub-hook is disposed before the next one is built, so at most one is
			// live at a time.
			liveHook?.Dispose();
			liveHook = null;

			liveHook = _subHook?.Invoke(newvalue);
		}

		public void Dispose()
		{
			liveHook?.Dispose();
			liveHook = null;
			_set.ChangedEvent -= HandleChange;
		}
	}

	public class SettingBindUntilTrue<T> : IHook
	{
		private readonly IReadonlySetting<T> _set;
		private readonly Func<T, T, bool> _onChange;

		public SettingBindUntilTrue(IReadonlySetting<T> set, Func<T, T, bool> onChange)
		{
			_set = set;
			_onChange = onChange;

			set.ChangedEvent += SetOnChangedEvent;
			// The handler is attached first, so when the predicate is already true on this initial
			// call, Unhook has a subscription to remove and no later change reaches it.
			SetOnChangedEvent(set.Value, default);
		}

		private void SetOnChangedEvent(T newvalue, T oldvalue)
		{
			if (_onChange(newvalue, oldvalue))
			{
				Unhook();
			}
		}

		public void Dispose()
		{
			Unhook();
		}

		private void Unhook()
		{
			_set.ChangedEvent -= SetOnChangedEvent;
		}
	}

	#endregion


	#region Hook

	public class SettingHook<T> : IHook
	{
		private readonly IReadonlySetting<T> _set;
		private readonly SettingChangeEvent<T> _onChange;

		public SettingHook(IReadonlySetting<T> set, SettingChangeEvent<T> onChange)
		{
			_set = set;
			_onChange = onChange;

			set.ChangedEvent += onChange;
		}

		public void Dispose()
		{
			_set.ChangedEvent -= _onChange;
		}
	}

	#endregion


	#region Extensions
	
	public static class SettingBindingExtension
	{
		/// <summary>
		/// Callers must null-check the result before disposing it.
		/// </summary>
		public static IHook Bind<T>(this IReadonlySetting<T> set, SettingChangeEvent<T> onChange)
		{
			if (set == null)
			{
				return null;
			}

			return new SettingBind<T>(set, onChange);
		}
		public static IHook Bind<T>(this IReadonlySetting<T> set, Action onChange)
		{
			if (set == null)
			{
				return null;
			}

			// The wrapping lambda is what gets attached, and Dispose removes that same lambda.
			return new SettingBind<T>(set, (n, o) => { onChange(); });
		}
		public static IHook Bind<T>(this IReadonlySetting<T> set, Action<T> onChange)
		{
			if (set == null)
			{
				return null;
			}

			return new SettingBind<T>(set, (n, o) => { onChange(n); });
		}

		
		public static IHook BindUntilTrue<T>(this IReadonlySetting<T> set, Func<T, T, bool> onChange)
		{
			if (set == null)
			{
				return null;
			}

			return new SettingBindUntilTrue<T>(set, (n, o) => { return onChange(n, o); });
		}

		public static IHook BindUntilTrue<T>(this IReadonlySetting<T> set, Func<bool> onChange)
		{
			if (set == null)
			{
				return null;
			}

			return new SettingBindUntilTrue<T>(set, (n, o) => { return onChange(); });
		}

		public static IHook BindUntilTrue<T>(this IReadonlySetting<T> set, Func<T, bool> onChange)
		{
			if (set == null)
			{
				return null;
			}

			return new SettingBindUntilTrue<T>(set, (n, o) => { return onChange(n); });
		}
		

		public static IHook BindSubHook<T>(this IReadonlySetting<T> set, Func<T, IDisposable> subHook)
		{
			if (set == null)
			{
				return null;
			}

			// The current value is mapped at once, and the result is disposed on the next change
			// or on Dispose.
			return new SettingMappedDisposable<T>(set, subHook);
		}
		
		
		public static IHook Hook<T>(this IReadonlySetting<T> set, SettingChangeEvent<T> onChange)
		{
			if (set == null)
			{
				return null;
			}

			return new SettingHook<T>(set, onChange);
		}
		public static IHook Hook<T>(this IReadonlySetting<T> set, Action onChange)
		{
			if (set == null)
			{
				return null;
			}

			return new SettingHook<T>(set, (n, o) => { onChange(); });
		}
		public static IHook Hook<T>(this IReadonlySetting<T> set, Action<T> onChange)
		{
			if (set == null)
			{
				return null;
			}

			return new SettingHook<T>(set, (n, o) => { onChange(n); });
		}
		
		/// <summary>
		/// true gives Bind's immediate call, false gives Hook's change-only behaviour. A null set
		/// still returns null, because the extension methods check it.
		/// </summary>
		public static IHook HookOrBind<T>(this IReadonlySetting<T> set, bool fireImmed, Action<T> onChange)
		{
			return fireImmed ?
				set.Bind(onChange) :
				set.Hook(onChange);
		}

		public static IHook HookOrBind<T>(this IReadonlySetting<T> set, bool fireImmed, SettingChangeEvent<T> onChange)
		{
			return fireImmed ?
				set.Bind(onChange) :
				set.Hook(onChange);
		}
	}

	#endregion
}
