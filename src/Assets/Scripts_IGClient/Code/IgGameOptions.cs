/*
 * Holds game options, graphics quality control and a one-time low-frame-rate hint; many fields
 * carry [StoreInProfile]. The constructor runs Load, which after the base load picks or restores a
 * quality level, hooks Update into the app update event and resets the Steam flag once. Quality
 * confirmation and the FPS watch run as IgCoroutine objects that Update steps each frame until
 * Process returns false. A quality change counts as confirmed only after WaitToChangeQuality or
 * ChangeQualityLevelLater copies qualityLevel into restoreQualityLevel; SetupQualityLevel relies
 * on that pair on the next load.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

public class IgGameOptions : IgGameOptionsAbstract
{
    #region Graphics data

	public const int tooltipsModeDisabled = 1;
	public const int tooltipsModePlayer = 2;
	public const int tooltipsModeAll = 3;

	public const int lowQualityLevel = 0;
	public const int normalQualityLevel = 1;
	public const int hiQualityLevel = 2;

	/// <summary>
	/// Seconds to wait before confirming a quality change, seconds of accumulated low frame rate
	/// before the hint, and the frames-per-second threshold below which a second counts as low.
	/// </summary>
	public const int waitAfterChangeQuality = 300;
	public const int controlFPSTime = 60;
	public const int controlFPSLimit = 20;

	public const int shadowsModeFake = 0;
	public const int shadowsModeRealtime = 1;

	// Mobile
	public int main_menu_scene_index; //0 = mobile

	public const int show_steam_updater = 1;

    #endregion

    #region Game Logic data

	public static readonly string[] MainMenuScenes = { "MainMenu_mobile", "MainMenu_steam" };

	/// <summary>
	/// The index is clamped before lookup, so a negative value falls back to entry 0, the mobile
	/// menu scene.
	/// </summary>
	public string MainMenuScene { get { return MainMenuScenes[Mathf.Clamp(main_menu_scene_index, 0, MainMenuScenes.Length)]; } }

	[StoreInProfile]
	public bool useGUISelection = false;

	public bool IsMobileGUIMode { get { return main_menu_scene_index == 0; } }
	/// <summary>
	/// true stores index 0 and false stores 1, which IsMobileGUIMode and MainMenuScene read back.
	/// </summary>
	public void SetGUIMode(bool mobile)
	{
		if (mobile)
		{
			main_menu_scene_index = 0;
		}
		else
		{
			main_menu_scene_index = 1;
		}
	}

	[StoreInProfile]
	private bool shownLowFPSInfo = false;

	private IgCoroutine waitChangeQuality;
	private IgCoroutine controlQualityFPS;

	#endregion

	// Steam

	[StoreInProfile]
	public bool showSTEAM;

	[StoreInProfile]
	public int show_steam_checker;

	[StoreInProfile]
	public bool showDLC_TACTICS_OPTIONS = false;

	[StoreInProfile]
	public bool suppressTutorialWarning = false;

	[StoreInProfile]
	public bool showDebugDeviceInfo = false;

	[StoreInProfile]
	public bool fastAI = false;

	public IgGameOptions()
	{
		Load();
	}

	protected override void Load()
	{
		base.Load();

		SetupQualityLevel();

		// Without this subscription Update never runs, so neither the quality wait nor the FPS
		// watch ever advances.
		if (IgApp.canUse)
			IgApp.i.onUpdate += Update;

		// With show_steam_updater at 1, a profile whose checker is still 0 gets it raised to 1 and
		// showSTEAM cleared; later loads leave showSTEAM untouched.
		if (show_steam_checker < show_steam_updater)
		{
			show_steam_checker = show_steam_updater;
			showSTEAM = false;
		}
	}

    #region Game Logic logic

	public float? permanentRunSpeed;

	public readonly int animationSpeedMin = 1;
	public readonly int animationSpeedMax = 3;
	[StoreInProfile]
	public int animationSpeed = 2;
	/// <summary>
	/// A non-null permanentRunSpeed overrides everything; otherwise the animationSpeed of the
	/// shared instance, not this object, is mapped, e.g. 2 gives 1.5.
	/// </summary>
	public float runSpeed { get { return permanentRunSpeed ?? GetRunSpeed(IgGameOptions.instance.animationSpeed); } }
	public float runSpeedMax { get { return GetRunSpeed(animationSpeedMax); } }

	/// <summary>
	/// Level 2 gives 1.5 and 3 gives 2.0; every other value, including 1 and out-of-range levels,
	/// gives 1.0.
	/// </summary>
	private float GetRunSpeed(int level)
	{
		switch (level)
		{
			case 2: return 1.5f;
			case 3: return 2.0f;
		}
		return 1.0f;
	}

	[StoreInProfile]
	public int tooltipsMode = IgGameOptions.tooltipsModeAll;

	[StoreInProfile]
	public bool unitClickType = true; // true = click to select, false = press to select.

	[StoreInProfile]
	public bool tutorialEnabled = true;

    #endregion

    #region Graphics logic

	[StoreInProfile]
	public int qualityLevel = -1;
	[StoreInProfile]
	private int restoreQualityLevel = -1;

	[StoreInProfile]
	public int shadowsMode = shadowsModeRealtime;

	[StoreInProfile]
	public int showInfographics = 2;
	[StoreInProfile]
	public bool showAllyWalkRadius = true;
	[StoreInProfile]
	public bool showEnemyWalkRadius = true;
	[StoreInProfile]
	public bool showAllyAttackRange = true;
	[StoreInProfile]
	public bool showEnemyAttackRange = true;
	[StoreInProfile]
	public bool showAllyCanAttackCells = true;
	[StoreInProfile]
	public bool showAllyCloseAttack = true;
	[StoreInProfile]
	public bool showEnemyVisibilityRadius = true;
	[StoreInProfile]
	public bool showUnitBars = true;
	[StoreInProfile]
	public bool showSpentAp = true;

    /// <summary>
    /// Only 0 and 2 rewrite the nine toggles (all off or all on); any other value, such as 1 for a
    /// mixed setup, just stores the summary and keeps the individual toggles.
    /// </summary>
    public void SetShowInfo(int v)
    {
        if (v == 0 || v == 2)
        {
            bool flag = v == 2;
            this.showAllyAttackRange = flag;
            this.showAllyCanAttackCells = flag;
            this.showAllyCloseAttack = flag;
            this.showAllyWalkRadius = flag;
            this.showEnemyAttackRange = flag;
            this.showEnemyVisibilityRadius = flag;
            this.showEnemyWalkRadius = flag;
            this.showSpentAp = flag;
            this.showUnitBars = flag;
        }
        this.showInfographics = v;
    }

    public void UpdateShowInfo()
    {
        // Counts the nine toggles read from the shared instance and writes the summary on this
        // object: 0 on gives 0, all 9 give 2, and e.g. 4 give 1.
        int num = (IgGameOptions.instance.showAllyAttackRange ? 1 : 0) + (IgGameOptions.instance.showAllyCanAttackCells ? 1 : 0) + (IgGameOptions.instance.showAllyCloseAttack ? 1 : 0) + (IgGameOptions.instance.showAllyWalkRadius ? 1 : 0) + (IgGameOptions.instance.showEnemyWalkRadius ? 1 : 0) + (IgGameOptions.instance.showEnemyAttackRange ? 1 : 0) + (IgGameOptions.instance.showEnemyVisibilityRadius ? 1 : 0) + (IgGameOptions.instance.showSpentAp ? 1 : 0) + (IgGameOptions.instance.showUnitBars ? 1 : 0);
        if (num == 0)
        {
            this.showInfographics = 0;
        }
        if (num == 9)
        {
            this.showInfographics = 2;
        }
        if (0 < num && num < 9)
        {
            this.showInfographics = 1;
        }
    }

	/// <summary>
	/// Used directly as booleans; while lockControlFPS is held the FPS watch discards its current
	/// one-second window, and both locks make blockControlFPSHint true.
	/// </summary>
	public readonly IgLocker lockControlFPS = new IgLocker();
	public readonly IgLocker lockControlFPSHint = new IgLocker();

	/// <summary>
	/// Looks up the three named Unity quality settings; if any is missing it returns false and the
	/// callers report -1.
	/// </summary>
	private static bool GetQualityIDs(out int lowID, out int normalID, out int hiID)
	{
		hiID = IgUtils.ArrayGetIndexOf(QualitySettings.names, hiQualityName);
		normalID = IgUtils.ArrayGetIndexOf(QualitySettings.names, normalQualityName);
		lowID = IgUtils.ArrayGetIndexOf(QualitySettings.names, lowQualityName);
		if (hiID < 0 || normalID < 0 || lowID < 0)
		{
			var allQualities = "Not found qualities";
			if (QualitySettings.names != null)
				foreach (var q in QualitySettings.names)
					allQualities += " " + q;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Maps levels 0, 1 and 2 to Unity quality indices; any other level, or a missing name, gives
	/// -1.
	/// </summary>
	private static int GetQualityID(int localQualityID)
	{
		if (localQualityID == lowQualityLevel)
			return IgUtils.ArrayGetIndexOf(QualitySettings.names, lowQualityName);
		if (localQualityID == normalQualityLevel)
			return IgUtils.ArrayGetIndexOf(QualitySettings.names, normalQualityName);
		if (localQualityID == hiQualityLevel)
			return IgUtils.ArrayGetIndexOf(QualitySettings.names, hiQualityName);
		return -1;
	}

	/// <summary>
	/// These must match entries in QualitySettings.names exactly, or every quality lookup fails and
	/// quality is left unchanged.
	/// </summary>
	private static readonly string hiQualityName = "Android Good";
	private static readonly string normalQualityName = "Android";
	private static readonly string lowQualityName = "Android Fast";

	public readonly bool enableShadowMap = true;

	private void SetupQualityLevel()
	{
		// A negative qualityLevel means no stored choice, so one is chosen from the screen size,
		// falling back to the running level if the names are missing.
		var currentQualityLevel = GetCurrentQualityLevel();
		if (qualityLevel < 0)
		{
			restoreQualityLevel = currentQualityLevel;
			qualityLevel = SelectQualityLevel();
			if (qualityLevel < 0)
			{
				qualityLevel = restoreQualityLevel;
			}
		}
		else
		{
			// The pair differs when a chosen level was never confirmed, so the choice is dropped
			// and both take the level Unity is running at.
			if (restoreQualityLevel != qualityLevel)
			{
				restoreQualityLevel = qualityLevel = currentQualityLevel;
			}
		}
		if (qualityLevel != currentQualityLevel &&
		    qualityLevel >= 0 &&
		    currentQualityLevel >= 0)
		{
			// Recording the running level as the restore point before switching means an
			// unconfirmed switch reverts on the next load.
			restoreQualityLevel = currentQualityLevel;
			ChangeQualityLevel();
		}

		controlQualityFPS = new IgCoroutine(ControlFPS());
	}

	/// <summary>
	/// Small screens get low quality, others normal; high quality is never chosen automatically.
	/// </summary>
	private static int SelectQualityLevel()
	{
		int lowID, normalID, hiID;
		if (!GetQualityIDs(out lowID, out normalID, out hiID))
		{
			return -1;
		}
		if (IgGameOptionsAbstract.IsSmallScreen())
		{
			return lowQualityLevel;
		}
		return normalQualityLevel;
	}

	/// <summary>
	/// Returns -1 when the names are missing or Unity runs a level outside the three known ones.
	/// </summary>
	public static int GetCurrentQualityLevel()
	{
		int lowID, normalID, hiID;
		if (!GetQualityIDs(out lowID, out normalID, out hiID))
		{
			return -1;
		}
		var id = QualitySettings.GetQualityLevel();
		if (id == lowID)
			return lowQualityLevel;
		if (id == normalID)
			return normalQualityLevel;
		if (id == hiID)
			return hiQualityLevel;
		return -1;
	}

	public void ChangeQualityLevel()
	{
		var qualityID = GetQualityID(qualityLevel);
		if (qualityID < 0)
		{
			return;
		}

		// The true argument lets Unity apply expensive changes too; picking low quality also
		// re-arms the low-FPS hint flag.
		QualitySettings.SetQualityLevel(qualityID, true);
		if (qualityLevel == lowQualityLevel)
		{
			shownLowFPSInfo = false;
		}

		// Both coroutines are replaced, so the confirmation timer and the FPS measurement restart
		// from zero.
		waitChangeQuality = new IgCoroutine(WaitToChangeQuality());
		controlQualityFPS = new IgCoroutine(ControlFPS());
	}
    
    /// <summary>
    /// Confirms the current qualityLevel without applying it, so the next SetupQualityLevel applies
    /// it if it differs from the running level.
    /// </summary>
    public void ChangeQualityLevelLater()
    {
        restoreQualityLevel = qualityLevel;
	}
    
    IEnumerator WaitToChangeQuality()
	{
		// The wait is polled each frame by Update; only after the full delay is the new level
		// confirmed and saved.
		var wait = new IgMissionScript.WaitForSeconds(waitAfterChangeQuality);
		while (!wait.finished)
			yield return null;

		restoreQualityLevel = qualityLevel;
		instance.Save();
	}

	IEnumerator ControlFPS()
	{
		// No watch runs at low quality or once the hint has been shown.
		if (qualityLevel == lowQualityLevel || shownLowFPSInfo)
			yield break;
		int curFPS = 0;
		float time = 0;
		float lowFPSTime = 0;
		while (true)
		{
			// Frames are counted per one-second window; a window under the limit adds its length,
			// capped at 2, to lowFPSTime, and a good window resets it. At a steady 15 fps about 60
			// windows pass before the loop breaks.
			if (!lockControlFPS)
			{
				curFPS += 1;
				time += Time.deltaTime;
				if (time >= 1)
				{
					if (curFPS < controlFPSLimit)
					{
						lowFPSTime += Mathf.Min(time, 2);
						if (lowFPSTime >= controlFPSTime)
							break;
					}
					else
					{
						lowFPSTime = 0;
					}
					// Subtracting keeps the overshoot past one second in the next window.
					time -= 1;
					curFPS = 0;
				}
			}
			else
			{
				// A held lock discards only the current window; accumulated lowFPSTime is kept.
				curFPS = 0;
				time = 0;
			}
			yield return null;
		}

		// Shows the hint, waits for it to close, then saves the flag so the hint never repeats.
		var guideDialog = IgGuideDialog.StartGuideCoroutine(IgGuideDialog.ShowLowFPSHint());
		while (!guideDialog.finished)
			yield return null;

		shownLowFPSInfo = true;
		Save();
	}

	IEnumerator ControlFPSTest()
	{
		// Shows the hint again 3 seconds after each close, without end.
		while (true)
		{
			var guideDialog = IgGuideDialog.StartGuideCoroutine(IgGuideDialog.ShowLowFPSHint());
			while (!guideDialog.finished)
				yield return null;

			var wait = new IgMissionScript.WaitForSeconds(3);
			while (!wait.finished)
				yield return null;
		}
	}

	/// <summary>
	/// Each coroutine advances one step per frame and is dropped once Process returns false.
	/// </summary>
	void Update()
	{
		if (waitChangeQuality != null)
		{
			if (!waitChangeQuality.Process())
			{
				waitChangeQuality = null;
			}
		}
		if (controlQualityFPS != null)
		{
			if (!controlQualityFPS.Process())
			{
				controlQualityFPS = null;
			}
		}
    }

	public bool blockControlFPSHint
	{
		get
		{
			// True while a lock is held, input is disabled, any listed dialog is showing, or,
			// during a game, unless it is the player team's turn and the mission has not paused
			// it.
			return lockControlFPSHint ||
				lockControlFPS ||
				IgSingletonMonoBehaviour<IgInput>.isInstantiated && !IgSingletonMonoBehaviour<IgInput>.i.IsEnabled ||
				IgTutorialHacks.blockHints ||
				IgSingletonMonoBehaviour<IgNotificationUI>.isInstantiated && IgSingletonMonoBehaviour<IgNotificationUI>.i.isShows ||
				IgSingletonMonoBehaviour<IgShareDialog>.isInstantiated && IgSingletonMonoBehaviour<IgShareDialog>.i.IsShow ||
				IgSingletonMonoBehaviour<IgEnergyPanel>.isInstantiated && IgSingletonMonoBehaviour<IgEnergyPanel>.i.IsShowBuy ||
				IgSingletonMonoBehaviour<IgMoneyShop>.isInstantiated && IgSingletonMonoBehaviour<IgMoneyShop>.i.isShow ||
				IgSingletonMonoBehaviour<IgCloudRestoreDialog>.isInstantiated && IgSingletonMonoBehaviour<IgCloudRestoreDialog>.i.IsActivated ||
				IgSingletonMonoBehaviour<IgMessageBox>.isInstantiated && IgSingletonMonoBehaviour<IgMessageBox>.i.isActive ||
				IgSingletonMonoBehaviour<IgMessageBoxDialog>.isInstantiated && IgSingletonMonoBehaviour<IgMessageBoxDialog>.i.IsShow ||
				IgSpecialReward.isShow ||
				IgSingletonMonoBehaviour<IgChestStorageButton>.isInstantiated && IgSingletonMonoBehaviour<IgChestStorageButton>.i.storage.IsShow ||
				IgSingletonMonoBehaviour<IgGame>.isInstantiated && !(IgSingletonMonoBehaviour<IgGame>.i.combat.turnTeam.isPlayerTeam && !IgSingletonMonoBehaviour<IgGame>.i.pauseByMission) ||
				IgSingletonMonoBehaviour<IgGamePauseMenu>.isInstantiated && IgSingletonMonoBehaviour<IgGamePauseMenu>.i.isShow ||
				IgSingletonMonoBehaviour<IgUnitInfoScene>.isInstantiated && IgSingletonMonoBehaviour<IgUnitInfoScene>.i.isActive ||
				IgSingletonMonoBehaviour<IgUnitInfoLong>.isInstantiated && IgSingletonMonoBehaviour<IgUnitInfoLong>.i.IsShow;
		}
	}

	#endregion
	
	//Mobile
	[StoreInProfile]
	public bool playMainMenuUnitsAnimations = true;

	[StoreInProfile]
	public bool saveTwitterPrefs = true;

	[StoreInProfile]
	public bool saveFacebookPrefs = true;

	[StoreInProfile]
	public bool saveInICloud = true;

	public string[] secretSkills = new string[] { };
}
