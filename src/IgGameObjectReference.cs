/*
 * Maps an id to the GameObject that first registered it in Awake. A later object with the same id
 * is ignored.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("IG/GameObject Reference")]
public class IgGameObjectReference : MonoBehaviour
{
	[SerializeField]
	private string id;

	private static readonly Dictionary<string, GameObject> instances = new Dictionary<string, GameObject>();

	private void Awake()
	{
		if(string.IsNullOrEmpty(id))
			return;

		if(instances.ContainsKey(id))
		{
			return;
		}
		
		instances.Add(id, gameObject);
	}

	/// <summary>
	/// Only the registered object unregisters the id, so destroying an ignored duplicate leaves the
	/// original findable.
	/// </summary>
	private void OnDestroy()
	{
		GameObject registered;
		if(string.IsNullOrEmpty(id) || instances.TryGetValue(id, out registered) == false)
			return;

		if(registered != gameObject)
			return;
		
		instances.Remove(id);
	}
	
	/// <summary>
	/// Returns null for an unknown id, and the typed overloads then look up a component on the
	/// object found.
	/// </summary>
	public static GameObject Find(string findId)
	{
		GameObject ret;
		if(instances.TryGetValue(findId, out ret) == false)
			return null;
		
		return ret;
	}
	
	public static T Find<T>(string findId) where T:Component
	{
		GameObject gobj = Find(findId);
		if(gobj == null)
			return null;
		
		return gobj.GetComponentIfExist<T>();
	}
	
	public static Component Find(string findId, Type t)
	{
		GameObject gobj = Find(findId);
		if(gobj == null)
			return null;
		
		return gobj.GetComponent(t);
	}
}
