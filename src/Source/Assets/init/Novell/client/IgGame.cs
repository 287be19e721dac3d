using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using QuataNor.Multiplayer;
using LORROTEC.FendeTia.Ai;

// The scene object of every mission scene: takes the mission parameters, builds the graphs of the grid,
// drives the mission script, the combat, the AI and the turns, and ends the mission.
[SaveGameSerialize]
public class IgGame : IgSingletonMonoBehaviour<IgGame>
{
	#region Types

	// IgGameState under the names some callers use
	public static class GameState
	{
		public const IgGameState Gameplay = IgGameState.COMBAT;
		public const IgGameState UpdateGame = IgGameState.COMBAT;
	}

	// A cell a unit can attack from, with the targets it reaches there
	public class AttackCell
	{
		public IgUnit[] targets;
		public int cellnumber = -1;
		public IgCoord endPoint = IgCoord.invalid;
		public int steps;
		public int priority;
	}

	// The money and the chest of a mission, as the mission end screen tallies them
	[SaveGameSerialize]
	public class Reward
	{
		public enum Mode { Loot, Constant, Skirmish }

		public Mode mode = Mode.Loot;

		public int lootMoney;
		public int bonusMoney;
		public float modFactor;
		public int modMoney;
		public int constMoney;
		public int subtotalMoney;
		public int totalMoney;

		public string lootChest;
		public int place = -1;

		public void RoundMoney()
		{
			lootMoney = IgGameMode.MoneyRoundUp(Mathf.Max(lootMoney, 0));
			bonusMoney = IgGameMode.MoneyRoundUp(Mathf.Max(bonusMoney, 0));
			constMoney = IgGameMode.MoneyRoundUp(Mathf.Max(constMoney, 0));
			subtotalMoney = lootMoney + bonusMoney;

			int mod = Mathf.RoundToInt(subtotalMoney * modFactor);
			modMoney = mod < 0 ? -Mathf.Min(IgGameMode.MoneyRoundUp(-mod), subtotalMoney) : IgGameMode.MoneyRoundUp(mod);

			totalMoney = Mathf.Max(subtotalMoney + modMoney + constMoney, 0);
		}
	}

	#endregion

	#region State

	[Serialize]
	public IgMissionParameters missionParams;

	[Serialize]
	public IgGameState gameState = IgGameState.AWAKE;

	[DoNotSerialize]
	public IgGrid grid;

	[DoNotSerialize]
	public IgCombat combat;

	[DoNotSerialize]
	public IgGraph graph;

	[DoNotSerialize]
	public IgGraph visibility;

	[Serialize]
	public IgShadowMap shadowmap = new IgShadowMap();

	// The teams of the mission in turn order, as the scene sets them
	[Serialize]
	public IgTeam[] teamsList = new IgTeam[] { new IgTeam(true), new IgTeam(false) };

	// Hot seat: the teams as they leave the mission
	[Serialize]
	public IgTeamData[] teamProgress;

	// Limits of the enemies spawned per unit class, as the scene sets them
	[Serialize]
	public int[] enemyLimits = new int[0];

	// The ally selected when the combat starts
	[Serialize]
	public IgUnit selectedAllyUnit;

	[Serialize]
	public Reward reward;

	[Serialize]
	public bool isFirstTutorialGame;

	[DoNotSerialize]
	public bool needSaveMission;

	[DoNotSerialize]
	public IgLocker pause = new IgLocker();

	[DoNotSerialize]
	public IgLocker pauseByMission = new IgLocker();

	[DoNotSerialize]
	public IgLocker lockSaveMission = new IgLocker();

	[DoNotSerialize]
	public IgLocker blockStatistics = new IgLocker();

	[DoNotSerialize]
	public IgMissionScript MissionScript { get; private set; }

	[DoNotSerialize]
	public bool postCombatDelay { get; private set; }

	public bool IsMultiPlayer
	{
		get { return missionParams != null && missionParams.IsMultiPlayer; }
	}

	public bool isPaused
	{
		get { return pause.locked || pauseByMission.locked; }
	}

	// The mission script has started the turn (StartTurn): its team may play
	public bool isTurnStarted
	{
		get { return turnStarted; }
	}

	public bool EnableSpawnIndication
	{
		get { return MissionScript != null && MissionScript.EnableSpawnIndication(); }
	}

	public bool EnableNextTurnNotification
	{
		get { return MissionScript == null || MissionScript.EnableNextTurnNotification(); }
	}

	[DoNotSerialize]
	public event Action TurnEndEvent;
	[DoNotSerialize]
	public event Action TurnNextEvent;
	[DoNotSerialize]
	public event Action TurnStartEvent;
	[DoNotSerialize]
	public event Action NeedUpdatePath;
	[DoNotSerialize]
	public event Action ChangeWorldEvent;
	[DoNotSerialize]
	public event Action OneOfUnitsChangeEvent;

	[Serialize]
	string gameUUID = string.Empty;

	// missionParams.mission is not saved: the mission comes back by its ident
	[Serialize]
	string missionIdent;

	[Serialize]
	bool turnStarted;

	[DoNotSerialize]
	bool turnSwitching;

	[DoNotSerialize]
	bool missionStopped;

	// the reward the mission collects; a script may put its own in its place
	[Serialize]
	Reward collectedReward;

	[Serialize]
	Dictionary<int, float> lootOffsets = new Dictionary<int, float>();

	[DoNotSerialize]
	HashSet<int> movementBlockedNodes = new HashSet<int>();

	[DoNotSerialize]
	int waitingCoroutines;

	#endregion

	#region Statics

	public static bool traceIsIdle;

	public static readonly string resourceFolder = "Prefabs/";
	public static readonly string bundleResFolder = "Bundles/";

	const string saveGameKey = "_SAVE_GAME_";
	const string saveGameInfoKey = "_SAVE_GAME_INFO_";
	const string continueGameTriesKey = "_CONTINUE_GAME_TRIES_";

	public static bool isTutorialMode
	{
		get
		{
			return isInstantiated && i.missionParams != null && i.missionParams.mission != null && i.missionParams.mission.isTutorial;
		}
	}

	public static bool isStatisticsBlocked
	{
		get { return isInstantiated && i.blockStatistics.locked; }
	}

	// The id of the current mission run, for statistics; empty outside a mission
	public static string GameUUID()
	{
		return isInstantiated && i.gameUUID != null ? i.gameUUID : string.Empty;
	}

	// A saved mission is there to continue
	public static bool CheckCanContinueGame()
	{
		return !string.IsNullOrEmpty(IgDataStore.GetString(saveGameKey, null));
	}

	// How many times continuing the saved mission was started and did not come through
	public static int GetContinueGameTries()
	{
		return IgDataStore.GetInt(continueGameTriesKey, 0);
	}

	public static void SuccessTryContinueGame()
	{
		IgDataStore.SetInt(continueGameTriesKey, 0);
	}

	public static void ClearContinueGame()
	{
		IgDataStore.EraseKey(saveGameKey);
		IgDataStore.EraseKey(saveGameInfoKey);
	}

	public static void ContinueGameLoad(float initialLoadingProgress, out string scene, out string mission)
	{
		scene = string.Empty;
		mission = string.Empty;

		string info = IgDataStore.GetString(saveGameInfoKey, string.Empty);
		if (!string.IsNullOrEmpty(info))
		{
			string[] parts = info.Split('\n');
			scene = parts[0];
			if (parts.Length > 1)
				mission = parts[1];
		}

		string data = IgDataStore.GetString(saveGameKey, null);
		if (string.IsNullOrEmpty(data))
			return;

		// counted before loading: a load that never comes back leaves its try behind
		IgDataStore.SetInt(continueGameTriesKey, GetContinueGameTries() + 1);
		IgDataStore.Flush();

		IgTutorialHacks.ResetAll();
		LevelSerializer.LoadSavedLevel(data);
	}

	public static bool ContinueGameLoadWithUI()
	{
		if (!CheckCanContinueGame() || !IgSingletonMonoBehaviour<IgLoadingUI>.isInstantiated)
			return false;

		IgSingletonMonoBehaviour<IgLoadingUI>.i.onBroughtIn += delegate ()
		{
			string scene;
			string mission;
			ContinueGameLoad(0, out scene, out mission);
			IgSingletonMonoBehaviour<IgLoadingUI>.i.SetTips(null);
		};
		IgSingletonMonoBehaviour<IgLoadingUI>.i.BringIn(null);
		return true;
	}

	// Asks to save the mission as soon as it may be saved
	public static void NeedSaveMission()
	{
		if (isInstantiated)
			i.needSaveMission = true;
	}

	public static bool DebugCheckGame()
	{
		return CheckCanContinueGame();
	}

	public static void DebugLoadGame()
	{
		string scene;
		string mission;
		ContinueGameLoad(0, out scene, out mission);
	}

	// The units keep blob shadows while the shadows are fake, and lose them otherwise
	public static void SetupShadowsMode()
	{
		bool fake = IgUnitResources.FakeShadowMode();
		foreach (var list in new IgUnit[][] { IgUnit.units, IgUnit.nongameUnits })
		{
			foreach (var unit in list)
			{
				if (unit == null || unit.resources == null)
					continue;
				if (fake)
					unit.resources.CreateShadow();
				else
					unit.resources.DestroyShadow();
			}
		}
	}

	// The unit's HUD is not shown
	public static bool CheckHideUnit(IgUnit unit)
	{
		return unit == null || unit.IsHidden() || !unit.UnitInGame;
	}

	#endregion

	#region Unity

	public override bool Awake()
	{
		if (!base.Awake())
			return false;

		pause.onChange += OnPauseChange;
		IgGameEventDispatcher.AddHandler(OnDispatchGameEvent);
		return true;
	}

	void Start()
	{
		if (LevelSerializer.IsDeserializing)
			return;

		StartCoroutine(StartMission());
	}

	void Update()
	{
		if (needSaveMission)
			UpdateSaveMission();
	}

	public override void OnDestroy()
	{
		IgGameEventDispatcher.RmHandler(OnDispatchGameEvent);
		if (IgChallengesManager.isInstantiated)
			IgChallengesManager.i.OnDestroyMission();
		base.OnDestroy();
	}

	void OnDispatchGameEvent(IgGameEventDispatcher.GameEvent e)
	{
		IgGameEventDispatcher.Dispatch(this, e);
	}

	void OnPauseChange(bool paused)
	{
		if (MissionScript != null)
			MissionScript.OnPause(paused);
	}

	#endregion

	#region Mission start

	public void SetMissionParameters(IgMissionParameters p)
	{
		missionParams = p;
		missionIdent = p != null && p.mission != null ? p.mission.ident : null;
	}

	IEnumerator StartMission()
	{
		gameState = IgGameState.INIT;

		MissionScript = FindObjectOfType(typeof(IgMissionScript)) as IgMissionScript;
		bool fromMenu = IgMissionLoader.FetchMissionParameters(this, MissionScript != null ? MissionScript.GetMissionVariant() : null);

		// a scene several missions share keeps only the objects (and the script) of this one
		if (missionParams.mission != null)
		{
			IgGameObjectInMission.OnStartMission(missionParams.mission.ident);
			yield return null;
			MissionScript = FindObjectOfType(typeof(IgMissionScript)) as IgMissionScript;
		}

		graph = null;
		visibility = null;
		EnsureGraphs();

		gameUUID = Guid.NewGuid().ToString();
		if (missionParams.seed == 0)
			missionParams.seed = UnityEngine.Random.Range(1, int.MaxValue);

		collectedReward = new Reward();
		collectedReward.mode = RewardMode();
		reward = collectedReward;

		if (MissionScript != null)
			yield return StartCoroutine(RunScript(MissionScript.OnMissionInit()));

		combat.OnStart(missionParams.mission != null ? missionParams.mission.ident : string.Empty, missionParams.seed);

		// the units of every difficulty stand ready while the player picks one on the loading screen
		if (IgSingletonMonoBehaviour<IgLoadingUI>.isInstantiated && IgSingletonMonoBehaviour<IgLoadingUI>.i.isActive)
		{
			var loading = IgSingletonMonoBehaviour<IgLoadingUI>.i;
			bool chosen = false;
			if (!fromMenu || missionParams.onRestart)
			{
				loading.Dismiss();
			}
			else if (missionParams.mission != null && !missionParams.mission.fixedDifficulty)
			{
				loading.ShowDifficultySelection(missionParams, delegate (IgMissionDifficulty d)
				{
					missionParams.difficulty = d;
					chosen = true;
				});
				while (!chosen && loading.isActive)
					yield return null;
			}
			else
			{
				loading.ShowTapToContinue(delegate () { chosen = true; });
				while (!chosen && loading.isActive)
					yield return null;
			}
		}

		combat.SetDifficulty(missionParams.difficulty);
		UpdateMovementGraph();
		UpdateVisibilityGraph();

		if (IgSingletonMonoBehaviour<IgAi>.isInstantiated)
			IgSingletonMonoBehaviour<IgAi>.i.OnStart(false);
		IgStats.i.OnStartMission();
		IgChallengesManager.i.OnStartMission();
		if (IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated)
		{
			IgSingletonMonoBehaviour<IgCombatUI>.i.InitHandlers();
			// the main panel (end turn, menu) comes in when the combat starts, as after a cutscene
			IgSingletonMonoBehaviour<IgCombatUI>.i.HideMainPanel(this);
		}

		var start = new IgGameEvent.MissionStart();
		start.mission = missionParams.mission;
		start.difficulty = missionParams.difficulty;
		start.team = PlayerTeamStatIds();
		IgGameEventDispatcher.Fire(start);

		PlayMissionMusic(false);
		MissionStartCamera();

		if (MissionScript != null)
			RunScriptNoWait(MissionScript.OnMissionStart());
		else
			StartCombat();
	}

	// Runs a mission script coroutine and waits for its end
	IEnumerator RunScript(IEnumerator routine)
	{
		if (routine == null || MissionScript == null)
			yield break;

		var r = MissionScript.Exec(routine);
		while (r != null && !r.finished)
			yield return null;
	}

	void RunScriptNoWait(IEnumerator routine)
	{
		if (routine != null && MissionScript != null)
			MissionScript.Exec(routine);
	}

	Reward.Mode RewardMode()
	{
		if (MissionScript != null && MissionScript.GetMode() != IgStats.MissionMode.Normal)
			return Reward.Mode.Skirmish;
		if (missionParams.mission != null && missionParams.mission.reward > 0)
			return Reward.Mode.Constant;
		return Reward.Mode.Loot;
	}

	void MissionStartCamera()
	{
		if (!IgSingletonMonoBehaviour<IgCamera>.isInstantiated)
			return;

		if (MissionScript != null && MissionScript.missionStartCameraTask != null)
		{
			IgCamera.Script(MissionScript.missionStartCameraTask, new IgCameraUserControl());
			return;
		}

		IgUnit unit = selectedAllyUnit != null ? selectedAllyUnit : FirstPlayableUnit(GetPlayerTeam());
		if (unit != null)
			IgCamera.Script(new IgCameraFocusOnUnit(unit), new IgCameraUserControl());
	}

	string[] PlayerTeamStatIds()
	{
		var result = new List<string>();
		foreach (var unit in IgUnit.units)
		{
			if (unit != null && unit.originalTeam != null && unit.originalTeam.isPlayerTeam)
				result.Add(unit.statId);
		}
		return result.ToArray();
	}

	public void PlayMissionMusic(bool force)
	{
		var audio = IgSingletonMonoBehaviourAuto<IgAudioManager>.instance;
		if (audio.isPlaying)
			return;

		TypeSound sound = missionParams != null && missionParams.mission != null ? missionParams.mission.sound_type : TypeSound.Mission;
		audio.Play(sound, !force);
	}

	#endregion

	#region Save and load

	void UpdateSaveMission()
	{
		// the tutorials that keep no save drop the request
		if (IgTutorialHacks.blockMissionSave || gameState != IgGameState.COMBAT || missionParams == null)
		{
			needSaveMission = false;
			return;
		}

		if (lockSaveMission.locked || IgDataStore.IsBlockedSave() || LevelSerializer.IsDeserializing || !IsIdle(false))
			return;

		PrepareToSaveGame();

		string data = LevelSerializer.SerializeLevel();
		if (!string.IsNullOrEmpty(data))
		{
			IgDataStore.SetString(saveGameKey, data);
			IgDataStore.SetString(saveGameInfoKey, IgSingletonMonoBehaviourAuto<IgApp>.i.loadedLevelName + "\n" + missionIdent);
			IgSingletonClassic<IgPlayerProfile>.i.SaveAll();
			IgDataStore.Flush();
		}
		needSaveMission = false;
	}

	public void PrepareToSaveGame()
	{
		missionIdent = missionParams != null && missionParams.mission != null ? missionParams.mission.ident : missionIdent;
		if (MissionScript != null)
			MissionScript.PrepareToSaveGame();
	}

	void OnDeserialized()
	{
		if (missionParams == null)
			missionParams = new IgMissionParameters();
		if (!string.IsNullOrEmpty(missionIdent))
			missionParams.mission = IgSingletonClassic<IgDatabase>.i.GetMissionByIdentificator(missionIdent);
		IgMissionLoader.Parameters = missionParams;
		IgSkill.UpdateSkillsOnDeserialized();
		IgUnit.UpdateUnitsOnDeserialized();

		graph = null;
		visibility = null;
		EnsureGraphs();
		UpdateMovementGraph();
		UpdateVisibilityGraph();
		shadowmap.UpdateGrid();

		MissionScript = FindObjectOfType(typeof(IgMissionScript)) as IgMissionScript;
		turnSwitching = false;
		missionStopped = false;

		if (IgSingletonMonoBehaviour<IgAi>.isInstantiated)
			IgSingletonMonoBehaviour<IgAi>.i.OnStart(true);
		IgStats.i.OnDeserialized(missionParams);
		IgChallengesManager.i.OnDeserialized();
		if (IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated)
		{
			IgSingletonMonoBehaviour<IgCombatUI>.i.InitHandlers();
			StartCoroutine(ShowMainPanelAfterRestore());
		}

		// a restore given up (a restored unit failed its checks) leaves its try counted
		if (LevelSerializer.successDeserializing)
			SuccessTryContinueGame();
		PlayMissionMusic(false);
		if (IgSingletonMonoBehaviour<IgLoadingUI>.isInstantiated)
			IgSingletonMonoBehaviour<IgLoadingUI>.i.Dismiss();
	}

	// The HUD switches its panels off a frame after a restore: the main panel (end turn, menu) comes back in after
	// that, as when the combat starts
	IEnumerator ShowMainPanelAfterRestore()
	{
		yield return null;
		yield return null;
		IgCombatUI hud = IgSingletonMonoBehaviour<IgCombatUI>.i;
		hud.HideMainPanel(this);
		if (gameState == IgGameState.COMBAT)
			hud.ShowMainPanel(this);
	}

	#endregion

	#region Turns and combat

	public void StartCombat()
	{
		if (gameState != IgGameState.INIT)
			return;

		gameState = IgGameState.COMBAT;
		if (IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated)
			IgSingletonMonoBehaviour<IgCombatUI>.i.ShowMainPanel(this);

		IgUnit ally = selectedAllyUnit;
		if (ally == null || !ally.alive || !combat.IsTurnTeam(ally))
			ally = FirstPlayableUnit(combat.turnTeam);
		if (ally != null)
			SelectAllyImpl(ally);

		BeginTurn();
	}

	// The player, the AI or a mission script ends the turn of the team
	public void OnNextTurn()
	{
		if (gameState != IgGameState.COMBAT || !turnStarted || turnSwitching)
			return;

		turnStarted = false;
		turnSwitching = true;
		if (TurnEndEvent != null)
			TurnEndEvent();

		StartCoroutine(NextTurn());
	}

	IEnumerator NextTurn()
	{
		// the moves and attacks of the turn play to their end
		while (!IsIdle(false))
			yield return null;

		turnSwitching = false;
		if (gameState != IgGameState.COMBAT)
			yield break;

		combat.NextTurn();
		CountDownFallenUnits();
		if (TurnNextEvent != null)
			TurnNextEvent();

		BeginTurn();
	}

	// A fallen soldier can be resurrected for the turns of the mission's death countdown, counted at his team's
	// turns; then he is dead and his body is buried (the mission hears of it)
	void CountDownFallenUnits()
	{
		foreach (var unit in IgUtils.ArrayClone(IgUnit.units))
		{
			if (unit == null || !unit.canResurrect || unit.originalTeam != combat.turnTeam)
				continue;
			if (unit.deathCountdown > 1 || !unit.BuryDeadBody(null, true, true))
				unit.deathCountdown--;
		}
	}

	// The mission script gets the turn first; it starts it with StartTurn
	void BeginTurn()
	{
		var team = combat.turnTeam;
		int turn = combat.turn;

		var e = new IgGameEvent.PreStartTurn();
		e.turn = turn;
		e.team = team;
		IgGameEventDispatcher.Fire(e);

		IgStats.i.OnStartTurn();

		if (MissionScript != null)
			RunScriptNoWait(MissionScript.OnTurnStart(turn, team));
		else
			StartTurn();
	}

	public void StartTurn()
	{
		if (turnStarted || gameState != IgGameState.COMBAT)
			return;

		turnStarted = true;
		var team = combat.turnTeam;

		var e = new IgGameEvent.StartTurn();
		e.turn = combat.turn;
		e.team = team;
		IgGameEventDispatcher.Fire(e);

		if (team.isPlayerControlled)
		{
			if ((combat.activeAlly == null || !combat.activeAlly.alive) && !IgTutorialHacks.blockAutoSelectAlly)
			{
				IgUnit ally = FirstPlayableUnit(team);
				if (ally != null)
					SelectAllyImpl(ally);
			}
			// hot seat: the units in panic or led by a beacon play by the AI
			if (IsMultiPlayer)
				combat.SelectAIControlledUnits();
			NeedSaveMission();
		}

		if (TurnStartEvent != null)
			TurnStartEvent();
	}

	// Ends the combat with the given result; false if it is already over
	public bool StopCombat(IgGameState result)
	{
		if (gameState != IgGameState.COMBAT && gameState != IgGameState.INIT)
			return false;

		gameState = result;
		turnStarted = false;
		needSaveMission = false;
		ClearContinueGame();

		if (IgSingletonMonoBehaviour<IgAi>.isInstantiated)
		{
			foreach (var team in teamsList)
				IgSingletonMonoBehaviour<IgAi>.i.EnableUnitControl(team, false);
		}

		if (!IsMultiPlayer)
		{
			GiveReward(result);
		}
		else
		{
			// hot seat: the teams keep the experience their units won
			teamProgress = IgMultiplayerHelper.CalculateMissionResults(missionParams.teams, IgStats.i.mission.deaths, IgStats.i.mission.clones);
			if (teamProgress != null)
			{
				foreach (var t in teamProgress)
				{
					if (t != null)
					{
						t.OnSave();
						IgSingletonClassic<IgPlayerProfile>.i.SaveTeamData(t);
					}
				}
			}
		}

		var e = new IgGameEvent.MissionEnd();
		e.mission = missionParams.mission;
		e.difficulty = missionParams.difficulty;
		e.team = PlayerTeamStatIds();
		e.victory = result == IgGameState.VICTORY;
		e.surrender = result == IgGameState.SURRENDER;
		e.restart = result == IgGameState.RESTART;
		e.enemies = IgUnit.FindUnitsAITeam().Length;
		e.survivors = IgUnit.FindAliveUnitsAITeam().Length;
		e.boss = Array.Exists(IgUnit.units, u => u != null && u.isBoss);
		if (MissionScript != null)
		{
			e.mode = MissionScript.GetMode();
			e.missionResults = MissionScript.GetMissionResults();
			e.perfect = MissionScript.IsMissionPerfect();
			e.skirmishRounds = MissionScript.GetSkirmishRounds();
		}
		IgGameEventDispatcher.Fire(e);

		IgChallengesManager.i.OnEndMission();
		IgSingletonClassic<IgPlayerProfile>.i.SaveAll();

		StartCoroutine(PostCombat(result));
		return true;
	}

	IEnumerator PostCombat(IgGameState result)
	{
		postCombatDelay = true;
		yield return null;
		while (!IsIdle(false))
			yield return null;
		postCombatDelay = false;

		// nobody else ends a surrendered or restarted mission
		if (result == IgGameState.SURRENDER || result == IgGameState.RESTART)
			StopMission();
	}

	// Shows the end of the mission; PostMission follows when the player leaves it
	public void StopMission()
	{
		if (missionStopped)
			return;
		missionStopped = true;

		if (IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated)
			IgSingletonMonoBehaviour<IgCombatUI>.i.ShowMissionEnd();
		else
			PostMission();
	}

	public void PostMission()
	{
		if (gameState == IgGameState.RESTART)
		{
			ReloadMission();
			return;
		}

		if (MissionScript != null)
			RunScriptNoWait(MissionScript.OnMissionEnd());
		else if (gameState == IgGameState.VICTORY)
			NextMission();
		else
			ExitToMissionsList();
	}

	public void RestartMission()
	{
		if (!StopCombat(IgGameState.RESTART))
			ReloadMission();
	}

	// The player gives up the units the phoenix could bring back
	public void DefeatMission()
	{
		if (MissionScript != null)
		{
			MissionScript.DefeatMissionEnd();
			return;
		}

		if (StopCombat(IgGameState.DEFEAT))
			StartCoroutine(StopMissionAfterCombat());
	}

	IEnumerator StopMissionAfterCombat()
	{
		while (postCombatDelay)
			yield return null;
		StopMission();
	}

	public void ShowDefeatBoxIfNeed(bool immediately)
	{
		if (gameState != IgGameState.COMBAT || !IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated)
			return;

		if (immediately)
			IgSingletonMonoBehaviour<IgCombatUI>.i.ShowDefeatBox();
		else
			StartCoroutine(ShowDefeatBoxWhenIdle());
	}

	IEnumerator ShowDefeatBoxWhenIdle()
	{
		while (!IsIdle(false))
			yield return null;

		if (gameState != IgGameState.COMBAT || IgSingletonMonoBehaviour<IgCombatUI>.i.IsShownDefeatBox())
			yield break;
		if (MissionScript != null && !MissionScript.NeedShowDefeaxBox())
			yield break;

		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowDefeatBox();
	}

	public void NextMission()
	{
		var next = missionParams != null && missionParams.mission != null ? missionParams.mission.next : null;
		if (next == null || !IgSingletonClassic<IgPlayerProfile>.i.IsMissionAvailable(next.ident))
		{
			ExitToMissionsList();
			return;
		}

		ClearContinueGame();

		var p = new IgMissionParameters();
		p.mission = next;
		p.difficulty = missionParams.difficulty;
		p.SetupTeam();
		if (p.IsTeamEmpty())
			p.SetupDefaultTeam();
		IgMissionLoader.LoadMission(p);
	}

	public void ExitToMissionsList()
	{
		if (gameState == IgGameState.COMBAT || gameState == IgGameState.INIT)
			ClearContinueGame();

		IgMissionLoader.LoadMainMenu(missionParams, gameState);
	}

	void ReloadMission()
	{
		ClearContinueGame();
		missionParams.onRestart = true;
		missionParams.seed = 0;
		IgMissionLoader.LoadMission(missionParams);
	}

	// The changes of the profile made during the mission are kept when the mission is left
	public void CommitProfileChanges()
	{
		IgSingletonClassic<IgPlayerProfile>.i.SaveAll();
	}

	public bool CanShowUnitInfo()
	{
		return gameState == IgGameState.COMBAT && !isPaused;
	}

	#endregion

	#region Rewards and loot

	public bool IsChallengesEnabled()
	{
		return IgGameMode.isChallengesEnabled && !IsMultiPlayer &&
			missionParams != null && missionParams.mission != null && missionParams.mission.challengesEnabled;
	}

	public int NumberEnabledChallenges()
	{
		return MissionScript != null ? MissionScript.NumberEnabledChallenges() : IgPlayerProfile.CURRENT_CHALLENGES_NUM;
	}

	public bool HasSpecialCondition()
	{
		return MissionScript != null && MissionScript.HasSpecialConditions();
	}

	public bool ConstantReward()
	{
		return reward != null && reward.mode == Reward.Mode.Constant;
	}

	public void CalculateVictoryResults(out bool allAlive, out bool fullHealth, out bool specialCondition, IgTeam team)
	{
		allAlive = true;
		fullHealth = true;
		foreach (var unit in IgUnit.units)
		{
			if (unit == null || unit.originalTeam != team || !unit.showInCommand)
				continue;
			if (!unit.alive)
			{
				allAlive = false;
				fullHealth = false;
			}
			else if (unit.health < unit.maxHealth)
			{
				fullHealth = false;
			}
		}
		specialCondition = HasSpecialCondition() && MissionScript.IsMissionPerfect();
	}

	// Money of a killed enemy: its loot base, spread and rounded
	public int LootRandomValue(int lootBase)
	{
		if (lootBase <= 0)
			return 0;

		var gv = IgSingletonClassic<IgDatabase>.i.GetGeneralVariables();
		int value = lootBase;
		if (gv != null)
		{
			int dev = lootBase * gv.loot_dev / 100;
			value += UnityEngine.Random.Range(-dev, dev + 1);
			if (missionParams != null && missionParams.difficulty == IgMissionDifficulty.CASUAL && gv.loot_casual_factor > 0)
				value = value * gv.loot_casual_factor / 100;
			if (gv.loot_rounding > 0)
				value = Mathf.RoundToInt((float)value / gv.loot_rounding) * gv.loot_rounding;
		}
		return Mathf.Max(value, 0);
	}

	void GiveReward(IgGameState result)
	{
		if (reward == null)
			reward = new Reward();

		// a script that put its own reward has tallied it already
		if (ReferenceEquals(reward, collectedReward))
			CalculateReward(result);

		var profile = IgSingletonClassic<IgPlayerProfile>.i;
		if (reward.totalMoney > 0)
			profile.AddMoney(reward.totalMoney);

		reward.place = -1;
		if (result == IgGameState.VICTORY && !string.IsNullOrEmpty(reward.lootChest))
			reward.place = profile.AddLoot(reward.lootChest);
	}

	void CalculateReward(IgGameState result)
	{
		var db = IgSingletonClassic<IgDatabase>.i;
		var gv = db.GetGeneralVariables();
		var mission = missionParams.mission;
		var mv = db.GetMissionVariables(mission != null ? mission.ident : string.Empty);
		bool victory = result == IgGameState.VICTORY;

		if (reward.mode == Reward.Mode.Constant && mission != null)
		{
			bool completed = IgSingletonClassic<IgPlayerProfile>.i.IsMissionComplete(mission.ident);
			reward.lootMoney = victory ? (completed ? mission.reward_next : mission.reward) : 0;
		}

		if (reward.mode == Reward.Mode.Skirmish && mission != null && mission.reward_wave != null && MissionScript != null)
		{
			int rounds = Mathf.Min(MissionScript.GetSkirmishRounds(), mission.reward_wave.Length);
			reward.constMoney = 0;
			for (int r = 0; r < rounds; ++r)
				reward.constMoney += mission.reward_wave[r];
		}

		float bonus = 0;
		switch (missionParams.difficulty)
		{
		case IgMissionDifficulty.CASUAL: bonus = mv.reward_bonus_casual; break;
		case IgMissionDifficulty.EASY: bonus = mv.reward_bonus_easy; break;
		case IgMissionDifficulty.NORMAL: bonus = mv.reward_bonus_normal; break;
		case IgMissionDifficulty.HARD: bonus = mv.reward_bonus_hard; break;
		}
		reward.bonusMoney = Mathf.RoundToInt(reward.lootMoney * bonus);

		reward.modFactor = 0;
		if (gv != null)
		{
			switch (result)
			{
			case IgGameState.VICTORY:
				bool allAlive, fullHealth, special;
				CalculateVictoryResults(out allAlive, out fullHealth, out special, GetPlayerTeam());
				int stars = (allAlive ? 1 : 0) + (fullHealth ? 1 : 0) + (special ? 1 : 0);
				reward.modFactor = stars == 3 ? gv.reward_mod_threestar : stars == 2 ? gv.reward_mod_twostar : stars == 1 ? gv.reward_mod_onestar : 0;
				break;
			case IgGameState.DEFEAT:
				reward.modFactor = gv.reward_mod_loose;
				break;
			default:
				reward.modFactor = gv.reward_mod_surrender;
				break;
			}
		}

		if (!victory)
			reward.lootChest = null;

		reward.RoundMoney();
	}

	// The loot a killed enemy leaves for the one who buries it: a chest, a bonus or money
	void DropLoot(IgUnit victim)
	{
		if (victim.loot != null || IgTutorialHacks.blockLoot || victim.originalTeam == null || !victim.originalTeam.isAITeam || IsMultiPlayer)
			return;

		var db = IgSingletonClassic<IgDatabase>.i;
		var mission = missionParams.mission;
		var mv = db.GetMissionVariables(mission != null ? mission.ident : string.Empty);
		int money = reward != null && reward.mode == Reward.Mode.Constant ? 0 : LootRandomValue(victim.parms.lootBase);

		if (victim.dropChest && mv.drop_chest && reward != null && string.IsNullOrEmpty(reward.lootChest))
		{
			var chests = db.GetLootByType(IgDatabase.LootType.Chest);
			var chest = MissionScript != null ? MissionScript.CustomChestLoot(chests) : null;
			if (chest == null)
			{
				foreach (var c in chests)
				{
					if (c != null && UnityEngine.Random.Range(0, 100) < c.drop_chance)
					{
						chest = c;
						break;
					}
				}
			}
			if (chest != null)
			{
				reward.lootChest = chest.id;
				reward.lootMoney += money;
				victim.loot = new IgLootChest(chest, money);
				return;
			}
		}

		var bonuses = victim.parms.raw.bonuses;
		if (!IgTutorialHacks.blockBonusLoot && bonuses != null && bonuses.Length > 0 && UnityEngine.Random.Range(0, 100) < BonusChance(mv))
		{
			var bonus = IgSkill.CreateSkill(bonuses[UnityEngine.Random.Range(0, bonuses.Length)], IgSkill.Type.World, null, null);
			if (bonus != null)
			{
				bonus.CalculateParametersFull();
				victim.loot = new IgLootBonus(bonus);
				return;
			}
		}

		if (money > 0 || victim.forceDropMoney)
		{
			if (reward != null)
				reward.lootMoney += money;
			victim.loot = new IgLootMoney(money);
		}
	}

	int BonusChance(IgDatabase.MissionVariables mv)
	{
		if (reward != null && reward.mode == Reward.Mode.Skirmish)
			return mv.bonus_chance_skirmish;
		switch (missionParams.difficulty)
		{
		case IgMissionDifficulty.CASUAL: return mv.bonus_chance_casual;
		case IgMissionDifficulty.EASY: return mv.bonus_chance_easy;
		case IgMissionDifficulty.NORMAL: return mv.bonus_chance_normal;
		case IgMissionDifficulty.HARD: return mv.bonus_chance_hard;
		}
		return 0;
	}

	// Loot on top of something (a fallen container) lies higher
	public void SetLootOffset(IgCoord cell, float offset)
	{
		lootOffsets[cell.id] = offset;
	}

	public float GetLootOffset(IgCoord cell)
	{
		float offset;
		return lootOffsets.TryGetValue(cell.id, out offset) ? offset : 0f;
	}

	public void AddToMissionLog(string character, IgLocString phrase)
	{
		string entry = character + ": " + (phrase != null ? phrase.text : string.Empty);
		IgMain.D(entry);
	}

	#endregion

	#region Teams and units

	public IgTeam GetPlayerTeam()
	{
		return Array.Find(teamsList, t => t != null && t.isPlayerTeam);
	}

	public IgTeam GetAITeam()
	{
		return Array.Find(teamsList, t => t != null && t.isAITeam);
	}

	public IgTeam GetTeamByName(string name)
	{
		return Array.Find(teamsList, t => t != null && t.name == name);
	}

	static IgUnit FirstPlayableUnit(IgTeam team)
	{
		if (team == null)
			return null;
		IgUnit[] units = IgUnit.FindPlayableUnits(team);
		return units.Length > 0 ? units[0] : null;
	}

	// The living unit that stands in the cell
	public IgUnit FindUnitInCell(IgCoord cell)
	{
		foreach (var unit in IgUnit.units)
		{
			if (unit == null || !unit.alive)
				continue;
			if (unit.unitZone != null ? unit.unitZone.Check(cell) : unit.coord == cell)
				return unit;
		}
		return null;
	}

	// The dead unit in the cell that can still come back
	public IgUnit FindResurrectUnitInCell(IgCoord cell)
	{
		return Array.Find(IgUnit.units, u => u != null && u.canResurrect && u.coord == cell);
	}

	public List<IgUnit> FindDeadUnitsInCell(IgCoord cell)
	{
		var result = new List<IgUnit>();
		foreach (var unit in IgUnit.units)
		{
			if (unit != null && unit.dead && unit.coord == cell)
				result.Add(unit);
		}
		return result;
	}

	// The unit the ray hits first
	public IgUnit TraceUnit(Ray ray, bool aliveOnly)
	{
		IgUnit result = null;
		float distance = Mathf.Infinity;
		foreach (var unit in IgUnit.units)
		{
			if (unit == null || unit.body == null || unit.IsHidden() || (aliveOnly && !unit.alive))
				continue;
			Collider collider = unit.body.collider;
			if (collider == null || !collider.enabled)
				continue;
			RaycastHit hit;
			if (collider.Raycast(ray, out hit, Mathf.Infinity) && hit.distance < distance)
			{
				distance = hit.distance;
				result = unit;
			}
		}
		return result;
	}

	// The cell of the door's zone nearest to a unit standing at from that it can walk to
	public IgCoord FindNearestOpenDoorCell(IgCoord from, IgDoor door)
	{
		if (door == null || door.zone == null)
			return IgCoord.invalid;

		IgCoord[] cells = door.zone.cells;
		if (Array.IndexOf(cells, from) >= 0)
			return from;

		int start = graph.FindNodeIndexAt(from);
		IgIntSet reachable = graph.FindReachableNodes(from, int.MaxValue, id => id != start && graph.IsNodeLocked(id));

		IgCoord result = IgCoord.invalid;
		int best = int.MaxValue;
		foreach (var cell in cells)
		{
			int node = graph.FindNodeIndexAt(cell);
			if (node < 0 || !reachable.Contains(node) || FindUnitInCell(cell) != null)
				continue;
			int distance = from.ManhattanDistance(cell);
			if (distance < best)
			{
				best = distance;
				result = cell;
			}
		}
		return result;
	}

	public void BuryDeadBodyInCell(IgCoord cell, IgUnit gravedigger = null)
	{
		foreach (var unit in FindDeadUnitsInCell(cell))
			unit.BuryDeadBody(gravedigger, true, true);
	}

	public void BuryAllDeadBodies(bool forceForResurrectable = false)
	{
		foreach (var unit in IgUtils.ArrayClone(IgUnit.units))
		{
			if (unit != null && unit.dead)
				unit.BuryDeadBody(null, forceForResurrectable, forceForResurrectable);
		}
	}

	public void OnUnitDie(IgUnit unit, IgSkill skill, IgUnit.DieReason reason)
	{
		DropLoot(unit);

		var e = new IgGameEvent.Death();
		e.victim = unit;
		e.killer = skill != null ? skill.owner : null;
		e.mission = missionParams != null ? missionParams.mission : null;
		e.skill = skill;
		e.distance = e.killer != null ? e.killer.coord.ManhattanDistance(unit.coord) : 0;
		e.reason = reason;
		e.isGunlayerTarget = skill != null && (skill.isGunlayer || (skill.parent != null && skill.parent.isGunlayer));
		IgGameEventDispatcher.Fire(e);

		if (combat.activeAlly == unit && !IgTutorialHacks.blockAutoSelectAlly)
		{
			IgUnit ally = FirstPlayableUnit(unit.team);
			if (ally != null)
				SelectAllyImpl(ally);
		}

		UpdateMovementGraph();
		if (OneOfUnitsChangeEvent != null)
			OneOfUnitsChangeEvent();
	}

	// Called before the unit goes over to the new team
	public void OnUnitChangeTeam(IgUnit unit, IgTeam newTeam)
	{
		if (combat.activeAlly == unit)
		{
			IgUnit ally = Array.Find(IgUnit.FindPlayableUnits(unit.team), u => u != unit);
			combat.activeAlly = ally;
		}

		if (OneOfUnitsChangeEvent != null)
			OneOfUnitsChangeEvent();
	}

	// has_waypoints: the camera travels to the unit
	public void SelectAlly(IgUnit unit, bool has_waypoints = false)
	{
		if (unit == null || !unit.alive)
			return;

		SelectAllyImpl(unit);

		if (has_waypoints && IgSingletonMonoBehaviour<IgCamera>.isInstantiated)
			IgSingletonMonoBehaviour<IgCamera>.instance.StopThreads().AddThread(new IgCameraFocusOnUnit(unit), new IgCameraUserControl());
	}

	// Makes the unit the active one of its team, without moving the camera
	public void SelectAllyImpl(IgUnit unit)
	{
		int teamId = Array.IndexOf(teamsList, unit.team);
		if (teamId < 0)
			return;

		if (combat.IsTurnTeam(unit))
			combat.activeAlly = unit;
		else
			combat.SetAlly(unit, teamId);
	}

	public void OnNewCellSelect()
	{
		// a cell becomes the target in place of the enemy
		combat.SelectTargetEnemy(null);
	}

	public void OnNewEnemySelect(IgUnit unit)
	{
		// the enemy becomes the target in place of the cell
		combat.SelectActiveCell(-1);
		if (NeedUpdatePath != null)
			NeedUpdatePath();
	}

	// The camera follows the unit while it walks its path
	public void TrackUnitWhileFollowPath(IgUnit unit)
	{
		if (unit == null || !IgSingletonMonoBehaviour<IgCamera>.isInstantiated)
			return;

		IgSingletonMonoBehaviour<IgCamera>.instance.StopThreads().AddThread(
			new IgCameraFollowUnit(unit) | new IgCameraWaitEvent(() => unit == null || unit.taskQueue.FindByType<IgAiTaskFollowPath>() == null),
			new IgCameraUserControl());
	}

	public void TrackUnitWhileSpecialMove(IgUnit unit)
	{
		if (unit == null || !IgSingletonMonoBehaviour<IgCamera>.isInstantiated)
			return;

		IgSingletonMonoBehaviour<IgCamera>.instance.StopThreads().AddThread(
			new IgCameraFollowUnit(unit) | new IgCameraWaitEvent(() => unit == null || unit.taskQueue.FindByType<IgAiTaskSpecialMove>() == null),
			new IgCameraUserControl());
	}

	// The camera does not show an enemy the player's units do not see
	public bool IsBlockedAICamera(IgUnit unit)
	{
		if (unit == null || IgTutorialHacks.blockCameraMove)
			return true;
		if (IsMultiPlayer || unit.team == null || !unit.team.isAITeam)
			return false;
		return combat.GetEnemiesThatSeeTarget(unit.coord, unit.team) == null;
	}

	// The boss shows where it will strike
	public void SetBossAttackCells(int[] cells)
	{
		if (IgSingletonMonoBehaviour<IgSceneUI>.isInstantiated)
			IgSingletonMonoBehaviour<IgSceneUI>.i.SetBossAttackCells(cells, graph);
	}

	// The marks of the cells where enemies will come in
	public void UpdateSpawnIndications(IgAutoSpawn.PreparedSpawn[] spawns)
	{
		if (!IgSingletonMonoBehaviour<IgSceneUI>.isInstantiated)
			return;

		if (spawns == null || spawns.Length == 0 || !EnableSpawnIndication)
		{
			IgSingletonMonoBehaviour<IgSceneUI>.i.SetEnemySpawnCells(null);
			return;
		}

		var infos = new List<IgSceneUI.EnemySpawnInfo>();
		foreach (var spawn in spawns)
		{
			if (spawn == null || !spawn.endPoint.isValid)
				continue;
			var info = new IgSceneUI.EnemySpawnInfo();
			info.coordId = spawn.endPoint.id;
			if (spawn.spars != null && !string.IsNullOrEmpty(spawn.spars._statId))
				info.clas = IgSingletonClassic<IgDatabase>.i.GetUnitClass(spawn.spars._statId);
			infos.Add(info);
		}
		IgSingletonMonoBehaviour<IgSceneUI>.i.SetEnemySpawnCells(infos);
	}

	public IgCoord[] GetPathCells(IgCombat.PathDetails path)
	{
		if (path == null || path.path == null)
			return new IgCoord[0];

		var result = new IgCoord[path.path.Length];
		for (int n = 0; n < result.Length; ++n)
			result[n] = graph[path.path[n]].coord;
		return result;
	}

	#endregion

	#region Attacks

	public bool HasAttackers()
	{
		if (combat.taskQueue.FindByType<IgAiTaskDoDamage>() != null)
			return true;
		foreach (var unit in IgUnit.units)
		{
			if (unit != null && (unit.taskQueue.FindByType<IgAiTaskDoDamage>() != null || unit.taskQueue.FindByType<IgAiTaskReturnFire>() != null))
				return true;
		}
		return false;
	}

	// The attacker can hit the target with its attack now
	public bool CanAttack(IgUnit attacker, IgUnit target)
	{
		if (attacker == null || target == null || !attacker.alive || !target.alive)
			return false;
		IgSkill skill = attacker.realAttackSkill;
		if (skill == null || skill.isBlocked)
			return false;
		return combat.CanUseSkillFrom(skill, target, attacker.coord, target.coord) == 0;
	}

	// The active ally aims at the target when it could shoot it from where it stands
	public bool CheckAllyAim(IgUnit ally, IgUnit target)
	{
		if (ally == null || target == null || !ally.alive || !target.alive)
			return false;
		if (target.team.RelationTo(ally.team) != IgTeam.Relation.Enemy)
			return false;
		IgSkill skill = ally.realAttackSkill;
		if (skill == null || skill.isBlocked)
			return false;
		var cant = combat.CanUseSkillFrom(skill, target, ally.coord, target.coord);
		return (cant & ~(IgCombat.CantUseSkill.NotEnoughAP | IgCombat.CantUseSkill.Cooldown)) == 0;
	}

	// The enemies the skill reaches from the cell; the action points are not counted,
	// nor with maxap the cooldown
	public IgUnit[] CheckAttackTargetsFrom(IgUnit unit, IgSkill skill, IgCoord from, IgUnit[] enemies, bool maxap)
	{
		var result = new List<IgUnit>();
		if (unit == null || skill == null || enemies == null)
			return result.ToArray();

		var ignored = IgCombat.CantUseSkill.NotEnoughAP;
		if (maxap)
			ignored |= IgCombat.CantUseSkill.Cooldown;

		foreach (var enemy in enemies)
		{
			if (enemy == null || !enemy.alive || enemy.IsHidden())
				continue;
			if ((combat.CanUseSkillFrom(skill, enemy, from, enemy.coord) & ~ignored) == 0)
				result.Add(enemy);
		}
		return result.ToArray();
	}

	// The cells the unit can walk to this turn and attack from, with the enemies it reaches there
	public AttackCell[] BuildCanAttackTargets(IgUnit unit, bool maxap, IPathBuilder pathBuilder)
	{
		IgSkill skill = unit != null ? unit.realAttackSkill : null;
		if (skill == null)
			return null;

		IgUnit[] enemies = IgUnit.FindEnemies(unit);
		if (enemies.Length == 0)
			return null;

		int start = graph.FindNodeIndexAt(unit.coord);
		var nodes = combat.getPossibleAttackNodes(unit, maxap);
		if (start >= 0)
			nodes.Add(start);

		var result = new List<AttackCell>();
		foreach (int node in nodes)
		{
			IgCoord coord = graph[node].coord;
			IgUnit[] targets = CheckAttackTargetsFrom(unit, skill, coord, enemies, maxap);
			if (targets.Length == 0)
				continue;

			var cell = new AttackCell();
			cell.targets = targets;
			cell.cellnumber = node;
			cell.endPoint = coord;
			if (node != start)
			{
				var path = new IgCombat.PathDetails();
				bool found = pathBuilder != null
					? pathBuilder.CreatePath(unit, grid.FindCellIndexById(coord.id), ref path)
					: combat.BuildPath(unit, coord, path);
				if (!found || path == null || path.path == null || path.path.Length < 2)
					continue;
				cell.steps = path.path.Length - 1;
				cell.priority = path.priority;
			}
			result.Add(cell);
		}
		return result.ToArray();
	}

	// The nodes the unit can walk to this turn and attack an enemy from
	public IgIntSet BuildCanAttackCells(IgUnit unit)
	{
		var result = new IgIntSet();
		IgSkill skill = unit != null ? unit.realAttackSkill : null;
		if (skill == null)
			return result;

		IgUnit[] enemies = IgUnit.FindEnemies(unit);
		int start = graph.FindNodeIndexAt(unit.coord);
		foreach (int node in combat.getPossibleAttackNodes(unit, false))
		{
			if (node == start)
				continue;
			if (CheckAttackTargetsFrom(unit, skill, graph[node].coord, enemies, false).Length > 0)
				result.Add(node);
		}
		return result;
	}

	// The visibility nodes within range of the cell that it sees
	public IgIntSet BuildAttackZone(IgCoord center, int range)
	{
		var result = new IgIntSet();
		for (int node = 0; node < visibility.nodeCount; ++node)
		{
			var n = visibility[node];
			if (!n.isValid || !center.IsCoordInRange(n.coord, range))
				continue;
			if (visibility.CheckLine(center, n.coord))
				result.Add(node);
		}
		return result;
	}

	// The movement nodes the unit sees
	public IgIntSet BuildCanSeeCells(IgUnit unit)
	{
		var result = new IgIntSet();
		if (unit == null || !unit.alive)
			return result;

		float range = LORROTEC.FendeTia.AI.Units.Unit.CalculateVisibilityRange(unit);
		for (int node = 0; node < graph.nodeCount; ++node)
		{
			var n = graph[node];
			if (!n.isValid)
				continue;
			Vector3 delta = n.position - unit.position;
			if (delta.x * delta.x + delta.z * delta.z > range * range)
				continue;
			if (visibility.CheckLine(unit.coord, n.coord))
				result.Add(node);
		}
		return result;
	}

	#endregion

	#region Graphs

	void EnsureGraphs()
	{
		if (grid == null)
			grid = IgSingletonMonoBehaviour<IgGrid>.i;
		if (combat == null)
			combat = IgSingletonMonoBehaviour<IgCombat>.i;
		if (grid == null)
			return;

		if (graph == null)
		{
			graph = new IgGraph(grid, IgGraph.Kind.Movement);
			graph.SetNodeLockDelegate(IsMovementNodeLocked);
		}
		if (visibility == null)
		{
			visibility = new IgGraph(grid, IgGraph.Kind.Visibility);
			if (combat != null)
				visibility.SetNodeLockDelegate(combat.IsNodeVisibilityBlocked);
		}
	}

	bool IsMovementNodeLocked(int nodeIndex)
	{
		return movementBlockedNodes.Contains(nodeIndex);
	}

	// units: the cells of the living units; objects: the cells drop objects block or the mission disabled
	public HashSet<int> MakeBlockedMovementNodes(bool units, bool objects)
	{
		var result = new HashSet<int>();
		if (objects && combat != null)
		{
			foreach (int node in combat.GetBlockedWalkableNodes())
				result.Add(node);
			foreach (int node in combat.GetDisabledWalkableNodes())
				result.Add(node);
		}
		if (units)
		{
			foreach (var unit in IgUnit.units)
			{
				if (unit != null && unit.alive)
					AddUnitToBlockedNodes(result, unit);
			}
		}
		return result;
	}

	public void AddUnitToBlockedNodes(HashSet<int> nodes, IgUnit unit)
	{
		if (unit.unitZone != null)
		{
			foreach (var cell in unit.unitZone.cells)
			{
				int node = graph.FindNodeIndexAt(cell);
				if (node >= 0)
					nodes.Add(node);
			}
			return;
		}

		int index = graph.FindNodeIndexAt(unit.coord);
		if (index >= 0)
			nodes.Add(index);
	}

	public void UpdateMovementGraph()
	{
		EnsureGraphs();
		movementBlockedNodes = MakeBlockedMovementNodes(true, true);
		graph.SetNodeLockDelegate(IsMovementNodeLocked);
		if (ChangeWorldEvent != null)
			ChangeWorldEvent();
	}

	public void UpdateVisibilityGraph()
	{
		EnsureGraphs();
		visibility.SetNodeLockDelegate(combat.IsNodeVisibilityBlocked);
		if (ChangeWorldEvent != null)
			ChangeWorldEvent();
	}

	// Fences or doors changed: the graphs link their nodes again
	public void OnUpdateFences()
	{
		EnsureGraphs();
		graph.UpdateFences();
		visibility.UpdateFences();
		UpdateMovementGraph();
	}

	public void OnGameEvent(IgGameEvent.UnitInCell e)
	{
		UpdateMovementGraph();
		if (OneOfUnitsChangeEvent != null)
			OneOfUnitsChangeEvent();
	}

	#endregion

	#region Idle

	// Nothing moves, fights or waits: the combat, the units, and with checkCameraRetargeting the camera.
	// Without waitPositionChange the units that only walk do not count.
	public bool IsIdle(bool log = true, bool checkCameraRetargeting = false, bool waitPositionChange = true)
	{
		bool trace = log && traceIsIdle;

		if (combat != null && !combat.IsIdle())
		{
			if (trace)
				IgMain.D("!isIdle cause: combat is busy");
			return false;
		}

		if (waitingCoroutines > 0)
		{
			if (trace)
				IgMain.D("!isIdle cause: waiting");
			return false;
		}

		foreach (var unit in IgUnit.units)
		{
			if (unit == null)
				continue;
			if (unit.isIdle)
				continue;
			if (!waitPositionChange && unit.alive && IsWalking(unit))
				continue;
			if (trace)
				IgMain.D("!isIdle cause: unit " + unit.name);
			return false;
		}

		if (checkCameraRetargeting && IgSingletonMonoBehaviour<IgCamera>.isInstantiated && !IgSingletonMonoBehaviour<IgCamera>.i.IsIdle())
		{
			if (trace)
				IgMain.D("!isIdle cause: camera");
			return false;
		}

		return true;
	}

	static bool IsWalking(IgUnit unit)
	{
		return unit.taskQueue.FindByType<IgAiTaskFollowPath>() != null
			|| unit.taskQueue.FindByType<IgAiTaskMove>() != null
			|| unit.taskQueue.FindByType<IgAiTaskSpecialMove>() != null;
	}

	// Invoked by the waits of the mission scripts when the game stays busy too long: tells why
	void IsIdleWatchdog()
	{
		IgMain.W("IgGame: still not idle");
		traceIsIdle = true;
		IsIdle(true, true);
		traceIsIdle = false;
	}

	public IEnumerator WaitUnitsIdle()
	{
		Invoke("IsIdleWatchdog", 5);
		while (Array.Exists(IgUnit.units, u => u != null && !u.isIdle))
			yield return null;
		CancelInvoke("IsIdleWatchdog");
	}

	// Keeps the game busy for a while (a door opening, a drop object going off)
	public void StartWaitingCoroutine(float seconds)
	{
		StartCoroutine(Waiting(seconds));
	}

	IEnumerator Waiting(float seconds)
	{
		++waitingCoroutines;
		yield return new WaitForSeconds(seconds);
		--waitingCoroutines;
	}

	#endregion
}
