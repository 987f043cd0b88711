/*
 * Turns a URL query string into a map from lower-cased key to the list of that key's values, in
 * the order they appear.
 */
using System;
using System.Collections.Generic;
using Velletra.Base.Collections;

namespace Velletra.Base.Net
{
	public static class ParseHelpers
	{
		public static Dictionary<string, List<string>> ParseQueryString(Uri uri)
		{
			return ParseQueryString(uri.Query);
		}

		public static Dictionary<string, List<string>> ParseQueryString(string query)
		{
			if (query.StartsWith("?"))
			{
				query = query.Substring(1);
			}

			string[] parts = query.Trim().Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);

			Dictionary<string, List<string>> parsed = new Dictionary<string, List<string>>();

			foreach (string keyvaluepair in parts)
			{
				string key, value;

				// The split on '&' comes before unescaping, so an escaped %26 stays inside one
				// pair; pairs that TrySplitAcross rejects are dropped.
				if (Parse.TrySplitAcross(Uri.UnescapeDataString(keyvaluepair), "=", out key, out value))
				{
					List<string> values;

					// Keys that differ only in case share one list: "A=1&a=2" gives "a" -> ["1",
					// "2"].
					if (!parsed.TryGetValue(key.ToLowerInvariant(), out values))
					{
						parsed.Add(key.ToLowerInvariant(), values = new List<string>());
					}

					values.Add(value);
				}
			}

			return parsed;
		}
	}
}
