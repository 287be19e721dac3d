/*
 * Runs a scripted area attack as a coroutine that a mission can yield on. On the first call it
 * builds two skills and caches them in fields: the main attack and a per-unit effect. It then
 * frames the camera, plays the caster's animation if there is a caster, fires the main skill, and
 * waits for it to settle. Next it sweeps a wave outward from the start cells, one ring of cross
 * neighbours per step, staying inside the zone. Each ring plays particles and starts a delayed
 * effect on non-boss units. At the end it clears the cell highlight and waits for all units to be
 * idle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#region [rgba(0, 217, 155, 0.03)] Nova Attack

public class IgNovaAttack
{
	/// <summary>
	/// Pause between two rings of the wave, so a wave that runs N rings takes about N × 0.15 s.
	/// </summary>
	private const float timeNovaStep = 0.15f;
	/// <summary>
	/// Gap between a unit's hit particle and the effect skill being applied to that unit.
	/// </summary>
	private const float timeNovaDelayEffect = 0.5f;

	/// <summary>
	/// Both skills are created only while this is null, so every later call on the same instance
	/// reuses the skills built on the first call.
	/// </summary>
	IgSkill novaSkill;
	IgSkill novaEffectSkill;

	public IEnumerator NovaAttack(IgMissionScript mission, IgZone novaZone, IgUnit moro, IgCoord[] startCoords)
	{
		return NovaAttack(mission, novaZone, moro, startCoords, "p_kor_boss_nova", "p_kor_boss_nova_effect");
	}

	public IEnumerator NovaAttack(IgMissionScript mission, IgZone novaZone, IgUnit moro, IgCoord[] startCoords, string skillId, string skillEffectId)
	{
		if (novaSkill == null)
		{
			// With a caster, the skills are of type Other and are scaled by the caster's upgrades,
			// and the zone is attached to the caster under the skill id. Without a caster, they
			// are World skills with full parameters, and the zone is set on the skill itself.
			if (moro != null)
			{
				novaSkill = IgSkill.CreateSkill(IgDatabase.i.FindSkill(skillId), IgSkill.Type.Other, null, moro, false);
				novaEffectSkill = IgSkill.CreateSkill(IgDatabase.i.FindSkill(skillEffectId), IgSkill.Type.Other, null, moro, false);
				IgUnitParams.UpdateSkill(novaSkill, moro.GetUpgrades(), moro.parms.specialUpgrades);
				IgUnitParams.UpdateSkill(novaEffectSkill, moro.GetUpgrades(), moro.parms.specialUpgrades);
				moro.SetSkillCustomZone(skillId, novaZone);
			}
			else
			{
				novaSkill = IgSkill.CreateSkill(IgDatabase.i.FindSkill(skillId), IgSkill.Type.World, null, moro, false);
				novaEffectSkill = IgSkill.CreateSkill(IgDatabase.i.FindSkill(skillEffectId), IgSkill.Type.World, null, moro, false);
				novaSkill.CalculateParametersFull();
				novaEffectSkill.CalculateParametersFull();
				novaSkill.SetCustomZone(novaZone);
			}
		}

		if (moro != null)
		{
			yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraLookAt(moro, 1f) & new IgCameraZoom(0.6f, 1f));
			yield return IgMissionScript.PlayAnimation(moro.body, "special");

			// Puts the caster back to idle once the special animation has finished, then zooms the
			// camera back out.
			moro.body.animation.Play("idle");
			yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraLookAt(moro, 1f) & new IgCameraZoom(0f, 1f));
		}
		else
		{
			yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraLookAt(novaZone.transform.position, 1f) & new IgCameraZoom(0.6f, 1f));
		}

		// No target cell is passed because the custom zone set above defines the area.
		IgSingletonMonoBehaviour<IgCombat>.i.UseSkill(novaSkill, IgCoord.invalid);

		if (moro != null)
			yield return IgMissionScript.WaitUnitBusy(moro);
		else
			while (!IgSingletonMonoBehaviour<IgGame>.i.IsIdle(false, true)) yield return null;

		// Highlights every zone cell: the predicate accepts all cells and the selector maps each
		// one to its id.
		IgSingletonMonoBehaviour<IgSceneUI>.i.ShowAffectedBySkill(novaZone.cells.ArraySlice(obj => true, arg => arg.id), IgSingletonMonoBehaviour<IgGame>.i.visibility, true);

		var arrayNovaGoing = true;

		// Covered holds cells already swept, frontier is the current ring, frontier2 collects the
		// next ring, and covered2 is the zone, the only cells the wave may enter.
		var cellsNovaCovered = new IgIntSet();
		var cellsNovaFrontier = new IgIntSet();
		var cellsNovaFrontier2 = new IgIntSet();
		var cellsNovaCovered2 = new IgIntSet(novaZone.CellIds);

		// Start cells seed the first ring as given and are not checked against the zone.
		for (int s = 0; s < startCoords.Length; ++s)
		{
			cellsNovaFrontier.Add(startCoords[s].id);
		}

		// Example: a zone of three cells in a row, started from the middle one. Ring 1 is {middle}
		// and queues {left, right}. Ring 2 sweeps both ends and finds no new cells, so the loop
		// stops after two waits.
		while (arrayNovaGoing)
		{
			cellsNovaFrontier2.Clear();

			foreach (var c in cellsNovaFrontier)
			{
				IgCoord cVal = new IgCoord(c);

				IgParticleUtils.PlayParticleEffect(mission, "Prefabs/FX/FX_Moro_ElectricWave", "FX_Moro_ElectricWave", IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(cVal), Vector3.forward);

				IgUnit u = IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(cVal);
				if (u != null)
				{
					// Boss, mini-boss and maxi-boss units get the particle but never the effect
					// skill.
					if (!u.isBoss && !u.isMaxiBoss && !u.isMiniBoss)
					{
						// Started as a separate routine so that its 0.5 s delay does not hold up
						// the wave.
						mission.Exec(EffectNovaByUnit(u, timeNovaDelayEffect, novaEffectSkill));
					}
				}

				cellsNovaCovered.Add(c);
				IgCoord[] neigbours = cVal.GetNeigboursCross();
				for (int n = 0; n < neigbours.Length; ++n)
				{
					// A neighbour joins the next ring only if it is in the zone, not yet swept and
					// not in the current ring. Because frontier2 is a set, a cell reached from two
					// directions is queued once.
					if (!cellsNovaCovered.Contains(neigbours[n].id) && !cellsNovaFrontier.Contains(neigbours[n].id))
					{
						if (cellsNovaCovered2.Contains(neigbours[n].id))
						{
							cellsNovaFrontier2.Add(neigbours[n].id);
						}
					}
				}
			}

			// The wait happens before the empty check, so the last ring also gets its pause.
			yield return IgMissionScript.Wait(timeNovaStep);

			if (cellsNovaFrontier2.Count == 0)
			{
				arrayNovaGoing = false;
			}
			else
			{
				// Swaps the sets instead of allocating new ones; the old ring is cleared at the
				// top of the next pass.
				var temp = cellsNovaFrontier;
				cellsNovaFrontier = cellsNovaFrontier2;
				cellsNovaFrontier2 = temp;
			}
		};

		// An empty id list with false removes the highlight shown before the wave.
		IgSingletonMonoBehaviour<IgSceneUI>.i.ShowAffectedBySkill(new int[0], IgSingletonMonoBehaviour<IgGame>.i.visibility, false);
		yield return IgSingletonMonoBehaviour<IgGame>.i.WaitUnitsIdle();
	}
	/// <summary>
	/// Plays the hit particle at once, waits the delay, then uses the effect skill on the unit
	/// unless the skill is null.
	/// </summary>
	static IEnumerator EffectNovaByUnit(IgUnit u, float delay, IgSkill skill)
	{
		IgParticleUtils.PlayParticleEffect(u, "Prefabs/FX/FX_Moro_ElectricHit", "FX_Moro_ElectricHit", u.position, Vector3.forward);

		yield return IgMissionScript.Wait(delay);

		if (skill != null)
		{
			IgSingletonMonoBehaviour<IgCombat>.i.UseSkill(skill, u);
		}
	}
}

#endregion
