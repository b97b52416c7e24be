using System.Collections;
using System.Collections.Generic;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// Reads and writes JSON text through MiniJSON. parse gives Dictionary&lt;string, object&gt; for
	/// objects, ArrayList for arrays, a boxed int for whole numbers (long when too big for int),
	/// double for other numbers, bool, string and null; text that is not JSON throws, as the
	/// callers' catch blocks expect.
	/// </summary>
	public static class Json
	{
		public static object parse(string json)
		{
			object value = MIGSMiniJSON.Json.Deserialize(json);
			// MiniJSON answers null both for "null" and for text it cannot read.
			if (value == null && (json == null || json.Trim() != "null"))
			{
				throw new System.FormatException("Not JSON: " + json);
			}
			return Plain(value);
		}

		public static string serialize(object obj)
		{
			return MIGSMiniJSON.Json.Serialize(obj);
		}

		// MiniJSON gives List<object> and long; the framework's callers cast to ArrayList and int.
		private static object Plain(object value)
		{
			Dictionary<string, object> dictionary = value as Dictionary<string, object>;
			if (dictionary != null)
			{
				Dictionary<string, object> result = new Dictionary<string, object>(dictionary.Count);
				foreach (KeyValuePair<string, object> entry in dictionary)
				{
					result[entry.Key] = Plain(entry.Value);
				}
				return result;
			}

			List<object> list = value as List<object>;
			if (list != null)
			{
				ArrayList result = new ArrayList(list.Count);
				foreach (object item in list)
				{
					result.Add(Plain(item));
				}
				return result;
			}

			if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
			{
				return (int)(long)value;
			}
			return value;
		}
	}
}
