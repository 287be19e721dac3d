using System;
using System.Text;

public static class IgStringExtensions
{
	// Пустая строка или одни пробелы
	public static bool IsBlank(this string s)
	{
		return s == null || s.Trim().Length == 0;
	}

	// Строка с содержанием
	public static bool IsValuable(this string s)
	{
		return !IsBlank(s);
	}

	public static bool EqualsIgnoreCase(this string s, string other)
	{
		return string.Equals(s, other, StringComparison.OrdinalIgnoreCase);
	}

	public static byte[] ToBytesArray(this string s)
	{
		return Encoding.UTF8.GetBytes(s);
	}

	public static string FromBytesArray(this byte[] bytes)
	{
		return Encoding.UTF8.GetString(bytes);
	}
}
