/*
 * Works like the two-source version with a third input. The combined value is recomputed from all
 * three settings on each read. While hooked, each source's change event is turned into one event
 * of this setting: the changed source contributes its event's old and new values, and the other
 * two are read at the moment of the event. No cache is kept and no equality check is made, so
 * every source event produces an event here, even when both results match.
 */
using System;
using Velletra.Base.Math;

namespace Velletra.Base.Settings
{
    public class MultiTripleTranslatingSetting<Ti1, Ti2, Ti3, To> : IReadonlySetting<To>
    {
        public void NotifyChanged()
        {
            internalChangedEvent?.Invoke(Value, Value);
        }

        private event SettingChangeEvent<To> internalChangedEvent;

        public event SettingChangeEvent<To> ChangedEvent { add 
            {
                internalChangedEvent += value;

                // All three sources are hooked together and unhooked together, so events from any
                // of them are forwarded only while hooked.
                if (internalHooked.Set())
                {
                    wrappedSetting1.ChangedEvent += WrappedSetting1OnChangedEvent;
                    wrappedSetting2.ChangedEvent += WrappedSetting2OnChangedEvent;
                    wrappedSetting3.ChangedEvent += WrappedSetting3OnChangedEvent;
                }
            }

            remove 
            {
                internalChangedEvent -= value;

                if (internalHooked.Unset())
                {
                    wrappedSetting1.ChangedEvent -= WrappedSetting1OnChangedEvent;
                    wrappedSetting2.ChangedEvent -= WrappedSetting2OnChangedEvent;
                    wrappedSetting3.ChangedEvent -= WrappedSetting3OnChangedEvent;
                }
            }
        }

        private void WrappedSetting1OnChangedEvent(Ti1 newValue, Ti1 oldValue)
        {
            // Example with translateOut (a, b, c) => a * b + c: setting1 going from 2 to 3 while
            // setting2 is 4 and setting3 is 1 raises (13, 9).
            var old = translateOut(oldValue, wrappedSetting2.Value, wrappedSetting3.Value);
            var val = translateOut(newValue, wrappedSetting2.Value, wrappedSetting3.Value);

            internalChangedEvent?.Invoke(val, old);
        }

        private void WrappedSetting2OnChangedEvent(Ti2 newValue, Ti2 oldValue)
        {
            // Same scheme for setting2. With the example above, setting2 going from 4 to 6 while
            // setting1 is 2 and setting3 is 1 raises (13, 9).
            var old = translateOut(wrappedSetting1.Value, oldValue, wrappedSetting3.Value);
            var val = translateOut(wrappedSetting1.Value, newValue, wrappedSetting3.Value);

            internalChangedEvent?.Invoke(val, old);
        }

        private void WrappedSetting3OnChangedEvent(Ti3 newValue, Ti3 oldValue)
        {
            // Here the third argument changes. With the same example, setting3 going from 1 to 0
            // while setting1 is 2 and setting2 is 4 raises (8, 9).
            var old = translateOut(wrappedSetting1.Value, wrappedSetting2.Value, oldValue);
            var val = translateOut(wrappedSetting1.Value, wrappedSetting2.Value, newValue);

            internalChangedEvent?.Invoke(val, old);
        }

        public To Value
        {
            get
            {
                return translateOut(wrappedSetting1.Value, wrappedSetting2.Value, wrappedSetting3.Value);
            }
        }

        public string Identifier { get; set; }

        private readonly IReadonlySetting<Ti1> wrappedSetting1;
        private readonly IReadonlySetting<Ti2> wrappedSetting2;
        private readonly IReadonlySetting<Ti3> wrappedSetting3;

        private readonly Func<Ti1, Ti2, Ti3, To> translateOut;

        private readonly CountedBool internalHooked = new CountedBool();

        public MultiTripleTranslatingSetting(IReadonlySetting<Ti1> setting1, IReadonlySetting<Ti2> setting2, IReadonlySetting<Ti3> setting3, Func<Ti1, Ti2, Ti3, To> translateOut)
        {
            wrappedSetting1 = setting1;
            wrappedSetting2 = setting2;
            wrappedSetting3 = setting3;

            this.translateOut = translateOut;
        }
    }
}
