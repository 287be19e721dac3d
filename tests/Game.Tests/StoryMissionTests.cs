using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StoryMissionTests : GameTest
{
	static readonly string[] map = { "PP....", "......", "......", ".H....", "......", "......" };

	// A story mission's scene: the level with the combat HUD and the AI on, and the mission's script; loaded as the
	// mission the data gives for the scene
	static void LoadMission<T>(string scene) where T : IgMissionScript
	{
		BattleLevel.Load(scene, () =>
		{
			BattleTests.BuildScene(map);
			new GameObject("Mission").AddComponent<T>();
		});
	}

	// Frames until the condition holds; the phrases the dialog shows on the way are added to said
	static void RunWithDialog(Func<bool> until, List<string> said)
	{
		IgDialogUI dialog = IgCombatUI.i.Dialog;
		for (int frame = 0; frame < 3000 && !until(); ++frame)
		{
			EngineHost.RunFrame();
			if (dialog.panel.gameObject.activeSelf && (said.Count == 0 || said[said.Count - 1] != dialog.text.Text))
				said.Add(dialog.text.Text);
		}
	}

	// KNDR_Mission_1 from its scene: the team talks in a cutscene (the player's input off, the phrases one after the
	// other on the dialog), then the mission gives its task and starts the combat. The player shoots the bandit down:
	// the last enemy dead, the combat stops in victory, the task is struck off and its panel goes, the team talks again, and the mission end
	// comes up with the mission completed in the profile.
	[Fact]
	public void KndrMissionTalksGivesItsTaskAndIsWonWithTheLastEnemy()
	{
		LoadMission<KNDR_Mission_1>("KNDR_Mission_1");
		IgGame game = IgGame.i;
		IgCombatUI hud = IgCombatUI.i;
		Assert.Equal("KNDR_1", game.missionParams.mission.ident);
		var said = new List<string>();
		RunWithDialog(() => said.Count > 0, said);
		Assert.False(IgInput.i.IsEnabled);
		Assert.Equal(IgGameState.INIT, game.gameState);

		RunWithDialog(() => game.gameState == IgGameState.COMBAT, said);
		Assert.Equal(new[] { "Quiet place. Too quiet.", "The lab must be somewhere near.", "Can I blow something up already?",
			"Patience, Bucket. You'll get your chance.", "Eyes open, everyone. Let's go." }, said);
		Assert.True(IgInput.i.IsEnabled);
		EngineHost.RunFrames(60);
		Assert.Equal("Destroy the enemies", hud.TaskPanel.lines[0].text.Text);

		IgUnit soldier = IgCombat.i.activeAlly;
		IgUnit bandit = Array.Find(IgUnit.units, u => u.team.isAITeam);
		while (bandit.alive && IgCombat.i.TryUseSkill(soldier.parms.primary, bandit))
			RunWithDialog(() => IgGame.i.IsIdle(false), said);
		Assert.True(bandit.dead);
		said.Clear();
		RunWithDialog(() => hud.MissionEnd.gameObject.activeSelf, said);

		Assert.Equal(IgGameState.VICTORY, game.gameState);
		Assert.Equal(new[] { "See? I told you there would be fireworks.", "That was too easy.", "They'll send more.",
			"Then we'll be ready for them.", "Good work. Move out." }, said);
		Assert.True(hud.TaskPanel.lines[0].striked);
		Assert.False(hud.TaskPanel.gameObject.activeSelf);
		Assert.True(IgPlayerProfile.i.IsMissionComplete("KNDR_1"));
	}

	// The last soldier of the team falls: the phoenix could still bring the fallen back, so the defeat box comes up
	// in place of the end; its button gives the mission up: the combat stops in defeat and the mission end comes up,
	// the mission not completed
	[Fact]
	public void LastSoldierFallingBringsTheDefeatBoxThatGivesTheMissionUp()
	{
		LoadMission<KNDR_Mission_1>("KNDR_Mission_1");
		IgGame game = IgGame.i;
		IgCombatUI hud = IgCombatUI.i;
		RunWithDialog(() => game.gameState == IgGameState.COMBAT, new List<string>());
		IgUnit[] team = Array.FindAll(IgUnit.units, u => u.team.isPlayerTeam);

		team[0].Kill(IgUnit.DieReason.Unknown);
		EngineHost.RunFrames(100);
		Assert.False(hud.DefeatBox.IsShow);
		team[1].Kill(IgUnit.DieReason.Unknown);
		EngineHost.RunFrames(100);
		Assert.True(hud.DefeatBox.IsShow);
		Assert.Equal(IgGameState.COMBAT, game.gameState);
		Assert.False(hud.MissionEnd.gameObject.activeSelf);

		Assert.True(UIManager.instance.Tap((IUIObject)hud.DefeatBox.GetComponentInChildren<UIButton>()));
		for (int frame = 0; frame < 600 && !hud.MissionEnd.gameObject.activeSelf; ++frame)
			EngineHost.RunFrame();
		Assert.Equal(IgGameState.DEFEAT, game.gameState);
		Assert.False(hud.DefeatBox.IsShow);
		Assert.True(hud.MissionEnd.gameObject.activeSelf);
		Assert.False(IgPlayerProfile.i.IsMissionComplete("KNDR_1"));
	}

	// The player owns a phoenix, given as the first tutorial gives it, and a second medikit (the item bar holds more
	// items than it shows): the team fallen, the defeat box opens the item bar on the phoenix, which flashes once the
	// bar stands still; a tap on the phoenix brings the fallen back to the fight with their health, the box goes and
	// the phoenix leaves the store
	[Fact]
	public void PhoenixOfTheDefeatBoxBringsTheFallenTeamBack()
	{
		IgPlayerProfile.i.AddShopItem(IgDatabase.ShopItem.i_phoenix, 1);
		IgPlayerProfile.i.AddShopItem("i_medikit_2", 1);
		LoadMission<KNDR_Mission_1>("KNDR_Mission_1");
		IgGame game = IgGame.i;
		IgCombatUI hud = IgCombatUI.i;
		RunWithDialog(() => game.gameState == IgGameState.COMBAT, new List<string>());
		Transform item = GameObject.Find(IgDatabase.ShopItem.i_phoenix).transform;
		bool flashed = false;
		item.Find("effect").GetComponent<UIPanel>().onBringIn += () => flashed = true;
		IgUnit[] team = Array.FindAll(IgUnit.units, u => u.team.isPlayerTeam);
		foreach (IgUnit unit in team)
			unit.Kill(IgUnit.DieReason.Unknown);
		UIScrollList bar = hud.ItemsPanel.scroll;
		int still = 0;
		for (int frame = 0; frame < 100 && !flashed; ++frame)
		{
			float position = bar.ScrollPosition;
			EngineHost.RunFrame();
			still = bar.ScrollPosition == position ? still + 1 : 0;
		}
		Assert.True(hud.DefeatBox.IsShow);
		Assert.Equal(1f, bar.ScrollPosition);
		Assert.InRange(still * EngineHost.frameTime, 0.7f, 1f);

		UIButton phoenix = item.Find("button").GetComponent<UIButton>();
		Assert.True(UIManager.instance.Send(phoenix, POINTER_INFO.INPUT_EVENT.PRESS));
		EngineHost.RunFrames(10);
		Assert.True(UIManager.instance.Send(phoenix, POINTER_INFO.INPUT_EVENT.TAP));
		EngineHost.RunFrames(100);

		Assert.All(team, u => Assert.Equal(u.maxHealth, u.health));
		Assert.All(team, u => Assert.True(u.alive));
		Assert.False(hud.DefeatBox.IsShow);
		Assert.Equal(IgGameState.COMBAT, game.gameState);
		Assert.Equal(0, IgPlayerProfile.i.GetShopItemCount(IgDatabase.ShopItem.i_phoenix));
	}

	// The skip button of the dialog drops the phrases still to come and the mission goes on; a tap on the task runs
	// the mission's action named by the task (showing the enemies) as a cutscene that holds the player's input
	[Fact]
	public void SkipDropsTheDialogAndATapOnTheTaskRunsItsAction()
	{
		LoadMission<KNDR_Mission_1>("KNDR_Mission_1");
		IgGame game = IgGame.i;
		IgCombatUI hud = IgCombatUI.i;
		var said = new List<string>();
		RunWithDialog(() => said.Count > 0, said);
		Assert.True(hud.Dialog.skipAllPanel.gameObject.activeSelf);
		Assert.True(UIManager.instance.Tap((IUIObject)hud.Dialog.skipAllButton.Control));
		RunWithDialog(() => game.gameState == IgGameState.COMBAT, said);
		Assert.Equal(new[] { "Quiet place. Too quiet." }, said);

		EngineHost.RunFrames(60);
		Assert.True(IgInput.i.IsEnabled);
		Assert.True(UIManager.instance.Tap((IUIObject)hud.TaskPanel.control));
		Assert.False(IgInput.i.IsEnabled);
		for (int frame = 0; frame < 600 && !IgInput.i.IsEnabled; ++frame)
			EngineHost.RunFrame();
		Assert.True(IgInput.i.IsEnabled);
	}

	// KNDR_Mission_5 from its scene, the boss mission, with the objects and inspector values its script holds: Moro
	// comes out with his intro, the team talks and the task is to defeat him. The assault entering trigger1 brings the
	// first flame turrets and Moro's rockets: the rocket fired at the cell beside him leaves a part that counts its turns
	// down and lands on the soldier who stands on it then. The sniper entering triggerA brings the machine gun, which
	// fires over its side's zone; the assault entering trigger2 brings the flame throwers, whose active one burns him.
	// Shot down, Moro wins the mission; no turn logs an error.
	[Fact]
	public void KndrBossMissionBringsMoroOnFightsAndIsWonWithHisDeath()
	{
		List<string> errors = StartTests.Errors();
		BattleLevel.Load("KNDR_Mission_5", () =>
		{
			BattleTests.BuildScene(new[] { "P......P", "........", "........", "........", "........", "........" });
			IgSceneUI.i.bossAttackTargetPrefab = new GameObject("BossTarget");
			KNDR_Mission_5 mission = new GameObject("Mission").AddComponent<KNDR_Mission_5>();
			SetField(mission, "moroSpawn", MissionSpawn("KOR_BOSS_Grenade", 5, 4, "unitZone"));
			mission.introZoom = new AnimationCurve(new Keyframe(0f, 0.6f), new Keyframe(1f, 0.9f));
			mission.trigger1 = Trigger<IgCellTrigger>("Trigger1", new IgCoord(1, 0));
			mission.triggerA = Trigger<IgCellTrigger>("TriggerA", new IgCoord(0, 6));
			mission.trigger2 = Trigger<IgCellTrigger>("Trigger2", new IgCoord(3, 1));
			mission.barrierTrigger = Trigger<IgCellTrigger>("BarrierTrigger", new IgCoord(4, 7));
			mission.flameTurret1Left = Turret("1L", 5, 0);
			mission.flameTurret1Right = Turret("1R", 5, 7);
			mission.flameTurret2Left = Turret("2L", 5, 1);
			mission.flameTurret2Right = Turret("2R", 5, 6);
			mission.flameThrowerLeft = FlameThrower("Left", new IgCoord(3, 0), new IgCoord(3, 1));
			mission.flameThrowerRight = FlameThrower("Right", new IgCoord(3, 1), new IgCoord(3, 2));
			mission.machinegunZoneLeft = new[] { Zone("MgLeft", 0, 3, 0, 3), Zone("MgLeftBarrier", 0, 3, 0, 2) };
			mission.machinegunZoneRight = new[] { Zone("MgRight", 0, 3, 4, 7), Zone("MgRightBarrier", 0, 3, 5, 7) };
			mission.machinegunLocatorLeft = new GameObject("MgLocatorLeft");
			mission.machinegunLocatorRight = new GameObject("MgLocatorRight");
			GameObject barrier = new GameObject("Barrier");
			barrier.AddComponent<Animation>().AddClip(new AnimationClip { name = "close" }, "close");
			barrier.AddComponent<IgZone>().cells = new[] { new IgCoord(4, 6) };
			mission.barrier = barrier.AddComponent<IgDoor>();
			mission.barrierZone = Zone("BarrierZone", 4, 4, 6, 7);
			mission.rocketsZone = Zone("Rockets", 2, 2, 0, 0);
			mission.moroNovaZone = Zone("Nova", 4, 4, 3, 5);
		});
		IgGame game = IgGame.i;
		IgCombatUI hud = IgCombatUI.i;
		var said = new List<string>();
		// the team talks over Moro's art, which stays until tapped
		RunWithDialog(() => said.Count == 5 && !hud.Dialog.panel.gameObject.activeSelf, said);
		EngineHost.RunFrames(30);
		Assert.True(IgArtScreen.i.isShown);
		Assert.True(Views.Tap(IgArtScreen.i.GetComponentInChildren<IgGUIInputHelper>()));
		RunWithDialog(() => game.gameState == IgGameState.COMBAT, said);
		EngineHost.RunFrames(60);
		Assert.Equal(new[] { "This is it. Moro's base.", "I see turrets everywhere.", "And he's got plenty of toys.", "So have I!",
			"Let's end this." }, said);
		Assert.Equal("Defeat Moro", hud.TaskPanel.lines[0].text.Text);

		IgUnit moro = Array.Find(IgUnit.units, u => u.statId == "KOR_BOSS_Grenade");
		IgUnit assault = Array.Find(IgUnit.units, u => u.statId == "CHA_Assault_1");
		IgUnit sniper = Array.Find(IgUnit.units, u => u.statId == "CHA_Sniper_1");
		var hits = new List<string>();
		IgGameEventDispatcher.AddHandler(e =>
		{
			if (e is IgGameEvent.SkillUse use && use.skill.id.Contains("moro"))
				hits.Add(use.skill.id + ": " + string.Join(" ", Array.ConvertAll(use.targets, u => u.statId)));
		});

		// trigger1: the flame turrets come out and Moro marks the cell beside the assault for his rocket
		MissionWalk(assault, new IgCoord(1, 0), said);
		Assert.Equal(2, Array.FindAll(IgUnit.units, u => u.statId == "KOR_FlameTurret").Length);
		Assert.Null(IgGameObjectReference.Find("Hatch1L"));
		MissionWalk(assault, new IgCoord(0, 2), said);
		SkirmishTests.AiTurn();
		IgCombat.DropObject part = Array.Find(IgCombat.i.GetDropObjects(), o => o.skill == moro.parms.secondaryA);
		Assert.Equal(new[] { "s_moro_rockets: " }, hits);
		Assert.Equal(new IgCoord(2, 0), part.coords[0]);
		Assert.Equal("3", Util.GetComponentInChildrenSafe<SpriteText>(part.fx).text);
		SkirmishTests.AiTurn();
		Assert.Equal("2", Util.GetComponentInChildrenSafe<SpriteText>(part.fx).text);
		SkirmishTests.AiTurn();
		Assert.Equal(1, part.turns);
		// the assault steps on the part before it lands
		MissionWalk(assault, new IgCoord(2, 0), said);
		int health = assault.health;
		SkirmishTests.AiTurn();
		Assert.Equal(health - 4, assault.health);
		Assert.Contains("p_moro_rocket_blast: CHA_Assault_1", hits);
		Assert.Null(IgCombat.i.FindDropObjectAt(new IgCoord(2, 0)));

		// triggerA: the machine gun fires over its side's zone
		hits.Clear();
		MissionWalk(sniper, new IgCoord(0, 6), said);
		int total = assault.health + sniper.health;
		SkirmishTests.AiTurn();
		Assert.Contains(hits, h => h.StartsWith("p_moro_machinegun: CHA_"));
		Assert.True(assault.health + sniper.health < total);

		// trigger2: the flame throwers come out and the active one burns the assault in its zone
		hits.Clear();
		MissionWalk(assault, new IgCoord(3, 1), said);
		Assert.Contains("s_moro_flamethrower: CHA_Assault_1", hits);

		for (int turn = 0; turn < 6 && moro.alive; ++turn)
		{
			if (turn > 0)
				SkirmishTests.AiTurn();
			foreach (IgUnit soldier in new[] { assault, sniper })
				while (moro.alive && soldier.alive && IgCombat.i.TryUseSkill(soldier.parms.primary, moro))
					RunWithDialog(() => game.IsIdle(false), said);
		}
		Assert.True(moro.dead);
		said.Clear();
		RunWithDialog(() => hud.MissionEnd.gameObject.activeSelf, said);

		Assert.Equal(IgGameState.VICTORY, game.gameState);
		Assert.Equal("No... This cannot be...", said[0]);
		Assert.True(IgPlayerProfile.i.IsMissionComplete("KNDR_5"));
		Assert.Empty(errors);
	}

	// The soldier walks as the player has him, and what his step brings plays out for half a minute (the dialogs said on the way)
	static void MissionWalk(IgUnit unit, IgCoord cell, List<string> said)
	{
		BossAiTests.Walk(unit, cell);
		int frames = 0;
		RunWithDialog(() => ++frames > 900, said);
	}

	// A spawn of the level that the mission spawns itself, with the cells the unit stands on
	static IgSpawn MissionSpawn(string statId, int row, int col, string zoneName)
	{
		IgSpawn spawn = BattleLevel.AddSpawn(false, statId, IgGrid.i.CalcCellCenter(row, col));
		spawn.auto = false;
		spawn.unitZone = Zone(zoneName, row, row, col, col);
		return spawn;
	}

	// A flame turret of the mission: its spawn (its flame on the cell before it) and its hatch
	static KNDR_Mission_5.FlameTurret Turret(string name, int row, int col)
	{
		IgSpawn spawn = MissionSpawn("KOR_FlameTurret", row, col, "TurretCells" + name);
		spawn.skillZones = new[] { new IgUnit.SkillZone { skillId = "primary", zone = Zone("Flame" + name, row - 1, row - 1, col, col) } };
		GameObject hatch = new GameObject("Hatch" + name);
		hatch.SetActive(false);
		Views.Set(hatch.AddComponent<IgGameObjectReference>(), "id", "Hatch" + name);
		hatch.SetActive(true);
		return new KNDR_Mission_5.FlameTurret { spawn = spawn, hatchRef = "Hatch" + name };
	}

	// A flame thrower of the mission: its model (found by reference) and the cells it burns
	static KNDR_Mission_5.FlameThrower FlameThrower(string name, params IgCoord[] cells)
	{
		GameObject model = new GameObject("FlameThrower" + name);
		model.SetActive(false);
		Animation animation = model.AddComponent<Animation>();
		animation.AddClip(new AnimationClip { name = "in" }, "in");
		animation.AddClip(new AnimationClip { name = "primary" }, "primary");
		Views.Set(model.AddComponent<IgGameObjectReference>(), "id", "FlameThrower" + name);
		model.SetActive(true);
		IgZone zone = new GameObject("FlameZone" + name).AddComponent<IgZone>();
		zone.cells = cells;
		return new KNDR_Mission_5.FlameThrower { modelRef = "FlameThrower" + name, zone = zone };
	}

	static IgZone Zone(string name, int rowFrom, int rowTo, int colFrom, int colTo)
	{
		IgZone zone = new GameObject(name).AddComponent<IgZone>();
		zone.cells = BossAiTests.Cells(rowFrom, rowTo, colFrom, colTo);
		return zone;
	}

	static void SetField(object target, string name, object value)
	{
		target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
	}

	// A cell trigger of the scene on the given cells
	static T Trigger<T>(string name, params IgCoord[] cells) where T : IgCellTrigger
	{
		GameObject obj = new GameObject(name);
		obj.SetActive(false);
		obj.AddComponent<IgZone>().cells = cells;
		T trigger = obj.AddComponent<T>();
		obj.SetActive(true);
		return trigger;
	}

	static IgAutoSpawn.AutoSpawnParameters Wave(string statId, int delay)
	{
		IgAutoSpawn.AutoSpawnParameters wave = new IgAutoSpawn.AutoSpawnParameters();
		wave.spawnParameters._statId = statId;
		wave.spawnParameters._difficulty = IgMissionDifficulty.EASY;
		wave.spawnDelay = delay;
		wave.spawnCount = 1;
		return wave;
	}

	static IgUnit[] Enemies()
	{
		return Array.FindAll(IgUnit.units, u => u.alive && u.UnitInGame && u.team.isAITeam);
	}

	// SAM_Mission_1 from its scene (at the hard difficulty of a scene started directly): its dialogs of Data/Novell
	// come first; its counter shows the pirates that may still get through, its task is to stop them. On each AI turn
	// its auto spawn brings the wave due (a bandit, then a fat one) with the mission's spawn animation. A pirate
	// reaching the harbour is lost: it leaves the field and the counter goes down; when as many got through as the
	// mission allows, it is lost.
	[Fact]
	public void SamMissionBringsItsWavesAndIsLostWhenThePiratesGetThrough()
	{
		BattleLevel.SeenBonusHints();
		IgPlayerProfile.i.SetHint(IgPlayerProfile.TutorialHint.COUNTER_PANEL);
		BattleLevel.Load("SAM_Mission_1", () =>
		{
			BattleTests.BuildScene(new[] { "PP....", "......", "......", "......", "......", "......" });
			GameObject obj = new GameObject("Spawn");
			obj.SetActive(false);
			obj.transform.position = IgGrid.i.CalcCellCenter(5, 5);
			IgAutoSpawn wave = obj.AddComponent<IgAutoSpawn>();
			SetField(wave, "_points", new[] { IgGrid.i.CalcCellCenter(5, 4) });
			wave.spawns = new[] { Wave("ENM_BanditHood", 1), Wave("ENM_BanditFat", 2) };
			obj.SetActive(true);
			// the animated object the units come in with
			GameObject animation = new GameObject("SpawnAnimation");
			new GameObject("Holder").transform.parent = animation.transform;
			animation.AddComponent<Animation>();
			SAM_Mission_1 mission = new GameObject("Mission").AddComponent<SAM_Mission_1>();
			mission.spawns = new[] { wave };
			mission.destinationPoints = new[] { Trigger<IgDestinationPoints>("Harbour", new IgCoord(3, 5)) };
			mission.removeUnitPoints = Trigger<IgDestinationPoints>("Away", new IgCoord(5, 5));
			mission.spawnAnimation = animation;
			mission.maxLoseCountHard = 2;
		});
		IgGame game = IgGame.i;
		IgCombatUI hud = IgCombatUI.i;
		var said = new List<string>();
		RunWithDialog(() => game.gameState == IgGameState.COMBAT, said);
		EngineHost.RunFrames(60);
		Assert.Equal(new[] { "Pirates are coming ashore. Don't let them through.", "Here they come. Stop every one of them." },
			said);
		Assert.Equal("SAM_1", game.missionParams.mission.ident);
		Assert.Equal(IgGameState.COMBAT, game.gameState);
		Assert.Equal("1", hud.CounterPanel.lines[0].text.Text);
		Assert.Equal("Stop the pirates", hud.TaskPanel.lines[0].text.Text);
		Assert.Empty(Enemies());

		SkirmishTests.AiTurn();
		IgUnit bandit = Assert.Single(Enemies());
		Assert.Equal("ENM_BanditHood", bandit.statId);
		Assert.Equal(new IgCoord(5, 4), bandit.coord);
		// it gets to the harbour
		bandit.SetupPositionCoord(new IgCoord(3, 5));
		EngineHost.RunFrames(200);
		Assert.Equal("0", hud.CounterPanel.lines[0].text.Text);
		Assert.Empty(Enemies());
		Assert.Equal(IgGameState.COMBAT, game.gameState);

		SkirmishTests.AiTurn();
		Assert.True(bandit == null);
		IgUnit fat = Assert.Single(Enemies());
		Assert.Equal("ENM_BanditFat", fat.statId);
		fat.SetupPositionCoord(new IgCoord(3, 5));
		for (int frame = 0; frame < 600 && !hud.MissionEnd.gameObject.activeSelf; ++frame)
			EngineHost.RunFrame();
		Assert.Equal(IgGameState.DEFEAT, game.gameState);
		Assert.True(hud.MissionEnd.gameObject.activeSelf);
	}
}
