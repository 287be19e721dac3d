// Stand-in for UnityEngine.Object (Unity engine): the base of every engine object, with Unity's "== null" for destroyed objects, Destroy, Instantiate and the Find calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int nextInstanceId = 1;

		[NonSerialized] int instanceId = nextInstanceId++;
		[NonSerialized] internal bool isDestroyed;
		[NonSerialized] string objectName = "";
		[NonSerialized] public HideFlags hideFlags;

		public string name
		{
			get
			{
				Component component = this as Component;
				return component != null && (object)component.gameObject != null ? component.gameObject.name : objectName;
			}
			set
			{
				Component component = this as Component;
				if(component != null && (object)component.gameObject != null)
					component.gameObject.name = value;
				else
					objectName = value ?? "";
			}
		}

		public int GetInstanceID()
		{
			return instanceId;
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		public override bool Equals(object other)
		{
			Object obj = other as Object;
			if(other != null && (object)obj == null)
				return false;
			return (object)obj == null ? isDestroyed : ReferenceEquals(this, obj);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		static bool IsNull(Object obj)
		{
			return ReferenceEquals(obj, null) || obj.isDestroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x);
			bool yNull = IsNull(y);
			if(xNull || yNull)
				return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if(IsNull(obj) || RefusedAsset(obj, false))
				return;
			Engine.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if(IsNull(obj) || RefusedAsset(obj, allowDestroyingAssets))
				return;
			Engine.DestroyNow(obj);
		}

		// An asset (a prefab loaded from Resources, or referenced as one, and its parts) is not destroyed unless allowed: the error is logged
		static bool RefusedAsset(Object obj, bool allowDestroyingAssets)
		{
			GameObject go = obj is Component ? ((Component)obj).gameObject : obj as GameObject;
			if(allowDestroyingAssets || (object)go == null || !go.isAsset)
				return false;
			Debug.LogError("Destroying assets is not permitted to avoid data loss.");
			return true;
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void DestroyObject(Object obj, float t)
		{
			Destroy(obj, t);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if((object)go == null && target is Component)
				go = ((Component)target).gameObject;
			if((object)go != null)
				go.transform.root.gameObject.keepOnLoad = true;
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, null, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, null, true, position, rotation);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Cloner.Instantiate(original, parent, false, Vector3.zero, Quaternion.identity);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, parent);
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach(GameObject go in Engine.SceneObjects())
			{
				if(!go.activeInHierarchy)
					continue;
				if(type.IsInstanceOfType(go))
					found.Add(go);
				foreach(Component component in go.components)
				{
					if(type.IsInstanceOfType(component) && !component.isDestroyed)
						found.Add(component);
				}
			}
			if(!typeof(Object).IsAssignableFrom(type))
				return found.ToArray();
			Array typed = Array.CreateInstance(type, found.Count);
			Array.Copy(found.ToArray(), typed, found.Count);
			return (Object[])typed;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
		}

		internal void MarkDestroyed()
		{
			isDestroyed = true;
		}
	}
}
