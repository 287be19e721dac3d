using System;
using UnityEngine;

/// <summary>
/// Освобождает память приложения: неиспользуемые ресурсы и мусор
/// после загрузки уровня и при уходе приложения в фон.
/// </summary>
public class IgMemoryManager : MonoBehaviour
{
	void OnLevelWasLoaded(int level)
	{
		FreeMemory();
	}

	void OnApplicationPause(bool paused)
	{
		if (paused)
			FreeMemory();
	}

	static void FreeMemory()
	{
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}
}
