// Part of the stand-in for whydoidoit's Unity Serializer: the members of a type that make up its stored state, by the plugin's rules (and, in a saved level, the game's save-game attributes).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Serialization
{
	// Stored: public fields, public properties with a public getter and setter, and fields or properties of any access
	// marked [Serialize] or [SerializeField]; never static members, indexers, members marked [DoNotSerialize], scene
	// objects or delegates. Engine values (Vector3, Color, ...) and core structs (KeyValuePair, ...) keep all their fields. A name hidden by a derived class
	// is stored as "name@DeclaringType". In a saved level (SaveGameRules) members referring to scene objects are stored too, and members marked
	// [SaveGameSerializeExclude] or whose type holds nothing a saved level keeps are not.
	internal sealed class StoredMember
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<Type, StoredMember[]> byType = new Dictionary<Type, StoredMember[]>();
		static readonly Dictionary<Type, StoredMember[]> inLevelByType = new Dictionary<Type, StoredMember[]>();

		internal string Key;
		internal Type Type;
		internal Type Specialist;
		FieldInfo field;
		PropertyInfo property;

		internal object Get(object target)
		{
			return field != null ? field.GetValue(target) : property.GetValue(target, null);
		}

		internal void Set(object target, object value)
		{
			if(field != null)
				field.SetValue(target, value);
			else
				property.SetValue(target, value, null);
		}

		internal static StoredMember[] For(Type type)
		{
			return For(type, false);
		}

		internal static StoredMember[] For(Type type, bool inLevel)
		{
			Dictionary<Type, StoredMember[]> cache = inLevel ? inLevelByType : byType;
			StoredMember[] members;
			if(cache.TryGetValue(type, out members))
				return members;
			List<StoredMember> found = new List<StoredMember>();
			HashSet<string> names = new HashSet<string>();
			for(Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
			{
				if(t.Assembly == ValueKinds.EngineAssembly)
				{
					if(typeof(UnityEngine.Object).IsAssignableFrom(t))
						break;
					AddAllFields(t, found, names);
				}
				else if(t.IsValueType && t.Assembly == typeof(object).Assembly)
					AddAllFields(t, found, names);
				else
				{
					AddProperties(t, found, names, inLevel);
					AddFields(t, found, names, inLevel);
				}
			}
			// gathered from the most derived type back, each type's members last to first: turned round, base fields come first, as declared
			found.Reverse();
			members = found.ToArray();
			cache[type] = members;
			return members;
		}

		static void AddFields(Type t, List<StoredMember> found, HashSet<string> names, bool inLevel)
		{
			FieldInfo[] fields = t.GetFields(Declared);
			for(int i = fields.Length - 1; i >= 0; i--)
			{
				FieldInfo f = fields[i];
				if(f.IsLiteral || f.IsDefined(typeof(DoNotSerializeAttribute), true) || !Kept(f, f.FieldType, inLevel))
					continue;
				if(!f.IsPublic && !f.IsDefined(typeof(SerializeAttribute), true) && !f.IsDefined(typeof(SerializeField), true))
					continue;
				Add(f, f.FieldType, t, found, names);
			}
		}

		static void AddProperties(Type t, List<StoredMember> found, HashSet<string> names, bool inLevel)
		{
			PropertyInfo[] properties = t.GetProperties(Declared);
			for(int i = properties.Length - 1; i >= 0; i--)
			{
				PropertyInfo p = properties[i];
				if(p.GetIndexParameters().Length > 0 || !p.CanRead || !p.CanWrite)
					continue;
				if(p.IsDefined(typeof(DoNotSerializeAttribute), true) || !Kept(p, p.PropertyType, inLevel))
					continue;
				MethodInfo getter = p.GetGetMethod(true);
				MethodInfo setter = p.GetSetMethod(true);
				bool marked = p.IsDefined(typeof(SerializeAttribute), true) || p.IsDefined(typeof(SerializeField), true);
				if(!marked && !(getter.IsPublic && setter.IsPublic))
					continue;
				// an override or a property hidden by a derived class is stored once, by the derived one
				if(names.Contains(p.Name) && IsPropertyOf(found, p.Name))
					continue;
				Add(p, p.PropertyType, t, found, names);
			}
		}

		// A member of a type the data store keeps; in a saved level, one of a type the level keeps (scene objects included)
		static bool Kept(MemberInfo info, Type type, bool inLevel)
		{
			if(!inLevel)
				return !ValueKinds.IsSkipped(type);
			if(info.IsDefined(typeof(SaveGameSerializeExcludeAttribute), true))
				return false;
			return (typeof(UnityEngine.Object).IsAssignableFrom(type) || !ValueKinds.IsSkipped(type)) && SaveGameRules.MayStore(type);
		}

		// Vector3, Color, Rect, ... and the engine's other plain classes, KeyValuePair and the other structs of the core library: all their fields
		static void AddAllFields(Type t, List<StoredMember> found, HashSet<string> names)
		{
			FieldInfo[] fields = t.GetFields(Declared);
			for(int i = fields.Length - 1; i >= 0; i--)
			{
				FieldInfo f = fields[i];
				if(f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || ValueKinds.IsSkipped(f.FieldType))
					continue;
				Add(f, f.FieldType, t, found, names);
			}
		}

		// Stores a field or property that t declares, with the specialist it names (engine and core types name none)
		static void Add(MemberInfo info, Type type, Type t, List<StoredMember> found, HashSet<string> names)
		{
			StoredMember member = new StoredMember();
			member.field = info as FieldInfo;
			member.property = info as PropertyInfo;
			member.Type = type;
			member.Key = KeyFor(info.Name, t, names);
			SpecialistAttribute specialist = (SpecialistAttribute)Attribute.GetCustomAttribute(info, typeof(SpecialistAttribute));
			if(specialist != null)
				member.Specialist = specialist.Type;
			found.Add(member);
		}

		static bool IsPropertyOf(List<StoredMember> found, string name)
		{
			foreach(StoredMember member in found)
			{
				if(member.property != null && member.property.Name == name)
					return true;
			}
			return false;
		}

		static string KeyFor(string name, Type declaring, HashSet<string> names)
		{
			if(names.Add(name))
				return name;
			string key = name + "@" + declaring.Name;
			names.Add(key);
			return key;
		}
	}
}
