using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

// Reads objects from the decoded JSON tables of the game data (MiniJSON: Hashtable rows,
// ArrayList lists, cells as strings, numbers or booleans) and writes them back.
// Each field of the object is read from the cell named as the field (the exact name first,
// then the name in any case). A cell that is missing or can not be read leaves the field as it is,
// or, with [DefaultValueDatabaseLoad], gives the field the default value its type declares.
// [EnumMaskDatabaseLoad(enum)] reads an int field as a list of names of the enum OR-ed together;
// [SkipAutoDatabaseLoad] fields are never read nor written.
// Lists in a cell are an array or a string of items separated by spaces, commas or semicolons.
public static class IgDatabaseHelper
{
	static readonly char[] listSeparators = new char[] { ' ', ',', ';', '\t', '\n', '\r' };
	static readonly char[] maskSeparators = new char[] { ' ', ',', ';', '|', '+', '\t', '\n', '\r' };

	#region Objects

	public static T[] LoadObjectsArray<T>(object data)
	{
		ArrayList rows = data as ArrayList;
		if (rows == null)
			return null;

		List<T> result = new List<T>();
		foreach (object row in rows)
		{
			Hashtable table = row as Hashtable;
			if (table == null)
				continue;

			object obj = Activator.CreateInstance(typeof(T), true);
			ReadObjectFields(obj, table);
			result.Add((T)obj);
		}
		return result.ToArray();
	}

	public static void ReadObjectFields(object obj, Hashtable table)
	{
		if (obj == null || table == null)
			return;

		Dictionary<string, object> cells = MakeCells(table);
		object defaults = null;

		foreach (FieldInfo field in GetDataFields(obj.GetType()))
		{
			object cell;
			object value;
			if (FindCell(table, cells, field.Name, out cell) && TryConvert(cell, field.FieldType, GetEnumMaskType(field), out value))
			{
				field.SetValue(obj, value);
			}
			else if (field.IsDefined(typeof(DefaultValueDatabaseLoad), true))
			{
				if (defaults == null)
					defaults = MakeDefaults(obj.GetType());
				field.SetValue(obj, defaults != null ? field.GetValue(defaults) : DefaultOfType(field.FieldType));
			}
		}
	}

	public static Hashtable StoreObjectFields(object obj)
	{
		Hashtable table = new Hashtable();
		if (obj == null)
			return table;

		foreach (FieldInfo field in GetDataFields(obj.GetType()))
		{
			object value;
			if (TryStore(field.GetValue(obj), out value))
				table[field.Name] = value;
		}
		return table;
	}

	// Instance fields, public or not, except those marked [SkipAutoDatabaseLoad] and the backing fields of properties
	static IEnumerable<FieldInfo> GetDataFields(Type type)
	{
		foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			if (field.Name.StartsWith("<", StringComparison.Ordinal))
				continue;
			if (field.IsDefined(typeof(SkipAutoDatabaseLoad), true))
				continue;
			yield return field;
		}
	}

	static Type GetEnumMaskType(FieldInfo field)
	{
		EnumMaskDatabaseLoad mask = Attribute.GetCustomAttribute(field, typeof(EnumMaskDatabaseLoad)) as EnumMaskDatabaseLoad;
		return mask != null ? mask.enumType : null;
	}

	static object MakeDefaults(Type type)
	{
		try
		{
			return Activator.CreateInstance(type, true);
		}
		catch (MissingMethodException)
		{
			return null;
		}
	}

	// The game's own types that hold data (not engine objects nor delegates)
	static bool IsDataType(Type type)
	{
		return type.Assembly == typeof(IgDatabaseHelper).Assembly
			&& !typeof(UnityEngine.Object).IsAssignableFrom(type)
			&& !typeof(Delegate).IsAssignableFrom(type);
	}

	static object DefaultOfType(Type type)
	{
		return type.IsValueType ? Activator.CreateInstance(type) : null;
	}

	#endregion

	#region Cells

	public static string GetString(Hashtable table, string key)
	{
		object cell;
		object value;
		if (!FindCell(table, key, out cell) || !TryConvert(cell, typeof(string), null, out value))
			return null;
		return (string)value;
	}

	public static bool GetBool(Hashtable table, string key)
	{
		return GetValue(table, key, false);
	}

	public static float GetFloat(Hashtable table, string key)
	{
		return GetValue(table, key, 0f);
	}

	public static T GetEnum<T>(Hashtable table, string key)
	{
		return GetValue(table, key, default(T));
	}

	public static string[] GetStringArray(Hashtable table, string key)
	{
		object cell;
		object value;
		if (!FindCell(table, key, out cell) || !TryConvert(cell, typeof(string[]), null, out value))
			return null;
		return (string[])value;
	}

	static T GetValue<T>(Hashtable table, string key, T defaultValue)
	{
		object cell;
		object value;
		if (!FindCell(table, key, out cell) || !TryConvert(cell, typeof(T), null, out value))
			return defaultValue;
		return (T)value;
	}

	static bool FindCell(Hashtable table, string key, out object cell)
	{
		return FindCell(table, null, key, out cell);
	}

	// cells: the table by names in any case, made once for reading a whole object
	static bool FindCell(Hashtable table, Dictionary<string, object> cells, string key, out object cell)
	{
		cell = null;
		if (table == null || key == null)
			return false;

		if (table.ContainsKey(key))
			cell = table[key];
		else if (cells != null)
			cells.TryGetValue(key, out cell);
		else
		{
			foreach (DictionaryEntry entry in table)
			{
				string name = entry.Key as string;
				if (name != null && string.Equals(name, key, StringComparison.OrdinalIgnoreCase))
				{
					cell = entry.Value;
					break;
				}
			}
		}
		return cell != null;
	}

	static Dictionary<string, object> MakeCells(Hashtable table)
	{
		Dictionary<string, object> cells = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		foreach (DictionaryEntry entry in table)
		{
			string name = entry.Key as string;
			if (name != null && !cells.ContainsKey(name))
				cells[name] = entry.Value;
		}
		return cells;
	}

	#endregion

	#region Reading values

	static bool TryConvert(object cell, Type type, Type enumMaskType, out object value)
	{
		value = null;
		if (cell == null)
			return false;

		if (enumMaskType != null)
			return TryConvertEnumMask(cell, enumMaskType, type, out value);

		if (type == typeof(string))
		{
			if (cell is Hashtable || cell is ArrayList)
				return false;
			value = Convert.ToString(cell, CultureInfo.InvariantCulture);
			return true;
		}

		if (type == typeof(bool))
			return TryConvertBool(cell, out value);

		if (type.IsEnum)
			return TryConvertEnum(cell, type, out value);

		if (type.IsPrimitive || type == typeof(decimal))
			return TryConvertNumber(cell, type, out value);

		if (type == typeof(IgExpression))
			return TryConvertExpression(cell, out value);

		if (type.IsArray)
		{
			Type elementType = type.GetElementType();
			IList items;
			if (!TryConvertList(cell, elementType, out items))
				return false;
			Array array = Array.CreateInstance(elementType, items.Count);
			items.CopyTo(array, 0);
			value = array;
			return true;
		}

		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
		{
			IList items;
			if (!TryConvertList(cell, type.GetGenericArguments()[0], out items))
				return false;
			value = items;
			return true;
		}

		// An object of its own: a table of its fields
		Hashtable table = cell as Hashtable;
		if (table != null && IsDataType(type) && !type.IsAbstract)
		{
			object obj = MakeDefaults(type);
			if (obj == null)
				return false;
			ReadObjectFields(obj, table);
			value = obj;
			return true;
		}

		return false;
	}

	static bool TryConvertBool(object cell, out object value)
	{
		value = null;
		if (cell is bool)
		{
			value = cell;
			return true;
		}

		string text = cell as string;
		if (text == null)
		{
			if (!(cell is IConvertible))
				return false;
			value = Convert.ToDouble(cell, CultureInfo.InvariantCulture) != 0.0;
			return true;
		}

		switch (text.Trim().ToLowerInvariant())
		{
		case "":
		case "0":
		case "false":
		case "no":
			value = false;
			return true;
		case "1":
		case "true":
		case "yes":
			value = true;
			return true;
		}

		double number;
		if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			return false;
		value = number != 0.0;
		return true;
	}

	static bool TryConvertNumber(object cell, Type type, out object value)
	{
		value = null;
		double number;

		string text = cell as string;
		if (text != null)
		{
			if (!double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				return false;
		}
		else if (cell is IConvertible && !(cell is bool))
		{
			number = Convert.ToDouble(cell, CultureInfo.InvariantCulture);
		}
		else
		{
			return false;
		}

		try
		{
			value = Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
			return true;
		}
		catch (OverflowException)
		{
			return false;
		}
		catch (InvalidCastException)
		{
			return false;
		}
	}

	static bool TryConvertEnum(object cell, Type type, out object value)
	{
		value = null;
		string text = cell as string;
		if (text == null)
		{
			if (!(cell is IConvertible) || cell is bool)
				return false;
			value = Enum.ToObject(type, Convert.ToInt64(cell, CultureInfo.InvariantCulture));
			return true;
		}

		text = text.Trim();
		if (text.Length == 0)
			return false;

		try
		{
			value = Enum.Parse(type, text, true);
			return true;
		}
		catch (ArgumentException)
		{
			return false;
		}
		catch (OverflowException)
		{
			return false;
		}
	}

	static bool TryConvertEnumMask(object cell, Type enumType, Type type, out object value)
	{
		value = null;
		long mask = 0;

		string text = cell as string;
		if (text == null)
		{
			if (!(cell is IConvertible) || cell is bool)
				return false;
			mask = Convert.ToInt64(cell, CultureInfo.InvariantCulture);
		}
		else
		{
			foreach (string name in text.Split(maskSeparators, StringSplitOptions.RemoveEmptyEntries))
			{
				try
				{
					mask |= Convert.ToInt64(Enum.Parse(enumType, name, true), CultureInfo.InvariantCulture);
				}
				catch (ArgumentException)
				{
					return false;
				}
			}
		}

		return TryConvertNumber(mask, type, out value);
	}

	static bool TryConvertExpression(object cell, out object value)
	{
		value = null;
		if (cell is Hashtable || cell is ArrayList || cell is bool)
			return false;

		try
		{
			value = IgExpression.Parse(Convert.ToString(cell, CultureInfo.InvariantCulture));
			return true;
		}
		catch (FormatException)
		{
			return false;
		}
	}

	static bool TryConvertList(object cell, Type elementType, out IList items)
	{
		items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));

		IEnumerable source = cell as ArrayList;
		if (source == null)
		{
			string text = cell as string;
			if (text == null)
				return false;
			source = text.Split(listSeparators, StringSplitOptions.RemoveEmptyEntries);
		}

		foreach (object item in source)
		{
			object value;
			if (!TryConvert(item, elementType, null, out value))
				return false;
			items.Add(value);
		}
		return true;
	}

	#endregion

	#region Writing values

	// Values as the JSON tables hold them: strings, numbers, booleans, lists and tables
	static bool TryStore(object value, out object stored)
	{
		stored = null;
		if (value == null)
			return false;

		Type type = value.GetType();

		if (value is string || value is bool || type.IsPrimitive || value is decimal)
		{
			stored = value;
			return true;
		}

		if (type.IsEnum || value is IgExpression)
		{
			stored = value.ToString();
			return true;
		}

		IList list = value as IList;
		if (list != null && (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))))
		{
			ArrayList items = new ArrayList();
			foreach (object item in list)
			{
				object storedItem;
				if (TryStore(item, out storedItem))
					items.Add(storedItem);
			}
			stored = items;
			return true;
		}

		// Objects of the game's own data types become tables of their fields
		if (IsDataType(type))
		{
			stored = StoreObjectFields(value);
			return true;
		}

		return false;
	}

	#endregion
}
