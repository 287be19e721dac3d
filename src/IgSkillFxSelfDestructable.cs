/*
 * Hands its object to IgParticleUtils.DestroyWhenParticlesEnds, run as a coroutine on the unit;
 * without a unit nothing happens.
 */
using UnityEngine;

public class IgSkillFxSelfDestructable : IgSkillFx
{
	IgUnit _unit;

	public bool autoDestroy = true;

	public override void OnActivate(IgUnit unit)
	{
		_unit = unit;
		if (autoDestroy) DestroyFX();
	}

	public void DestroyFX()
	{
		if (_unit == null) return;
		_unit.StartCoroutine(IgParticleUtils.DestroyWhenParticlesEnds(gameObject, false));
	}
}
