/*
 * Runs a survive-or-kill mission in which enemies arrive over several turns through IgAutoSpawn.
 * Spawn parameters are prepared one turn ahead and shown to the player. They are spawned when the
 * AI team's turn starts, passed along in the psps field that OnMissionStart and OnTurnStart share.
 * Victory needs combat started, all spawning finished, all enemies dead and the team alive.
 */
using UnityEngine;
using System.Collections;

/// Группа 6
/// Враги появляются постепенно каждый ход
[SaveGameCoroutineSerialize]
public class SOMA_Mission_G6 : IgMissionScript 
{
	[SerializeField, DoNotSerialize]
	bool fastMode;
	[DoNotSerialize]
	public IgSpawn spawnSunny;
	[DoNotSerialize]
	public IgSpawn spawnKaktus;
	[Serialize]
	bool canFinish = false;

	public override IEnumerator OnMissionInit()
	{
		SpawnTeamUnit(spawnSunny);
		IgGame.i.selectedAllyUnit = SpawnTeamUnit(spawnKaktus);

		return null;
	}

	public override IEnumerator OnMissionStart()
	{
		IgCombatUI.instance.HideCounterPanel(this);

		using (new Cutscene(CutsceneMode.Default))
		{
			// вводный диалог
			if (!fastMode)
				yield return RandomSkipableDialog("soma_g6_dialog1");

		// показать задачу выжить или убить всех врагов
			ShowTask(IgLocTag.TASK_SOMA2_KILL_SURVIVE);
		}

		// победа
		canFinish = true;
		StartCombat();

		// Prepares and displays the turn 1 spawn, so the first AI turn start has parameters to
		// use.
		psps = IgAutoSpawn.PrepareSpawnParameters(1);
		IgGame.i.UpdateSpawnIndications(psps);
	}

	public override void OnGameEvent(IgGameEvent.Death e)
	{
		base.OnGameEvent(e);
		CheckFinal();
	}

	void CheckFinal()
	{
		if (!IgGame.isInstantiated) return;

		var t = IgGame.i.GetPlayerTeam();
		// Without isFinishedSpawnAll, killing the enemies already present would win before the
		// later waves arrive.
		if (canFinish && IgAutoSpawn.isFinishedSpawnAll && AllEnemiesIsDead(t) && IsTeamAlive())
		{
			canFinish = false;
			Exec(SimpleVictoryFinal("soma_g6_dialog2"));
		}
	}

	public void OnGameEvent(IgGameEvent.StartTurn e)
	{
		if (IsCompletelyDead())
			DefeatMissionEnd();
	}

	public void OnGameEvent(IgGameEvent.SkillUse e)
	{
		CheckFinal();
	}

	public override IEnumerator OnTurnStart(int turn, IgTeam team)
	{
		// Holds the game paused by this mission while spawning runs, and releases it before
		// StartTurn.
		IgGame.instance.pauseByMission += this;

		if (team.isAITeam) 
			yield return SpawnWithDoors(psps, true);
		else
		{
			// psps now holds the next turn's spawn and shows it as indications until the next AI
			// turn start uses it.
			psps = IgAutoSpawn.PrepareSpawnParameters(turn + 1);
			IgGame.i.UpdateSpawnIndications(psps);
		}

		// Checked here as well, because spawning may have just finished.
		CheckFinal();

		IgGame.instance.pauseByMission -= this;

		IgMissionScript.StartTurn();

		// wait save
		while (IgGame.i.needSaveMission) 
			yield return null;

		// have to add this because if turns started on input then we don't need delay
		while (IgGame.i.IsIdle(true, false)) 
			yield return null;
	}

	IEnumerator SpawnAnimation(IgAutoSpawn autospawn, IgUnit unit, IgCoord endPoind)
	{
		yield return DefaultSpawnAnimation2(unit, endPoind, true);
	}
}
