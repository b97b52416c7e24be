using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// Reads and writes JSON text. parse gives Dictionary&lt;string, object&gt; for objects,
	/// ArrayList for arrays, a boxed int for whole numbers (long when too big for int), double for
	/// other numbers, bool, string and null.
	/// </summary>
	public static class Json
	{
		public static object parse(string json)
		{
			if (json == null)
			{
				return null;
			}
			Parser parser = new Parser(json);
			object value = parser.ParseValue();
			parser.SkipWhitespace();
			if (!parser.AtEnd)
			{
				throw new FormatException("Json: unexpected text at " + parser.Position);
			}
			return value;
		}

		public static string serialize(object obj)
		{
			StringBuilder builder = new StringBuilder();
			WriteValue(builder, obj);
			return builder.ToString();
		}

		private static void WriteValue(StringBuilder builder, object value)
		{
			if (value == null)
			{
				builder.Append("null");
			}
			else if (value is string)
			{
				WriteString(builder, (string)value);
			}
			else if (value is bool)
			{
				builder.Append((bool)value ? "true" : "false");
			}
			else if (value is IDictionary)
			{
				IDictionary dictionary = (IDictionary)value;
				builder.Append('{');
				bool first = true;
				foreach (DictionaryEntry entry in dictionary)
				{
					if (!first)
					{
						builder.Append(',');
					}
					first = false;
					WriteString(builder, entry.Key.ToString());
					builder.Append(':');
					WriteValue(builder, entry.Value);
				}
				builder.Append('}');
			}
			else if (value is IList)
			{
				builder.Append('[');
				bool first = true;
				foreach (object item in (IList)value)
				{
					if (!first)
					{
						builder.Append(',');
					}
					first = false;
					WriteValue(builder, item);
				}
				builder.Append(']');
			}
			else if (value is char)
			{
				WriteString(builder, value.ToString());
			}
			else if (value is float)
			{
				builder.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is double)
			{
				builder.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is int || value is long || value is short || value is byte || value is sbyte
				|| value is uint || value is ulong || value is ushort || value is decimal)
			{
				builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			else
			{
				WriteString(builder, value.ToString());
			}
		}

		private static void WriteString(StringBuilder builder, string text)
		{
			builder.Append('"');
			foreach (char c in text)
			{
				switch (c)
				{
					case '"': builder.Append("\\\""); break;
					case '\\': builder.Append("\\\\"); break;
					case '\b': builder.Append("\\b"); break;
					case '\f': builder.Append("\\f"); break;
					case '\n': builder.Append("\\n"); break;
					case '\r': builder.Append("\\r"); break;
					case '\t': builder.Append("\\t"); break;
					default:
						if (c < ' ')
						{
							builder.Append("\\u").Append(((int)c).ToString("x4"));
						}
						else
						{
							builder.Append(c);
						}
						break;
				}
			}
			builder.Append('"');
		}

		private class Parser
		{
			private string mText;
			private int mPos;

			public Parser(string text)
			{
				mText = text;
				mPos = 0;
			}

			public int Position
			{
				get { return mPos; }
			}

			public bool AtEnd
			{
				get { return mPos >= mText.Length; }
			}

			public void SkipWhitespace()
			{
				while (mPos < mText.Length && char.IsWhiteSpace(mText[mPos]))
				{
					++mPos;
				}
			}

			private char Peek()
			{
				SkipWhitespace();
				if (mPos >= mText.Length)
				{
					throw new FormatException("Json: unexpected end of text");
				}
				return mText[mPos];
			}

			private void Expect(char c)
			{
				if (Peek() != c)
				{
					throw new FormatException("Json: expected '" + c + "' at " + mPos);
				}
				++mPos;
			}

			public object ParseValue()
			{
				char c = Peek();
				switch (c)
				{
					case '{': return ParseObject();
					case '[': return ParseArray();
					case '"': return ParseString();
					case 't': ExpectWord("true"); return true;
					case 'f': ExpectWord("false"); return false;
					case 'n': ExpectWord("null"); return null;
					default:
						if (c == '-' || char.IsDigit(c))
						{
							return ParseNumber();
						}
						throw new FormatException("Json: unexpected '" + c + "' at " + mPos);
				}
			}

			private void ExpectWord(string word)
			{
				if (string.CompareOrdinal(mText, mPos, word, 0, word.Length) != 0)
				{
					throw new FormatException("Json: expected " + word + " at " + mPos);
				}
				mPos += word.Length;
			}

			private Dictionary<string, object> ParseObject()
			{
				Dictionary<string, object> result = new Dictionary<string, object>();
				Expect('{');
				if (Peek() == '}')
				{
					++mPos;
					return result;
				}
				while (true)
				{
					if (Peek() != '"')
					{
						throw new FormatException("Json: expected a name at " + mPos);
					}
					string key = ParseString();
					Expect(':');
					result[key] = ParseValue();
					char c = Peek();
					++mPos;
					if (c == '}')
					{
						return result;
					}
					if (c != ',')
					{
						throw new FormatException("Json: expected ',' or '}' at " + (mPos - 1));
					}
				}
			}

			private ArrayList ParseArray()
			{
				ArrayList result = new ArrayList();
				Expect('[');
				if (Peek() == ']')
				{
					++mPos;
					return result;
				}
				while (true)
				{
					result.Add(ParseValue());
					char c = Peek();
					++mPos;
					if (c == ']')
					{
						return result;
					}
					if (c != ',')
					{
						throw new FormatException("Json: expected ',' or ']' at " + (mPos - 1));
					}
				}
			}

			private string ParseString()
			{
				Expect('"');
				StringBuilder builder = new StringBuilder();
				while (true)
				{
					if (mPos >= mText.Length)
					{
						throw new FormatException("Json: unterminated string");
					}
					char c = mText[mPos++];
					if (c == '"')
					{
						return builder.ToString();
					}
					if (c != '\\')
					{
						builder.Append(c);
						continue;
					}
					if (mPos >= mText.Length)
					{
						throw new FormatException("Json: unterminated string");
					}
					char e = mText[mPos++];
					switch (e)
					{
						case '"': builder.Append('"'); break;
						case '\\': builder.Append('\\'); break;
						case '/': builder.Append('/'); break;
						case 'b': builder.Append('\b'); break;
						case 'f': builder.Append('\f'); break;
						case 'n': builder.Append('\n'); break;
						case 'r': builder.Append('\r'); break;
						case 't': builder.Append('\t'); break;
						case 'u':
							if (mPos + 4 > mText.Length)
							{
								throw new FormatException("Json: bad \\u escape");
							}
							builder.Append((char)int.Parse(mText.Substring(mPos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
							mPos += 4;
							break;
						default:
							throw new FormatException("Json: bad escape '\\" + e + "'");
					}
				}
			}

			private object ParseNumber()
			{
				int start = mPos;
				bool whole = true;
				if (mText[mPos] == '-')
				{
					++mPos;
				}
				while (mPos < mText.Length)
				{
					char c = mText[mPos];
					if (char.IsDigit(c))
					{
						++mPos;
					}
					else if (c == '.' || c == 'e' || c == 'E' || c == '+' || c == '-')
					{
						whole = false;
						++mPos;
					}
					else
					{
						break;
					}
				}
				string number = mText.Substring(start, mPos - start);
				if (whole)
				{
					int intValue;
					if (int.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out intValue))
					{
						return intValue;
					}
					long longValue;
					if (long.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out longValue))
					{
						return longValue;
					}
				}
				return double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
			}
		}
	}
}
