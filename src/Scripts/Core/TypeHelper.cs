using System;
using System.Reflection;

// Отражение типов одним набором вызовов на всех платформах
public static class TypeHelper
{
	public static Type BaseType(Type type)
	{
		return type.BaseType;
	}

	public static bool IsGenericType(Type type)
	{
		return type.IsGenericType;
	}

	public static bool IsAssignableFrom(Type type, Type from)
	{
		return from != null && type.IsAssignableFrom(from);
	}

	public static bool IsSubclassOf(Type type, Type baseType)
	{
		return type.IsSubclassOf(baseType);
	}

	public static Type[] GetNestedTypes(Type type)
	{
		return type.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic);
	}

	public static FieldInfo GetField(Type type, string name, BindingFlags flags)
	{
		return type.GetField(name, flags);
	}

	public static FieldInfo[] GetFields(Type type, BindingFlags flags)
	{
		return type.GetFields(flags);
	}

	public static PropertyInfo GetProperty(Type type, string name, BindingFlags flags)
	{
		return type.GetProperty(name, flags);
	}

	public static MethodInfo GetGetMethod(PropertyInfo property)
	{
		return property.GetGetMethod();
	}

	public static bool IsDefined(MemberInfo member, Type attributeType, bool inherit)
	{
		return member.IsDefined(attributeType, inherit);
	}

	public static object[] GetCustomAttributes(MemberInfo member, bool inherit)
	{
		return member.GetCustomAttributes(inherit);
	}

	public static object[] GetCustomAttributes(MemberInfo member, Type attributeType, bool inherit)
	{
		return member.GetCustomAttributes(attributeType, inherit);
	}

	public static Attribute GetCustomAttribute(MemberInfo member, Type attributeType)
	{
		return Attribute.GetCustomAttribute(member, attributeType);
	}
}
