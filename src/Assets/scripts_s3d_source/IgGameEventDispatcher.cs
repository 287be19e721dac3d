using System;
using System.Collections.Generic;
using System.Reflection;

// The bus of the game events: handlers hear every event fired, and Dispatch hands an event
// to the OnGameEvent overload of an object that takes the event's type
public class IgGameEventDispatcher
{
	public class GameEvent
	{
	}

	static Action<GameEvent> handlers;

	public static void AddHandler(Action<GameEvent> handler)
	{
		handlers += handler;
	}

	// Removed by delegate equality: the handlers remove themselves with a new delegate to the same method
	public static void RmHandler(Action<GameEvent> handler)
	{
		handlers -= handler;
	}

	public static void Fire(GameEvent e)
	{
		if (e == null || handlers == null)
			return;

		// handlers may come and go while the event goes round
		foreach (Action<GameEvent> handler in handlers.GetInvocationList())
			handler(e);
	}

	// Calls the target's OnGameEvent overload for the event's runtime type, the most derived one;
	// nothing if the target has none
	public static void Dispatch(object target, GameEvent e)
	{
		Invoke(target, e);
	}

	public static T Dispatch<T>(object target, GameEvent e)
	{
		object result = Invoke(target, e);
		return result is T ? (T) result : default(T);
	}

	static object Invoke(object target, GameEvent e)
	{
		if (target == null || e == null)
			return null;

		MethodInfo method = FindHandler(target.GetType(), e.GetType());
		if (method == null)
			return null;

		return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, new object[] { e }, null);
	}

	static readonly Dictionary<KeyValuePair<Type, Type>, MethodInfo> cache = new Dictionary<KeyValuePair<Type, Type>, MethodInfo>();

	static MethodInfo FindHandler(Type targetType, Type eventType)
	{
		var key = new KeyValuePair<Type, Type>(targetType, eventType);
		MethodInfo method;
		if (cache.TryGetValue(key, out method))
			return method;

		// The overloads are looked for up the whole class chain, private ones of the base classes too
		// (a subclass may declare its own, non-virtual ones). The best takes the most derived event type;
		// between equals the one declared lowest in the chain wins.
		int bestDepth = int.MaxValue;
		for (Type t = targetType; t != null; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name != "OnGameEvent" || m.IsGenericMethodDefinition)
					continue;
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length != 1)
					continue;
				Type p = ps[0].ParameterType;
				if (!typeof(GameEvent).IsAssignableFrom(p) || !p.IsAssignableFrom(eventType))
					continue;

				int depth = 0;
				for (Type et = eventType; et != p; et = et.BaseType)
					++depth;
				if (depth < bestDepth)
				{
					bestDepth = depth;
					method = m;
				}
			}
		}

		cache[key] = method;
		return method;
	}
}
