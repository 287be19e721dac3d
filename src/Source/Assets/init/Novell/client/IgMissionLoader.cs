/*
 * Moves the game between scenes behind the loading screen and keeps the current mission parameters
 * in a static field across those loads. LoadMission and LoadMainMenu save the profile, subscribe a
 * handler to the loading UI and then bring it in. That handler starts LockAndLoad, which waits for
 * animations, destroys the root objects of the level, refreshes game data when the target is the
 * main menu and starts the async scene load. FetchMissionParameters hands the stored parameters to
 * the game, building debug ones when none are stored.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;


public class IgMissionLoader
{

#region OldMissionLoaderCode

/// <summary>
/// Shared by every load path. UpdateGameData re-resolves its mission after game data is replaced.
/// </summary>
static IgMissionParameters parameters;

private static string MainMenuScene
{
	get
	{
		return IgSingletonClassic<IgGameOptions>.i.MainMenuScene;
	}
}

public static void LoadMission(IgMissionParameters p)
{
	IgDebug.Timer("mission").Reset("LoadMission");

	if (p == null) throw new ArgumentNullException("p");
	if (p.mission == null) throw new ArgumentNullException("p.mission");
	// Single-player missions need team and multiplayer missions need teams.
	if (!p.IsMultiPlayer && p.team == null) throw new ArgumentNullException("p.team");
	if (p.IsMultiPlayer && p.teams == null) throw new ArgumentNullException("p.teams");

	parameters = p;
	IgSingletonClassic<IgPlayerProfile>.i.lastMission = p.mission.ident;
	// The profile remembers the roster by statId only for single-player missions with a free
	// choice of team. Null slots are stored as empty strings, which keeps the positions.
	if (!p.IsMultiPlayer && !p.mission.FixedTeamMode())
		IgSingletonClassic<IgPlayerProfile>.i.team = p.team.Select(x => x == null ? string.Empty : x.statId).ToArray();
	IgSingletonClassic<IgPlayerProfile>.i.SaveAll();
	IgTutorialHacks.ResetAll();
	// The handler is subscribed before BringIn, so loading starts from the loading screen's
	// brought-in event.
	IgSingletonMonoBehaviour<IgLoadingUI>.instance.onBroughtIn += delegate ()
	{
		IgSingletonMonoBehaviour<IgLoadingUI>.instance.StartCoroutine(LockAndLoad(p.mission.scene, p.mission.geometry, p.mission.sound_type, 0f));
	};
	IgSingletonMonoBehaviour<IgLoadingUI>.instance.BringIn(IgGameTips.GetTipsForStartMission(p));
}

public static void LoadMainMenu(IgMissionParameters prms, IgGameState result)
{
	LoadMainMenu(MainMenuScene, prms, result);
}

static void LoadMainMenu(string scene, IgMissionParameters prms, IgGameState result)
{
	IgDebug.Timer("menu").Reset("LoadMainMenu");

	IgSingletonClassic<IgPlayerProfile>.i.SaveAll();
	// Replaces the stored parameters with prms, which UpdateGameData may then read.
	Parameters = prms;
	IgSingletonMonoBehaviour<IgLoadingUI>.instance.onBroughtIn += delegate ()
	{
		IgTutorialHacks.ResetAll();
		IgSingletonMonoBehaviour<IgLoadingUI>.instance.StartCoroutine(LockAndLoad(scene, null, TypeSound.Menu, 0f));
	};
	IgSingletonMonoBehaviour<IgLoadingUI>.instance.BringIn(IgGameTips.GetTipsForMainMenu(prms, result));
}

/// <summary>
/// Starts the load directly without bringing in the loading screen, and passes the given starting
/// progress. Any exception from starting it is ignored.
/// </summary>
public static void LoadMainMenuImmediately(float initialLoadingProgress)
{
	IgDebug.Timer("menu").Reset("LoadMainMenuImmediately");

	IgGame.SuccessTryContinueGame();
	IgTutorialHacks.ResetAll();
	try
	{
		IgSingletonMonoBehaviour<IgLoadingUI>.instance.StartExtendedCoroutine(LockAndLoad(MainMenuScene, null, TypeSound.Menu, initialLoadingProgress));
	}
	catch (Exception) { }
}

/// <summary>
/// Returns true when parameters were already stored. Otherwise it builds them from the loaded scene
/// name and variant, the player's team, HARD difficulty and debugStart, falls back to the default
/// team if the roster is empty, and returns false.
/// </summary>
public static bool FetchMissionParameters(IgGame game, string variant)
{
	bool readyMenu = true;
	if (IgMissionLoader.parameters == null)
	{
		IgMissionLoader.parameters = new IgMissionParameters();
		IgMissionLoader.parameters.mission = IgSingletonClassic<IgDatabase>.i.GetMissionBySceneName(IgSingletonMonoBehaviourAuto<IgApp>.i.loadedLevelName, variant);
		IgMissionLoader.parameters.SetupTeam();
		IgMissionLoader.parameters.difficulty = IgMissionDifficulty.HARD;
		IgMissionLoader.parameters.debugStart = true;
		if (IgMissionLoader.parameters.IsTeamEmpty())
		{
			IgMissionLoader.parameters.SetupDefaultTeam();
		}
		readyMenu = false;
	}
	game.SetMissionParameters(IgMissionLoader.parameters);
	return readyMenu;
}

static IEnumerator LockAndLoad(string scene, string[] geometry, TypeSound sound, float progress)
{
	// Waits one frame at a time until no EZAnimator animation is running.
	while (EZAnimator.Exists() && EZAnimator.GetNumAnimations() > 0)
		yield return null;
	DestroyLevelObjects();
	if (scene == MainMenuScene)
		UpdateGameData();
	// The loading UI and the audio manager both track the same progress object.
	IgProgress aos = IgSingletonMonoBehaviourAuto<IgApp>.i.LoadLevelAsync(scene, geometry, null);
	IgSingletonMonoBehaviour<IgLoadingUI>.instance.Setup(aos, progress);
	IgSingletonMonoBehaviourAuto<IgAudioManager>.instance.LoadingSceneMusic(aos, sound);
}

/// <summary>
/// Collects every root GameObject first and destroys them afterwards. It keeps objects tagged as
/// don't-destroy-on-load, those with a UI, GUI or save manager or an audio listener, and any with a
/// camera below them.
/// </summary>
static void DestroyLevelObjects()
{
	var objs = UnityEngine.Object.FindObjectsOfType(typeof(Transform));
	if (objs == null)
		return;

	var tmp = new GameObject[0];
	foreach (var item in objs)
	{
		if (!(item is Transform))
			continue;
		var tr = item as Transform;
		var go = tr.gameObject;
		if (tr.parent != null || go == null)
			continue;
		if (go.tag == Util.dontDestroyOnLoadTag)
			continue;
		if (go.GetComponent(typeof(UIManager)) != null)
			continue;
		if (go.GetComponent(typeof(IgGUIManager)) != null)
			continue;
		if (go.GetComponent(typeof(SaveGameManager)) != null)
			continue;
		if (go.GetComponent(typeof(AudioListener)) != null)
			continue;
		if (go.GetComponentInChildren<Camera>() != null)
			continue;
		IgUtils.ArrayAppend(ref tmp, tr.gameObject);
	}
	{
		var str = new StringBuilder();
		foreach (var item in tmp)
		{
			str.Append(Radical.GetFullName(item) + "\n");
			UnityEngine.Object.Destroy(item);
		}
	}
}

static IgProgress ClearLevel()
{
	return new IgAsyncOperationProgress(Resources.UnloadUnusedAssets());
}

/// <summary>
/// Runs only when Replace returns true. The mission ident is read before the database reloads and
/// is looked up again afterwards, so the parameters point at the fresh entry.
/// </summary>
static void UpdateGameData()
{
	if (IgSingletonClassic<IgUpdater>.i.Replace())
	{
		string missionKey = null;
		if (parameters != null && parameters.mission != null)
			missionKey = parameters.mission.ident;
		IgSingletonClassic<IgLocalization>.i.Initialize();
		IgSingletonClassic<IgNovell>.i.Initialize();
		IgSingletonClassic<IgDatabase>.i.Load();
		LevelSerializer.LevelData.saveGameVersion = IgUpdater.GetSaveGameVersion();
		IgStatistics.CreateAppSign();
		IgSingletonClassic<IgPlayerProfile>.i.OnGameDataUpdate();
		if (parameters != null && missionKey != null)
			parameters.mission = IgSingletonClassic<IgDatabase>.i.GetMissionByIdentificator(missionKey);
	}
}

#endregion
#region Convenient


public static IgMissionParameters Parameters { get { return parameters; } set { parameters = value; } }
public static bool ParametersExists { get { return parameters != null; } }
/// <summary>
/// Reloads with the stored parameters. LoadMission throws if none are stored.
/// </summary>
public static void LoadMissionWithDefaultParameters()
{
	LoadMission(parameters);
}

#endregion

}
