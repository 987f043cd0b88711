/*
 * A setting restricted to a list of allowed values. Assigning a value that is not in Options is
 * ignored without error, and assigning the current value fires nothing.
 */
using System.Linq;
using System.Collections.Generic;

namespace Velletra.Base.Settings
{
    public class OptionsSetting<T> : ASetting<T> 
    {
        private T val;

        public List<T> Options { get; set; }
        public override T Value
        {
            get { return this.val; }

            set
            {
                if(this.Options.Contains(value))
                {
	                if (!Equals(this.val, value))
	                {
		                var oldVal = this.val;
		                this.val = value;
		                
		                this.InvokeChangedEvent(oldVal);
                	}
                }
            }
        }

		public OptionsSetting(T current, IEnumerable<T> options)
		{
			this.Options = options.ToList();
			// current is not checked against options.
			this.val = current;
		}

		public OptionsSetting(IEnumerable<T> options)
		{
			this.Options = options.ToList();
			// With no options, the value starts as default(T).
			this.val = this.Options.FirstOrDefault();
		}

		public IEnumerable<T> GetOptions()
		{
			return this.Options;
		}
		
		public static OptionsSetting<T> FromEnumOptions(T current)
		{
			// Enum.GetValues throws unless T is an enum type. The options are all of its values.
			return new OptionsSetting<T>(current, System.Enum.GetValues(typeof(T)).Cast<T>());
		}
	}
}
