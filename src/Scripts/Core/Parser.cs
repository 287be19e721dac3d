using System.Globalization;

namespace System
{
	// Разбор чисел независимо от языка системы
	public static class Parser
	{
		public static bool ParseFloat(string s, out float value)
		{
			value = 0f;
			return s != null && float.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}
	}
}
