using System.Collections.Generic;

namespace RensaVel.CoreUnitySystems
{
	public static class DictionaryExtension
	{
		/// <summary>
		/// Used to retrieve a existing value, or create a new value if it does not already exist.
		/// </summary>
		/// <param name="key">The key to use in the dictionary.</param>
		/// <returns>If the key exists then the associated value will be returned.
		/// Otherwise a new entry will be created using the key and an empty dictionary will be
		/// returned as the value.</returns>
		public static IDictionary<string, object> GetOrAddDic(this IDictionary<string, object> thisDictionary, string key)
		{
			object val;

			thisDictionary.TryGetValue(key, out val);

			if (val == null)
			{
				val = new Dictionary<string, object>();
				// The new dictionary is stored before returning, so later writes to it appear
				// under key.
				thisDictionary[key] = val;
			}

			// An existing value that is not an IDictionary<string, object> gives null and stays
			// unchanged.
			return val as IDictionary<string, object>;
		}
	}
}
