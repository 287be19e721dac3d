using System;
using System.Collections.Generic;

using UnityEngine;

// Временно включает объект (и выключенных родителей) на время блока using
public class TemporaryActivate : IDisposable
{
	static readonly List<GameObject> activated = new List<GameObject>();

	readonly List<GameObject> switchedOn = new List<GameObject>();

	public TemporaryActivate(GameObject obj)
	{
		if(obj == null || obj.activeInHierarchy) return;

		for(Transform t = obj.transform; t != null; t = t.parent)
		{
			if(!t.gameObject.activeSelf)
				switchedOn.Add(t.gameObject);
		}

		// Отмечаем до включения: OnEnable уже должен знать, что включение временное
		activated.AddRange(switchedOn);
		for(int i = switchedOn.Count - 1; i >= 0; --i)
			switchedOn[i].SetActive(true);
	}

	public void Dispose()
	{
		foreach(GameObject obj in switchedOn)
		{
			if(obj != null)
				obj.SetActive(false);
		}
		foreach(GameObject obj in switchedOn)
			activated.Remove(obj);
		switchedOn.Clear();
	}

	// Объект включен только на время (он сам или его родитель)
	public static bool IsTemporaryActivated(GameObject obj)
	{
		if(obj == null) return false;
		for(Transform t = obj.transform; t != null; t = t.parent)
		{
			if(activated.Contains(t.gameObject))
				return true;
		}
		return false;
	}
}
