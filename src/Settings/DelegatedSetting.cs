/*
 * Builds a writable setting from a getter and setter pair, and raises ChangedEvent itself because
 * the delegates give no notifications.
 */
using System;

namespace Velletra.Base.Settings
{
    public class DelegatedSetting<T> : ISetting<T>, IReadonlySetting<T>
    {
        public DelegatedSetting(Func<T> getter, Action<T> setter)
        {
            this.setter = setter;
            this.getter = getter;
        }

        public event SettingChangeEvent<T> ChangedEvent;

        public void NotifyChanged()
        {
            ChangedEvent?.Invoke(Value, Value);
        }

        public T Value
        {
            get
            {
                return getter();
            }
            set
            {
                // The getter is read both before and after the write, so the event reports what
                // the getter returns. A setter that clamps or ignores its input reports its actual
                // result, or raises nothing when the value did not change.
                var old = getter();
                setter(value);
                var cur = getter();

                if (!Equals(cur, old))
                {
                    ChangedEvent?.Invoke(cur, old);
                }
            }
        }

        public string Identifier { get; set; }

        private Func<T> getter;
        private Action<T> setter;
    }
}
