// Part of the stand-in for whydoidoit's Unity Serializer: puts a state written by StateWriter back, into the given object at the top and into new objects below it (for a saved level, into its components, resolving references to its stored objects).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace Serialization
{
	// In a saved level one reader puts back all its components, in the order they were written, and a reference to a
	// stored object is resolved through SavedObjects.
	internal sealed class StateReader
	{
		readonly Dictionary<int, object> byId = new Dictionary<int, object>();
		readonly SavedObjects level;

		internal StateReader()
		{
		}

		internal StateReader(SavedObjects level)
		{
			this.level = level;
		}

		internal void ReadInto(JToken state, object target)
		{
			JObject obj = state as JObject;
			if(obj == null)
				throw new FormatException("The data holds no stored object state");
			Type type = target.GetType();
			SerializationRegistry.EnsureScanned(type.Assembly);
			Remember(obj, target);
			if(type.IsArray)
			{
				Array array = (Array)target;
				Array stored = ReadArray(obj, type) as Array;
				if(stored != null && stored.Rank == 1 && array.Rank == 1)
					Array.Copy(stored, array, Math.Min(stored.Length, array.Length));
			}
			else if(target is IDictionary)
			{
				((IDictionary)target).Clear();
				FillDictionary(obj, (IDictionary)target, type);
			}
			else if(target is IList && !((IList)target).IsFixedSize)
			{
				((IList)target).Clear();
				FillCollection(obj, target, type);
			}
			else
				ReadMembers(obj, target, type);
		}

		// The stored value as the declared type, or ValueKinds.Skip when it cannot be restored
		internal object Read(JToken token, Type declared)
		{
			if(token == null)
				return ValueKinds.Skip;
			Type plain = Nullable.GetUnderlyingType(declared) ?? declared;
			JObject obj = token as JObject;
			if(obj == null)
			{
				if(ValueKinds.IsScalar(plain) || token.Type == JTokenType.Null)
					return Scalars.Read(token, declared);
				// a string or bool stored where the declared type is object or an interface
				JValue json = token as JValue;
				object natural = json == null ? null : json.Value;
				return natural != null && plain.IsInstanceOfType(natural) ? natural : ValueKinds.Skip;
			}
			JToken part;
			if(level != null && obj.TryGetValue("$go", out part))
				return level.Resolve(obj, plain);
			if(obj.TryGetValue("$ref", out part))
			{
				object known;
				return byId.TryGetValue((int)part, out known) ? known : ValueKinds.Skip;
			}
			Type type = plain;
			if(obj.TryGetValue("$type", out part))
			{
				type = TypeNames.Resolve((string)part);
				if(type == null)
					return ValueKinds.Skip;
			}
			if(!plain.IsAssignableFrom(type) || ValueKinds.IsSkipped(type))
				return ValueKinds.Skip;
			if(obj.TryGetValue("$v", out part))
				return Scalars.Read(part, type);
			if(obj.TryGetValue("$ext", out part))
				return ReadExtension(obj, (JArray)part, type);
			if(type.IsArray)
				return ReadArray(obj, type);
			object instance = Create(type);
			if(instance == null)
				return ValueKinds.Skip;
			Remember(obj, instance);
			if(instance is IDictionary)
				FillDictionary(obj, (IDictionary)instance, type);
			else if(ValueKinds.IsCollection(type))
				FillCollection(obj, instance, type);
			else
				ReadMembers(obj, instance, type);
			return instance;
		}

		void ReadMembers(JObject obj, object target, Type type)
		{
			foreach(StoredMember member in StoredMember.For(type, level != null))
			{
				JToken token;
				if(!obj.TryGetValue(member.Key, out token))
					continue;
				object value;
				if(member.Specialist != null)
				{
					object stored = Read(token, typeof(object));
					if(stored == ValueKinds.Skip)
						continue;
					value = stored == null ? null : SerializationRegistry.GetSpecialist(member.Specialist).Deserialize(stored);
				}
				else
				{
					value = Read(token, member.Type);
					if(value == ValueKinds.Skip)
						continue;
				}
				try
				{
					member.Set(target, value);
				}
				catch(Exception e) when (e is ArgumentException || e is TargetInvocationException)
				{
					// a value the member does not take: it keeps what it holds
				}
			}
		}

		object ReadExtension(JObject obj, JArray items, Type type)
		{
			ISerializeObject extension = SerializationRegistry.FindExtension(type);
			if(extension == null)
				return ValueKinds.Skip;
			object[] data = new object[items.Count];
			for(int i = 0; i < data.Length; i++)
			{
				object item = Read(items[i], typeof(object));
				data[i] = item == ValueKinds.Skip ? null : item;
			}
			object result = extension.Deserialize(data, null);
			if(result != null)
				Remember(obj, result);
			return result;
		}

		object ReadArray(JObject obj, Type type)
		{
			JArray items = obj["$items"] as JArray;
			if(items == null)
				return ValueKinds.Skip;
			Type element = type.GetElementType();
			JArray dims = obj["$dims"] as JArray;
			Array array;
			if(dims == null)
				array = Array.CreateInstance(element, items.Count);
			else
			{
				int[] lengths = new int[dims.Count];
				for(int d = 0; d < lengths.Length; d++)
					lengths[d] = (int)dims[d];
				array = Array.CreateInstance(element, lengths);
			}
			Remember(obj, array);
			int[] index = new int[array.Rank];
			for(int i = 0; i < items.Count && i < array.Length; i++)
			{
				int rest = i;
				for(int d = array.Rank - 1; d >= 0; d--)
				{
					index[d] = rest % array.GetLength(d);
					rest /= array.GetLength(d);
				}
				object value = Read(items[i], element);
				if(value != ValueKinds.Skip)
					array.SetValue(value, index);
			}
			return array;
		}

		void FillDictionary(JObject obj, IDictionary dictionary, Type type)
		{
			JArray pairs = obj["$pairs"] as JArray;
			if(pairs == null)
				return;
			Type[] types = ValueKinds.DictionaryTypes(type);
			foreach(JToken token in pairs)
			{
				JArray pair = token as JArray;
				if(pair == null || pair.Count != 2)
					continue;
				object key = Read(pair[0], types[0]);
				object value = Read(pair[1], types[1]);
				if(key == null || key == ValueKinds.Skip || value == ValueKinds.Skip)
					continue;
				dictionary[key] = value;
			}
		}

		void FillCollection(JObject obj, object collection, Type type)
		{
			JArray items = obj["$items"] as JArray;
			if(items == null)
				return;
			Type element = ValueKinds.ElementType(type);
			List<object> values = new List<object>();
			foreach(JToken token in items)
			{
				object value = Read(token, element);
				if(value == ValueKinds.Skip)
					value = element.IsValueType ? Activator.CreateInstance(element) : null;
				values.Add(value);
			}
			IList list = collection as IList;
			if(list != null)
			{
				foreach(object value in values)
					list.Add(value);
				return;
			}
			MethodInfo adder = ValueKinds.Adder(type);
			if(ValueKinds.AddsReversed(adder))
				values.Reverse();
			foreach(object value in values)
				adder.Invoke(collection, new object[] { value });
		}

		void Remember(JObject obj, object value)
		{
			JToken id;
			if(obj.TryGetValue("$id", out id))
				byId[(int)id] = value;
		}

		// A new instance to restore into: from the type's [CreatorForInterface] creator, else its parameterless constructor, else blank
		static object Create(Type type)
		{
			ICreateObject creator = SerializationRegistry.FindCreator(type);
			if(creator != null)
			{
				object made = creator.Create(type);
				if(made != null && type.IsInstanceOfType(made))
					return made;
			}
			if(type.IsAbstract || type.IsInterface)
				return null;
			if(type.IsValueType)
				return Activator.CreateInstance(type);
			ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if(constructor != null)
			{
				try
				{
					return constructor.Invoke(null);
				}
				catch(TargetInvocationException)
				{
					// a constructor that needs the running game: the state alone makes the object
				}
			}
			return RuntimeHelpers.GetUninitializedObject(type);
		}
	}
}
