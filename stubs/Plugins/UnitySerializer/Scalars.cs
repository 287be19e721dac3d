// Part of the stand-in for whydoidoit's Unity Serializer: numbers, text, enums, dates, byte arrays and types as JSON values, and back.
using System;
using System.Globalization;
using System.Numerics;
using Newtonsoft.Json.Linq;

namespace Serialization
{
	internal static class Scalars
	{
		static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

		internal static JToken Write(object value)
		{
			if(value is string || value is bool)
				return new JValue(value);
			if(value is Enum)
				return new JValue(value.ToString());
			if(value is char)
				return new JValue(value.ToString());
			if(value is float)
				return new JValue((float)value);
			if(value is double)
				return new JValue((double)value);
			if(value is decimal)
				return new JValue(((decimal)value).ToString(Invariant));
			if(value is DateTime)
				return new JValue(((DateTime)value).ToString("o", Invariant));
			if(value is DateTimeOffset)
				return new JValue(((DateTimeOffset)value).ToString("o", Invariant));
			if(value is TimeSpan)
				return new JValue(((TimeSpan)value).ToString("c", Invariant));
			if(value is Guid)
				return new JValue(((Guid)value).ToString("D"));
			if(value is byte[])
				return new JValue(Convert.ToBase64String((byte[])value));
			if(value is Type)
				return new JValue(TypeNames.Name((Type)value));
			return new JValue(value);
		}

		// The value of a JSON value as the given type, or ValueKinds.Skip if it is no such value
		internal static object Read(JToken token, Type type)
		{
			JValue json = token as JValue;
			if(json == null)
				return ValueKinds.Skip;
			if(json.Type == JTokenType.Null)
				return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? ValueKinds.Skip : null;
			type = Nullable.GetUnderlyingType(type) ?? type;
			object raw = json.Value;
			string text = raw as string;
			try
			{
				if(type == typeof(string))
					return Convert.ToString(raw, Invariant);
				if(type.IsEnum)
					return text != null ? Enum.Parse(type, text, true) : Enum.ToObject(type, Convert.ToInt64(raw, Invariant));
				if(type == typeof(char) && text != null && text.Length == 1)
					return text[0];
				if(type == typeof(DateTime))
					return DateTime.Parse(text, Invariant, DateTimeStyles.RoundtripKind);
				if(type == typeof(DateTimeOffset))
					return DateTimeOffset.Parse(text, Invariant, DateTimeStyles.RoundtripKind);
				if(type == typeof(TimeSpan))
					return TimeSpan.ParseExact(text, "c", Invariant);
				if(type == typeof(Guid))
					return Guid.Parse(text);
				if(type == typeof(byte[]))
					return Convert.FromBase64String(text);
				if(typeof(Type).IsAssignableFrom(type))
				{
					Type named = TypeNames.Resolve(text);
					return named == null ? ValueKinds.Skip : named;
				}
				if(type == typeof(object))
					return raw;
				if(raw is BigInteger)
					raw = type == typeof(ulong) ? (object)(ulong)(BigInteger)raw : (object)(decimal)(BigInteger)raw;
				return Convert.ChangeType(raw, type, Invariant);
			}
			catch(Exception)
			{
				return ValueKinds.Skip;
			}
		}
	}
}
