/*
 * Turns a getter plus a parameterless change signal into a setting with old and new values.
 * hookEvent and unhookEvent receive Recv_NotifyChanged to register with whatever signals changes.
 * On each signal the getter is re-read, and an event is raised only if the value differs from the
 * cached val. While hooked, Value returns that cache; otherwise it calls getter directly.
 */
using System;
using Velletra.Base.Math;

namespace Velletra.Base.Settings
{
    public class DelegatedWithEventSetting<T> : IReadonlySetting<T>
    {
        private readonly Func<T> getter;
        private readonly Action<Action> hookEvent;
        private readonly Action<Action> unhookEvent;
        private T val;

        private readonly CountedBool internalHooked = new CountedBool();

        public DelegatedWithEventSetting(Func<T> getter, Action<Action> hookEvent, Action<Action> unhookEvent)
        {
            this.hookEvent = hookEvent;
            this.unhookEvent = unhookEvent;
            this.getter = getter;
        }

        private event SettingChangeEvent<T> internalChangedEvent;

        public event SettingChangeEvent<T> ChangedEvent
        {
            add
            {
                internalChangedEvent += value;
                if (internalHooked.Set())
                {
                    // Refreshed before hooking, so the first signal compares against the current
                    // value rather than one left from an earlier hook.
                    val = getter();
                    hookEvent(Recv_NotifyChanged);
                }
            }
            remove
            {
                internalChangedEvent -= value;
                if (internalHooked.Unset())
                {
                    // Both calls pass delegates for the same method on this instance, and such
                    // delegates compare equal, so an unhookEvent that uses -= removes what
                    // hookEvent added.
                    unhookEvent(Recv_NotifyChanged);
                }
            }
        }

        private void Recv_NotifyChanged()
        {
            var nval = getter();

            if (!Equals(val, nval))
            {
                var old = val;

                val = nval;
                internalChangedEvent?.Invoke(nval, old);
            }
        }

        public T Value {
            get
            {
                return internalHooked.IsSet ? val : getter();
            }
        }

        public string Identifier { get; set; }
    }
}
