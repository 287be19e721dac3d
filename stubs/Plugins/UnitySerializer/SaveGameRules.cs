// Part of the stand-in for whydoidoit's Unity Serializer: what a saved level keeps by the game's save-game attributes, on top of the plugin's rules.
using System;
using UnityEngine;

namespace Serialization
{
	// A saved level keeps the components that their object's StoreInformation stores and whose type is marked
	// [SaveGameSerialize] (or [SaveGameCoroutineSerialize], the mission scripts). Below them it keeps values of scalar
	// types, engine and core structs, arrays and collections, types marked [SaveGameSerialize], implementations of
	// interfaces marked [SaveGameSerializeInterface], types a [Serializer] class stores, and references to the stored
	// objects and their components; a member marked [SaveGameSerializeExclude] or holding anything else is left out.
	internal static class SaveGameRules
	{
		internal static bool StoresComponent(StoreInformation store, Component component)
		{
			if(component is Transform || component is StoreInformation || !store.Stores(component))
				return false;
			Type type = component.GetType();
			return IsMarked(type) || type.IsDefined(typeof(SaveGameCoroutineSerializeAttribute), true);
		}

		// Whether a value of this (runtime) type is kept
		internal static bool StoresType(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if(typeof(UnityEngine.Object).IsAssignableFrom(type) || ValueKinds.IsScalar(type) || type.IsArray || ValueKinds.IsCollection(type))
				return true;
			if(ValueKinds.IsSkipped(type))
				return false;
			if(type.IsValueType && (type.Assembly == ValueKinds.EngineAssembly || type.Assembly == typeof(object).Assembly))
				return true;
			return IsMarked(type) || SerializationRegistry.FindExtension(type) != null;
		}

		// Whether a member declared with this type may hold a value that is kept (object, interfaces and abstract
		// classes are decided value by value)
		internal static bool MayStore(Type declared)
		{
			declared = Nullable.GetUnderlyingType(declared) ?? declared;
			if(declared == typeof(object) || declared.IsInterface || declared.IsAbstract)
				return true;
			if(declared.IsArray || ValueKinds.IsCollection(declared))
			{
				if(typeof(System.Collections.IDictionary).IsAssignableFrom(declared))
				{
					Type[] types = ValueKinds.DictionaryTypes(declared);
					return MayStore(types[0]) && MayStore(types[1]);
				}
				return MayStore(ValueKinds.ElementType(declared));
			}
			return StoresType(declared);
		}

		static bool IsMarked(Type type)
		{
			if(type.IsDefined(typeof(SaveGameSerializeAttribute), true) || type.IsDefined(typeof(SaveGameSerializeInterfaceAttribute), true))
				return true;
			foreach(Type face in type.GetInterfaces())
			{
				if(face.IsDefined(typeof(SaveGameSerializeInterfaceAttribute), false) || face.IsDefined(typeof(SaveGameSerializeAttribute), false))
					return true;
			}
			return false;
		}
	}
}
