/*
 * Presents a read-only setting as writable: reads and change events come from the wrapped setting,
 * and writes are handed to setterDelegate. A write therefore shows in Value and raises
 * ChangedEvent only if the delegate changes the wrapped setting. A null delegate makes writes do
 * nothing. The wrapped setting is hooked when internalHooked.Set() returns true and unhooked when
 * Unset() does.
 */
using System;
using Velletra.Base.Math;

namespace Velletra.Base.Settings
{
    public class DelegatedReadonlyWrapperSetting<T> : ISetting<T>, IReadonlySetting<T>
    {
        private IReadonlySetting<T> wrappedSetting;
        private Action<T> setterDelegate;

        public T Value { 
            get
            {
                return wrappedSetting.Value;
            }
            set
            {
                setterDelegate?.Invoke(value);
            }
        }

        public string Identifier { get; set; }
        
        private event SettingChangeEvent<T> internalChangedEvent;

        private readonly CountedBool internalHooked = new CountedBool();

        public DelegatedReadonlyWrapperSetting(IReadonlySetting<T> wrappedSetting, Action<T> setterDelegate)
        {
            this.wrappedSetting = wrappedSetting;
            this.setterDelegate = setterDelegate;
        }

        public event SettingChangeEvent<T> ChangedEvent { 
            add 
            {
                if (internalHooked.Set()) {
                    wrappedSetting.ChangedEvent += WrappedSettingOnChangedEvent;
                }

                internalChangedEvent += value;
            }

            remove
            {
                internalChangedEvent -= value;

                if (internalHooked.Unset()) {
                    wrappedSetting.ChangedEvent -= WrappedSettingOnChangedEvent;
                }
            }
        }

        private void WrappedSettingOnChangedEvent(T newValue, T oldValue)
        {
            // Passes the wrapped setting's new and old values through unchanged.
            internalChangedEvent?.Invoke(newValue, oldValue);
        }

        public void NotifyChanged()
        {
            internalChangedEvent?.Invoke(Value, Value);
        }
    }
}
