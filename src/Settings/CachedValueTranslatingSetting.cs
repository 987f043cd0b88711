/*
 * Holds a translated copy of another setting's value, computed once in Initialize and refreshed
 * from each change event until Shutdown unhooks it. Value returns only this cache, so it is
 * default(To) before Initialize and stays frozen after Shutdown. Shutdown needs a prior
 * Initialize, since it uses wrappedSetting.
 */
using System;

namespace Velletra.Base.Settings
{
    public class CachedValueTranslatingSetting<Ti, To> : IReadonlySetting<To>
    {
        private To internalValue;
        private IReadonlySetting<Ti> wrappedSetting;
        private Func<Ti, To> translateOut;

        public void NotifyChanged()
        {
            internalChangedEvent?.Invoke(Value, Value);
        }

        private event SettingChangeEvent<To> internalChangedEvent;

        /// <summary>
        /// Adding listeners does not hook the source; that subscription belongs to Initialize and
        /// Shutdown.
        /// </summary>
        public event SettingChangeEvent<To> ChangedEvent { 
            add 
            {
                internalChangedEvent += value;
            }
            remove
            {
                internalChangedEvent -= value;
            }
        }

        private void WrappedSettingOnChangedEvent(Ti newValue, Ti oldValue)
        {
            var old = internalValue;

            var val = translateOut(newValue);

            // Listeners are told only when the translated value differs, even if the source itself
            // changed.
            if (!Equals(val, old))
            {
                internalValue = val;

                internalChangedEvent?.Invoke(internalValue, old);
            }
        }

        public To Value { 
            get
            {
                return internalValue;
            }
        }

        public string Identifier { get; set; }

        public void Initialize(IReadonlySetting<Ti> setting, Func<Ti, To> translateOut)
        {
            wrappedSetting = setting;
            this.translateOut = translateOut;
            internalValue = this.translateOut(wrappedSetting.Value);

            wrappedSetting.ChangedEvent += WrappedSettingOnChangedEvent;
        }

        public void Shutdown()
        {
            wrappedSetting.ChangedEvent -= WrappedSettingOnChangedEvent;
        }
    }
}
