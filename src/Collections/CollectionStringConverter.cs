using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Velletra.Base.Collections
{
    /// <summary>
    /// COLLECTION STRING CONVERTED needs to be relatively general, It is used in code to allow collections of type (List, Image, Keys, Pair etc.) to be expanded in the property grid and shown as a comma seperated value string.
    /// </summary>
    public class CollectionStringConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Only conversion to string is offered; every other target type is refused.
            return destinationType == typeof(string);
        }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // A non-null value that is not enumerable shows as an empty string. A string is itself
            // enumerable, so "abc" shows as "a, b, c".
            if (value == null)
                return "<null>";
            else if (value is IEnumerable)
                return DoStringBuilding(value as IEnumerable);
            else
                return "";
        }

        public static string DoStringBuilding(IEnumerable enumerable)
        {
            // OfType<object> drops null elements, so they leave no entry in the list.
            return String.Join(", ", enumerable.OfType<object>().Select(o => o.ToString()).ToArray());
        }
    }
}
