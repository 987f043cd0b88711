using Velletra.Base.Math;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Velletra.Base.Settings
{
    /// <summary>
    /// Eagerly starts an async translation of the wrapped setting. Value is default(To) until the
    /// first translation completes. Only the latest started translation may set the value.
    /// </summary>
    public class AsyncTranslatingSetting<Ti, To> : IReadonlySetting<To>
    {
        private To internalValue;
        private Ti lastSourceValue;
        private int updateCount;
        private readonly CountedBool internalHooked = new CountedBool();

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

                    // Source changes made while nobody listened were not seen.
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
            // Each source change starts its own translation; a slower older one is dropped.
            UpdateMe(newValue);
        }

        public To Value { 
            get
            {
                // While unhooked, a read starts a translation for a changed source and still
                // returns the last completed result.
                if (!internalHooked.IsSet) MaybeUpdateMe();
                return internalValue;
            }
        }

        public string Identifier { get; set; }

        private IReadonlySetting<Ti> wrappedSetting;
        private Func<Ti, Task<To>> asyncTranslate;

        public AsyncTranslatingSetting(IReadonlySetting<Ti> setting, Func<Ti, Task<To>> asyncTranslate)
        {
            if (asyncTranslate == null)
            {
                throw new ArgumentNullException();
            }

            this.wrappedSetting = setting;
            this.asyncTranslate = asyncTranslate;

            // The returned task is not awaited. Errors are caught and logged inside UpdateMe.
            UpdateMe(setting.Value);
        }

        private void MaybeUpdateMe()
        {
            var curVal = wrappedSetting.Value;
            if (!Equals(curVal, lastSourceValue)) UpdateMe(curVal);
        }

        private async Task UpdateMe(Ti val)
        {
            lastSourceValue = val;
            var mine = Interlocked.Increment(ref updateCount);
            try
            {
                var theVal = await asyncTranslate(val);

                // A translation started later has replaced this one.
                if (mine != updateCount) return;

                var old = internalValue;

                // Equal results raise no event.
                if (!Equals(theVal, old))
                {
                    internalValue = theVal;

                    internalChangedEvent?.Invoke(internalValue, old);
                }
            }
            catch (Exception ex)
            {
                Core.DebugOutput.Error($"Async setting threw an error:\n{ex}");
            }
        }
    }
}
