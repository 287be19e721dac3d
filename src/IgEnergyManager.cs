/*
 * Singleton whose isAvailable reports false and whose UpdateAndSave does nothing.
 */
using UnityEngine;

public class IgEnergyManager : IgSingletonClassic<IgEnergyManager>
{
	public IgEnergyManager()
	{
	}

	public static bool isAvailable {
		get {
			return false;
		}
	}
	
	public void UpdateAndSave()
	{
	}
}
