/*
 * ASetting supplies the change event and a helper that raises it with the current value as new and
 * a caller-supplied old value. Setting stores a plain value and raises the event only when an
 * assignment differs from the stored value by Equals. NotifyChanged raises the event with the same
 * value as both new and old, which forces subscribers to run.
 */
namespace Velletra.Base.Settings
{
	public abstract class ASetting<T> : ISetting<T>
	{
		#region ISetting<T> Members

		public event SettingChangeEvent<T> ChangedEvent;

        public abstract T Value { get; set; }
        public string Identifier { get; set; }

        #endregion

        protected void InvokeChangedEvent(T oldVal)
        {
            this.ChangedEvent?.Invoke(this.Value, oldVal);
        }

        public void NotifyChanged()
        {
	        this.InvokeChangedEvent(this.Value);
		}
    }

	public class Setting<T> : ASetting<T>
	{
		private T val;

		#region ISetting<T> Members

        public override T Value
		{
			get { return this.val; }
            
            set
            {
				if(!Equals(this.val, value))
                {
					T oldVal = this.val;
                    this.val = value;

                    // The field is updated before the event fires, so handlers that read Value see
                    // the new value.
                    this.InvokeChangedEvent(oldVal);
                }
            }
        }

        #endregion

        #region Constructors

		public Setting() {}

        public Setting(T t)
        {
            this.val = t;
        }

        #endregion

        #region Operators

		public static implicit operator T(Setting<T> setting)
		{
			// Converting a null Setting throws NullReferenceException.
			return setting.val;
		}

		public override string ToString()
		{
			// A null value renders as an empty string.
			return this?.val?.ToString() ?? "";
		}

        #endregion
    }
}
