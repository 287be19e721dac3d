/*
 * Runs a mini tutorial with two player units, a locked door worked only through a switch, and one
 * reinforcement wave. The switch is disabled while any unit stands in the door's zone. When the
 * switch event fires, the door briefly unlocks to toggle and then locks again. On turn 2 of the
 * player team, spawn parameters are prepared and their indications shown, and the next AI turn
 * spawns through doors. Victory (Final) comes either from the last enemy dying after all
 * auto-spawns finish or from no enemies being left after the spawn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SaveGameCoroutineSerialize]
public class ELDEDEX_Mini_Tutorial_4 : IgTutorialScript
{
	public int skip;

	[DoNotSerialize]
	public IgSpawn spawnRose;

	[Serialize]
	private IgUnit rose;

	[DoNotSerialize]
	public IgSpawn spawnKaktus;

	[Serialize]
	private IgUnit kaktus;

	[DoNotSerialize]
	public Transform pointCenter;

	[Serialize]
	public IgDoor door;

	[Serialize]
	public IgSwitch doorSwitch;

	[Serialize]
	private IgTutorialHacks storeTutorialHacks = new IgTutorialHacks();

	public override IEnumerator OnMissionInit()
	{
		MiniTutorialInit();
		// The switch is disabled whenever CanOperateDoor returns false, that is, while a unit
		// occupies any cell of the door zone.
		doorSwitch.disableFunction = () => !CanOperateDoor(door.zone);
		door.Lock();
		rose = IgMissionScript.SpawnTeamUnit(spawnRose);
		kaktus = IgMissionScript.SpawnTeamUnit(spawnKaktus);
		IgSingletonMonoBehaviour<IgGame>.i.selectedAllyUnit = kaktus;
		return null;
	}

	public override IEnumerator OnMissionStart()
	{
		yield return MiniTutorialMissionStart();
		IgSingletonMonoBehaviour<IgGame>.i.SelectAlly(kaktus, has_waypoints: true);
		using (new IgMissionScript.Cutscene(IgMissionScript.CutsceneMode.WithHUD))
		{
			int num = skip;
			bool skip2;
			skip = num - 1;
			yield return Stage1(skip2 = num > 0);
			num = skip;
			skip = num - 1;
			yield return Stage2(skip2 = num > 0);
		}
	}

	private IEnumerator Stage1(bool _skip)
	{
		IgTutorialHacks.SetAll();
		if (!_skip)
		{
			yield return IgMissionScript.LookAtTarget(rose);
			yield return RandomSkipableDialog("eldedex_mini_tutorial_4_dialog1");
		}
	}

	private IEnumerator Stage2(bool _skip)
	{
		IgSingletonMonoBehaviour<IgAi>.i.enableAi = true;
		ShowTask(IgLocTag.GUI_TUTORIAL_TASK_KILL_MIN);
		IgTutorialHacks.ResetAll();
		IgTutorialHacks.blockBonusLoot = true;
		yield break;
	}

	public override void OnGameEvent(IgGameEvent.Death e)
	{
		SwitchBehaviourToAttack(e.victim);
		base.OnGameEvent(e);
		// Requires every auto-spawn to be finished, so killing the starting enemies before the
		// wave arrives does not end the mission.
		if (IgAutoSpawn.isFinishedSpawnAll && IgSingletonMonoBehaviour<IgGame>.isInstantiated && IgMissionScript.IsLastEnemyDied(e.victim, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()))
		{
			Final();
		}
	}

	private void Final()
	{
		TaskComplete();
		Exec(MiniTutorialVictoryFinal("eldedex_mini_tutorial_4_dialog2", pointCenter));
	}

	/// <summary>
	/// Returns false as soon as any cell of the zone holds a unit. An empty cell list returns true.
	/// </summary>
	private static bool CanOperateDoor(IgZone doorZone)
	{
		foreach (IgCoord cell in doorZone.cells)
		{
			if (IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(cell) != null)
			{
				return false;
			}
		}
		return true;
	}

	public void OnGameEvent(IgGameEvent.Switch e)
	{
		if (e.swtch == doorSwitch)
		{
			// The door stays locked between switch uses, so it is unlocked only long enough to
			// flip it between open and closed.
			door.Unlock();
			if (door.isClosed)
			{
				door.Open();
			}
			else
			{
				door.Close();
			}
			door.Lock();
		}
	}

	public override IEnumerator OnTurnStart(int turn, IgTeam team)
	{
		// Prepares one spawn set and shows where it will appear. The AI team's turn then performs
		// the spawn.
		if (turn == 2 && team.isPlayerTeam)
		{
			psps = IgAutoSpawn.PrepareSpawnParameters(1);
			IgSingletonMonoBehaviour<IgGame>.i.UpdateSpawnIndications(psps);
		}
		if (psps != null && team.isAITeam)
		{
			yield return SpawnWithDoors(psps, true);
			CleanSpawnPlaces(ref psps);
			// Covers the case where the wave leaves no enemies alive, which the death handler
			// would not see.
			if (IgSingletonMonoBehaviour<IgGame>.isInstantiated && IgMissionScript.AllEnemiesIsDead(IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()))
			{
				Final();
			}
		}
		IgMissionScript.StartTurn();
	}

	public override void DefeatMissionEnd()
	{
		Exec(MiniTutorialDefeatFinal());
	}

	public override void VictoryMissionEnd()
	{
		Exec(MiniTutorialVictoryFinal());
	}
}
