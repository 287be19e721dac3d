/*
 * Spawns particle-effect prefabs and runs coroutines that destroy or pool effect objects once
 * their particles, and optionally their animations, have finished. PlayParticleEffect instantiates
 * and places the effect. It then either hands the effect to its skill-effect component or starts
 * the particle-watching coroutine on the owner. The watchers collect particle systems from the
 * hierarchy and return without destroying anything if any collected system loops. Otherwise they
 * poll once a second until every collected system has stopped.
 */
using UnityEngine;
using System;
using System.Collections;

public static class IgParticleUtils
{
	public static GameObject PlayParticleEffect(MonoBehaviour owner, string prefab, string name, Vector3 position, Vector3 direction)
	{
		return PlayParticleEffect(owner, prefab, name, position, direction, null, false);
	}
	
	public static GameObject PlayParticleEffect(MonoBehaviour owner, string prefab, string name, Vector3 position, Vector3 direction, Vector3? setGround)
	{
		return PlayParticleEffect(owner, prefab, name, position, direction, setGround, false);
	}
	
	public static GameObject PlayParticleEffect(MonoBehaviour owner, string prefab, string name, Vector3 position, Vector3 direction, Vector3? setGround, bool keepOffset)
	{
		GameObject skillObj = IgUtils.InstantiatePrefab(prefab, name);
		
		skillObj.transform.forward = direction;
		if (keepOffset)
		{
			// With keepOffset the given position is added to the position the object has after
			// instantiation, instead of replacing it.
			skillObj.transform.position += position;
		}
		else
		{
			skillObj.transform.position = position;
		}
		
		if (setGround != null)
		{
			// A child named Ground is moved to the given point with zero rotation, so it lies flat
			// whatever direction the effect faces.
			GameObject ground = skillObj.FindChild("Ground");
			if (ground != null)
			{
				ground.transform.position = setGround.Value;
				ground.transform.eulerAngles = Vector3.zero;
			}
		}
		
		// The self-destructing component is preferred over the timeout one; activation needs both
		// a component and an owner that is a unit, otherwise the owner's coroutine removes the
		// object when its particles end.
		IgSkillFx skill = skillObj.GetComponent<IgSkillFxSelfDestructable>();
		if (skill == null)
			skill = skillObj.GetComponent<IgTimeoutAutoDestroy>();
		if (skill != null && owner as IgUnit != null)
			skill.OnActivate(owner as IgUnit);
		else
			owner.StartCoroutine(DestroyWhenParticlesEnds(skillObj, false));
		
		return skillObj;
	}
	
	public static IEnumerator DestroyWhenParticlesEnds(GameObject go)
	{
		return DestroyWhenParticlesEnds(go, false);
	}

	public static IEnumerator DestroyWhenParticlesEnds(GameObject go, bool stopEmit)
	{
		ParticleSystem[] particles = new ParticleSystem[0];
		
		bool hasLoop = false;
		
		IgUtils.Enumerate(go, delegate(GameObject e) {
			ParticleSystem p = e.GetComponent<ParticleSystem>();
			if (p != null)
			{
				IgUtils.ArrayAppend(ref particles, p);
				if (stopEmit)
					p.Stop(true);
				else if (p.loop)
					hasLoop = true;
				return false;
			}
			
			return true;
		});
		
		// With no particle systems, or with any looping system, the object is left alive and
		// removing it is up to the caller.
		if (particles.Length == 0)
			yield break;
		
		if (hasLoop)
			yield break;
		
		// Polling each second means destruction can lag up to a second behind the last particle;
		// systems that were already destroyed count as finished.
		while (Array.Exists(particles, (e) => { return e != null && e.IsAlive(); }))
		{
			yield return new WaitForSeconds(1.0f);
		}
		
		GameObject.Destroy(go);
	}
	
	public static IEnumerator DestroyWhenParticlesAndAnimationsEnds(GameObject go, bool stopEmit = false)
	{
		return DestroyWhenParticlesAndAnimationsEnds(go, stopEmit, false);
	}

	public static IEnumerator DestroyWhenParticlesAndAnimationsEnds(GameObject go, bool stopEmit, bool toPool)
	{
		ParticleSystem[] particles = new ParticleSystem[0];
		Animation[] animations = new Animation[0];
		
		bool hasLoop = false;
		
		// Collects both particle systems and Animation components; with stopEmit each one is
		// stopped before the wait begins.
		IgUtils.ForeachRecursively(go, delegate(GameObject e) {
			ParticleSystem p = e.GetComponent<ParticleSystem>();
			if (p != null)
			{
				IgUtils.ArrayAppend(ref particles, p);
				if (stopEmit)
					p.Stop(true);
				else if (p.loop)
					hasLoop = true;
			}
			
			Animation a = e.GetComponent<Animation>();
			if (a != null)
			{
				if (stopEmit)
					a.Stop();
				IgUtils.ArrayAppend(ref animations, a);
			}
		});
		if (hasLoop)
			yield break;
		
		// Waits while the object still exists and any collected system is alive or any animation
		// still plays; the null test ends the loop if something else destroyed the object.
		while (go != null && ( Array.Exists(particles, (e) => { return e != null && e.IsAlive() ; }) || 
		    	Array.Exists(animations, (e) => { return e != null && e.isPlaying ; })  ))
		{
			yield return new WaitForSeconds(1.0f);
		}
		
		// The bool cast uses Unity's destroyed-object test, so an object destroyed meanwhile is
		// skipped; toPool hands it back to the preload pool instead of destroying it.
		if ((bool)go)
		{
			if (!toPool)
				GameObject.Destroy(go);
			else
				IgSingletonClassic<IgPreload>.i.ReturnPrefabToPool(go);
		}
	}
}
