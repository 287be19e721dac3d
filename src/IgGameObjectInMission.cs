/*
 * Registers every instance so that OnStartMission can destroy the objects not listed for the
 * starting mission. Unity's Destroy is deferred, so OnDestroy removing entries does not alter the
 * list during the loop.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("IG/GameObject In Mission")]
public class IgGameObjectInMission : MonoBehaviour
{
	[SerializeField]
	string[] missions = new string[0];

	private static readonly List<IgGameObjectInMission> instances = new List<IgGameObjectInMission>();

	private void Awake()
	{
		instances.Add(this);
	}

	private void OnDestroy()
	{
		if(instances.Contains(this) == false)
			return;
		
		instances.Remove(this);
	}

	public static void OnStartMission(string missionId)
	{
		foreach(IgGameObjectInMission ins in instances)
		{
			if(ins == null)
				continue;
			
			if(IgUtils.ArrayContains(ins.missions, missionId) == false)
			{
				Destroy(ins.gameObject);
			}
		}
	}
}
