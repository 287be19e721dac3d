/*
 * Sets up a mission with two allied units and consoles that the player cannot see, plays an intro
 * dialog, then starts combat. Victory is checked after every death and skill use, and needs all
 * enemies dead and the team alive. Defeat is checked at each turn start. The consoles are hidden
 * at mission start and again after loading.
 */
using UnityEngine;
using System.Collections;

/// Группа 7
/// Консоли скрыты от игрока
[SaveGameCoroutineSerialize]
public class SOMA_Mission_G7 : IgMissionScript 
{
	[SerializeField, DoNotSerialize]
	bool fastMode;
	[DoNotSerialize]
	public IgSpawn spawnBucket;
	[Serialize]
	public SAM_Mission_3.Console[] consoles;
	[DoNotSerialize]
	public IgSpawn spawnValery;
	/// <summary>
	/// Stays false during the intro cutscene and is cleared when victory fires, so the victory
	/// sequence can start at most once.
	/// </summary>
	[Serialize]
	bool canFinish = false;

	public override IEnumerator OnMissionInit()
	{
		SAM_Mission_3.SpawnConsoles(consoles);
		SpawnTeamUnit(spawnBucket);
		IgGame.i.selectedAllyUnit = SpawnTeamUnit(spawnValery);

		return null;
	}

	public override IEnumerator OnMissionStart()
	{
		IgCombatUI.instance.HideCounterPanel(this);
		HideConsoles(true);

		using (new Cutscene(CutsceneMode.Default))
		{
			// вводный диалог
			if (!fastMode)
				yield return RandomSkipableDialog("soma_g7_dialog1");

		// показать задачу выжить или убить всех врагов
			ShowTask(IgLocTag.TASK_SOMA2_KILL_SURVIVE);
		}

		// победа
		canFinish = true;
		StartCombat();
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
		if (canFinish && AllEnemiesIsDead(t) && IsTeamAlive())
		{
			canFinish = false;
			Exec(SimpleVictoryFinal("soma_g7_dialog2"));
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
	
	protected override void OnDeserialized()
	{
		base.OnDeserialized();

		HideConsoles(true);
	}

	void HideConsoles(bool _hide)
	{
		foreach (var c in consoles)
		{
			// The zone is assigned whether hiding or showing. ArrayAppendUnique stops the hiding
			// done at both start and load from adding a console twice.
			c.unit.unitZone = c.door.zone;
			if (_hide)
				IgUtils.ArrayAppendUnique(ref IgUnit.hidedUnits, c.unit);
			else
				IgUtils.ArrayRemove(ref IgUnit.hidedUnits, c.unit);
		}
	}
}
