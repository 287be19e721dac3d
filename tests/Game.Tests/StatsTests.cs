using System;
using System.Reflection;
using UnityEngine;
using Xunit;

public class StatsTests : GameTest
{
	static readonly IgDatabase.Mission mission = new IgDatabase.Mission { ident = "m_stats", challengesEnabled = true };

	static void StartProfile()
	{
		IgSingletonClassic<IgGameOptions>.Instantiate();
		IgSingletonClassic<IgLocalization>.Instantiate();
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
	}

	// The mission scene's IgGame holding the mission's parameters; its own start (the whole mission flow) is left out
	static IgGame MissionInProgress()
	{
		IgGame game = new GameObject("Game").AddComponent<IgGame>();
		game.enabled = false;
		game.missionParams = new IgMissionParameters { mission = mission, difficulty = IgMissionDifficulty.NORMAL };
		return game;
	}

	static void RestartProfile()
	{
		typeof(IgSingletonClassic<IgPlayerProfile>).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
	}

	static void End(bool victory, bool surrender = false, bool restart = false)
	{
		IgGameEventDispatcher.Fire(new IgGameEvent.MissionEnd { mission = mission, difficulty = IgMissionDifficulty.NORMAL, victory = victory, surrender = surrender, restart = restart, team = new[] { "CHA_Scout_1" } });
	}

	[Fact]
	public void AMissionsEventsAreRecordedAndKept()
	{
		StartProfile();
		MissionInProgress();

		IgStats.i.OnStartMission();
		IgGameEventDispatcher.Fire(new IgGameEvent.MissionStart { mission = mission, difficulty = IgMissionDifficulty.NORMAL, team = new[] { "CHA_Scout_1", "CHA_Sniper_1" } });
		IgGameEventDispatcher.Fire(new IgGameEvent.Move { team = new IgTeam(true), steps = 4 });
		IgGameEventDispatcher.Fire(new IgGameEvent.Move { team = new IgTeam(false), steps = 7 });
		IgGameEventDispatcher.Fire(new IgGameEvent.StartTurn { team = new IgTeam(true) });
		IgGameEventDispatcher.Fire(new IgGameEvent.StartTurn { team = new IgTeam(false) });
		End(true);

		IgStats stats = IgStats.i;
		uint id = stats.GetId("M_STATS");
		Assert.NotEqual(0u, id);
		Assert.Equal(id, stats.common.missionsStarted[0].mission);
		Assert.Equal((int)IgMissionDifficulty.NORMAL, stats.common.missionsStarted[0].difficulty);
		Assert.Equal(2, stats.common.team.Length);
		Assert.Equal(4, stats.common.steps);
		Assert.Equal(1, stats.common.turns);
		Assert.Equal(1, stats.mission.turns);
		IgStats.MissionEntry entry = Assert.Single(stats.common.missions);
		Assert.True(entry.victory);
		Assert.True(entry.womenTeam);
		Assert.Equal(1, stats.common.victorySeries);

		IgPlayerProfile.i.SaveAll();
		RestartProfile();
		Assert.Equal(4, IgStats.i.common.steps);
		Assert.Single(IgStats.i.common.missions);
		Assert.Equal("m_stats", IgStats.i.GetIdString(id));
	}

	[Fact]
	public void SeriesSkipSurrendersEqualResultsMergeAndABlockedMissionRecordsNoCombat()
	{
		StartProfile();
		IgGame game = MissionInProgress();
		IgStats stats = IgStats.i;

		End(false);
		End(false);
		End(false, surrender: true);
		End(false, restart: true);
		Assert.Equal(2, stats.common.defeatSeries);
		Assert.Equal(2, stats.common.currentDefeatSeries);
		End(true);
		End(true);
		Assert.Equal(2, stats.common.victorySeries);
		Assert.Equal(0, stats.common.currentDefeatSeries);
		Assert.Equal(2, stats.common.defeatSeries);

		// the same result of the same mission is one entry counted twice
		Assert.Equal(4, stats.common.missions.Length);
		Assert.Equal(2, Array.Find(stats.common.missions, x => !x.victory && !x.surrender && !x.restart).count);

		// a mission may block its statistics (a scripted scene): moves and turns go unrecorded
		game.blockStatistics.Lock(this);
		IgGameEventDispatcher.Fire(new IgGameEvent.Move { team = new IgTeam(true), steps = 4 });
		IgGameEventDispatcher.Fire(new IgGameEvent.StartTurn { team = new IgTeam(false) });
		Assert.Equal(0, stats.common.steps);
		Assert.Equal(0, stats.common.turns);
		game.blockStatistics.Unlock(this);
		IgGameEventDispatcher.Fire(new IgGameEvent.Move { team = new IgTeam(true), steps = 4 });
		Assert.Equal(4, stats.common.steps);
	}

	// IgStatistics is internal to the game's assembly: the start (IgStartGame, behind the licence check) and the quit call it
	static Type statistics = typeof(IgApp).Assembly.GetType("IgStatistics");

	[Fact]
	public void AnalyticsRunTheirSessionOfflineAndSendNothing()
	{
		StartProfile();
		var log = new System.IO.StringWriter();
		EngineHost.log = log;
		IgGameMode.ProcessQuit();

		statistics.GetMethod("StartSession").Invoke(null, null);
		string session = (string)statistics.GetField("sessionUUID").GetValue(null);
		Assert.NotEqual(string.Empty, session);
		Assert.NotEqual(string.Empty, PlayerPrefs.GetString("GOOGLE_USER_UUID", string.Empty));

		MissionInProgress();
		IgGameEventDispatcher.Fire(new IgGameEvent.MissionStart { mission = mission, difficulty = IgMissionDifficulty.NORMAL });
		End(true);
		EngineHost.RunFrames((int)(2f / EngineHost.frameTime));

		// nothing is on its way to Google Analytics and no page was opened
		Assert.False((bool)statistics.GetMethod("IsProcessing").Invoke(null, null));
		Assert.DoesNotContain("OpenURL", log.ToString());

		// quitting ends the session: no unfinished session is left for the next start to report
		IgGameMode.ProcessQuit();
		Assert.Equal(string.Empty, statistics.GetField("sessionUUID").GetValue(null));
		Assert.False(PlayerPrefs.HasKey("SESSION_UUID"));
	}
}
