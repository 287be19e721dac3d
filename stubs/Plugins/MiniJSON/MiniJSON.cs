// Stand-in for MiniJSON (a JSON plugin, the old prime31 variant): a small real JSON reader and writer over Hashtable/ArrayList.
using System;
using System.Collections;
using System.Globalization;
using System.Text;

public class MiniJSON
{
	// Parses a JSON text: objects become Hashtable, arrays ArrayList, numbers double, then string, bool or null.
	// Answers null when the text is null, empty or not valid JSON.
	public static object jsonDecode(string json)
	{
		if (json == null)
		{
			return null;
		}
		Reader reader = new Reader(json);
		object value;
		if (!reader.ReadValue(out value))
		{
			return null;
		}
		reader.SkipWhitespace();
		if (!reader.AtEnd)
		{
			return null;
		}
		return value;
	}

	// Writes Hashtable/IDictionary as an object, ArrayList/IList as an array, strings, numbers, bools and null.
	// Answers null when the value holds anything else.
	public static string jsonEncode(object json)
	{
		StringBuilder builder = new StringBuilder();
		if (!WriteValue(json, builder))
		{
			return null;
		}
		return builder.ToString();
	}

	static bool WriteValue(object value, StringBuilder builder)
	{
		if (value == null)
		{
			builder.Append("null");
			return true;
		}
		if (value is string)
		{
			WriteString((string)value, builder);
			return true;
		}
		if (value is char)
		{
			WriteString(value.ToString(), builder);
			return true;
		}
		if (value is bool)
		{
			builder.Append((bool)value ? "true" : "false");
			return true;
		}
		if (value is IDictionary)
		{
			return WriteObject((IDictionary)value, builder);
		}
		if (value is IList)
		{
			return WriteArray((IList)value, builder);
		}
		if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong)
		{
			builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
			return true;
		}
		if (value is float || value is double || value is decimal)
		{
			double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
			if (double.IsNaN(number) || double.IsInfinity(number))
			{
				return false;
			}
			builder.Append(number.ToString("R", CultureInfo.InvariantCulture));
			return true;
		}
		return false;
	}

	static bool WriteObject(IDictionary table, StringBuilder builder)
	{
		builder.Append('{');
		bool first = true;
		foreach (DictionaryEntry entry in table)
		{
			if (!first)
			{
				builder.Append(',');
			}
			first = false;
			WriteString(Convert.ToString(entry.Key, CultureInfo.InvariantCulture), builder);
			builder.Append(':');
			if (!WriteValue(entry.Value, builder))
			{
				return false;
			}
		}
		builder.Append('}');
		return true;
	}

	static bool WriteArray(IList list, StringBuilder builder)
	{
		builder.Append('[');
		for (int i = 0; i < list.Count; i++)
		{
			if (i > 0)
			{
				builder.Append(',');
			}
			if (!WriteValue(list[i], builder))
			{
				return false;
			}
		}
		builder.Append(']');
		return true;
	}

	static void WriteString(string text, StringBuilder builder)
	{
		builder.Append('"');
		foreach (char c in text)
		{
			switch (c)
			{
				case '"':
					builder.Append("\\\"");
					break;
				case '\\':
					builder.Append("\\\\");
					break;
				case '\b':
					builder.Append("\\b");
					break;
				case '\f':
					builder.Append("\\f");
					break;
				case '\n':
					builder.Append("\\n");
					break;
				case '\r':
					builder.Append("\\r");
					break;
				case '\t':
					builder.Append("\\t");
					break;
				default:
					if (c < ' ')
					{
						builder.Append("\\u");
						builder.Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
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

	class Reader
	{
		readonly string text;
		int index;

		public Reader(string text)
		{
			this.text = text;
		}

		public bool AtEnd
		{
			get { return index >= text.Length; }
		}

		public void SkipWhitespace()
		{
			while (index < text.Length && char.IsWhiteSpace(text[index]))
			{
				index++;
			}
		}

		public bool ReadValue(out object value)
		{
			value = null;
			SkipWhitespace();
			if (AtEnd)
			{
				return false;
			}
			char c = text[index];
			if (c == '{')
			{
				Hashtable table;
				bool ok = ReadObject(out table);
				value = table;
				return ok;
			}
			if (c == '[')
			{
				ArrayList list;
				bool ok = ReadArray(out list);
				value = list;
				return ok;
			}
			if (c == '"')
			{
				string s;
				bool ok = ReadString(out s);
				value = s;
				return ok;
			}
			if (c == '-' || (c >= '0' && c <= '9'))
			{
				double number;
				bool ok = ReadNumber(out number);
				value = number;
				return ok;
			}
			if (ReadWord("true"))
			{
				value = true;
				return true;
			}
			if (ReadWord("false"))
			{
				value = false;
				return true;
			}
			if (ReadWord("null"))
			{
				value = null;
				return true;
			}
			return false;
		}

		bool ReadWord(string word)
		{
			if (string.CompareOrdinal(text, index, word, 0, word.Length) != 0)
			{
				return false;
			}
			index += word.Length;
			return true;
		}

		bool ReadObject(out Hashtable table)
		{
			table = new Hashtable();
			index++;
			SkipWhitespace();
			if (!AtEnd && text[index] == '}')
			{
				index++;
				return true;
			}
			while (true)
			{
				SkipWhitespace();
				if (AtEnd || text[index] != '"')
				{
					return false;
				}
				string key;
				if (!ReadString(out key))
				{
					return false;
				}
				SkipWhitespace();
				if (AtEnd || text[index] != ':')
				{
					return false;
				}
				index++;
				object value;
				if (!ReadValue(out value))
				{
					return false;
				}
				table[key] = value;
				SkipWhitespace();
				if (AtEnd)
				{
					return false;
				}
				if (text[index] == ',')
				{
					index++;
					continue;
				}
				if (text[index] == '}')
				{
					index++;
					return true;
				}
				return false;
			}
		}

		bool ReadArray(out ArrayList list)
		{
			list = new ArrayList();
			index++;
			SkipWhitespace();
			if (!AtEnd && text[index] == ']')
			{
				index++;
				return true;
			}
			while (true)
			{
				object value;
				if (!ReadValue(out value))
				{
					return false;
				}
				list.Add(value);
				SkipWhitespace();
				if (AtEnd)
				{
					return false;
				}
				if (text[index] == ',')
				{
					index++;
					continue;
				}
				if (text[index] == ']')
				{
					index++;
					return true;
				}
				return false;
			}
		}

		bool ReadString(out string value)
		{
			value = null;
			StringBuilder builder = new StringBuilder();
			index++;
			while (!AtEnd)
			{
				char c = text[index++];
				if (c == '"')
				{
					value = builder.ToString();
					return true;
				}
				if (c != '\\')
				{
					builder.Append(c);
					continue;
				}
				if (AtEnd)
				{
					return false;
				}
				char e = text[index++];
				switch (e)
				{
					case '"':
					case '\\':
					case '/':
						builder.Append(e);
						break;
					case 'b':
						builder.Append('\b');
						break;
					case 'f':
						builder.Append('\f');
						break;
					case 'n':
						builder.Append('\n');
						break;
					case 'r':
						builder.Append('\r');
						break;
					case 't':
						builder.Append('\t');
						break;
					case 'u':
						int code;
						if (index + 4 > text.Length || !int.TryParse(text.Substring(index, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
						{
							return false;
						}
						builder.Append((char)code);
						index += 4;
						break;
					default:
						return false;
				}
			}
			return false;
		}

		bool ReadNumber(out double value)
		{
			int start = index;
			while (!AtEnd && "0123456789+-.eE".IndexOf(text[index]) >= 0)
			{
				index++;
			}
			return double.TryParse(text.Substring(start, index - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}
	}
}
