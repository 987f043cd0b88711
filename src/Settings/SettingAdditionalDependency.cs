/*
 * Reports another setting's value unchanged, but also re-checks it whenever a second dependency
 * setting fires. While subscribed, it keeps the last value it reported and raises ChangedEvent
 * only when actual's current value differs from that cache. A dependency change that leaves the
 * value the same therefore stays silent. Both sources are attached and detached through the
 * CountedBool gate.
 */
using Velletra.Base.Math;

namespace Velletra.Base.Settings
{
	public class SettingAdditionalDependency<T, TD> : IReadonlySetting<T>
	{
		private event SettingChangeEvent<T> internalChangedEvent;

		private readonly CountedBool internalHooked = new CountedBool();

		IReadonlySetting<T> actual;
		IReadonlySetting<TD> dependency;

		public SettingAdditionalDependency(IReadonlySetting<T> actual, IReadonlySetting<TD> dependency)
		{
			this.actual = actual;
			this.dependency = dependency;
        }

        T cachedVal;

        public event SettingChangeEvent<T> ChangedEvent
		{
			add
			{
				this.internalChangedEvent += value;

				if (this.internalHooked.Set())
				{
					this.actual.ChangedEvent += this.ActualSettingOnChangedEvent;
					this.dependency.ChangedEvent += this.DependencySettingOnChangedEvent;

                    // The cache is refreshed at subscription time, so the first change is compared
                    // against the value at that moment.
                    this.cachedVal = this.Value;
				}
			}
			remove
			{
				this.internalChangedEvent -= value;

				if (this.internalHooked.Unset())
				{
					this.actual.ChangedEvent -= this.ActualSettingOnChangedEvent;
					this.dependency.ChangedEvent -= this.DependencySettingOnChangedEvent;
				}
			}
		}

		private void DependencySettingOnChangedEvent(TD newvalue, TD oldvalue)
		{
            HandleChange();
		}
		private void ActualSettingOnChangedEvent(T newvalue, T oldvalue)
		{
            HandleChange();
        }

        private void HandleChange()
        {
            var newVal = Value;
            if(!Equals(newVal, cachedVal))
            {
                // Handlers run before the cache is updated.
                internalChangedEvent?.Invoke(newVal, cachedVal);
                cachedVal = newVal;
            }
        }

        public T Value => actual.Value;

        public string Identifier { get; set; }
	}
}
