/*
 * Shows resurrection markers over fallen units of the turn team that can be resurrected and are
 * outside faded cells, but only while shown. Update and Show only set a flag; Execute then
 * rebuilds the effects from IgUnit.units once, and on every call moves each tracked effect to its
 * unit's UI-space position under the given transform. Effects for units that stop qualifying, or
 * all of them when hidden, are destroyed and removed.
 */
using UnityEngine;
using System;

public class IgDeadBodyFXManager
{
	/// <summary>
	/// Pairs a unit with its waiting (main) and ready effects.
	/// </summary>
	private class DeadBodyFX
	{
		public IgUnit unit;
		public ParticleSystem main;
		public ParticleSystem ready;
	};
	
	/// <summary>
	/// Defers the rescan to the next Execute.
	/// </summary>
	bool needUpdate = false;
	DeadBodyFX[] deadBodyFXs = new DeadBodyFX[0];
	bool show = true;
	
	public void Update()
	{
		needUpdate = true;
	}

	public void Show(bool s)
	{
		if (show == s) return;
		show = s;
		needUpdate = true;
	}
	
	public void Execute(Transform transform)
	{
		if (needUpdate) {
            UpdateFXs(transform);
            needUpdate = false;
        }
		UpdateFXsPositions(transform);
	}
	
	private void UpdateFXs(Transform transform)
	{
        foreach (var unit in IgUnit.units) {
            UpdateFX(unit, transform);
        }
	}
	
	private void UpdateFX(IgUnit unit, Transform transform)
	{
		// At most one pair per unit, since a pair is created only when this search finds none.
		DeadBodyFX fx = System.Array.Find(deadBodyFXs, delegate(DeadBodyFX x) { return x.unit == unit; });
		if (unit.originalTeam == IgCombat.i.turnTeam && unit.canResurrect && !IgCombat.i.IsFadeDeadBodiesCell(unit.coord) && show)
		{
			if (fx == null)
			{
				GameObject waiting = IgParticleUtils.PlayParticleEffect(unit, "Prefabs/FX/FX_Resurect_waiting", "ResurrectFX", unit.position, Vector3.forward);
				ParticleSystem particlesWaiting = waiting.GetComponent<ParticleSystem>();
				GameObject ready = IgParticleUtils.PlayParticleEffect(unit, "Prefabs/FX/FX_Resurect_ready", "ResurrectFX", unit.position, Vector3.forward);
				ParticleSystem particlesReady = ready.GetComponent<ParticleSystem>();
				waiting.transform.parent = transform;
				ready.transform.parent = transform;
                fx = new DeadBodyFX {
                    unit = unit,
                    main = particlesWaiting,
                    ready = particlesReady,
                };
                IgUtils.ArrayAppend(ref deadBodyFXs, fx);
			}
			// Ready wins: if any living teammate could cast its resurrect skill on the cell,
			// waiting stays off; otherwise waiting shows only when the unit can resurrect now and
			// its cell is empty.
			bool mainState = false;
			bool readyState = false;
			if (CheckResurrectors(unit))
				readyState = true;
			else if (unit.canResurrectNow && IgGame.i.FindUnitInCell(unit.coord) == null)
				mainState = true;
			if (mainState && !fx.main.isPlaying) {
				fx.main.Play();
			} else if (!mainState && fx.main.isPlaying) {
				// Clear drops the live particles so the effect disappears immediately.
				fx.main.Stop();
                fx.main.Clear();
			}
			if (readyState && !fx.ready.isPlaying) {
				fx.ready.Play();
			} else if (!readyState && fx.ready.isPlaying) {
				fx.ready.Stop();
                fx.ready.Clear();
            }
		}
		else
		{
			if (fx != null)
			{
				GameObject.Destroy(fx.main.gameObject);
				GameObject.Destroy(fx.ready.gameObject);
                IgUtils.ArrayRemove(ref deadBodyFXs, fx);
			}
		}
	}
	
	private void UpdateFXsPositions(Transform transform)
	{
        if (deadBodyFXs == null) {
            return;
        }
        foreach (var fx in deadBodyFXs) {
            Vector3 pos3d = IgCombatUI.i.WorldToUISpace(fx.unit.position, 16f);
            UpdatePosition(fx.main, pos3d);
            UpdatePosition(fx.ready, pos3d);
        }
	}

	private void UpdatePosition(ParticleSystem s, Vector3 p)
	{
		s.transform.localPosition = p;
	}

	bool CheckResurrectors(IgUnit unit)
	{
		foreach (var r in IgUnit.FindAliveUnits(unit.team))
			if (r.parms.resurrect != null)
			{
				var result = IgCombat.i.CanUseSkill(r.parms.resurrect, null, unit.coord);
				// NotEnoughAP also counts, so a resurrector short of points still lights the ready
				// effect.
				if (result == IgCombat.CantUseSkill.Ok || result == IgCombat.CantUseSkill.NotEnoughAP)
					return true;
			}
		return false;
	}
}
