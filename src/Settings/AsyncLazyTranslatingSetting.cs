/*
 * Presents the result of an asynchronous translation of another setting, and computes it only when
 * Value is read or a listener is attached. Each read of Value and each change event from the
 * wrapped setting goes through MaybeUpdateMe. MaybeUpdateMe starts UpdateMe for the current source
 * value unless a task already exists for that same value. Value returns the last completed result,
 * which is default(To) until a translation finishes. Starting a newer task cancels the token of an
 * unfinished older one, so after that point only the newest task can store a result and raise
 * ChangedEvent.
 */
using Velletra.Base.Math;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Velletra.Base.Settings
{
    public class AsyncLazyTranslatingSetting<Ti, To> : IReadonlySetting<To>
    {
        /// <summary>
        /// Last completed translation result; it changes only when a new result differs by Equals.
        /// </summary>
        private To internalValue;
        /// <summary>
        /// Token source for the most recently started UpdateMe; it is replaced on every new start.
        /// </summary>
        private CancellationTokenSource cancelTokenSrc;

        /// <summary>
        /// The latest started translation and the source value it was started for. Both are kept
        /// after the task completes, so repeated reads with an unchanged source start no new work.
        /// </summary>
        private Task liveAsyncTask;
        private Ti liveAsyncTaskTriggerValue;

        private readonly CountedBool internalHooked = new CountedBool();

        /// <summary>
        /// Raises the event with the same value as both new and old; reading Value here can itself
        /// start a translation.
        /// </summary>
        public void NotifyChanged()
        {
            internalChangedEvent?.Invoke(Value, Value);
        }

        private event SettingChangeEvent<To> internalChangedEvent;

        public event SettingChangeEvent<To> ChangedEvent { 
            add 
            {
                internalChangedEvent += value;
                if (internalHooked.Set())
                {
                    wrappedSetting.ChangedEvent += WrappedSettingOnChangedEvent;

                    MaybeUpdateMe();
                }
            }
            remove
            {
                internalChangedEvent -= value;
                if (internalHooked.Unset())
                {
                    wrappedSetting.ChangedEvent -= WrappedSettingOnChangedEvent;
                }
            }
        }

        private void WrappedSettingOnChangedEvent(Ti newValue, Ti oldValue)
        {
            MaybeUpdateMe();
        }

        public To Value { 
            get
            {
                MaybeUpdateMe();

                return internalValue;
            }
        }

        public string Identifier { get; set; }

        private IReadonlySetting<Ti> wrappedSetting;
        private Func<Ti, Task<To>> asyncTranslate;

        public AsyncLazyTranslatingSetting(IReadonlySetting<Ti> setting, Func<Ti, Task<To>> asyncTranslate)
        {
            if (asyncTranslate == null)
            {
                throw new ArgumentNullException();
            }

            this.wrappedSetting = setting;
            this.asyncTranslate = asyncTranslate;
        }

        private void MaybeUpdateMe()
        {
            var curVal = wrappedSetting.Value;

            if (liveAsyncTask != null && Equals(liveAsyncTaskTriggerValue, curVal))
            {
                return;
            }

            if (liveAsyncTask != null)
            {
                if (!liveAsyncTask.IsCompleted)
                {
                    // The running translation is not stopped, but its result is dropped.
                    cancelTokenSrc.Cancel();
                }

                liveAsyncTask = null;
            }

            // A fresh source is needed because a cancelled one stays cancelled; UpdateMe reads its
            // token before its first await.
            cancelTokenSrc = new CancellationTokenSource();

            liveAsyncTaskTriggerValue = curVal;
            liveAsyncTask = UpdateMe(liveAsyncTaskTriggerValue);
        }

        private async Task UpdateMe(Ti val)
        {
            // The token is taken before awaiting, so a later MaybeUpdateMe that replaces
            // cancelTokenSrc does not change which token this run checks.
            var token = cancelTokenSrc.Token;
            try
            {
                var theVal = await asyncTranslate(val);
                // Throws if a newer start cancelled this run; the catch below swallows the
                // exception, so a stale result is never stored.
                token.ThrowIfCancellationRequested();

                var old = internalValue;

                if (!Equals(theVal, old))
                {
                    internalValue = theVal;

                    internalChangedEvent?.Invoke(internalValue, old);
                }
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception ex)
            {
                Core.DebugOutput.Error($"Async setting threw an error:\n{ex}");
            }
        }
    }
}
