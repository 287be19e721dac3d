using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using LORROTEC.FendeTia.Ai;
using LORROTEC.FendeTia.Ai.Units;

/// Группа 5
/// После открытия первых дверей робот сразу атакует врагов за ними
/// После первой атаки враги готовы к бою, после восьмой становятся охотниками и открывают двери
/// При открытии дверей переключателем враг за дверью может атаковать союзника
[SaveGameCoroutineSerialize]
public class SOMA_Mission_G5 : IgMissionScript
{
	[SerializeField, DoNotSerialize]
	bool fastMode;
	[DoNotSerialize]
	public IgSpawn spawnTeddy;
	[DoNotSerialize]
	public IgSpawn spawnBucket;
	[Serialize]
	public IgDoor[] doors;
	[Serialize]
	public IgSwitch[] switches;
	[Serialize]
	bool canFinish = false;
	[Serialize]
	IgUnit teddy;
	[Serialize]
	IgUnit bucket;
	[Serialize]
	int attackCounter;

	public override IEnumerator OnMissionInit()
	{
		bucket = SpawnTeamUnit(spawnBucket);
		teddy = SpawnTeamUnit(spawnTeddy);

		IgGame.i.selectedAllyUnit = teddy;

		return null;
	}

	public override IEnumerator OnMissionStart()
	{
		IgCombatUI.instance.HideCounterPanel(this);

		using (new Cutscene(CutsceneMode.Default))
		{
			// вводный диалог
			if (!fastMode)
				yield return RandomSkipableDialog("soma_g5_dialog1");

			// Facings are taken before the doors open, so only units present now can be picked as
			// targets behind them.
			var unitsSides = MakeUnitsSides();

			// открыть первые две двери
			var openDoors = new[] {doors[0], doors[1]};
			foreach (var door in openDoors)
			{
				// Unlocked only to open it, then locked again.
				door.Unlock();
				door.Open();
				door.Lock();
			}

			yield return WaitDoorsIsOpen(openDoors);

			// робот атакует врагов за открытыми дверями
			var enemies = new IgUnit[0];
			foreach (var door in openDoors)
			{
				var u = FindEnemyUnitBehindDoor(teddy, door, unitsSides);
				if (u != null) IgUtils.ArrayAppend(ref enemies, u);
			}

			foreach (var u in enemies)
			{
				yield return FullAttack(u, teddy);
			}

			// диалог после первого удара
			if (!fastMode)
				yield return RandomSkipableDialog("soma_g5_dialog2");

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

	public void OnGameEvent(IgGameEvent.StartTurn e)
	{
		if (IsCompletelyDead())
			DefeatMissionEnd();
	}

	public void OnGameEvent(IgGameEvent.SkillUse e)
	{
		CheckFinal();

		// Checked after CheckFinal, so the victory test still runs when one of the pair is gone.
		if (teddy == null || bucket == null) return;

		// после первого удара враги готовы к бою
		// после восьмого удара враги становятся охотниками и открывают двери
		if (e.skill == teddy.parms.primary || e.skill == bucket.parms.primary || e.skill == bucket.parms.secondaryA)
		{
			attackCounter++;
			if (attackCounter == 1)
			{
				foreach (var u in IgUnit.FindAliveUnitsAITeam())
				{
					u.perceptionState = PerceptionState.ReadyToFight;
				}
			}
			else if (attackCounter == 8)
			{
				foreach (var u in IgUnit.FindAliveUnitsAITeam())
				{
					u.behaviourType = LORROTEC.FendeTia.Ai.Units.Behaviours.BehaviourType.Hunter;
				}

				ForceAIOpenDoors();
			}
		}
	}

	void CheckFinal()
	{
		if (IgGame.isInstantiated && canFinish && AllEnemiesIsDead(IgGame.i.GetPlayerTeam()) && IsTeamAlive())
		{
			canFinish = false;
			Exec(SimpleVictoryFinal("soma_g5_dialog3"));
		}
	}

	public void OnGameEvent(IgGameEvent.Switch e)
	{
		var doorsToOpen = (IgDoor[]) null;

		// Switch i opens door i; entries past the end of the shorter array are ignored.
		for (var i = 0; i < doors.Length && i < switches.Length; i++)
		{
			if (e.swtch == switches[i])
				IgUtils.ArrayAppend(ref doorsToOpen, doors[i]);
		}

		// The first unit on the switch trigger is treated as the one opening the doors.
		var ally = e.swtch.trigger.units;

		if (doorsToOpen != null && ally != null && ally.Length > 0 && ally[0] != null)
		{
			e.swtch.Hide(false);
			e.swtch.trigger.Deactivate();

			Exec(AfterOpenDoors(ally[0], doorsToOpen));
		}
	}

	IEnumerator AfterOpenDoors(IgUnit ally, IgDoor[] openedDoors)
	{
		var unitsSides = MakeUnitsSides();

		foreach (var door in openedDoors)
		{
			door.Unlock();
			door.Open();
			door.Lock();
		}

		using (new Cutscene(CutsceneMode.Default))
		{
			yield return WaitDoorsIsOpen(openedDoors);

			// при открытии дверей враг за дверью
			// с некоей вероятностью атакует союзника
			var units = (IgUnit[]) null;
			foreach (var door in openedDoors)
			{
				var u = FindEnemyUnitBehindDoor(ally, door, unitsSides);
				if (u != null && IgGame.i.CanAttack(u, ally)) 
					IgUtils.ArrayAppend(ref units, u);
			}

			if (units == null) yield break;

			// roll
			var roll = Random.Range(0, 2);
			if (roll == 0) yield break;

			// атакующий
			var enemy = units[Random.Range(0, units.Length)];
			var skill = enemy.parms.primary;
			if (IgCombat.i.TryUseSkill(skill, ally))
				yield return WaitUnitBusy(enemy);
		}
	}

	static Dictionary<IgUnit, IgSide> MakeUnitsSides()
	{
		var unitsSides = new Dictionary<IgUnit, IgSide>();
		foreach (var u in IgUnit.units)
		{
			if (u != null) unitsSides[u] = IgSideDesc.NearestToAngle(u.angle);
		}

		return unitsSides;
	}

	IgUnit FindEnemyUnitBehindDoor(IgUnit ally, IgDoor door, Dictionary<IgUnit, IgSide> unitsSides)
	{
		// определить сайд двери с которым соприкасается ally
		IgSide doorSide;
		// Null when the ally is not beside this door.
		if (!door.GetOppositeDoorSide(ally.coord, out doorSide)) return null;

		// от юнита в сторону двери в видографе идет проверка: нету ли в той стороне юнита? если есть то запомнить его
		var graph = IgGame.i.visibility;

		int index = graph.FindNodeIndexAt(ally.coord);
		if (index < 0) return null;

		// Walks cell by cell toward doorSide. Empty cells, non-AI units and units missing from
		// unitsSides are passed over; the first AI unit with a recorded facing ends the walk and
		// is returned only if it faces back toward the ally.
		while (true)
		{
			index = graph.TryStep(index, doorSide);
			if (index < 0) break;

			var unit = IgGame.i.FindUnitInCell(graph[index].coord);

			if (unit == null || !unit.team.isAITeam) continue;
			if (!unitsSides.ContainsKey(unit)) continue;

			var unitSide = unitsSides[unit];
			var unitSideDesc = IgSideDesc.Get(unitSide);
			if (unitSideDesc.opposite.side != doorSide) break;

			return unit;
		}

		return null;
	}

	IgDoor FindRoomDoor(IgCoord cell, IgDoor[] doors)
	{
		var graph = IgGame.i.graph;
		var blockedNodes = IgGame.i.MakeBlockedMovementNodes(false, true);
		var cellNodes = IgGame.i.graph.FindReachableNodes(cell, 1000, id => blockedNodes.Contains(id));

		foreach (var d in doors)
		{
			// Open doors are skipped; the first closed door with a cell reachable from the room is
			// returned.
			if (d.isOpen) continue;

			// у двери должна быть ячейка, достижимая из комнаты
			foreach (var coord in d.zone.cells)
			{
				var index = graph.FindNodeIndexAt(coord);
				if (index < 0) continue;

				if (cellNodes.Contains(index)) return d;
			}
		}

		return null;
	}

	void ForceAIOpenDoors()
	{
		foreach (var unit in IgUnit.units)
		{
			if (unit == null || !unit.team.isAITeam) continue;

			var ai = IgAi.i.GetUnitAIByIgUnit(unit) as UnitAi;
			// Units whose AI is not a UnitAi with a Perception get no door.
			if (ai == null || ai.Perception == null) continue;

			var door = FindRoomDoor(unit.coord, doors);
			if (door == null) continue;

			ai.Perception.SetDoorToOpen(door);
		}
	}
}
