// Stand-in for StoreInformation (whydoidoit's Unity Serializer, with the game's check): the component that marks an object a saved level keeps, says which of its components it keeps, and on a prefab names the prefab the object is made again from.
using System;
using System.Collections.Generic;
using UnityEngine;

public class StoreInformation : MonoBehaviour
{
	public bool StoreAllComponents = true;

	// Full names of the component types kept when StoreAllComponents is off
	public List<string> Components = new List<string>();

	// Set on a prefab's StoreInformation: the prefab's path under Resources, from which a restored level makes the object again
	// (as the plugin's prefab identifier); empty on the level's own objects, which a restore finds in the loaded level
	public string prefab;

	public void AddComponent(Type type)
	{
		if(type != null && !Components.Contains(type.FullName))
			Components.Add(type.FullName);
	}

	// Whether a saved level keeps this component's state
	internal bool Stores(Component component)
	{
		return component != null && (StoreAllComponents || Components.Contains(component.GetType().FullName));
	}

	// Warns when a component that has state to save sits on an object whose StoreInformation leaves it out
	public static void CheckSerializationEnabled(Component component)
	{
		if(component == null)
			return;
		StoreInformation store = component.GetComponent<StoreInformation>();
		if(store == null)
			Debug.LogWarning("'" + component.name + "' has no StoreInformation: a saved game loses the state of its " + component.GetType().Name);
		else if(!store.Stores(component))
			Debug.LogWarning("The StoreInformation of '" + component.name + "' leaves out its " + component.GetType().Name + ": a saved game loses its state");
	}
}
