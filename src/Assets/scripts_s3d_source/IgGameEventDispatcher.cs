using System;
using System.Collections.Generic;
using System.Reflection;

// Шина игровых событий: обработчики подписываются на все события,
// а Dispatch раздаёт событие перегрузкам OnGameEvent объекта по типу события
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

	// Удаление по равенству делегатов: подписчики удаляют новым делегатом на тот же метод
	public static void RmHandler(Action<GameEvent> handler)
	{
		handlers -= handler;
	}

	public static void Fire(GameEvent e)
	{
		if (e == null || handlers == null)
			return;

		// Обработчики могут подписываться и отписываться во время рассылки
		foreach (Action<GameEvent> handler in handlers.GetInvocationList())
			handler(e);
	}

	// Вызывает у target перегрузку OnGameEvent(<тип события>), самую точную по типу события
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
		lock (cache)
		{
			if (cache.TryGetValue(key, out method))
				return method;
		}

		// Перегрузки ищем по всей цепочке наследования, включая закрытые методы базовых классов.
		// Лучшая - с самым производным типом параметра; при равенстве - объявленная ниже в иерархии.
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

		lock (cache)
			cache[key] = method;
		return method;
	}
}
