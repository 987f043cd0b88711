/*
 * Combines two settings into one value with translateOut and raises a change only when the
 * combined result actually differs. On hooking it seeds internalValue from both sources and
 * subscribes to each. Either source's event recomputes the result from that source's new value and
 * the other source's current value, compares it with the cached one, then stores it. Value itself
 * always recomputes from both sources instead of reading the cache.
 */
using System;
using Velletra.Base.Math;

namespace Velletra.Base.Settings
{
    public class CachedValueMultiTranslatingSetting<Ti1, Ti2, To> : IReadonlySetting<To>
    {
        /// <summary>
        /// Previous combined result, used only for the change comparison; it goes stale while
        /// unhooked and is reseeded on the next hook.
        /// </summary>
        private To internalValue;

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
                    // Seeds the cache, so the first change is compared against the current value.
                    internalValue = translateOut(wrappedSetting1.Value, wrappedSetting2.Value);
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
            // internalValue is seeded on hooking and then written only by these handlers.
            var old = internalValue;

            // For example, with translateOut (a, b) => a + b, setting1 going from 2 to 5 while
            // setting2 is 3 compares 8 with the cached 5 and raises (8, 5).
            var val = translateOut(newValue, wrappedSetting2.Value);

            if (!Equals(val, old))
            {
                internalChangedEvent?.Invoke(val, old);
            }

            // Stored after the event, but listeners that read Value still get the new result
            // because Value recomputes.
            internalValue = val;
        }

        private void WrappedSetting2OnChangedEvent(Ti2 newValue, Ti2 oldValue)
        {
            var old = internalValue;

            // Mirrors the setting1 handler: setting1's current value is combined with the incoming
            // newValue.
            var val = translateOut(wrappedSetting1.Value, newValue);

            if (!Equals(val, old))
            {
                internalChangedEvent?.Invoke(val, old);
            }

            internalValue = val;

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

        public CachedValueMultiTranslatingSetting(IReadonlySetting<Ti1> setting1, IReadonlySetting<Ti2> setting2, Func<Ti1, Ti2, To> translateOut)
        {
            wrappedSetting1 = setting1;
            wrappedSetting2 = setting2;

            this.translateOut = translateOut;
        }
    }
}
