// Stand-in for UnityEngine.ScriptableObject (Unity engine): a data object that lives outside the scene.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject obj = (ScriptableObject)Activator.CreateInstance(type, true);
			Messages.Call(obj, "Awake", null, false);
			Messages.Call(obj, "OnEnable", null, false);
			return obj;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}
	}
}
