using System;
using System.Collections.Generic;

using UnityEngine;

// Методы-расширения для объектов сцены, векторов, типов и массивов
public static class IgUtilsExtensions
{
	#region GameObject and Component

	// Компонент или настоящий null, если его нет
	public static T GetComponentIfExist<T>(this GameObject obj)
	{
		if(obj == null) return default(T);
		Component c = obj.GetComponent(typeof(T));
		return c != null ? (T)(object)c : default(T);
	}

	public static T GetComponentIfExist<T>(this Component component)
	{
		return component != null ? component.gameObject.GetComponentIfExist<T>() : default(T);
	}

	// Компоненты объекта и всех потомков, в том числе неактивных
	public static T[] GetComponentsRecursively<T>(this GameObject obj) where T : Component
	{
		return obj != null ? obj.GetComponentsInChildren<T>(true) : new T[0];
	}

	public static T GetComponentInChildrenSafe<T>(this GameObject obj) where T : Component
	{
		return Util.GetComponentInChildrenSafe<T>(obj);
	}

	public static GameObject InstantiateGameObject(this GameObject prefab)
	{
		return Util.InstantiateGameObject(prefab);
	}

	public static void DestroyImmediateSafe(this GameObject obj)
	{
		Util.DestroyImmediateSafe(obj);
	}

	public static bool IsActiveSafe(this GameObject obj)
	{
		return Util.IsActiveSafe(obj);
	}

	public static void SetActiveSafe(this GameObject obj, bool active)
	{
		Util.SetActiveSafe(obj, active);
	}

	public static void SetActiveSafe(this GameObject obj, bool active, bool synchronize)
	{
		Util.SetActiveSafe(obj, active, synchronize);
	}

	public static void SetActiveRecursivelySafe(this GameObject obj, bool active)
	{
		Util.SetActiveRecursivelySafe(obj, active);
	}

	public static void SetActiveRecursivelySafe(this Component component, bool active)
	{
		if(component != null)
			Util.SetActiveRecursivelySafe(component.gameObject, active);
	}

	public static void SetRenderableRecursively(this GameObject obj, bool renderable)
	{
		IgUtils.SetRenderableRecursively(obj, renderable);
	}

	public static void SetRenderableRecursively(this Component component, bool renderable)
	{
		if(component != null)
			IgUtils.SetRenderableRecursively(component.gameObject, renderable);
	}

	public static void SetRenderableFalseRecursively(this GameObject obj)
	{
		IgUtils.SetRenderableRecursively(obj, false);
	}

	// Потомок по имени (на любой глубине)
	public static GameObject FindChild(this GameObject obj, string name)
	{
		return obj != null ? IgUtils.FindGameObject(name, obj.transform) : null;
	}

	public static bool FindRecursively(this GameObject obj, IgUtils.FindAction action)
	{
		return IgUtils.FindRecursively(obj, action);
	}

	// Значение свойства материалов всех рендереров объекта и потомков
	public static void SetMaterialFactorResursively(this GameObject obj, string property, float value)
	{
		if(obj == null) return;
		foreach(Renderer r in obj.GetComponentsInChildren<Renderer>(true))
		{
			foreach(Material m in r.materials)
			{
				if(m != null && m.HasProperty(property))
					m.SetFloat(property, value);
			}
		}
	}

	// Замена шейдера from на to в материалах объекта и потомков
	public static void ChangeShaderResursively(this GameObject obj, Shader from, Shader to)
	{
		if(obj == null) return;
		foreach(Renderer r in obj.GetComponentsInChildren<Renderer>(true))
		{
			foreach(Material m in r.materials)
			{
				if(m != null && m.shader == from)
					m.shader = to;
			}
		}
	}

	// Оставляет на объекте только один компонент этого типа; false - этот компонент лишний и удален
	public static bool SinglePerObject(this Component component)
	{
		Component[] same = component.gameObject.GetComponents(component.GetType());
		if(same.Length > 0 && same[0] != component)
		{
			UnityEngine.Object.Destroy(component);
			return false;
		}
		return true;
	}

	public static int ChildCount(this Transform t)
	{
		return Util.ChildCount(t);
	}

	#endregion

	#region Animation

	// Проигрывает анимацию после текущих
	public static void PlayAnimationQueued(this Animation anim, string name)
	{
		if(anim.isPlaying)
			anim.PlayQueued(name, QueueMode.CompleteOthers);
		else
			anim.Play(name);
	}

	public static void SetEndOfAnimation(this GameObject obj)
	{
		IgUtils.SetEndOfAnimation(obj);
	}

	public static void ForeachRecursively(this Component c, IgUtils.ForeachAction action)
	{
		IgUtils.ForeachRecursively(c.gameObject, action);
	}

	// Ставит анимацию в ее конечный кадр
	public static void SetEndOfAnimation(this Animation anim, string clipName)
	{
		if(anim == null) return;
		AnimationState state = anim[clipName];
		if(state == null) return;

		anim.Stop();
		state.enabled = true;
		state.weight = 1f;
		state.normalizedTime = 1f;
		anim.Sample();
		state.enabled = false;
	}

	#endregion

	#region Vectors, types, strings

	public static Vector2 To2D(this Vector3 v)
	{
		return IgUtils.To2D(v);
	}

	public static System.Reflection.Assembly GetAssembly(this Type type)
	{
		return type.Assembly;
	}

	#endregion

	#region Arrays

	public static T[] ArrayClone<T>(this T[] array)
	{
		return IgUtils.ArrayClone(array);
	}

	public static bool ArrayContains<T>(this T[] array, T item)
	{
		return IgUtils.ArrayContains(array, item);
	}

	public static T[] ArraySlice<T>(this T[] array, Predicate<T> filter)
	{
		return IgUtils.ArraySlice(array, filter);
	}

	public static R[] ArraySlice<T, R>(this T[] array, Predicate<T> filter, Func<T, R> select)
	{
		return IgUtils.ArraySlice(array, filter, select);
	}

	public static void ArrayShuffle<T>(this T[] array)
	{
		IgUtils.ArrayShuffle(array);
	}

	public static int ArrayMinIndex<T>(this T[] array, Comparison<T> comparison)
	{
		return IgUtils.ArrayMinIndex(array, comparison);
	}

	public static int[] ArrayMinIndexes<T>(this T[] array, Comparison<T>[] comparisons)
	{
		return IgUtils.ArrayMinIndexes(array, comparisons);
	}

	// Индексы всех элементов, удовлетворяющих условию
	public static int[] ArrayFindAllIndexes<T>(this T[] array, Predicate<T> match)
	{
		List<int> result = new List<int>();
		if(array != null)
		{
			for(int i = 0; i < array.Length; ++i)
			{
				if(match(array[i]))
					result.Add(i);
			}
		}
		return result.ToArray();
	}

	// Переставляет элементы так, чтобы элементы одного класса шли подряд (классы - в порядке первого появления)
	public static void ArrayClasser<T, K>(this T[] array, Func<T, K> classOf)
	{
		if(array == null) return;
		T[] source = (T[])array.Clone();
		int n = 0;
		foreach(int[] group in IgUtils.ArrayClasserResult(source, classOf))
		{
			foreach(int i in group)
				array[n++] = source[i];
		}
	}

	#endregion
}
