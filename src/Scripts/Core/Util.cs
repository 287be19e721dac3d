using System.Text;

using UnityEngine;

// Безопасные (с проверкой на null) операции с объектами сцены
public static class Util
{
	// Тег объектов, переживающих загрузку уровня
	public const string dontDestroyOnLoadTag = "DontDestroyOnLoad";

	public static Camera MainCamera
	{
		get { return Camera.main; }
	}

	public static GameObject InstantiateGameObject(GameObject prefab)
	{
		if(prefab == null) return null;
		return (GameObject)Object.Instantiate(prefab);
	}

	// setPosition/setRotation - ставить экземпляр в position/rotation, иначе как в префабе
	public static GameObject InstantiateGameObject(GameObject prefab, Vector3 position, Quaternion rotation, bool setPosition, bool setRotation)
	{
		GameObject inst = InstantiateGameObject(prefab);
		if(inst == null) return null;
		if(setPosition)
			inst.transform.position = position;
		if(setRotation)
			inst.transform.rotation = rotation;
		return inst;
	}

	public static void DestroyImmediateSafe(Object obj)
	{
		if(obj != null)
			Object.DestroyImmediate(obj);
	}

	public static void DontDestroyOnLoad(Object obj)
	{
		if(obj == null) return;
		Object.DontDestroyOnLoad(obj);

		GameObject go = obj as GameObject;
		if(go == null && obj is Component)
			go = (obj as Component).gameObject;
		if(go != null && go.transform != null)
			go.transform.root.gameObject.tag = dontDestroyOnLoadTag;
	}

	public static bool IsActiveSafe(GameObject obj)
	{
		return obj != null && obj.activeInHierarchy;
	}

	public static void SetActiveSafe(GameObject obj, bool active)
	{
		SetActiveSafe(obj, active, false);
	}

	// synchronize - при включении включить и родителей, чтобы объект стал активен в иерархии
	public static void SetActiveSafe(GameObject obj, bool active, bool synchronize)
	{
		if(obj == null) return;
		if(active && synchronize)
		{
			for(Transform t = obj.transform.parent; t != null; t = t.parent)
			{
				if(!t.gameObject.activeSelf)
					t.gameObject.SetActive(true);
			}
		}
		if(obj.activeSelf != active)
			obj.SetActive(active);
	}

	public static void SetActiveRecursivelySafe(GameObject obj, bool active)
	{
		if(obj != null)
			obj.SetActiveRecursively(active);
	}

	// Компонент на объекте или его потомках, в том числе неактивных
	public static T GetComponentInChildrenSafe<T>(GameObject obj) where T : Component
	{
		if(obj == null) return null;
		T[] found = obj.GetComponentsInChildren<T>(true);
		return found != null && found.Length > 0 ? found[0] : null;
	}

	public static int ChildCount(Transform t)
	{
		return t != null ? t.childCount : 0;
	}

	// Полное имя объекта от корня иерархии: "root/child/obj"
	public static string GetRootName(GameObject obj)
	{
		if(obj == null) return "<null>";
		StringBuilder name = new StringBuilder(obj.name);
		for(Transform t = obj.transform.parent; t != null; t = t.parent)
			name.Insert(0, t.name + "/");
		return name.ToString();
	}

	public static void LogStackTrace()
	{
		UnityEngine.Debug.Log(new System.Diagnostics.StackTrace(1, true).ToString());
	}
}
