// Part of the Unity engine stand-in: finds a message (Awake, Update, SendMessage, Invoke ...) by name on the most derived type, public or private, and calls it as Unity does, logging what it throws.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		internal static readonly object NotFound = new object();

		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		static MethodInfo[] Find(Type type, string name)
		{
			Dictionary<string, MethodInfo[]> methods;
			if(!cache.TryGetValue(type, out methods))
			{
				methods = new Dictionary<string, MethodInfo[]>();
				cache[type] = methods;
			}
			MethodInfo[] found;
			if(!methods.TryGetValue(name, out found))
			{
				found = new MethodInfo[0];
				for(Type t = type; t != null && found.Length == 0; t = t.BaseType)
				{
					List<MethodInfo> declared = new List<MethodInfo>();
					foreach(MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if(method.Name == name && !method.IsGenericMethodDefinition && method.GetParameters().Length <= 1)
							declared.Add(method);
					}
					found = declared.ToArray();
				}
				methods[name] = found;
			}
			return found;
		}

		static MethodInfo Choose(MethodInfo[] methods, object value)
		{
			MethodInfo best = null;
			foreach(MethodInfo method in methods)
			{
				ParameterInfo[] parameters = method.GetParameters();
				if(parameters.Length == 1 && value != null && parameters[0].ParameterType.IsInstanceOfType(value))
					return method;
				if(best == null || (value == null ? parameters.Length == 0 : parameters.Length == 1))
					best = method;
			}
			return best;
		}

		// Calls the message; returns NotFound when the target has no such method. A returned IEnumerator is run as a coroutine unless raw is asked.
		internal static object Call(object target, string name, object value, bool raw)
		{
			MethodInfo method = Choose(Find(target.GetType(), name), value);
			if(method == null)
				return NotFound;
			ParameterInfo[] parameters = method.GetParameters();
			object[] args = null;
			if(parameters.Length == 1)
			{
				Type parameterType = parameters[0].ParameterType;
				args = new object[] { value == null && parameterType.IsValueType ? Activator.CreateInstance(parameterType) : value };
			}
			object result;
			try
			{
				result = method.Invoke(target, args);
			}
			catch(TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
			catch(ArgumentException e)
			{
				Debug.LogException(e);
				return null;
			}
			IEnumerator routine = result as IEnumerator;
			MonoBehaviour behaviour = target as MonoBehaviour;
			if(!raw && routine != null && behaviour != null)
				Engine.StartCoroutine(behaviour, routine, name);
			return result;
		}

		internal static bool SendToObject(GameObject go, string name, object value)
		{
			bool received = false;
			foreach(Component component in go.components.ToArray())
			{
				if(component is MonoBehaviour && !component.isDestroyed && Call(component, name, value, false) != NotFound)
					received = true;
			}
			return received;
		}
	}
}
