// Part of the stand-in for whydoidoit's Unity Serializer: writes an object's state as a JSON tree (Newtonsoft.Json), keeping shared references and cycles; for a saved level, the state of its components with references to its stored objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Serialization
{
	// An object is {"$id": n, "$type": name (when it is not the member's declared type), member: value, ...};
	// collections are {"$id", "$items": [...]}, dictionaries {"$id", "$pairs": [[key, value], ...]}, values stored
	// by a [Serializer] class {"$ext": [...]}, a value that is not of the declared type {"$type", "$v"}, and an
	// object met before {"$ref": n}. In a saved level (one writer for all its components, so that what they share stays
	// shared) a scene object is stored as a reference to a stored object (SavedObjects), by SaveGameRules.
	internal sealed class StateWriter
	{
		readonly Dictionary<object, int> ids = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
		readonly SavedObjects level;

		internal StateWriter()
		{
		}

		internal StateWriter(SavedObjects level)
		{
			this.level = level;
		}

		internal JToken WriteRoot(object target)
		{
			Type type = target.GetType();
			SerializationRegistry.EnsureScanned(type.Assembly);
			return Write(target, type, false);
		}

		// The state of a component of a saved level
		internal JToken WriteComponent(UnityEngine.Component component)
		{
			Type type = component.GetType();
			SerializationRegistry.EnsureScanned(type.Assembly);
			JObject obj = new JObject();
			WriteMembers(obj, component, type);
			return obj;
		}

		internal JToken Write(object value, Type declared)
		{
			return Write(value, declared, true);
		}

		// Whether the value is stored at all (a member holding another is left out, an item is stored as null)
		bool Stores(object value)
		{
			if(value == null)
				return true;
			if(level == null)
				return !ValueKinds.IsSkipped(value.GetType());
			UnityEngine.Object sceneObject = value as UnityEngine.Object;
			if(sceneObject != null)
				return level.Reference(sceneObject) != null;
			return SaveGameRules.StoresType(value.GetType());
		}

		JToken Write(object value, Type declared, bool useExtension)
		{
			if(value == null || !Stores(value))
				return JValue.CreateNull();
			if(level != null && value is UnityEngine.Object)
				return level.Reference((UnityEngine.Object)value);
			Type type = value.GetType();
			if(ValueKinds.IsSkipped(type))
				return JValue.CreateNull();
			Type plain = Nullable.GetUnderlyingType(declared) ?? declared;
			bool tagged = type != plain && !(value is Type && typeof(Type).IsAssignableFrom(plain));
			if(ValueKinds.IsScalar(type))
			{
				JToken scalar = Scalars.Write(value);
				if(!tagged || value is string || value is bool)
					return scalar;
				JObject wrapped = new JObject();
				wrapped["$type"] = TypeNames.Name(type);
				wrapped["$v"] = scalar;
				return wrapped;
			}
			int seen;
			if(!type.IsValueType && ids.TryGetValue(value, out seen))
			{
				JObject reference = new JObject();
				reference["$ref"] = seen;
				return reference;
			}
			JObject obj = new JObject();
			if(!type.IsValueType)
			{
				int id = ids.Count + 1;
				ids[value] = id;
				obj["$id"] = id;
			}
			if(tagged)
				obj["$type"] = TypeNames.Name(type);
			ISerializeObject extension = useExtension ? SerializationRegistry.FindExtension(type) : null;
			if(extension != null)
				obj["$ext"] = WriteItems(extension.Serialize(value), typeof(object));
			else if(type.IsArray)
				WriteArray(obj, (Array)value);
			else if(value is IDictionary)
				obj["$pairs"] = WritePairs((IDictionary)value, ValueKinds.DictionaryTypes(type));
			else if(ValueKinds.IsCollection(type))
				obj["$items"] = WriteItems((IEnumerable)value, ValueKinds.ElementType(type));
			else
				WriteMembers(obj, value, type);
			return obj;
		}

		void WriteMembers(JObject obj, object value, Type type)
		{
			foreach(StoredMember member in StoredMember.For(type, level != null))
			{
				object memberValue;
				try
				{
					memberValue = member.Get(value);
				}
				catch(TargetInvocationException)
				{
					continue;
				}
				if(member.Specialist != null)
				{
					ISpecialist specialist = SerializationRegistry.GetSpecialist(member.Specialist);
					obj[member.Key] = Write(memberValue == null ? null : specialist.Serialize(memberValue), typeof(object));
					continue;
				}
				// a scene object in a member typed object or interface stays out, as a scene object member does
				if(!Stores(memberValue))
					continue;
				obj[member.Key] = Write(memberValue, member.Type);
			}
		}

		void WriteArray(JObject obj, Array array)
		{
			Type element = array.GetType().GetElementType();
			if(array.Rank > 1)
			{
				JArray dims = new JArray();
				for(int d = 0; d < array.Rank; d++)
					dims.Add(array.GetLength(d));
				obj["$dims"] = dims;
			}
			obj["$items"] = WriteItems(array, element);
		}

		JArray WriteItems(IEnumerable items, Type element)
		{
			JArray json = new JArray();
			foreach(object item in items)
				json.Add(Write(item, element));
			return json;
		}

		JArray WritePairs(IDictionary dictionary, Type[] types)
		{
			JArray json = new JArray();
			foreach(DictionaryEntry entry in dictionary)
			{
				JArray pair = new JArray();
				pair.Add(Write(entry.Key, types[0]));
				pair.Add(Write(entry.Value, types[1]));
				json.Add(pair);
			}
			return json;
		}
	}
}
