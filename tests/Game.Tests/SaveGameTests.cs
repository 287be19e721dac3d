using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class SaveGameTests : GameTest
{
	// A mission (BattleTests' scene: the HUD and the AI on) in which the player's unit has walked (it stops in sight of
	// the enemy) and the AI has played its turn, shooting; the game saved it at the start of the player's next turn (its
	// autosave, done once the battle is idle)
	internal static void PlayToSecondTurn()
	{
		BattleLevel.Load(BattleTests.BuildScene);
		IgGame game = IgGame.i;
		IgCombat combat = IgCombat.i;
		// The health total before the AI's turn shows later that its shots hit.
		int health = IgUnit.units.Sum(u => u.health);
		IgUnit unit = IgUnit.units.First(u => u.team.isPlayerTeam);
		var path = new IgCombat.PathDetails();
		Assert.True(combat.BuildPath(unit, new IgCoord(1, 3), path));
		combat.TryFollowPath(unit, path);
		// The first two frames run whatever the idle state, so the walk starts before idleness
		// ends the loop; 1000 frames at most.
		for (int frame = 0; frame < 1000 && (frame < 2 || !game.IsIdle(false)); ++frame)
			EngineHost.RunFrame();

		game.OnNextTurn();
		// Waits until turn 1 is the player's and the autosave is no longer pending; 2000 frames at
		// most.
		for (int frame = 0; frame < 2000 && !(combat.turn == 1 && combat.turnTeam.isPlayerTeam && !game.needSaveMission); ++frame)
			EngineHost.RunFrame();
		Assert.Equal(1, combat.turn);
		Assert.NotEqual(new IgCoord(0, 0), unit.coord);
		Assert.True(IgUnit.units.Sum(u => u.health) < health);
		// A continuable save now exists.
		Assert.True(IgGame.CheckCanContinueGame());
	}

	// The game starts anew (its app wakes: the level encryption, the save-game version) and continues the saved mission as
	// its start does; the frames of the restore run. The times the restore was completed (LevelSerializer.Deserialized)
	int ContinueSavedMission(out string scene, out string mission)
	{
		NextRun();
		Assert.NotNull(IgApp.i);
		int restored = 0;
		Action onRestored = () => restored++;
		// The handler is removed afterwards so later restores are not counted.
		LevelSerializer.Deserialized += onRestored;
		IgGame.ContinueGameLoad(0, out scene, out mission);
		EngineHost.RunFrames(10);
		LevelSerializer.Deserialized -= onRestored;
		return restored;
	}

	static string[] Units()
	{
		// Position and team name go in too, so a restore that moves or re-teams a unit fails the
		// comparison.
		return IgUnit.units.Select(u => u.statId + " " + u.health + " " + u.coord + " " + u.transform.position + " " + u.team.name).ToArray();
	}

	// The game "restarts" and continues the saved mission as its start does (IgGame.ContinueGameLoad): the saved level is
	// loaded and restored, and the battle goes on from where it was: the units with their health, places and teams (the
	// teams the game's own, as the relations between units need), the turn and the mission; the level's spawn points,
	// used up when the mission started, are not back; the continue counts as done.
	// The player ends the turn and the restored AI plays its turn and hands the turn back.
	[Fact]
	public void ContinuedMissionGoesOnFromTheAutosave()
	{
		PlayToSecondTurn();
		string[] units = Units();

		string scene, mission;
		Assert.Equal(1, ContinueSavedMission(out scene, out mission));
		Assert.Equal("ELDEDEX_Mission_1", scene);
		Assert.Equal("ELDEDEX_1", mission);
		Assert.False(LevelSerializer.IsDeserializing);
		IgGame game = IgGame.i;
		IgCombat combat = IgCombat.i;
		Assert.Equal(IgGameState.COMBAT, game.gameState);
		Assert.Equal("ELDEDEX_1", game.missionParams.mission.ident);
		Assert.Equal(1, combat.turn);
		Assert.Same(game.GetPlayerTeam(), combat.turnTeam);
		Assert.Equal(units, Units());
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<IgSpawn>());
		IgUnit enemy = IgUnit.units.Single(u => u.team.isAITeam);
		// The restored enemy holds the game's own team object, not a copy.
		Assert.Same(game.teamsList[1], enemy.team);
		Assert.Equal(IgTeam.Relation.Ally, IgUnit.units[0].team.RelationTo(IgUnit.units[1].team));
		Assert.Equal(0, IgGame.GetContinueGameTries());

		var turns = new System.Collections.Generic.List<string>();
		game.TurnStartEvent += () => turns.Add(combat.turn + " " + combat.turnTeam.name);
		// the player taps once the item bar, eased to its item, stands still
		Views.Run(0.5f);
		Assert.True(UIManager.instance.Tap((IUIObject)IgCombatUI.i.NextTurnButton.button.Control));
		for (int frame = 0; frame < 2000 && turns.Count < 2; ++frame)
			EngineHost.RunFrame();
		Assert.Equal(new[] { "1 AI", "2 Player" }, turns);
		// The restored AI spent all its points in its turn.
		Assert.Equal(0, enemy.ap);
	}

	// A save whose unit was given more health than the game left it fails the unit's check when it is restored: the
	// cheat is reported (the data store then takes no saves) and the restore is given up: it is not completed and its
	// try stays counted, so that the next start asks before continuing
	[Fact]
	public void TamperedSaveIsGivenUp()
	{
		PlayToSecondTurn();
		// The stored save is turned into its text, edited, and stored back with storeLevel.
		string level = LevelSerializer.restoreLevel(IgDataStore.GetString("_SAVE_GAME_"));
		// Only the first health in a state is set to 99, so one unit gains health.
		level = new Regex("\"state\":\\{\"health\":\\d+").Replace(level, "\"state\":{\"health\":99", 1);
		IgDataStore.SetString("_SAVE_GAME_", LevelSerializer.storeLevel(level));
		IgDataStore.Flush();

		string scene, mission;
		Assert.Equal(0, ContinueSavedMission(out scene, out mission));
		Assert.False(LevelSerializer.successDeserializing);
		Assert.False(LevelSerializer.IsDeserializing);
		Assert.True(IgDataStore.IsBlockedSave());
		// The failed try stays counted at 1.
		Assert.Equal(1, IgGame.GetContinueGameTries());
	}
}
