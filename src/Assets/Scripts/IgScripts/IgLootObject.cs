/*
 * Create places an empty container at a position raised by the game's loot offset for that grid
 * cell and instantiates a loot prefab under it. It returns the IgLootObject on that prefab, or
 * null after destroying the container when instantiation fails. Start plays "drop", then queues
 * "pickup", plays the auto-play sounds, and destroys the container once both clips have run.
 */
using UnityEngine;

public class IgLootObject : MonoBehaviour
{
	public Transform flyoutPos;
	private GameObject cnt;

	public static IgLootObject Create (string prefab, Vector3 pos)
	{
		var go = new GameObject();
			
		go.transform.position = pos + new Vector3(0, IgSingletonMonoBehaviour<IgGame>.i.GetLootOffset(IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(pos)), 0);
		var effect = IgUtils.InstantiatePrefab(prefab, "Loot_" + prefab, go);
		if (effect == null)
		{
			Util.DestroyImmediateSafe(go);
			return null;
		}

		var lo = effect.GetComponent<IgLootObject>();
		lo.cnt = go;

		return lo;
	}

	private void Start()
	{
		var ac = base.animation;

		// Total lifetime, for example drop 0.5 s plus pickup 1.0 s gives 1.5 s. A missing clip
		// adds nothing.
		float id = 0;

		var drop = ac["drop"];
		if (drop != null)
			id += drop.length;

		var pickup = ac["pickup"];
		if (pickup != null)
			id += pickup.length;

		base.animation.Play ("drop");
		base.animation.PlayAnimationQueued ("pickup");

		var sounds = base.GetComponentsInChildren<AudioSource>();
		if (sounds != null)
		{
			foreach (var s in sounds)
			{
				if (s.playOnAwake)
					s.Play();
			}
		}
	
		Destroy (cnt, id);
	}
	
	public void PlayFX()
	{
		var systems = base.gameObject.GetComponentsInChildren<ParticleSystem>();
		foreach (var sys in systems)
			sys.Play();
	}
}
