// Stand-in for the one LitJson member the package lacks (JsonMapper.ToObjectSimple): the package's JsonMapper parses, this hands back plain objects.
using System.Collections;
using System.Collections.Generic;

namespace LitJson
{
	public static class JsonMapperSimple
	{
		extension(JsonMapper)
		{
			/// <summary>
			/// Parses JSON into plain objects: Dictionary&lt;string, object&gt; for objects, ArrayList for arrays, boxed int
			/// (long when it does not fit) for whole numbers, double, bool, string, and null.
			/// </summary>
			public static object ToObjectSimple(string json)
			{
				return Simple(JsonMapper.ToObject(json));
			}
		}

		static object Simple(JsonData data)
		{
			if (data == null)
			{
				return null;
			}
			switch (data.GetJsonType())
			{
			case JsonType.Object:
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				foreach (string key in data.Keys)
				{
					dictionary[key] = Simple(data[key]);
				}
				return dictionary;
			case JsonType.Array:
				ArrayList list = new ArrayList();
				for (int i = 0; i < data.Count; i++)
				{
					list.Add(Simple(data[i]));
				}
				return list;
			case JsonType.String:
				return (string)data;
			case JsonType.Int:
				return (int)data;
			case JsonType.Long:
				return (long)data;
			case JsonType.Double:
				return (double)data;
			case JsonType.Boolean:
				return (bool)data;
			default:
				return null;
			}
		}
	}
}
