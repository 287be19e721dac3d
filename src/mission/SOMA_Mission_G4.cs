/*
 * Runs a hostage mission in two phases. The first is a fight against the starting guards, with
 * beartraps scattered in a zone and a blocked runaway path. Once half or fewer of the starting AI
 * units are still alive, wasBreak flips, and wave spawning starts on each AI turn through a
 * blocker door that opens and closes around it; a counter panel counts the turns until the next
 * side wave. The back spawn's wave sizes come from how many units were lost in the earlier SOMA
 * mission. Victory needs the break, all spawns finished and no enemy left; it then plays a
 * prison-opening escape and ends in defeat if any prisoner has died.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[SaveGameCoroutineSerialize]
public class SOMA_Mission_G4 : IgMissionScript
{
	[SerializeField]
	[DoNotSerialize]
	private bool fastMode = false;
	[DoNotSerialize]
	public IgSpawn spawnRose;
	[DoNotSerialize]
	public IgSpawn spawnValery;
	[DoNotSerialize]
	public Transform hostagesPoint;
	[Serialize]
	public IgDoor blockerDoor;
	[Serialize]
	public IgDoor prison;
	[DoNotSerialize]
	public IgZone runawayZone;
	[Serialize]
	public IgDoor runawayDoor;
	[DoNotSerialize]
	public IgZone runawayBlockZone;
	[Serialize]
	public IgAutoSpawn spawnBack;
	[Serialize]
	public IgAutoSpawn spawnLeft;
	[Serialize]
	public IgAutoSpawn spawnRight;
	[DoNotSerialize]
	public GameObject spawnLeftAnimation;
	[DoNotSerialize]
	public IgZone trapsZone;

	[Serialize]
	private IgUnit[] prisoners;
	[Serialize]
	private IgAutoSpawn[] spawns;
	/// <summary>
	/// Keeps the last AI turn before the break, and later turns count waves relative to it.
	/// </summary>
	[Serialize]
	private int enemyTurnToSpawn = -1;
	[Serialize]
	private int thisturn = -1;
	/// <summary>
	/// Becomes true once and never resets; it gates spawning, victory and spawn indications.
	/// </summary>
	[Serialize]
	private bool wasBreak = false;
	[Serialize]
	private bool shownCounterPanel = false;
	[Serialize]
	private int startNumberEnemies;

	public override IEnumerator OnMissionInit()
	{
		spawns = new IgAutoSpawn[] { spawnBack, spawnLeft, spawnRight };
		IgMissionScript.SpawnTeamUnit(spawnRose);
		IgSingletonMonoBehaviour<IgGame>.i.selectedAllyUnit = IgMissionScript.SpawnTeamUnit(spawnValery);

		return null;
	}

	public override IEnumerator OnMissionStart()
	{
		IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);

		// Taken before any spawning, this count is the baseline for the half-dead break test in
		// the death handler.
		startNumberEnemies = IgUnit.FindAliveUnitsAITeam().Length;
		SetNumberSpawnUnits();
		BlockRunawayZone(true);

		using (new IgMissionScript.Cutscene(IgMissionScript.CutsceneMode.Default)) {
			if (fastMode == false) {
				yield return RandomSkipableDialog("soma_g4_dialog1");


				var lastState = IgSingletonMonoBehaviour<IgCamera>.i.state;

				IgCameraThread thread = new IgCameraThread();
				thread.Add(new IgCameraLookAt(hostagesPoint, 2f) & new IgCameraZoom(0f, 2f));
				thread.Add(new IgCameraZoom(1f, 2f));
				thread.Add(new IgCameraWait(2f));
				IgCameraTask task = thread;
				// A tap-to-skip task is added to the camera sequence only when CheckHint returns
				// false for the prisoners scene hint.
				if (!IgSingletonClassic<IgPlayerProfile>.i.CheckHint(IgPlayerProfile.TutorialHint.SOMAG4_PRISONERS_SCENE)) {
					task |= new IgCameraWaitTapScreen((Action)null); 
				}
	
				yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(task
				                                                            , new IgCameraChangeState(lastState));
			}
			ShowTask(IgLocTag.TASK_SOMA2_KILL_GUARDS);
		}

		StartCombat();
	}


	/// <summary>
	/// Plays the escape cutscene: it unlocks and opens the prison, waits for the runaway door to
	/// open, lifts the movement block and runs the prisoners out. Only after that does it check
	/// whether any prisoner is dead.
	/// </summary>
	protected IEnumerator Victory()
	{
		using (new IgMissionScript.Cutscene(true))
		{
			TaskComplete();
			yield return RandomSkipableDialog("soma_g4_dialog2");
			

			prison.Unlock();
			prison.Open();

			runawayDoor.Unlock();
			bool skip = false;

			// A tap sets skip and snaps the camera to the prison; skip is then passed to the door
			// calls and polled by PrisonersRunaway.
			if (!IgSingletonClassic<IgPlayerProfile>.i.CheckHint(IgPlayerProfile.TutorialHint.SOMAG4_PRISONERS_SCENE)) {
				IgSingletonMonoBehaviour<IgCamera>.i.AddTapThread(new IgCameraWaitTapScreen(() => {
					skip = true;
					CameraEx(new IgCameraLookAt(IgSingletonMonoBehaviour<IgGame>.instance.grid.CalcCellCenter(prison.zone.NearestToCenterCell()), 1f));
				}));
			}
			yield return CameraEx(new IgCameraLookAt(IgSingletonMonoBehaviour<IgGame>.instance.grid.CalcCellCenter(prison.zone.NearestToCenterCell()), 1f));

			runawayDoor.Open(skip);
			while(!runawayDoor.isOpen)
			{
				yield return null; 
				// wait when door is opened
			}

			BlockRunawayZone(false);
			yield return PrisonersRunaway(prisoners, runawayZone, prison.zone, () => skip);
			runawayDoor.Close(skip);
			if (!skip)
			{
				CameraEx(new IgCameraLookAt(IgSingletonMonoBehaviour<IgGame>.instance.grid.CalcCellCenter(prison.zone.NearestToCenterCell()), 1f));
				while (runawayDoor.IsAnimationing)
				{
					yield return null; 
					// wait until door is closed
				}
			}
			runawayDoor.Lock();
			IgSingletonMonoBehaviour<IgCamera>.i.StopTapThread();
		}
		// Defeat on the first dead prisoner found, before any victory dialog plays.
		foreach (var prisoner in prisoners)
		{
			if (prisoner.dead)
			{
				DefeatMissionEnd();
				yield break;
			}
		}
		yield return SimpleVictoryFinal("soma_g4_dialog3");
	}

	/// <summary>
	/// Traps are placed and prisoners gathered before the prisoners are removed from the game, so
	/// trap cells are picked while the prisoners still occupy their cells.
	/// </summary>
	public void OnGameEvent(IgGameEvent.MissionStart e)
	{
		SetupTraps();
		FindPrisoners();
		foreach (IgUnit prisoner in prisoners)
		{
			prisoner.RemoveFromGame();
		}
	}

	private void FindPrisoners()
	{
		// Prisoners are AI-team units of the Hostage class, seated and given 5 health.
		prisoners = IgUnit.FindAliveUnitsAITeam().Where(x => x.parms.clas == IgUnit.Class.Hostage).ToArray();
		foreach (IgUnit prisoner in prisoners)
		{
			prisoner.animator.Sit(true);
			prisoner.SetupHealth(5);
		}
	}

	/// <summary>
	/// Toggles the zone's cells as unwalkable and rebuilds the movement graph so pathing sees the
	/// change right away.
	/// </summary>
	private void BlockRunawayZone(bool block)
	{
		if (block)
		{
			IgSingletonMonoBehaviour<IgCombat>.i.AddDisabledWalkableNodes(runawayBlockZone.cells);
		}
		else 
		{
			IgSingletonMonoBehaviour<IgCombat>.i.RemoveDisabledWalkableNodes(runawayBlockZone.cells);
		}
		IgSingletonMonoBehaviour<IgGame>.i.UpdateMovementGraph();
	}

	/// <summary>
	/// Runs the same setup as mission init again: the spawn array, the runaway block, and the
	/// counter panel if it was showing.
	/// </summary>
	protected override void OnDeserialized()
	{
		base.OnDeserialized();
		spawns = new IgAutoSpawn[]{spawnBack, spawnLeft, spawnRight};
		if (shownCounterPanel)
		{
			ShowCounterPanel(IgSingletonMonoBehaviour<IgCombat>.i.turn);
		}
		BlockRunawayZone(true);
	}

	public override IEnumerator OnTurnStart(int turn, IgTeam team)
	{
		thisturn = turn;
		if (team.isAITeam) {
			// After the break, each AI turn opens the blocker door, waits for it to open, spawns,
			// waits for units to go idle and then closes and locks the door again.
			if (wasBreak) {
				if (psps != null && psps.Length > 0) {
					shownCounterPanel = true;
				}
				blockerDoor.Unlock();
				blockerDoor.Open();
				while (!blockerDoor.isOpen) {
					yield return null;
				}

				yield return IgAutoSpawn.SpawnCoroutine(psps, SpawnAnimation, true, null);
				yield return IgSingletonMonoBehaviour<IgGame>.i.WaitUnitsIdle();

				blockerDoor.Close();
				blockerDoor.Lock();
				if (shownCounterPanel) {
					ShowCounterPanel(thisturn);
				}
			}
			else 
			{
				// Before the break, this records every AI turn, so it ends up holding the last AI
				// turn before the break.
				enemyTurnToSpawn = turn;
			}
		}
		else
		{
			if (wasBreak) {
				// Example: if the last AI turn before the break was 6 and thisturn is 9,
				// parameters are prepared for relative turn 4.
				psps = IgAutoSpawn.PrepareSpawnParameters(thisturn - enemyTurnToSpawn + 1);
				IgSingletonMonoBehaviour<IgGame>.i.UpdateSpawnIndications(psps);
			}
		}
		IgMissionScript.StartTurn();
	}

	IEnumerator SpawnAnimation(IgAutoSpawn autospawn, IgUnit unit, IgCoord endPoind)
	{
		if (autospawn == spawnLeft) {
			yield return IgMissionScript.DefaultSpawnAnimation1(spawnLeftAnimation, unit, endPoind);
		} else {
			yield return IgMissionScript.DefaultSpawnAnimation2(unit, endPoind, true);
		}
	}

	/// <summary>
	/// Returns the earliest non-negative nextSpawnTime of the left and right spawns, ignoring the
	/// back spawn, or -1 when neither has one scheduled.
	/// </summary>
	int GetNextSpawnTurn()
	{
		int res = -1;
		foreach (IgAutoSpawn spawn in spawns) {
			if (spawn == spawnBack) {
				continue;
			}
			int t = spawn.nextSpawnTime;
			if (t < 0) {
				continue;
			}
			if (res < 0 || t < res) {
				res = t;
			}
		}

		return res;
	}

	bool ShowCounterPanel(int turn)
	{
		// Example: next spawn time 4 with enemyTurnToSpawn 5 gives 9; on turn 7 the panel shows 1,
		// and from turn 9 on it is hidden.
		int turnLeft = GetNextSpawnTurn() + enemyTurnToSpawn;

		if (turnLeft > turn) {

			IgSingletonMonoBehaviour<IgCombatUI>.instance.ShowCounterPanel(this);
			IgSingletonMonoBehaviour<IgCombatUI>.instance.SetNewCounterText((turnLeft - turn - 1).ToString());
			IgSingletonMonoBehaviour<IgCombatUI>.instance.CounterPanel.icons.SetupIcon("COUNTER_WAVES");
			return true;
		} else {
			IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);
		}

		return false;
	}

	/// <summary>
	/// Does nothing unless the back spawn has exactly three wave entries.
	/// </summary>
	private void SetNumberSpawnUnits()
	{
		if (spawnBack == null) {
			return;
		}
		if (spawnBack.spawns == null) {
			return;
		}
		if (spawnBack.spawns.Length != 3) {
			return;
		}

		int originalCount = 0;
		var res = IgSingletonClassic<IgPlayerProfile>.i.GetMissionResults<IgPlayerProfile.MissionResultsSoma1>("soma1");
		if (res != null) {
			originalCount = res.lostUnits;
		}

		// Cumulative integer percentages keep the total equal to the earlier loss count; 7 losses
		// give cumulative 2, 4 and 7, so the waves get 2, 2 and 3.
		int[] percentages = new int[]{30,30,40};
		int totalSum = 0;
		int lastvalue = 0;
		for (int i = 0; i < percentages.Length; i++) {
			totalSum += percentages[i];
			int value = totalSum * originalCount / 100;

			spawnBack.spawns[i].spawnCount = value - lastvalue;
			spawnBack.spawns[i].spawnParameters._ignoreSpawnLimit = true;
			lastvalue = value;
		}
	}

	public override void OnGameEvent(IgGameEvent.Death e)
	{
		base.OnGameEvent(e);

		// Hostage deaths skip both the victory check and the break check; prisoner deaths only
		// count at the end of Victory.
		if (e.victim.parms.clas == IgUnit.Class.Hostage) return;

		if (wasBreak && IsSpawnFinished() && IgSingletonMonoBehaviour<IgGame>.isInstantiated && IgMissionScript.IsLastEnemyDied(e.victim, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()))
		{
			Exec(Victory());
		}

		if (!wasBreak) {
			// Integer division: with 9 starting enemies, the break happens once 4 or fewer AI
			// units are alive.
			if (IgUnit.units.Where(x => x.originalTeam.isAITeam && x.alive).Count() <= startNumberEnemies / 2) {
				wasBreak = true;
                psps = IgAutoSpawn.PrepareSpawnParameters(thisturn - enemyTurnToSpawn + 1);
                IgSingletonMonoBehaviour<IgGame>.i.UpdateSpawnIndications(psps);
			}
		}
	}

	private bool IsSpawnFinished()
	{
		return spawns.All(x => x.isFinishedSpawn);
	}

	/// <summary>
	/// Places up to eight beartraps on cells of the zone with no unit in them; with no AI units at
	/// all, no traps are placed, because the first enemy is the skill's owner.
	/// </summary>
	void SetupTraps()
	{
		IgUnit[] enemies = IgUnit.FindUnitsAITeam();
		if (enemies.Length == 0) return;

		IgCoord[] cells = trapsZone.cells.Where(c => IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(c) == null).ToArray();
		var selectedCells = SelectRandomCells(cells,8);
		foreach (IgCoord cell in selectedCells) {
		
			var skill = IgSkill.CreateSkill(IgSingletonClassic<IgDatabase>.i.FindSkill("i_beartrap_all"), IgSkill.Type.World, null, enemies[0], false);
			skill.CalculateParametersFull();
			if (skill.onAttack != null) {
				skill.CalculateParameters();
			}
			IgSingletonMonoBehaviour<IgCombat>.i.AddDropObject(skill, cell);
		}
	}

	/// <summary>
	/// Picks up to number cells at random, and after each pick drops every cell within one column
	/// and one row of it (the pick included), so no two picks are adjacent, diagonals included.
	/// </summary>
	List<IgCoord> SelectRandomCells(IgCoord[] cells, int number)
	{
		List<IgCoord> res = new List<IgCoord>();
		for (int i = 0; i < number; i++) {
			if (cells.Length == 0) break;

			var cell = cells[UnityEngine.Random.Range(0, cells.Length)];

			cells = cells.Where(c => Mathf.Abs((c - cell).col) > 1 || Mathf.Abs((c - cell).row) > 1).ToArray();
			res.Add(cell);
		}
		return res;
	}
}
