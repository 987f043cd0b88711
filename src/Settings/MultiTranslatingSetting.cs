/*
 * Combines two settings into one value with translateOut and keeps no cache: Value recomputes on
 * every read. The sources are hooked when internalHooked.Set() returns true and unhooked when
 * Unset() does. Each source event becomes an event of this setting by translating that source's
 * old and new values against the other source's current value. No comparison is made, so listeners
 * can get an event whose two values are equal.
 */
using System;
using Velletra.Base.Math;

namespace Velletra.Base.Settings
{
    public class MultiTranslatingSetting<Ti1, Ti2, To> : IReadonlySetting<To>
    {
        public void NotifyChanged()
        {
            internalChangedEvent?.Invoke(Value, Value);
        }

        private event SettingChangeEvent<To> internalChangedEvent;

        public event SettingChangeEvent<To> ChangedEvent { add 
            {
                internalChangedEvent += value;

                if (internalHooked.Set())
                {
                    wrappedSetting1.ChangedEvent += WrappedSetting1OnChangedEvent;
                    wrappedSetting2.ChangedEvent += WrappedSetting2OnChangedEvent;
                }
            }

            remove 
            {
                internalChangedEvent -= value;

                if (internalHooked.Unset())
                {
                    wrappedSetting1.ChangedEvent -= WrappedSetting1OnChangedEvent;
                    wrappedSetting2.ChangedEvent -= WrappedSetting2OnChangedEvent;
                }
            }
        }

        private void WrappedSetting1OnChangedEvent(Ti1 newValue, Ti1 oldValue)
        {
            // Both results use setting2 as it is now. For example, with (a, b) => a + b, setting1
            // going from 2 to 5 while setting2 is 3 raises (8, 5). With (a, b) => a * b and
            // setting2 at 0, the same change raises (0, 0).
            var old = translateOut(oldValue, wrappedSetting2.Value);
            var val = translateOut(newValue, wrappedSetting2.Value);

            internalChangedEvent?.Invoke(val, old);
        }

        private void WrappedSetting2OnChangedEvent(Ti2 newValue, Ti2 oldValue)
        {
            // Mirror of the setting1 handler, with setting1 read live and setting2's old and new
            // values taken from the event.
            var old = translateOut(wrappedSetting1.Value, oldValue);
            var val = translateOut(wrappedSetting1.Value, newValue);

            internalChangedEvent?.Invoke(val, old);
        }

        public To Value
        {
            get
            {
                return translateOut(wrappedSetting1.Value, wrappedSetting2.Value);
            }
        }

        public string Identifier { get; set; }

        private readonly IReadonlySetting<Ti1> wrappedSetting1;
        private readonly IReadonlySetting<Ti2> wrappedSetting2;

        private readonly Func<Ti1, Ti2, To> translateOut;

        private readonly CountedBool internalHooked = new CountedBool();

        public MultiTranslatingSetting(IReadonlySetting<Ti1> setting1, IReadonlySetting<Ti2> setting2, Func<Ti1, Ti2, To> translateOut)
        {
            wrappedSetting1 = setting1;
            wrappedSetting2 = setting2;

            this.translateOut = translateOut;
        }
    }
}
