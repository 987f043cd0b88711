/*
 * WrappedSetting forwards to an inner setting that can be swapped, and attaches to that inner
 * setting only through its CountedBool gate. RewrapSetting moves the attachment to the new inner
 * setting and reports any resulting value change. MultiWrappedSetting combines boolean settings
 * with And or Or, caching the combined value and firing only when the result flips.
 * CombiningSettingsHelpers returns a constant, the single given setting, or a combiner. The
 * constant settings discard subscriptions because their value never changes.
 */
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Math;

namespace Velletra.Base.Settings
{
	/// <summary>
	/// Class representing the value of a wrapped setting that can be swapped, while avoiding unnecessary cpu cost in computing values whose events do not have subscribers
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class WrappedSetting<T> : ISetting<T>
	{
		private readonly CountedBool internalHooked = new CountedBool();

		private IReadonlySetting<T> wrappedSetting;

		public WrappedSetting(IReadonlySetting<T> setting)
		{
			this.wrappedSetting = setting;
		}
	    
		public void NotifyChanged()
		{
			// New and old are the same value here, so subscribers run even though nothing changed.
			this.internalChangedEvent?.Invoke(this.Value, this.Value);
		}
		
		#region ISetting Members

		private event SettingChangeEvent<T> internalChangedEvent;

		public event SettingChangeEvent<T> ChangedEvent
		{
			add
			{
				this.internalChangedEvent += value;

				if(this.internalHooked.Set())
				{
					this.wrappedSetting.ChangedEvent += this.WrappedSettingOnChangedEvent;
				}
			}
			remove
			{
				this.internalChangedEvent -= value;

				if(this.internalHooked.Unset())
				{
					this.wrappedSetting.ChangedEvent -= this.WrappedSettingOnChangedEvent;
				}
			}
		}

		private void WrappedSettingOnChangedEvent(T newValue, T oldValue)
		{
			this.internalChangedEvent?.Invoke(newValue, oldValue);
		}

		public T Value
		{
			get { return this.wrappedSetting.Value; }
			set
			{
				// When the inner setting is read-only, the assignment is dropped without error.
				if (this.wrappedSetting is ISetting<T> st)
					st.Value = value;
			}
		}

        public string Identifier { get; set; }

		#endregion

        /// <summary>
        /// Swaps the setting being wrapped, restoring the event subscription state
        /// </summary>
		public void RewrapSetting(IReadonlySetting<T> newSetting)
        {
			var oldVal = this.Value;
            
            // IsSet is checked on both sides of the swap, so the forwarding handler is detached
            // from the old inner setting and attached to the new one, never to both.
            if(this.internalHooked.IsSet)
                this.wrappedSetting.ChangedEvent -= this.WrappedSettingOnChangedEvent;

            this.wrappedSetting = newSetting;

			if(this.internalHooked.IsSet)
                this.wrappedSetting.ChangedEvent += this.WrappedSettingOnChangedEvent;

            var newVal = this.Value;

            // For example, an old inner value of 3 and a new inner value of 5 fire (5, 3). Equal
            // values fire nothing.
            if(!Equals(oldVal, newVal))
			    this.internalChangedEvent?.Invoke(newVal, oldVal);
        }
	}

	/// <summary>
	/// Class representing the values of multiple settings, while avoiding unnecessary cpu cost in computing values whose events do not have subscribers
	/// </summary>
	public abstract class MultiWrappedSetting : IReadonlySetting<bool>
	{
		private readonly CountedBool internalHooked = new CountedBool();

		protected List<IReadonlySetting<bool>> wrappedSettings;

		private bool valueCache;
		protected abstract bool ComputeCurrentValue();

		#region ISetting<bool> Members

		private event SettingChangeEvent<bool> internalChangedEvent;

		public event SettingChangeEvent<bool> ChangedEvent
		{
			add
			{
				this.internalChangedEvent += value;

				if (this.internalHooked.Set())
				{
					foreach(var wrapped in wrappedSettings)
                        wrapped.ChangedEvent += this.MultiWrappedSettingOnChangedEvent;

					// Recomputing here makes later comparisons start from the current combination
					// instead of the value cached at construction.
					this.valueCache = this.ComputeCurrentValue();
				}
			}
			remove
			{
				this.internalChangedEvent -= value;

				if (this.internalHooked.Unset())
                {
					foreach (var wrapped in wrappedSettings)
						wrapped.ChangedEvent -= this.MultiWrappedSettingOnChangedEvent;
                }
            }
		}

		/// <summary>
		/// The arguments are ignored and the whole combination is recomputed. For example, an And
		/// over [true, false] whose second setting turns true gives true against a cached false, so
		/// (true, false) fires.
		/// </summary>
		private void MultiWrappedSettingOnChangedEvent(bool newValue, bool oldValue)
		{
			var recalc = this.ComputeCurrentValue();

			if (this.valueCache != recalc)
			{
				var oldCache = this.valueCache;
				this.valueCache = recalc;

				this.internalChangedEvent?.Invoke(this.valueCache, oldCache);
			}

		}

		public bool Value
		{
			// Value always recomputes and ignores valueCache.
			get { return this.ComputeCurrentValue(); }
		}

        public string Identifier { get; set; }

		#endregion

		public MultiWrappedSetting(string id, params IReadonlySetting<bool>[] settings)
        {
            Identifier = id;

			// ToList throws ArgumentNullException for a null array.
			wrappedSettings = settings.ToList();

            // wrappedSettings is assigned before this call because the derived ComputeCurrentValue
            // reads it.
            this.valueCache = this.ComputeCurrentValue();
        }
    }

	public class MultiWrappedSettingAnd : MultiWrappedSetting 
    {
        protected override bool ComputeCurrentValue()
        {
            // All over an empty list is true.
            return wrappedSettings.All(s => s.Value);
        }

        public MultiWrappedSettingAnd(params IReadonlySetting<bool>[] settings) : base(null, settings)
        {
        }

        public MultiWrappedSettingAnd(string id, params IReadonlySetting<bool>[] settings) : base(id, settings)
        {
        }
    }

    public class MultiWrappedSettingOr : MultiWrappedSetting
    {
        protected override bool ComputeCurrentValue()
        {
            // Any over an empty list is false.
            return this.wrappedSettings.Any(s => s.Value);
        }
        
        public MultiWrappedSettingOr(params IReadonlySetting<bool>[] settings) : base(null, settings)
        {
        }

        public MultiWrappedSettingOr(string id, params IReadonlySetting<bool>[] settings) : base(id, settings)
        {
        }
    }

	public static class CombiningSettingsHelpers
    {
        public static IReadonlySetting<bool> CombiningAnd(params IReadonlySetting<bool>[] settings)
        {
            // True matches what And over no settings evaluates to.
            if (settings == null || settings.Length == 0)
            {
                return ConstantSettings.True;
            }

            if (settings.Length == 1)
            {
                // A single setting is returned as it is, without wrapping.
                return settings[0];
            }

            return new MultiWrappedSettingAnd(settings);
        }

        public static IReadonlySetting<bool> CombiningOr(params IReadonlySetting<bool>[] settings)
        {
            if (settings == null || settings.Length == 0)
            {
                // False matches what Or over no settings evaluates to.
                return ConstantSettings.False;
            }

            if (settings.Length == 1)
            {
                return settings[0];
            }

            return new MultiWrappedSettingOr(settings);
        }
    }

    public class TrueSetting : IReadonlySetting<bool>
    {
        /// <summary>
        /// Handlers are discarded because the value never changes.
        /// </summary>
        public event SettingChangeEvent<bool> ChangedEvent { add { } remove { } }
        public bool Value => true;
        public string Identifier { get; set; }
    }

    public class FalseSetting : IReadonlySetting<bool>
    {
        public event SettingChangeEvent<bool> ChangedEvent { add { } remove { } }
		public bool Value => false;
        public string Identifier { get; set; }
    }

    public static class ConstantSettings
    {
        public static readonly IReadonlySetting<bool> True = new TrueSetting();
        public static readonly IReadonlySetting<bool> False = new FalseSetting();

        /// <summary>
        /// These are Setting instances exposed through the read-only interface.
        /// </summary>
        public static readonly IReadonlySetting<int> Zero = new Setting<int>(0);
        public static readonly IReadonlySetting<int> One = new Setting<int>(1);
        public static readonly IReadonlySetting<string> Empty = new Setting<string>("");
    }
}
