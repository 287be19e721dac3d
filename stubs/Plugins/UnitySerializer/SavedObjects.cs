// Part of the stand-in for whydoidoit's Unity Serializer: the objects of a saved level by their place in the save; a reference to one of them (or to one of its components) is stored as that place.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Serialization
{
	internal sealed class SavedObjects
	{
		readonly Dictionary<GameObject, int> places = new Dictionary<GameObject, int>(ReferenceEqualityComparer.Instance);
		readonly IList<GameObject> objects;

		internal SavedObjects(IList<GameObject> objects)
		{
			this.objects = objects;
			for(int i = 0; i < objects.Count; i++)
			{
				if((object)objects[i] != null)
					places[objects[i]] = i;
			}
		}

		// {"$go": n} for an object, {"$go": n, "$c": type, "$i": k} for its k-th component of that type, JSON null for a
		// destroyed object; null when the object is not stored
		internal JToken Reference(UnityEngine.Object value)
		{
			if(value == null)
				return JValue.CreateNull();
			Component component = value as Component;
			GameObject go = component != null ? component.gameObject : value as GameObject;
			int place;
			if((object)go == null || !places.TryGetValue(go, out place))
				return null;
			JObject reference = new JObject();
			reference["$go"] = place;
			if(component != null)
			{
				reference["$c"] = TypeNames.Name(component.GetType());
				reference["$i"] = Array.IndexOf(go.GetComponents(component.GetType()), component);
			}
			return reference;
		}

		// The object or component a reference names, or ValueKinds.Skip
		internal object Resolve(JObject reference, Type declared)
		{
			int place = (int)reference["$go"];
			GameObject go = place >= 0 && place < objects.Count ? objects[place] : null;
			if(go == null)
				return ValueKinds.Skip;
			object found = go;
			JToken typeName;
			if(reference.TryGetValue("$c", out typeName))
			{
				Type type = TypeNames.Resolve((string)typeName);
				Component[] components = type == null ? new Component[0] : go.GetComponents(type);
				int index = (int)reference["$i"];
				found = index >= 0 && index < components.Length ? components[index] : null;
			}
			return found != null && declared.IsInstanceOfType(found) ? found : ValueKinds.Skip;
		}
	}
}
