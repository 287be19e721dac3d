// Part of the stand-in for whydoidoit's Unity Serializer: which values are stored as they are, which are collections, and which are never stored.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Serialization
{
	internal static class ValueKinds
	{
		// What a reader gives back for a value it could not restore: the member keeps what it holds
		internal static readonly object Skip = new object();

		internal static readonly Assembly EngineAssembly = typeof(UnityEngine.Object).Assembly;

		static readonly Dictionary<Type, MethodInfo> adders = new Dictionary<Type, MethodInfo>();

		// Scene objects (kept by a level save, not by the data store), delegates, pointers and types marked [DoNotSerialize]
		internal static bool IsSkipped(Type type)
		{
			return typeof(UnityEngine.Object).IsAssignableFrom(type)
				|| typeof(Delegate).IsAssignableFrom(type)
				|| type.IsPointer
				|| type.IsByRef
				|| type == typeof(IntPtr)
				|| type == typeof(UIntPtr)
				|| type.IsDefined(typeof(DoNotSerializeAttribute), false);
		}

		// Values written as one JSON value
		internal static bool IsScalar(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive
				|| type.IsEnum
				|| type == typeof(string)
				|| type == typeof(decimal)
				|| type == typeof(DateTime)
				|| type == typeof(DateTimeOffset)
				|| type == typeof(TimeSpan)
				|| type == typeof(Guid)
				|| type == typeof(byte[])
				|| typeof(Type).IsAssignableFrom(type);
		}

		// Lists, dictionaries and the other collections of System.Collections: stored as their items
		internal static bool IsCollection(Type type)
		{
			if(type.IsArray || type == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(type))
				return false;
			if(typeof(IList).IsAssignableFrom(type) || typeof(IDictionary).IsAssignableFrom(type))
				return true;
			return Adder(type) != null;
		}

		// How an item goes into a collection that is no IList: ICollection<T>.Add, Enqueue or Push
		internal static MethodInfo Adder(Type type)
		{
			MethodInfo adder;
			if(adders.TryGetValue(type, out adder))
				return adder;
			if(type.Namespace != null && type.Namespace.StartsWith("System.Collections", StringComparison.Ordinal))
			{
				Type item = ElementType(type);
				Type collection = typeof(ICollection<>).MakeGenericType(item);
				if(collection.IsAssignableFrom(type))
					adder = collection.GetMethod("Add");
				if(adder == null)
					adder = type.GetMethod("Enqueue", new Type[] { item });
				if(adder == null)
					adder = type.GetMethod("Push", new Type[] { item });
			}
			adders[type] = adder;
			return adder;
		}

		// A stack enumerates from the top: its items go back in reverse
		internal static bool AddsReversed(MethodInfo adder)
		{
			return adder != null && adder.Name == "Push";
		}

		internal static Type ElementType(Type type)
		{
			if(type.IsArray)
				return type.GetElementType();
			Type found = GenericInterface(type, typeof(IEnumerable<>));
			return found == null ? typeof(object) : found.GetGenericArguments()[0];
		}

		internal static Type[] DictionaryTypes(Type type)
		{
			Type found = GenericInterface(type, typeof(IDictionary<,>));
			return found == null ? new Type[] { typeof(object), typeof(object) } : found.GetGenericArguments();
		}

		static Type GenericInterface(Type type, Type definition)
		{
			if(type.IsGenericType && type.GetGenericTypeDefinition() == definition)
				return type;
			foreach(Type face in type.GetInterfaces())
			{
				if(face.IsGenericType && face.GetGenericTypeDefinition() == definition)
					return face;
			}
			return null;
		}
	}
}
