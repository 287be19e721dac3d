using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LORROTEC.FendeTia.Ai.Units;
using Xunit;

public class BossAiTests : GameTest
{
	// The level with the HUD and the AI on, and the spawn of a boss (or a turret), with its skill zones, that the mission
	// spawns when its time comes (IgCombat.SpawnUnit, as KNDR_Mission_5 spawns its flame turrets)
	static IgSpawn BuildLevel(string[] map, string statId, IgCoord cell, params (string skill, IgCoord[] cells)[] zones)
	{
		// No mission script: the test spawns the unit itself.
		return BuildLevel(null, map, statId, cell, zones);
	}

	// The level with the mission script that spawns the boss (the scene sets the spawn on the script)
	static IgSpawn BuildLevel(Action<IgSpawn> mission, string[] map, string statId, IgCoord cell, params (string skill, IgCoord[] cells)[] zones)
	{
		IgSpawn spawn = null;
		BattleLevel.Load(() =>
		{
			BattleTests.BuildScene(map);
			spawn = BattleLevel.AddSpawn(false, statId, IgGrid.i.CalcCellCenter(cell.row, cell.col));
			// Not spawned by the combat on its own; the unit comes only from IgCombat.SpawnUnit,
			// as the mission would call it.
			spawn.auto = false;
			spawn.skillZones = Array.ConvertAll(zones, z =>
			{
				IgZone zone = new GameObject(z.skill).AddComponent<IgZone>();
				zone.cells = z.cells;
				return new IgUnit.SkillZone { skillId = z.skill, zone = zone };
			});
			// the mark of a cell the boss will shoot at
			IgSceneUI.i.bossAttackTargetPrefab = new GameObject("BossTarget");
			if (mission != null)
				mission(spawn);
		});
		// Loading ends before the combat starts, so up to 300 frames are given for the state to
		// become COMBAT.
		for (int frame = 0; frame < 300 && IgGame.i.gameState != IgGameState.COMBAT; ++frame)
			EngineHost.RunFrame();
		return spawn;
	}

	/// <summary>
	/// Both ends are inclusive and the cells run row by row: Cells(0, 2, 0, 2) gives the 9 cells of
	/// rows 0 to 2 and columns 0 to 2.
	/// </summary>
	internal static IgCoord[] Cells(int rowFrom, int rowTo, int colFrom, int colTo)
	{
		var cells = new List<IgCoord>();
		for (int row = rowFrom; row <= rowTo; ++row)
			for (int col = colFrom; col <= colTo; ++col)
				cells.Add(new IgCoord(row, col));
		return cells.ToArray();
	}

	// The player ends the turn; the AI plays its own and hands the turn back
	static void AiTurn()
	{
		int turns = 0;
		Action onStart = () => ++turns;
		IgGame.i.TurnStartEvent += onStart;
		IgGame.i.OnNextTurn();
		// Two turn starts: the AI's and the player's, when the turn comes back.
		for (int frame = 0; frame < 1000 && turns < 2; ++frame)
			EngineHost.RunFrame();
		// Removed, so that the counter of this call is not raised by later turns.
		IgGame.i.TurnStartEvent -= onStart;
		Assert.True(IgCombat.i.turnTeam.isPlayerTeam);
	}

	// A flame turret comes out as the mission spawns it: the AI gives it its own AI, which burns the cells of its flame
	// zone once a turn whatever action points it has left; the soldier in the flames burns through his armor, the one
	// outside is spared, and the turn comes back to the player
	[Fact]
	public void FlameTurretBurnsItsZoneOnceATurn()
	{
		IgSpawn spawn = BuildLevel(new[] { "P...P.", "......", "......", "......" }, "KOR_FlameTurret", new IgCoord(3, 1),
			("primary", new[] { new IgCoord(0, 0), new IgCoord(1, 0), new IgCoord(1, 1), new IgCoord(2, 1) }));
		IgUnit turret = IgCombat.i.SpawnUnit(spawn);
		IgUnit inFlames = Array.Find(IgUnit.units, u => u.team.isPlayerTeam && u.coord == new IgCoord(0, 0));
		IgUnit spared = Array.Find(IgUnit.units, u => u.team.isPlayerTeam && u.coord == new IgCoord(0, 4));
		int health = inFlames.health;

		// The AI of a unit spawned after the start is handed out at its spawn.
		Assert.IsType<KorFlameTurretAi>(IgAi.i.GetUnitAIByIgUnit(turret));
		AiTurn();
		// Each burn takes 3 health and brings the armor down to 1. The second turn takes 3 more:
		// health - 6.
		Assert.Equal(health - 3, inFlames.health);
		Assert.Equal(1, inFlames.actualArmor);
		Assert.Equal(spared.maxHealth, spared.health);
		Assert.Equal(4 - 2, turret.ap);

		AiTurn();
		Assert.Equal(health - 6, inFlames.health);
	}

	// A flame turret of a level (IgTurret, with its zone, as a KNDR skirmish holds them) fires when the mission has it
	// (IgTurret.TurretesAttack): the soldier in its flames burns through his armor, the one outside is spared
	[Fact]
	public void LevelFlameTurretBurnsTheSoldiersInItsZone()
	{
		IgTurret turret = null;
		BattleLevel.Load(() =>
		{
			BattleTests.BuildScene(new[] { "P...P.", "......", "......" });
			turret = new GameObject("Turret").AddComponent<IgTurret>();
			turret.attackZone = new GameObject("Flames").AddComponent<IgZone>();
			turret.attackZone.cells = new[] { new IgCoord(0, 0), new IgCoord(1, 0) };
		});
		IgUnit inFlames = Array.Find(IgUnit.units, u => u.coord == new IgCoord(0, 0));
		IgUnit spared = Array.Find(IgUnit.units, u => u.coord == new IgCoord(0, 4));
		int health = inFlames.health;

		bool done = false;
		turret.StartCoroutine(Attack(turret, () => done = true));
		// Waits for both the coroutine and an idle game, since the damage may still play after
		// TurretesAttack has ended.
		for (int frame = 0; frame < 600 && !(done && IgGame.i.IsIdle(false)); ++frame)
			EngineHost.RunFrame();
		Assert.Equal(health - 3, inFlames.health);
		Assert.Equal(1, inFlames.actualArmor);
		Assert.Equal(spared.maxHealth, spared.health);
	}

	static IEnumerator Attack(IgTurret turret, Action done)
	{
		// Unity runs a yielded IEnumerator to its end before this coroutine goes on, so done()
		// comes only after the whole attack.
		yield return IgTurret.TurretesAttack(new[] { turret });
		done();
	}

	// The soldier walks to the cell as the player's tap has him
	internal static void Walk(IgUnit unit, IgCoord cell)
	{
		var path = new IgCombat.PathDetails();
		IgCombat.i.BuildPath(unit, cell, path);
		// TryFollowPath gives false when the unit cannot follow the path, for instance to an
		// unreachable cell or without enough action points.
		Assert.True(IgCombat.i.TryFollowPath(unit, path));
		for (int frame = 0; frame < 300 && !IgGame.i.IsIdle(false); ++frame)
			EngineHost.RunFrame();
	}

	// Where the boss's marks stand
	static IgCoord[] Marks()
	{
		// The array stays null until the boss has marked a cell.
		GameObject[] marks = IgSceneUI.i.bossAttackTargetObjects ?? new GameObject[0];
		// A destroyed mark compares equal to null through Unity's overloaded ==, so the removed
		// marks drop out here.
		marks = Array.FindAll(marks, m => m != null);
		return Array.ConvertAll(marks, m => IgGrid.i.RemapToCoord(m.transform.position));
	}

	// The level of the machinegun boss with the mission script that spawns him (its desperadoSpawn), his zones of fire
	static void BuildDesperadoLevel<T>() where T : ELDEDEX_Mission_5
	{
		BuildLevel(s =>
		{
			var mission = new GameObject("Mission").AddComponent<T>();
			// The field is looked up on ELDEDEX_Mission_5 and not on T: a private field of a base
			// class is not found through the derived type, as with ELDEDEX_Mission_P12.
			typeof(ELDEDEX_Mission_5).GetField("desperadoSpawn", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(mission, s);
		}, new[] { "P....P", "......", "......", "......", "......" }, "ELDEDEX_BOSS_Machinegun", new IgCoord(4, 2),
			("primary_left", Cells(0, 2, 0, 2)), ("primary_right", Cells(0, 2, 3, 5)),
			("secondaryb_near", Cells(3, 3, 0, 5)), ("secondaryb_far", Cells(1, 1, 0, 5)));
	}

	// The machinegun boss of ELDEDEX_Mission_5: the mission spawns him and activates him when the combat starts;
	// then he bursts into one side's zone (drawn at random), the next turn into the other side's and marks the
	// cell of the soldier he wants most (the sniper before the assault), and the turn after he shoots that cell: the
	// sniper who stepped off it is spared. His armor shot away, he lays mines near and far. His death wins the mission.
	[Fact]
	public void MachinegunBossBurstsTheSidesThenShootsTheMarkedCell()
	{
		BuildDesperadoLevel<ELDEDEX_Mission_5>();
		IgUnit boss = Array.Find(IgUnit.units, u => u.statId == "ELDEDEX_BOSS_Machinegun");
		IgUnit assault = Array.Find(IgUnit.units, u => u.statId == "CHA_Assault_1");
		IgUnit sniper = Array.Find(IgUnit.units, u => u.statId == "CHA_Sniper_1");
		Assert.Equal(new IgCoord(0, 5), sniper.coord);
		Assert.Equal(IgGameState.COMBAT, IgGame.i.gameState);

		// the side of the first burst is drawn at random
		AiTurn();
		// The assault has 10 health and the sniper 7. The first burst takes 2 from only one of
		// them.
		Assert.Equal(10 + 7 - 2, assault.health + sniper.health);
		Assert.True(assault.health == 10 || sniper.health == 7);
		Assert.Empty(Marks());
		AiTurn();
		// The second burst hits the other side, so both are down by 2.
		Assert.Equal(new[] { 10 - 2, 7 - 2 }, new[] { assault.health, sniper.health });
		// The sniper stands on (0, 5), so the mark goes to his cell.
		Assert.Equal(new[] { new IgCoord(0, 5) }, Marks());

		Walk(sniper, new IgCoord(1, 5));
		AiTurn();
		// The sniper has left (0, 5), so the shot at the marked cell hits nobody.
		Assert.Equal(new[] { 10 - 2, 7 - 2 }, new[] { assault.health, sniper.health });
		Assert.Equal(8 - 2, boss.ap);
		Assert.Empty(Marks());

		// his armor shot away, he throws his mines into the cells before him and further off
		while (boss.actualArmor > 0 && IgCombat.i.TryUseSkill(sniper.parms.primary, boss))
			for (int frame = 0; frame < 300 && !IgGame.i.IsIdle(false); ++frame)
				EngineHost.RunFrame();
		Assert.Equal(0, boss.actualArmor);
		EngineHost.RunFrames(300);
		AiTurn();
		IgCoord[] mines = Array.ConvertAll(Array.FindAll(IgCombat.i.GetDropObjects(), o => o.skill.dropObject.id == "desperadomine"), o => o.coords[0]);
		// Row 3 is the near mine zone (secondaryb_near), row 1 the far one (secondaryb_far).
		Assert.Contains(mines, c => c.row == 3);
		Assert.Contains(mines, c => c.row == 1);

		boss.Kill(IgUnit.DieReason.Unknown);
		for (int frame = 0; frame < 600 && !IgCombatUI.i.MissionEnd.gameObject.activeSelf; ++frame)
			EngineHost.RunFrame();
		Assert.Equal(IgGameState.VICTORY, IgGame.i.gameState);
		Assert.True(IgCombatUI.i.MissionEnd.gameObject.activeSelf);
	}

	// ELDEDEX_Mission_P12 over the machinegun boss: his death brings its last dialog over his art (the blank placeholder
	// shipped for it), and once the dialog is done a tap on the art hides it and the mission is won
	[Fact]
	public void BossArtComesWithTheLastDialogAndATapHidesIt()
	{
		BuildDesperadoLevel<ELDEDEX_Mission_P12>();
		IgUnit boss = Array.Find(IgUnit.units, u => u.statId == "ELDEDEX_BOSS_Machinegun");
		boss.Kill(IgUnit.DieReason.Unknown);
		for (int frame = 0; frame < 600 && !IgArtScreen.i.isShown; ++frame)
			EngineHost.RunFrame();
		Assert.True(IgArtScreen.i.isShown);
		Assert.Equal("Desperado02var", ((Texture)typeof(IgArtScreen).GetField("artTexture", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(IgArtScreen.i)).name);

		// The art stays up through the dialog. It is hidden only by the tap, not by time running
		// out.
		EngineHost.RunFrames(1200);
		Assert.True(IgArtScreen.i.isShown);
		Assert.True(Views.Tap(IgArtScreen.i.GetComponentInChildren<IgGUIInputHelper>()));
		for (int frame = 0; frame < 600 && !IgCombatUI.i.MissionEnd.gameObject.activeSelf; ++frame)
			EngineHost.RunFrame();
		Assert.False(IgArtScreen.i.isShown);
		Assert.Equal(IgGameState.VICTORY, IgGame.i.gameState);
	}

	// The assault boss of SAM_Mission_5 once the mission activates it (here the test, as the mission's cutscene does):
	// it evolves on its third turn (the stage the mission's cutscene hears, and its first upgrade), the next evolution
	// due five turns later; its armor shot away brings that one on at its next turn. A soldier
	// in a cell its run goes through is killed at once and left to the phoenix, unless the run does not kill (the
	// mission's test mode).
	[Fact]
	public void AssaultBossEvolvesByTurnsAndSoonerWhenHurtThroughItsArmor()
	{
		IgSpawn spawn = BuildLevel(new[] { "P....P", "......", "......", "......", "......" }, "SAM_BOSS_Assault", new IgCoord(4, 2),
			("Box", Cells(4, 4, 1, 3)), ("w_sam_boss_assault_1", new IgCoord[0]));
		IgUnit boss = IgCombat.i.SpawnUnit(spawn);
		IgUnit assault = Array.Find(IgUnit.units, u => u.statId == "CHA_Assault_1");
		IgUnit sniper = Array.Find(IgUnit.units, u => u.statId == "CHA_Sniper_1");
		// One row before the boss at (4, 2), in reach of the assault's primary skill.
		assault.SetupPositionCoord(new IgCoord(3, 2));
		EngineHost.RunFrames(1);
		var stages = new List<string>();
		IgGameEventDispatcher.AddHandler(e =>
		{
			// Entries read "turn: stage". The skills whose id starts with "p_" are the boss's
			// upgrades.
			if (e is IgGameEvent.BossChangeState b)
				stages.Add(IgCombat.i.turn + ": " + b.stage);
			else if (e is IgGameEvent.SkillUse use && use.owner == boss && use.skill.id.StartsWith("p_"))
				stages.Add(IgCombat.i.turn + ": " + use.skill.id);
		});
		var ai = Assert.IsType<SamBossAssaultAi>(IgAi.i.GetUnitAIByIgUnit(boss));
		ai.Activate();

		// The turn counter starts at 0, so the third AI turn is turn 2.
		for (int turn = 0; turn < 3; ++turn)
			AiTurn();
		Assert.Equal(new[] { "2: 1", "2: p_sam_boss_assault_1" }, stages);
		Assert.Equal(1, ai.BossEvolution);

		for (int shot = 0; shot < 3; ++shot)
		{
			Assert.True(IgCombat.i.TryUseSkill(assault.parms.primary, boss));
			for (int frame = 0; frame < 300 && !IgGame.i.IsIdle(false); ++frame)
				EngineHost.RunFrame();
		}
		Assert.Equal(40, boss.health);
		Assert.Equal(0, boss.actualArmor);
		AiTurn();
		Assert.Equal(new[] { "2: 1", "2: p_sam_boss_assault_1", "3: 2", "3: p_sam_boss_assault_2" }, stages);
		Assert.Equal(2, ai.BossEvolution);

		// false: the run does not kill, as in the mission's test mode. true: the soldier in the
		// cell dies at once.
		SamBossAssaultAi.BossInCell(sniper.coord, boss, false);
		Assert.True(sniper.alive);
		SamBossAssaultAi.BossInCell(assault.coord, boss, true);
		Assert.True(assault.dead);
		Assert.True(assault.canResurrectByPhoenix);
	}
}
