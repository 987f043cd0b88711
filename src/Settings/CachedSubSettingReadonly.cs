/*
 * Follows a setting chosen by the value of another: fetch maps the wrapped setting's value to a
 * sub-setting, and this class exposes that sub-setting's value, or default(To) when fetch returns
 * null. While hooked, the current sub-setting is kept in subbedSetting and its change events are
 * forwarded. When the wrapped value changes, the subscription moves to the newly fetched
 * sub-setting, and one event is raised if the visible value differs. Value does not use the cached
 * sub-setting; it calls fetch on every read.
 */
using Velletra.Base.Math;
using System;

namespace Velletra.Base.Settings
{
    public class CachedSubSettingReadonly<Ti, To> : IReadonlySetting<To> where Ti : class
    {
        public void NotifyChanged()
        {
            internalChangedEvent?.Invoke(Value, Value);
        }

        private event SettingChangeEvent<To> internalChangedEvent;

        private IReadonlySetting<Ti> wrappedSetting;

        /// <summary>
        /// Sub-setting whose events are forwarded; it is set only while hooked and is cleared on
        /// unhook.
        /// </summary>
        private IReadonlySetting<To> subbedSetting;

        private readonly CountedBool internalHooked = new CountedBool();
        private readonly Func<Ti, IReadonlySetting<To>> fetch;
        private readonly Action<Ti, To> set;

        public event SettingChangeEvent<To> ChangedEvent { add 
            {
                internalChangedEvent += value;
                if (internalHooked.Set())
                {
                    wrappedSetting.ChangedEvent += WrappedSettingOnChangedEvent;
                    
                    // Fetched at hook time so forwarding starts from the sub-setting that matches
                    // the current wrapped value.
                    subbedSetting = fetch(wrappedSetting.Value);
                    if (subbedSetting != null)
                    {
                        subbedSetting.ChangedEvent += SubbedSettingOnChangedEvent;
                    }
                }
            }
            remove 
            {
                internalChangedEvent -= value;
                if (internalHooked.Unset())
                {
                    wrappedSetting.ChangedEvent -= WrappedSettingOnChangedEvent;
                    if (subbedSetting != null)
                    {
                        subbedSetting.ChangedEvent -= SubbedSettingOnChangedEvent;
                    }
                    subbedSetting = null;
                }
            }
        }

        private void SubbedSettingOnChangedEvent(To newvalue, To oldvalue)
        {
            internalChangedEvent?.Invoke(newvalue, oldvalue);
        }

        private void WrappedSettingOnChangedEvent(Ti newValue, Ti oldValue)
        {
            var newSubVal = fetch(newValue);

            // Reference comparison: the same sub-setting object needs no resubscription, and its
            // own events report any change of its value.
            if (newSubVal == subbedSetting)
                return;

            // The old value is read from the outgoing sub-setting before it is unhooked, and a
            // null side counts as default(To). For example, switching from a sub-setting holding 3
            // to null raises (default, 3).
            var oldVal = subbedSetting == null ? default(To) : subbedSetting.Value;
            var newVal = newSubVal == null ? default(To) : newSubVal.Value;

            if (subbedSetting != null) subbedSetting.ChangedEvent -= SubbedSettingOnChangedEvent;

            subbedSetting = newSubVal;

            if (subbedSetting != null) subbedSetting.ChangedEvent += SubbedSettingOnChangedEvent;

            // The subscription is swapped even when both sub-settings hold equal values; only the
            // event is skipped.
            if (Equals(newVal, oldVal)) return;

            internalChangedEvent?.Invoke(newVal, oldVal);
        }

        public To Value
        {
            get
            {
                var sub = fetch(wrappedSetting.Value);

                return sub == null ? default : sub.Value;
            }
        }

        public string Identifier { get; set; }

        public CachedSubSettingReadonly(IReadonlySetting<Ti> setting, Func<Ti, IReadonlySetting<To>> fetch)
        {
            this.wrappedSetting = setting;
            this.fetch = fetch;
        }
    }
}
