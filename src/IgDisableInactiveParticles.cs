/*
 * Each frame, once this object's particle system and every child particle system have stopped,
 * deactivates the whole object hierarchy.
 */
using UnityEngine;

[AddComponentMenu("IG/FX/Disable Inactive Particles")]
public class IgDisableInactiveParticles : MonoBehaviour
{
	void Update()
	{
		ParticleSystem particleSystem = GetComponent<ParticleSystem>();
		if (particleSystem.isPlaying) return;
		
		ParticleSystem[] particlesInChildren = GetComponentsInChildren<ParticleSystem>();
		if (particlesInChildren != null)
			foreach (ParticleSystem p in particlesInChildren)
				if (p.isPlaying) return;
		
        Util.SetActiveRecursivelySafe(gameObject, false);
	}
}
