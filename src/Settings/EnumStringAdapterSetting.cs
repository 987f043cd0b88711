/*
 * Exposes an enum setting as its name string. Reads give the enum value's name. Writes parse
 * case-insensitively and silently ignore text that names no member. GetOptions lists the names of
 * all values. T must be an enum type, since Enum.TryParse and Enum.GetValues throw for other
 * structs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velletra.Base.Settings
{
    public class EnumStringAdapterSetting<T> : ASetting<string> where T : struct
    {
        private ISetting<T> enumval;

        public override string Value
        {
            get
            {
                return enumval.Value.ToString();
            }

            set
            {
                if (System.Enum.TryParse(value, true, out T tout)) 
                {
                    enumval.Value = tout;
                }
            }
        }

        public EnumStringAdapterSetting(ISetting<T> t)
        {
            this.enumval = t;

            // The subscription is made here and is never removed by this class.
            t.ChangedEvent += t_ChangedEvent;
        }

        private void t_ChangedEvent(T obj, T old)
        {
            InvokeChangedEvent(old.ToString());
        }

        public IEnumerable<string> GetOptions()
        {
            return Enum.GetValues(typeof(T)).Cast<T>().Select(v => v.ToString());
        }
    }
}
