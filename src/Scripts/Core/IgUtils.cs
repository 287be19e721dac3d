using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using UnityEngine;

// Общие утилиты: массивы, объекты сцены, текст и данные, системные сообщения
public static class IgUtils
{
	public delegate void ForeachAction(GameObject obj);
	public delegate bool FindAction(GameObject obj);		// true - найдено, обход прекращается
	public delegate bool EnumerateAction(GameObject obj);	// true - обходить и детей объекта

	#region Arrays

	public static bool IsArrayNone<T>(T[] array)
	{
		return array == null || array.Length == 0;
	}

	// Добавляет элемент, возвращает его индекс
	public static int ArrayAppend<T>(ref T[] array, T item)
	{
		int index = array == null ? 0 : array.Length;
		Array.Resize(ref array, index + 1);
		array[index] = item;
		return index;
	}

	// Добавляет элементы, возвращает индекс первого из них
	public static int ArrayAppend<T>(ref T[] array, params T[] items)
	{
		int index = array == null ? 0 : array.Length;
		if(items == null || items.Length == 0)
		{
			if(array == null) array = new T[0];
			return index;
		}
		Array.Resize(ref array, index + items.Length);
		Array.Copy(items, 0, array, index, items.Length);
		return index;
	}

	// Добавляет элемент, если его еще нет; возвращает индекс элемента
	public static int ArrayAppendUnique<T>(ref T[] array, T item)
	{
		int index = ArrayGetIndexOf(array, item);
		return index != -1 ? index : ArrayAppend(ref array, item);
	}

	public static void ArrayAppendUnique<T>(ref T[] array, T[] items)
	{
		if(items == null) return;
		foreach(T item in items)
			ArrayAppendUnique(ref array, item);
	}

	// Добавляет те элементы items, что удовлетворяют условию
	public static void ArrayAppendIf<T>(ref T[] array, T[] items, Predicate<T> condition)
	{
		if(items == null) return;
		foreach(T item in items)
		{
			if(condition(item))
				ArrayAppend(ref array, item);
		}
	}

	public static void ArrayPushFront<T>(ref T[] array, T item)
	{
		int length = array == null ? 0 : array.Length;
		T[] result = new T[length + 1];
		result[0] = item;
		if(length > 0)
			Array.Copy(array, 0, result, 1, length);
		array = result;
	}

	// Удаляет первое вхождение элемента
	public static bool ArrayRemove<T>(ref T[] array, T item)
	{
		int index = ArrayGetIndexOf(array, item);
		if(index == -1) return false;
		ArrayRemoveAt(ref array, index);
		return true;
	}

	public static void ArrayRemoveAt<T>(ref T[] array, int index)
	{
		if(array == null || index < 0 || index >= array.Length) return;
		T[] result = new T[array.Length - 1];
		Array.Copy(array, 0, result, 0, index);
		Array.Copy(array, index + 1, result, index, array.Length - index - 1);
		array = result;
	}

	// Удаляет все элементы, удовлетворяющие условию; true - что-то удалено
	public static bool ArrayRemoveIf<T>(ref T[] array, Predicate<T> match)
	{
		if(array == null) return false;
		int count = 0;
		for(int i = 0; i < array.Length; ++i)
		{
			if(!match(array[i]))
				array[count++] = array[i];
		}
		if(count == array.Length) return false;
		Array.Resize(ref array, count);
		return true;
	}

	// Заменяет на value все элементы, удовлетворяющие условию; true - что-то заменено
	public static bool ArrayReplaceIf<T>(T[] array, Predicate<T> match, T value)
	{
		if(array == null) return false;
		bool changed = false;
		for(int i = 0; i < array.Length; ++i)
		{
			if(match(array[i]))
			{
				array[i] = value;
				changed = true;
			}
		}
		return changed;
	}

	public static T[] ArrayClone<T>(T[] array)
	{
		return array == null ? null : (T[])array.Clone();
	}

	public static T[] ArrayConstruct<T>(int count) where T : new()
	{
		T[] result = new T[count];
		for(int i = 0; i < count; ++i)
			result[i] = new T();
		return result;
	}

	// Сравнение массивов; null равен пустому массиву. anyOrder - порядок элементов не важен
	public static bool ArrayCompare<T>(T[] a, T[] b, bool anyOrder)
	{
		int na = a == null ? 0 : a.Length;
		int nb = b == null ? 0 : b.Length;
		if(na != nb) return false;
		if(na == 0) return true;

		EqualityComparer<T> eq = EqualityComparer<T>.Default;
		if(!anyOrder)
		{
			for(int i = 0; i < na; ++i)
			{
				if(!eq.Equals(a[i], b[i]))
					return false;
			}
			return true;
		}

		bool[] used = new bool[nb];
		for(int i = 0; i < na; ++i)
		{
			int j = 0;
			while(j < nb && (used[j] || !eq.Equals(a[i], b[j])))
				++j;
			if(j == nb) return false;
			used[j] = true;
		}
		return true;
	}

	public static bool ArrayContains<T>(T[] array, T item)
	{
		return ArrayGetIndexOf(array, item) != -1;
	}

	public static bool ArrayContainsIf<T>(T[] array, Predicate<T> match)
	{
		return array != null && Array.FindIndex(array, match) != -1;
	}

	public static int ArrayGetIndexOf<T>(T[] array, T item)
	{
		if(array == null) return -1;
		EqualityComparer<T> eq = EqualityComparer<T>.Default;
		for(int i = 0; i < array.Length; ++i)
		{
			if(eq.Equals(array[i], item))
				return i;
		}
		return -1;
	}

	// Элементы по индексам
	public static T[] ArrayGetAt<T>(T[] array, int[] indexes)
	{
		if(indexes == null) return new T[0];
		T[] result = new T[indexes.Length];
		for(int i = 0; i < indexes.Length; ++i)
			result[i] = array[indexes[i]];
		return result;
	}

	// Записывает значение по индексу, расширяя массив при необходимости
	public static void ArraySetAt<T>(ref T[] array, T value, int index)
	{
		ArrayGrow(ref array, index + 1);
		array[index] = value;
	}

	// Увеличивает массив до размера не меньше size; true - размер изменился
	public static bool ArrayGrow<T>(ref T[] array, int size)
	{
		if(array != null && array.Length >= size) return false;
		Array.Resize(ref array, size);
		return true;
	}

	public static void ArrayFill<T>(ref T[] array, T value)
	{
		if(array == null) return;
		ArrayFill(array, 0, array.Length, value);
	}

	public static void ArrayFill<T>(T[] array, int start, int count, T value)
	{
		for(int i = start; i < start + count; ++i)
			array[i] = value;
	}

	public static void ArraySwap<T>(T[] array, int a, int b)
	{
		T tmp = array[a];
		array[a] = array[b];
		array[b] = tmp;
	}

	// Переносит элемент с позиции from на позицию to, сдвигая элементы между ними
	public static void ArraySwapInsert<T>(T[] array, int from, int to)
	{
		T item = array[from];
		if(from < to)
			Array.Copy(array, from + 1, array, from, to - from);
		else if(from > to)
			Array.Copy(array, to, array, to + 1, from - to);
		array[to] = item;
	}

	// Элементы, удовлетворяющие условию
	public static T[] ArraySlice<T>(T[] array, Predicate<T> filter)
	{
		if(array == null) return new T[0];
		return Array.FindAll(array, filter);
	}

	// Значения select от элементов, удовлетворяющих условию
	public static R[] ArraySlice<R, T>(T[] array, Predicate<T> filter, Func<T, R> select)
	{
		List<R> result = new List<R>();
		if(array != null)
		{
			foreach(T item in array)
			{
				if(filter(item))
					result.Add(select(item));
			}
		}
		return result.ToArray();
	}

	public static void ArrayShuffle<T>(T[] array)
	{
		if(array == null) return;
		ArrayShuffle(array, 0, array.Length);
	}

	// Перемешивает элементы в диапазоне [begin, end)
	public static void ArrayShuffle<T>(T[] array, int begin, int end)
	{
		for(int i = end - 1; i > begin; --i)
			ArraySwap(array, i, UnityEngine.Random.Range(begin, i + 1));
	}

	// Индекс минимального элемента (-1 для пустого массива)
	public static int ArrayMinIndex<T>(IList<T> array, Comparison<T> comparison)
	{
		return ArrayMinIndex(array, (x, y) => (float)comparison(x, y));
	}

	public static int ArrayMinIndex<T>(IList<T> array, Func<T, T, float> comparison)
	{
		if(array == null || array.Count == 0) return -1;
		int min = 0;
		for(int i = 1; i < array.Count; ++i)
		{
			if(comparison(array[i], array[min]) < 0)
				min = i;
		}
		return min;
	}

	// Индексы всех минимальных элементов: каждое следующее сравнение выбирает среди равных по предыдущим
	public static int[] ArrayMinIndexes<T>(T[] array, Comparison<T>[] comparisons)
	{
		if(array == null) return new int[0];
		List<int> candidates = new List<int>();
		for(int i = 0; i < array.Length; ++i)
			candidates.Add(i);

		foreach(Comparison<T> comparison in comparisons)
		{
			if(candidates.Count <= 1) break;
			int min = candidates[0];
			foreach(int i in candidates)
			{
				if(comparison(array[i], array[min]) < 0)
					min = i;
			}
			T minItem = array[min];
			candidates = candidates.FindAll(i => comparison(array[i], minItem) == 0);
		}
		return candidates.ToArray();
	}

	// Пара самых удаленных друг от друга элементов
	public static void ArrayDiameterIndexes<T, D>(T[] array, out int index0, out int index1, Func<T, T, D> distance) where D : IComparable<D>
	{
		index0 = -1;
		index1 = -1;
		if(array == null || array.Length == 0) return;
		index0 = 0;
		index1 = 0;
		D max = distance(array[0], array[0]);
		for(int i = 0; i < array.Length; ++i)
		{
			for(int j = i + 1; j < array.Length; ++j)
			{
				D d = distance(array[i], array[j]);
				if(d.CompareTo(max) > 0)
				{
					max = d;
					index0 = i;
					index1 = j;
				}
			}
		}
	}

	// Группы индексов элементов с одинаковым классом, в порядке первого появления класса
	public static List<int[]> ArrayClasserResult<T, K>(T[] array, Func<T, K> classOf)
	{
		List<int[]> result = new List<int[]>();
		if(array == null) return result;

		List<K> classes = new List<K>();
		List<List<int>> groups = new List<List<int>>();
		EqualityComparer<K> eq = EqualityComparer<K>.Default;
		for(int i = 0; i < array.Length; ++i)
		{
			K k = classOf(array[i]);
			int g = classes.FindIndex(c => eq.Equals(c, k));
			if(g == -1)
			{
				classes.Add(k);
				groups.Add(new List<int>());
				g = groups.Count - 1;
			}
			groups[g].Add(i);
		}
		foreach(List<int> group in groups)
			result.Add(group.ToArray());
		return result;
	}

	public static void Swap<T>(ref T a, ref T b)
	{
		T tmp = a;
		a = b;
		b = tmp;
	}

	// Битовое множество в массиве
	public static bool GetBitSet(uint[] bits, int index)
	{
		int word = index / 32;
		return bits != null && word < bits.Length && (bits[word] & (1u << (index % 32))) != 0;
	}

	public static void SetBitSet(ref uint[] bits, int index)
	{
		ArrayGrow(ref bits, index / 32 + 1);
		bits[index / 32] |= 1u << (index % 32);
	}

	#endregion

	#region Objects

	static Transform FindTransformIn(Transform parent, string name)
	{
		foreach(Transform child in parent)
		{
			if(child.name == name)
				return child;
			Transform found = FindTransformIn(child, name);
			if(found != null)
				return found;
		}
		return null;
	}

	// Поиск объекта по имени среди всех потомков
	public static Transform FindTransform(string name, Transform parent)
	{
		return parent == null ? null : FindTransformIn(parent, name);
	}

	public static GameObject FindGameObject(string name, Transform parent)
	{
		Transform t = FindTransform(name, parent);
		return t != null ? t.gameObject : null;
	}

	public static T FindComponent<T>(string name, GameObject parent) where T : Component
	{
		GameObject obj = parent != null ? FindGameObject(name, parent.transform) : null;
		return obj != null ? obj.GetComponent<T>() : null;
	}

	// Объект и все его потомки
	public static void ForeachRecursively(GameObject obj, ForeachAction action)
	{
		if(obj == null) return;
		action(obj);
		ForeachChildrenRecursively(obj, action);
	}

	// Все потомки объекта
	public static void ForeachChildrenRecursively(GameObject obj, ForeachAction action)
	{
		if(obj == null) return;
		foreach(GameObject child in Children(obj))
			ForeachRecursively(child, action);
	}

	// Непосредственные дети объекта
	public static void ForeachChildren(GameObject obj, ForeachAction action)
	{
		if(obj == null) return;
		foreach(GameObject child in Children(obj))
			action(child);
	}

	static GameObject[] Children(GameObject obj)
	{
		Transform t = obj.transform;
		GameObject[] children = new GameObject[t.childCount];
		for(int i = 0; i < children.Length; ++i)
			children[i] = t.GetChild(i).gameObject;
		return children;
	}

	// Обход объекта и потомков; в детей объекта заходим, только если action вернул true
	public static void Enumerate(GameObject obj, EnumerateAction action)
	{
		if(obj == null || !action(obj)) return;
		foreach(GameObject child in Children(obj))
			Enumerate(child, action);
	}

	// Поиск среди объекта и его потомков; true - найдено
	public static bool FindRecursively(GameObject obj, FindAction action)
	{
		if(obj == null) return false;
		if(action(obj)) return true;
		foreach(GameObject child in Children(obj))
		{
			if(FindRecursively(child, action))
				return true;
		}
		return false;
	}

	public static void SetActiveRecursively(GameObject obj, bool state)
	{
		Util.SetActiveRecursivelySafe(obj, state);
	}

	public static void SetRenderableRecursively(GameObject obj, bool renderable)
	{
		if(obj == null) return;
		foreach(Renderer r in obj.GetComponentsInChildren<Renderer>(true))
			r.enabled = renderable;
	}

	public static void SafeDestroy<T>(ref T obj) where T : UnityEngine.Object
	{
		if(obj != null)
			UnityEngine.Object.Destroy(obj);
		obj = null;
	}

	public static void SafeDestroyImmediate<T>(ref T obj) where T : UnityEngine.Object
	{
		if(obj != null)
			UnityEngine.Object.DestroyImmediate(obj);
		obj = null;
	}

	// Объект сцены, служивший образцом для создания экземпляра, больше не нужен
	public static void DestroyInstatiationSource(GameObject source)
	{
		DestroyInstatiationSource(source, false);
	}

	public static void DestroyInstatiationSource(GameObject source, bool immediate)
	{
		if(source == null) return;
		if(immediate)
			UnityEngine.Object.DestroyImmediate(source);
		else
			UnityEngine.Object.Destroy(source);
	}

	// Экземпляр префаба из ресурсов; с родителем - ребенком родителя,
	// resetLocal - с нулевыми локальными смещением и поворотом, иначе со смещением префаба
	public static GameObject InstantiatePrefab(string path, string name)
	{
		return InstantiatePrefab(path, name, null, false);
	}

	public static GameObject InstantiatePrefab(string path, string name, GameObject parent)
	{
		return InstantiatePrefab(path, name, parent, false);
	}

	public static GameObject InstantiatePrefab(string path, string name, GameObject parent, bool resetLocal)
	{
		GameObject prefab = IgSingletonClassic<IgResources>.i.Load(path) as GameObject;
		if(prefab == null) return null;

		GameObject obj = Util.InstantiateGameObject(prefab);
		if(!string.IsNullOrEmpty(name))
			obj.name = name;
		else
			obj.name = prefab.name;

		if(parent != null)
		{
			Transform t = obj.transform;
			Vector3 localPosition = prefab.transform.localPosition;
			Quaternion localRotation = prefab.transform.localRotation;
			Vector3 localScale = prefab.transform.localScale;
			t.parent = parent.transform;
			t.localPosition = resetLocal ? Vector3.zero : localPosition;
			t.localRotation = resetLocal ? Quaternion.identity : localRotation;
			t.localScale = localScale;
		}
		return obj;
	}

	public static GameObject InstantiatePrefabAtPosition(string path, string name, Vector3 position, Quaternion rotation)
	{
		GameObject obj = InstantiatePrefab(path, name);
		if(obj != null)
		{
			obj.transform.position = position;
			obj.transform.rotation = rotation;
		}
		return obj;
	}

	// Эффект-модель: ставится в точку, смотрит по направлению и живет lifeTime секунд
	public static GameObject PlayGeometricEffect(MonoBehaviour owner, string prefab, string name, Vector3 position, Vector3 direction, float lifeTime)
	{
		GameObject effect = InstantiatePrefab(prefab, name);
		if(effect == null) return null;

		effect.transform.position = position;
		if(direction.sqrMagnitude > 0f)
			effect.transform.rotation = Quaternion.LookRotation(direction);
		UnityEngine.Object.Destroy(effect, lifeTime);
		return effect;
	}

	// Ставит объект в конечное положение анимации
	public static void SetEndOfAnimation(GameObject obj)
	{
		if(obj == null || obj.animation == null || obj.animation.clip == null) return;
		SetEndOfAnimation(obj, obj.animation.clip.name);
	}

	public static void SetEndOfAnimation(GameObject obj, string clipName)
	{
		if(obj == null || obj.animation == null) return;
		obj.animation.SetEndOfAnimation(clipName);
	}

	// Середина между объектами: GameObject, Component, Vector3, IgCoord
	public static Vector3 Middle(params object[] objs)
	{
		return MiddleArray(objs);
	}

	public static Vector3 MiddleArray(object[] objs)
	{
		Vector3 sum = Vector3.zero;
		int count = 0;
		if(objs != null)
		{
			foreach(object obj in objs)
			{
				Vector3 pos;
				if(obj is GameObject && (obj as GameObject) != null)
					pos = (obj as GameObject).transform.position;
				else if(obj is Component && (obj as Component) != null)
					pos = (obj as Component).transform.position;
				else if(obj is Vector3)
					pos = (Vector3)obj;
				else if(obj is IgCoord)
					pos = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter((IgCoord)obj);
				else
					continue;
				sum += pos;
				++count;
			}
		}
		return count > 0 ? sum / count : Vector3.zero;
	}

	#endregion

	#region Geometry

	// Проекция на плоскость земли (x, z)
	public static Vector2 To2D(Vector3 v)
	{
		return new Vector2(v.x, v.z);
	}

	public static Vector3 To3D(Vector2 v)
	{
		return To3D(v, 0f);
	}

	public static Vector3 To3D(Vector2 v, float y)
	{
		return new Vector3(v.x, y, v.y);
	}

	public static Vector3 GetScreenCenter()
	{
		return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
	}

	public static void RotateAroundAxisLocal(Transform t, Vector3 axis, float angle)
	{
		t.localRotation = t.localRotation * Quaternion.AngleAxis(angle, axis);
	}

	#endregion

	#region Text and data

	// Текстовый ресурс (TextAsset) по пути в Resources; расширение в пути не нужно Resources.Load
	public static string LoadTextResource(string path)
	{
		if(string.IsNullOrEmpty(path)) return null;
		string resourcePath = Path.HasExtension(path) ? Path.ChangeExtension(path, null) : path;
		TextAsset asset = Resources.Load(resourcePath, typeof(TextAsset)) as TextAsset;
		return asset != null ? asset.text : null;
	}

	public static int ParseInt(string s)
	{
		int value;
		return s != null && int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
	}

	public static float ParseFloat(string s)
	{
		float value;
		return System.Parser.ParseFloat(s, out value) ? value : 0f;
	}

	public static bool ParseBool(string s)
	{
		if(s == null) return false;
		bool value;
		if(bool.TryParse(s.Trim(), out value)) return value;
		return ParseInt(s) != 0;
	}

	public static bool TryParseEnum<T>(string s, out T value) where T : struct
	{
		return Enum.TryParse(s, true, out value) && Enum.IsDefined(typeof(T), value);
	}

	// Маска с * и ? в регулярное выражение; null - в строке нет масок
	public static Regex MakeWildcard(string mask, bool caseSensitive)
	{
		if(mask == null || mask.IndexOfAny(new char[] { '*', '?' }) == -1) return null;
		string pattern = "^" + Regex.Escape(mask).Replace("\\*", ".*").Replace("\\?", ".") + "$";
		return new Regex(pattern, caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
	}

	public static string MakeUUID()
	{
		return Guid.NewGuid().ToString();
	}

	// Compares the days (the player's local dates): the advice pays once a day, and its taps start anew the next day
	public static int CompareDateTimeOffset(DateTimeOffset a, DateTimeOffset b)
	{
		return DateTime.Compare(a.LocalDateTime.Date, b.LocalDateTime.Date);
	}

	public static void WriteBytesToStream(byte[] bytes, Stream stream)
	{
		stream.Write(bytes, 0, bytes.Length);
	}

	public static void PlayerPrefsSave()
	{
		PlayerPrefs.Save();
	}

	// Время кадра, не зависящее от Time.timeScale (пауза игры)
	public static float RealTimeStep()
	{
		return Time.unscaledDeltaTime;
	}

	[System.Diagnostics.Conditional("ENABLE_LOG")]
	[System.Diagnostics.Conditional("ENABLE_ASSERT")]
	public static void Assert(bool condition)
	{
		if(!condition)
		{
			UnityEngine.Debug.LogError("Assert false");
			Util.LogStackTrace();
		}
	}

	[System.Diagnostics.Conditional("ENABLE_LOG")]
	[System.Diagnostics.Conditional("ENABLE_ASSERT")]
	public static void Assert(bool condition, string message)
	{
		if(!condition)
		{
			UnityEngine.Debug.LogError("ASSERT : " + message);
			Util.LogStackTrace();
		}
	}

	[System.Diagnostics.Conditional("ENABLE_LOG")]
	public static void LogDebug(string message)
	{
		UnityEngine.Debug.Log(message);
	}

	#endregion

	#region Memory

	// Размер несжатой текстуры RGBA32
	public static int CalculateTextureSizeBytes(Texture texture)
	{
		return texture == null ? 0 : texture.width * texture.height * 4;
	}

	public static long GetMonoHeapSize()
	{
		return GC.GetGCMemoryInfo().HeapSizeBytes;
	}

	// Собственный размер управляемого объекта (без объектов, на которые он ссылается)
	public static long GetMonoObjectSize(object obj)
	{
		const int header = 2 * 8;
		if(obj == null) return 0;

		string s = obj as string;
		if(s != null) return header + 4 + 2 * (s.Length + 1);

		Array array = obj as Array;
		if(array != null) return header + 8 + (long)array.Length * FieldSize(obj.GetType().GetElementType());

		long size = header;
		for(Type t = obj.GetType(); t != null; t = t.BaseType)
		{
			foreach(FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				size += FieldSize(field.FieldType);
		}
		return size;
	}

	static int FieldSize(Type type)
	{
		if(!type.IsValueType) return IntPtr.Size;
		if(type.IsEnum) type = Enum.GetUnderlyingType(type);
		if(type == typeof(bool)) return 1;
		if(type == typeof(char)) return 2;
		try
		{
			return Marshal.SizeOf(type);
		}
		catch(ArgumentException)
		{
			int size = 0;
			foreach(FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				size += FieldSize(field.FieldType);
			return size;
		}
	}

	#endregion

	#region Platform

	// Адрес, с которым приложение открыли снаружи (ответ на переход по ссылке)
	public static string lastOpenURL { get; set; }

	public static string pasteboardString
	{
		get { return GUIUtility.systemCopyBuffer; }
		set { GUIUtility.systemCopyBuffer = value; }
	}

	// Страница в Facebook по ее id
	public static void FacebookApplicationLink(string id)
	{
		IgSingletonMonoBehaviourAuto<IgApp>.i.OpenURL("https://www.facebook.com/" + id);
	}

	#endregion

	#region System messages

	// Системные сообщения показывает диалог игры IgMessageBoxDialog с готовыми (уже переведенными) текстами.
	// Пока диалог занят или его еще нет в сцене, сообщение ждет очереди.

	class SystemMessage
	{
		public string title;
		public string message;
		public string[] texts;
		public Action[] actions;
	}

	static readonly List<SystemMessage> systemMessages = new List<SystemMessage>();
	static SystemMessage shownSystemMessage;

	// Есть системное сообщение на экране или в очереди
	public static bool waitSystemMessage
	{
		get { return systemMessages.Count > 0; }
	}

	public static void SystemMessageBoxOK(string title, string message)
	{
		SystemMessageBoxOK(title, message, null, null);
	}

	public static void SystemMessageBoxOK(string title, string message, MonoBehaviour owner, Action onOK)
	{
		ShowSystemMessage(owner, title, message, new string[] { null }, new Action[] { onOK });
	}

	public static void SystemMessageBoxYesNo(string title, string message, string yesText, string noText, Action onYes, Action onNo, MonoBehaviour owner)
	{
		ShowSystemMessage(owner, title, message, new string[] { yesText, noText }, new Action[] { onYes, onNo });
	}

	// У диалога две кнопки: третий вариант выбирается кнопкой "назад"
	public static void SystemMessageButtons3(string title, string message, string image, MonoBehaviour owner,
		string text1, Action action1, string text2, Action action2, string text3, Action action3)
	{
		ShowSystemMessage(owner, title, message, new string[] { text1, text2, text3 }, new Action[] { action1, action2, action3 });
	}

	static void ShowSystemMessage(MonoBehaviour owner, string title, string message, string[] texts, Action[] actions)
	{
		UnityEngine.Debug.Log("System message: " + title + ": " + message);

		systemMessages.Add(new SystemMessage { title = title, message = message, texts = texts, actions = actions });
		if(TryShowNextSystemMessage()) return;

		MonoBehaviour host = owner != null ? owner : IgSingletonMonoBehaviourAuto<IgApp>.i;
		if(host != null)
			host.StartCoroutine(WaitSystemMessageDialog());
	}

	static System.Collections.IEnumerator WaitSystemMessageDialog()
	{
		while(systemMessages.Count > 0 && !TryShowNextSystemMessage())
			yield return null;
	}

	static bool TryShowNextSystemMessage()
	{
		if(shownSystemMessage != null || systemMessages.Count == 0) return false;
		if(!IgSingletonMonoBehaviour<IgMessageBoxDialog>.isInstantiated) return false;

		IgMessageBoxDialog dialog = IgSingletonMonoBehaviour<IgMessageBoxDialog>.i;
		if(dialog.IsShow) return false;

		SystemMessage msg = systemMessages[0];
		shownSystemMessage = msg;

		bool hasNo = msg.texts.Length > 1;
		dialog.Show(IgLocalizationTag.space, new IgLocString(IgLocalizationTag.space),
			msg.texts[0] != null ? IgLocTag.GUI_DIALOG_YES : IgLocTag.GUI_CONTINUE,
			hasNo ? IgLocTag.GUI_DIALOG_NO : IgLocalizationTag.space,
			() => AnswerSystemMessage(msg, 0), hasNo ? (Action)(() => AnswerSystemMessage(msg, 1)) : null,
			true, 0);

		dialog.text.SetText(msg.message);
		dialog.informationTitle.SetText(msg.title);
		IgGUIManager.SetEnableEZGUI(dialog.nonTitleObject, string.IsNullOrEmpty(msg.title));

		IgMessageBoxDialog.DialogButtons buttons = dialog.dialogButons[0];
		if(msg.texts[0] != null && buttons.yesText != null)
			buttons.yesText.SetText(msg.texts[0]);
		if(hasNo && buttons.noText != null)
			buttons.noText.SetText(msg.texts[1]);

		if(msg.texts.Length > 2 && IgSingletonMonoBehaviour<IgGUIManager>.isInstantiated)
		{
			buttons.yesBtn.SetBackButton(false);
			IgSingletonMonoBehaviour<IgGUIManager>.i.AddPressBackDelegate(OnSystemMessageBack);
		}
		return true;
	}

	static bool OnSystemMessageBack()
	{
		if(shownSystemMessage == null || shownSystemMessage.texts.Length < 3) return false;
		IgSingletonMonoBehaviour<IgMessageBoxDialog>.i.Hide();
		AnswerSystemMessage(shownSystemMessage, 2);
		return true;
	}

	static void AnswerSystemMessage(SystemMessage msg, int answer)
	{
		if(msg != shownSystemMessage) return;

		if(IgSingletonMonoBehaviour<IgGUIManager>.isInstantiated)
			IgSingletonMonoBehaviour<IgGUIManager>.i.DelPressBackDelegate(OnSystemMessageBack);
		shownSystemMessage = null;
		systemMessages.Remove(msg);

		if(msg.actions[answer] != null)
			msg.actions[answer]();
	}

	#endregion
}
