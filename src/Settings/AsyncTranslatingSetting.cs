using Velletra.Base.Math;
using System;
using System.Threading.Tasks;

namespace Velletra.Base.Settings
{
    /// <summary>
    /// Eagerly starts an async translation of the wrapped setting. Value is default(To) until the
    /// first translation completes.
    /// </summary>
    public class AsyncTranslatingSetting<Ti, To> : IReadonlySetting<To>
    {
        private To internalValue;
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
            // Each source change starts its own translation with no ordering, so a slow older
            // translation can finish last and win.
            UpdateMe(newValue);
        }

        public To Value { 
            get
            {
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

        private async Task UpdateMe(Ti val)
        {
            try
            {
                var theVal = await asyncTranslate(val);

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
