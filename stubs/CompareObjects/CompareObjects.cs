// Stand-in for the game-services client's deep comparer (Cytera.MIGS.DeepEquals.CompareObjects), handing the work to the CompareNETObjects package.
using System.Collections;
using System.Collections.Generic;
using KellermanSoftware.CompareNetObjects;

namespace Cytera.MIGS.DeepEquals
{
	public class CompareObjects
	{
		readonly CompareLogic m_Logic = new CompareLogic();

		/// <summary>
		/// Parsed JSON compares by content: dictionaries and lists are brought to Dictionary&lt;string, object&gt; and
		/// List&lt;object&gt; first, so a List&lt;Dictionary&lt;string, object&gt;&gt; equals a List&lt;object&gt; of the same dictionaries.
		/// </summary>
		public bool Compare(object object1, object object2)
		{
			return m_Logic.Compare(Plain(object1), Plain(object2)).AreEqual;
		}

		static object Plain(object value)
		{
			if (value is IDictionary)
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					dictionary[entry.Key.ToString()] = Plain(entry.Value);
				}
				return dictionary;
			}
			if (value is IList)
			{
				List<object> list = new List<object>();
				foreach (object item in (IList)value)
				{
					list.Add(Plain(item));
				}
				return list;
			}
			return value;
		}
	}
}
