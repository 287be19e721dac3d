/*
 * Abstract base for mission scripts that spawns the player's designated units at mission start. It
 * also provides coroutine helpers for subclasses: walking a unit to the closest free cell from a
 * list, playing animations and waiting for them, snapping animations to their final frame, and
 * opening a gate inside a cutscene. Each helper yields until its unit, animations or gate become
 * idle.
 */
using System;
using System.Collections;
using UnityEngine;

[SaveGameCoroutineSerialize]
public abstract class IgSpecialMissioncript : IgMissionScript
{
	[Serializable]
	[SaveGameSerialize]
	public class SpecialSpawn
	{
		[DoNotSerialize]
		public IgSpawn spawn;

		[DoNotSerialize]
		public bool blockPrimary;

		[DoNotSerialize]
		public bool blockSecondaryA;

		[DoNotSerialize]
		public bool blockSecondaryB;

		[Serialize]
		[HideInInspector]
		public IgUnit unit;
	}

	[Serialize]
	public SpecialSpawn[] spawns;

	public static IEnumerator OnMissionInitImpl(SpecialSpawn[] _spawns)
	{
		if (_spawns == null || _spawns.Length == 0)
		{
			yield break;
		}
		SpecialSpawn[] array = _spawns;
		foreach (SpecialSpawn s in array)
		{
			// Entries that are auto-spawned or not player-owned are skipped.
			if (s == null || s.spawn == null || s.spawn.auto || !s.spawn.player)
			{
				continue;
			}
			s.unit = IgMissionScript.SpawnTeamUnit(s.spawn);
			if (!(s.unit == null) && s.unit.parms != null)
			{
				// The first unit spawned here becomes the selected ally, unless one is already
				// selected.
				if (IgSingletonMonoBehaviour<IgGame>.i.selectedAllyUnit == null)
				{
					IgSingletonMonoBehaviour<IgGame>.i.selectedAllyUnit = s.unit;
				}
				if (s.unit.parms.primary != null)
				{
					// These asserts only check that the configured block flags match the spawned
					// unit's weapons; they change nothing.
					IgUtils.Assert(s.unit.parms.primary.isBlocked == s.blockPrimary);
				}
				if (s.unit.parms.secondaryA != null)
				{
					IgUtils.Assert(s.unit.parms.secondaryA.isBlocked == s.blockSecondaryA);
				}
				if (s.unit.parms.secondaryB != null)
				{
					IgUtils.Assert(s.unit.parms.secondaryB.isBlocked == s.blockSecondaryB);
				}
			}
		}
		yield return null;
	}

	public override IEnumerator OnMissionInit()
	{
		IgSingletonMonoBehaviour<IgCombatUI>.i.HideCounterPanel(this);
		yield return OnMissionInitImpl(spawns);
	}

	protected IEnumerator WalkToNearestCell(IgUnit unit, IgCoord[] cells, bool spendAp)
	{
		if (!(unit == null) && cells != null && cells.Length != 0)
		{
			IgCombat.PathDetails path = null;
			IgGraph graph = IgSingletonMonoBehaviour<IgGame>.i.graph;
			for (int i = 0; i < cells.Length; i++)
			{
				// Occupied cells and cells without a graph node are skipped. Among the buildable
				// paths, the one with the smallest stepsAvailable wins. If none qualifies, the
				// coroutine ends without moving.
				if (!(IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(cells[i]) != null))
				{
					int num = graph.FindNodeIndexAt(cells[i]);
					if (num != -1)
					{
						IgCombat.PathDetails pathDetails = new IgCombat.PathDetails();
						if (IgSingletonMonoBehaviour<IgCombat>.i.BuildPath(unit, num, pathDetails) && (path == null || path.stepsAvailable > pathDetails.stepsAvailable))
						{
							path = pathDetails;
						}
					}
				}
			}
			if (path != null)
			{
				// spendAp is passed inverted, and the coroutine waits frame by frame until the
				// unit is no longer busy.
				IgCombat.FollowPath(unit, path, !spendAp, false);
				while (unit.IsBusy())
				{
					yield return null;
				}
			}
		}
	}

	protected IEnumerator StartAndWaitAnimations(Animation[] animations)
	{
		if (animations == null || animations.Length == 0)
		{
			yield break;
		}
		for (int i = 0; i < animations.Length; i++)
		{
			animations[i].Play();
		}
		bool wait = true;
		while (wait)
		{
			wait = false;
			// The scan stops at the first animation still playing. The outer loop repeats every
			// frame until none are, and it always yields at least once.
			for (int j = 0; j < animations.Length && !wait; j++)
			{
				wait = animations[j].isPlaying;
			}
			yield return null;
		}
	}

	protected void RestoreEndAnimations(Animation[] animations)
	{
		if (animations == null || animations.Length == 0)
		{
			return;
		}
		for (int i = 0; i < animations.Length; i++)
		{
			animations[i].Stop();
			animations[i].Play();
			// After Stop and Play, every state jumps to its length, leaving each animation on its
			// last frame.
			foreach (AnimationState item in animations[i])
			{
				item.time = item.length;
			}
		}
	}

	protected virtual IEnumerator OpenGate(IgUnit unit, IgDoor gate)
	{
		if (gate.isClosed)
		{
			using (new IgMissionScript.Cutscene(true))
			{
				if (unit != null)
				{
					unit.FaceTarget(gate.transform.position);
					yield return IgMissionScript.WaitUnitIdle(unit);
					yield return IgMissionScript.Wait(unit.animator.PlayUse());
				}
				// The gate is unlocked only while it opens and is locked again once its animation
				// ends. A gate that is already open is left untouched.
				gate.Unlock();
				gate.Open();
				yield return null;
				while (gate.IsAnimationing)
				{
					yield return null;
				}
				gate.Lock();
			}
		}
	}
}
