/*
 * Extension methods that link settings to one another, wrap them in translating or nested
 * adapters, and turn setting changes into tasks or nested subscriptions. Most methods only
 * construct an adapter class. BindTo, BindToInitOverride, AwaitPredicate and SubBind contain their
 * own logic.
 */
using Velletra.Base.Core;
using System;
using System.Threading.Tasks;

namespace Velletra.Base.Settings
{
	public static class SettingExtensions
	{
		/// <summary>
		/// Each value that `to` reports through Bind is written into bound. Disposing the returned
		/// handle stops the copying.
		/// </summary>
		public static IDisposable BindTo<T>(this ISetting<T> bound, IReadonlySetting<T> to)
		{
			return to.Bind(v =>
			{
				bound.Value = v;
			});
		}

		/// <summary>
		/// The copy runs opposite to BindTo at first: bound's current value is pushed into `to`.
		/// After that, later changes of `to` flow back into bound through Hook.
		/// </summary>
		public static IDisposable BindToInitOverride<T>(this ISetting<T> bound, ISetting<T> to)
		{
			to.Value = bound.Value;
			return to.Hook(v =>
			{
				bound.Value = v;
			});
		}

		public static void Toggle(this ISetting<bool> s)
		{
			s.Value = !s.Value;
		}

		public static IReadonlySetting<To> Translating<Ti, To>(this IReadonlySetting<Ti> rs, Func<Ti, To> translator)
		{
			return new TranslatingSetting<Ti, To>(rs, translator);
		}

		public static ISetting<To> Translating<Ti, To>(this ISetting<Ti> rs, Func<Ti, To> translator, Func<To, Ti> backwards)
		{
			return new TranslatingBidirSetting<Ti, To>(rs, translator, backwards);
		}


		public static ISetting<To> SubSetting<Ti, To>(this IReadonlySetting<Ti> rs, Func<Ti, ISetting<To>> fetch, To defaultIfNull = default(To)) where Ti : class
		{
			return new SubSetting<Ti, To>(rs, fetch, defaultIfNull);
		}

		public static IReadonlySetting<To> AndTranslating<Ti0, Ti1, To>(this IReadonlySetting<Ti0> rs0, IReadonlySetting<Ti1> rs1, Func<Ti0, Ti1, To> translator)
		{
			return new MultiTranslatingSetting<Ti0, Ti1, To>(rs0, rs1, translator);
		}

		public static IReadonlySetting<To> SubSettingReadonly<Ti, To>(this IReadonlySetting<Ti> rs, Func<Ti, IReadonlySetting<To>> fetch, To defaultIfNull = default(To)) where Ti : class
		{
			return new SubSettingReadonly<Ti, To>(rs, fetch, defaultIfNull);
		}


		public static IReadonlySetting<T> WithDependencyOn<T, TD>(this IReadonlySetting<T> actual, IReadonlySetting<TD> dep)
		{
			return new SettingAdditionalDependency<T, TD>(actual, dep);
		}


		/// <summary>
		/// Completes at once if the current value already satisfies pred. Otherwise the task
		/// completes with the first reported value that does. An exception from pred, at either
		/// point, faults the task.
		/// </summary>
		public static Task<T> AwaitPredicate<T>(this IReadonlySetting<T> val, Predicate<T> pred)
		{
			TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();

			try
			{
				if (pred(val.Value))
				{
					tcs.SetResult(val.Value);

					return tcs.Task;
				}
			}
			catch(Exception e) 
			{
				tcs.SetException(e);
				return tcs.Task;
			}

			SettingChangeEvent<T> del = null;
			del = (n, u) =>
			{
				try
				{
					if(pred(n))
					{
						val.ChangedEvent -= del;

						// tcs is swapped to null before it is completed, so the source is
						// completed at most once. The handler can run more than once, through the
						// direct call below as well as through events, and later runs find null
						// and do nothing.
						var innerTcs = tcs;
						tcs = null;
						innerTcs?.SetResult(n);
					}
				}
				catch(Exception e)
				{
					var innerTcs = tcs;
					tcs = null;
					innerTcs?.SetException(e);
				}
			};
			// The task is taken before subscribing because the handler may already set tcs to null
			// during the check below.
			var task = tcs.Task;
			val.ChangedEvent += del;
			// Checks again once subscribed, so a change made just before the subscription is not missed.
			del(val.Value, default);

			return task;
		}


		/// <summary>
		/// Each new value first disposes the previous inner subscription and then lets func create
		/// the next one, so at most one inner subscription is live. The returned handle disposes
		/// the inner subscription before the outer one.
		/// </summary>
		public static IDisposable SubBind<T>(this IReadonlySetting<T> src, Func<T, IDisposable> func)
		{
			IDisposable internalhook = null;

			IDisposable srchook = src.Bind((v) =>
			{
				internalhook?.Dispose();
				internalhook = func(v);
			});

			return new DelegatedDisposalHelper(() =>
				{
					internalhook?.Dispose();
					internalhook = null;

					srchook?.Dispose();
					srchook = null;
				});
		}
	}
}
