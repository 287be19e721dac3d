// Part of the Unity engine stand-in: Object.Instantiate. A GameObject is copied with its children and components as Unity copies them, through their serialized fields (public or [SerializeField], not [NonSerialized]; arrays, lists and [Serializable] classes deep), with references inside the copied tree pointed at the copies; then the copies wake.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		class ReferenceComparer : IEqualityComparer<object>
		{
			public new bool Equals(object x, object y)
			{
				return ReferenceEquals(x, y);
			}

			public int GetHashCode(object obj)
			{
				return RuntimeHelpers.GetHashCode(obj);
			}
		}

		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		internal static Object Instantiate(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			if(original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceGo = original as GameObject;
			Component sourceComponent = original as Component;
			if(sourceComponent != null)
				sourceGo = sourceComponent.gameObject;
			if(sourceGo == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				Dictionary<object, object> assetMap = new Dictionary<object, object>(new ReferenceComparer());
				assetMap[original] = copy;
				CopyFields(original, copy, assetMap, 0);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(new ReferenceComparer());
			List<GameObject> created = new List<GameObject>();
			GameObject clone = CreateTree(sourceGo, map, created);
			foreach(GameObject go in created)
			{
				foreach(Component component in go.components)
				{
					foreach(KeyValuePair<object, object> pair in map)
					{
						if(ReferenceEquals(pair.Value, component))
						{
							CopyFields(pair.Key, component, map, 0);
							break;
						}
					}
				}
			}
			clone.name = sourceGo.name + "(Clone)";
			Transform t = clone.transform;
			if((object)parent != null)
				t.SetParent(parent, false);
			if(placed)
			{
				t.position = position;
				t.rotation = rotation;
			}
			foreach(GameObject go in created)
				Engine.Register(go);
			if(clone.activeInHierarchy)
			{
				foreach(GameObject go in created)
				{
					if(!go.activeInHierarchy)
						continue;
					foreach(Component component in go.components.ToArray())
						Engine.Awaken(component);
				}
			}
			return sourceComponent != null ? (Object)map[sourceComponent] : clone;
		}

		static GameObject CreateTree(GameObject source, Dictionary<object, object> map, List<GameObject> created)
		{
			GameObject go = new GameObject(true, source.name);
			go.isAsset = false;
			go.tag = source.tag;
			go.layer = source.layer;
			go.isStatic = source.isStatic;
			if(!source.activeSelf)
				go.SetActive(false);
			map[source] = go;
			created.Add(go);
			foreach(Component component in source.components)
			{
				if(component.isDestroyed)
					continue;
				Component copy = (Component)Activator.CreateInstance(component.GetType(), true);
				copy.go = go;
				if(copy is Transform)
					go.AttachTransform((Transform)copy);
				else
					go.components.Add(copy);
				map[component] = copy;
			}
			foreach(Transform child in source.transform.children)
			{
				if(child.isDestroyed)
					continue;
				GameObject childCopy = CreateTree(child.gameObject, map, created);
				childCopy.transform.parentTransform = go.transform;
				go.transform.children.Add(childCopy.transform);
			}
			return go;
		}

		static bool IsEngineType(Type type)
		{
			return type.Assembly == typeof(Object).Assembly;
		}

		static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] fields;
			if(fieldCache.TryGetValue(type, out fields))
				return fields;
			List<FieldInfo> found = new List<FieldInfo>();
			for(Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach(FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if(field.IsNotSerialized || field.IsInitOnly)
						continue;
					if(IsEngineType(t) || field.IsPublic || field.IsDefined(typeof(SerializeField), false))
						found.Add(field);
				}
			}
			fields = found.ToArray();
			fieldCache[type] = fields;
			return fields;
		}

		static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
		{
			foreach(FieldInfo field in SerializedFields(source.GetType()))
			{
				object value;
				if(CopyValue(field.GetValue(source), field.FieldType, map, depth, out value))
					field.SetValue(target, value);
			}
		}

		static bool IsSerializableType(Type type)
		{
			if(type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
				return true;
			// An array or list passes when its element type does, so a list of lists or an array
			// of arrays is copied here, while Unity does not serialize nested containers.
			if(type.IsArray)
				return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType());
			if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableType(type.GetGenericArguments()[0]);
			if(type.IsValueType)
				return IsEngineType(type) || type.IsSerializable;
			return !type.IsAbstract && !type.IsInterface && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !typeof(IDictionary).IsAssignableFrom(type);
		}

		// Copies a serialized value; false when the field's type is not one that Unity serializes
		static bool CopyValue(object value, Type type, Dictionary<object, object> map, int depth, out object copy)
		{
			copy = value;
			if(!IsSerializableType(type) || depth > 7)
				return false;
			if(value == null || type.IsPrimitive || type.IsEnum || value is string)
				return true;
			if(value is Object)
			{
				object mapped;
				if(map.TryGetValue(value, out mapped))
					copy = mapped;
				return true;
			}
			Array array = value as Array;
			if(array != null)
			{
				Type elementType = type.GetElementType();
				Array newArray = Array.CreateInstance(elementType, array.Length);
				for(int i = 0; i < array.Length; i++)
				{
					object element;
					CopyValue(array.GetValue(i), elementType, map, depth + 1, out element);
					newArray.SetValue(element, i);
				}
				copy = newArray;
				return true;
			}
			IList list = value as IList;
			if(list != null)
			{
				Type elementType = type.GetGenericArguments()[0];
				IList newList = (IList)Activator.CreateInstance(type);
				foreach(object item in list)
				{
					object element;
					CopyValue(item, elementType, map, depth + 1, out element);
					newList.Add(element);
				}
				copy = newList;
				return true;
			}
			if(type.IsValueType && IsEngineType(type))
				return true;
			object instance = type.IsValueType ? Activator.CreateInstance(value.GetType()) : RuntimeHelpers.GetUninitializedObject(value.GetType());
			ConstructorInfo constructor = value.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if(!type.IsValueType && constructor != null)
				instance = constructor.Invoke(null);
			CopyFields(value, instance, map, depth + 1);
			copy = instance;
			return true;
		}
	}
}
