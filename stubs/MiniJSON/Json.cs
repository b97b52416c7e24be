// Stand-in for the MiniJSON serializer the game-services client uses (MIGSMiniJSON.Json): System.Text.Json parses and writes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace MIGSMiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Parses JSON into Dictionary&lt;string, object&gt;, List&lt;object&gt;, long (whole numbers), double, bool, string
		/// and null; bad or empty input gives null.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
				{
					return FromElement(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		/// <summary>
		/// Writes dictionaries (keys as strings), lists, strings, chars, bools, numbers and null; anything else is written
		/// as its ToString() string.
		/// </summary>
		public static string Serialize(object obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
				{
					Write(writer, obj);
				}
				return System.Text.Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static object FromElement(JsonElement element)
		{
			switch (element.ValueKind)
			{
			case JsonValueKind.Object:
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				foreach (JsonProperty property in element.EnumerateObject())
				{
					dictionary[property.Name] = FromElement(property.Value);
				}
				return dictionary;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in element.EnumerateArray())
				{
					list.Add(FromElement(item));
				}
				return list;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				long whole;
				if (element.TryGetInt64(out whole))
				{
					return whole;
				}
				return element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		static void Write(Utf8JsonWriter writer, object value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
			}
			else if (value is string)
			{
				writer.WriteStringValue((string)value);
			}
			else if (value is char)
			{
				writer.WriteStringValue(value.ToString());
			}
			else if (value is bool)
			{
				writer.WriteBooleanValue((bool)value);
			}
			else if (value is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					writer.WritePropertyName(entry.Key.ToString());
					Write(writer, entry.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is IList)
			{
				writer.WriteStartArray();
				foreach (object item in (IList)value)
				{
					Write(writer, item);
				}
				writer.WriteEndArray();
			}
			else if (value is float)
			{
				// A NaN or infinite float or double makes WriteRawValue throw here, since that
				// text is not valid JSON, while MiniJSON appends the "R" text unchecked.
				writer.WriteRawValue(((float)value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is double || value is decimal)
			{
				writer.WriteRawValue(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is int || value is uint || value is long || value is sbyte || value is byte || value is short || value is ushort || value is ulong)
			{
				writer.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			else
			{
				writer.WriteStringValue(value.ToString());
			}
		}
	}
}
