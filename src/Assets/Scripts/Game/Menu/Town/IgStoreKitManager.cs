/*
 * Singleton MonoBehaviour whose Awake runs the base setup and then returns false.
 */
using UnityEngine;

public class IgStoreKitManager : IgSingletonMonoBehaviour<IgStoreKitManager>
{
	public override bool Awake()
	{
		base.Awake();

        return false;
    }
}
