/*
 * Extension helpers that turn a sequence or an object into one debug line, either by joining the
 * elements or by reflecting over the public fields and properties of the object's runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velletra.Base.Core
{
	public static class ListString
	{
		public static string ToElementsString<T>(this IEnumerable<T> list)
		{
			var s = "";
			// Every element, the last included, is followed by ", ", so [1, 2] gives "1, 2, " and
			// an empty sequence gives an empty string.
			foreach (var v in list)
				s += v + ", ";

			return s;
		}

		// Stringify for elements of certain types such as Vector3
		public static string ToElementsString<T>(this IEnumerable<T> list, Func<T, string> ts)
		{
			var s = "";
			foreach (var v in list)
				s += ts(v) + ", ";

			return s;
		}
	}

	public static class ObjectStringByField
	{
		public static string ToFieldsString(this object o)
		{
			var totalString = new System.Text.StringBuilder();
			totalString.Append(o.GetType().Name);
			totalString.Append(":\t");

			var fields = o.GetType().GetFields();
			// The line starts with the type name and a tab and lists each field as name=value,
			// with a null value written as the word null, for example Point:\tX=1, Y=2.
			totalString.Append(string.Join(", ", fields.Select(f => $"{f.Name}={f.GetValue(o)?.ToString() ?? "null"}").ToArray()));

			return totalString.ToString();
		}

		public static string ToPropertiesString(this object o)
		{
			var totalString = new System.Text.StringBuilder();
			totalString.Append(o.GetType().Name);
			totalString.Append(":\t");

			var properties = o.GetType().GetProperties();
			totalString.Append(string.Join(", ", properties.Select(p => $"{p.Name}={p.GetValue(o)?.ToString() ?? "null"}").ToArray()));

			return totalString.ToString();
		}

		public static string ToFieldsAndPropertiesString(this object o)
		{
			var totalString = new System.Text.StringBuilder();
			totalString.Append(o.GetType().Name);
			totalString.Append(":\t");

			var fields = o.GetType().GetFields();
			totalString.Append(string.Join(", ", fields.Select(f => $"{f.Name}={f.GetValue(o)?.ToString() ?? "null"}").ToArray()));

			var properties = o.GetType().GetProperties();
			// This separator is added even when the field list or the property list is empty.
			totalString.Append(", ");
			totalString.Append(string.Join(", ", properties.Select(p => $"{p.Name}={p.GetValue(o)?.ToString() ?? "null"}").ToArray()));

			return totalString.ToString();
		}

	}
}
