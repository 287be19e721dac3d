/*
 * Drives the main-menu screens as a small state machine over SCREEN: main (demo scene), missions,
 * team, shops and the UI4 menu. Start locks input and runs DelayedStart, which reads the database,
 * profile, localization and challenge singletons, wires the back and play callbacks, and then
 * opens either the main screen or the missions list. Each transition is a coroutine that sets
 * state first, locks input, hides the old screen, waits time_fading_const seconds, shows the new
 * one and unlocks. stateMainBack remembers whether the item shop returns to missions or to team.
 * Input locking is split between UIManager and EventSystemExtensions, selected by the integer
 * passed to LockInput and UnlockInput.
 */
using System.Collections;
using UnityEngine;

using QuataNor.UI;
using UI4;

/**
	Main logic
*/
public class IgMainMenu_Logic : IgSingletonMonoBehaviour<IgMainMenu_Logic> {

	/// <summary>
	/// Seconds each Wait pauses so a screen can finish fading before the next step.
	/// </summary>
	private const float time_fading_const = 0.4f;

	public enum SCREEN{
		MAIN,
		MISSIONS,
		TEAM,
		COINS_SHOP,
		GEMS_SHOP,
		ITEMS_SHOP,
		UI4,
		NONE
	}

	/**
		Для редактора. Что бы можно было работать в редакторе и видеть графический интерфейс.
	*/
	public bool mobile_gui_editor_mode = true;	

	public SCREEN state { get; private set; }
	/// <summary>
	/// Screen the item shop returns to when closed; set by ShowMissions, ShowTeam and
	/// ShowItemShopImpl.
	/// </summary>
	private SCREEN stateMainBack = SCREEN.MISSIONS;

	public IgTeam_Logic teamLogic;
	public IgMissions_Logic missionsLogic;
	public IgDemoMainMenu_Logic demoLogic;

	/// <summary>
	/// Panels shown on every screen except main, toggled together by HideNoMainGeneralElements and
	/// ShowNoMainGeneralElements.
	/// </summary>
	public UIPanel[] noMainPanels;

	[SerializeField] private IgMainMenuUI menuUI4;
	[SerializeField] private GameObject camsNoUI4;
	[SerializeField] private GameObject camsUI4;

	/// <summary>
	/// Have called 'Start'?
	/// </summary>
	private bool wasStarted;

	// Wait some tile until objects drawed in real, when showed (fading).
	private IEnumerator Wait()
	{
		// Callers use yield return Wait() to nest this pause inside their own coroutine.
		yield return new WaitForSeconds(time_fading_const);
	}

	private void Start()
	{
        if (wasStarted)
            return;
        wasStarted = true;

		// NONE marks that no screen has been shown yet; ShowMain and ShowMissions treat it as the
		// first opening and dismiss the loading UI.
		state = SCREEN.NONE;

		IgAudioManager.instance.EnableSfxSounds();

		Util.SetActiveSafe(camsNoUI4, true, false);

	    // Both input systems stay locked until DelayedStart has chosen the first screen.
	    LockInput();
		RadicalRoutine.CreateAndRunSimple(DelayedStart());
	}

	private IEnumerator DelayedStart()
	{
		// Waits one frame before touching other singletons.
		yield return null;

		// The instance properties are read only for their side effect, with an extra frame after
		// each; the local variables are not used.
		if (!IgDatabase.isInstantiated)
		{
			IgDatabase db = IgDatabase.instance;

			yield return null;
		}

		if (!IgPlayerProfile.isInstantiated)
		{
			IgPlayerProfile pp = IgPlayerProfile.instance;

			yield return null;
		}

		if (!IgLocalization.isInstantiated || !IgChallengesManager.isInstantiated)
		{
			// Call for load localization & challenges.
			IgLocalization loc = IgLocalization.instance;
			IgChallengesManager.i.UpdateProfileChallengesList();
		}
		
	    IgUpdater.i.Request();

	    yield return null;

        // The UI4 cameras and menu object are active for one frame before OnBackAction is set; the
        // cameras are then turned off and the menu object is left active.
        Util.SetActiveSafe(camsUI4, true, false);
        Util.SetActiveSafe(menuUI4.gameObject, true, false);
	    yield return null;

        menuUI4.OnBackAction = FromUI4ToMain;
        Util.SetActiveSafe(camsUI4, false, false);

		// demoLogic.Start is called directly, before its play and high-score callbacks are
		// assigned.
		demoLogic.Start();
        demoLogic.onClickPlay = FromMainToMissions;
        demoLogic.onClickHS = FromMainToUI4;

        IgNotificationUI.i.Disable(this);
        IgAchievementsManager.i.onAchievement += AchievementNotification;
        // Achievements not yet shown are queued as notifications, and new ones arrive through
        // onAchievement, which OnDestroy unsubscribes.
        IgAchievementsManager.i.ForeachUnshown(AchievementNotification);

		if (IgChallengePanel.isInstantiated)
			IgChallengePanel.instance.ChangeStateCallBack = ChallengeButtonClick;

		if (IgGameOptions.isInstantiated && IgGameOptions.i.saveInICloud)
		{
			Invoke("LoginToGameService", 0.9f);
		}
		
		// Main is forced when no mission parameters exist, the first tutorial is not complete or
		// the build is a demo. Otherwise the menu returns to missions, in the UI4 menu when the
		// last mission was multiplayer.
		if (IgMissionLoader.Parameters == null || !IgPlayerProfile.i.IsFirstTutorialComplete() || IgApp.isDemoVersion)
        {
			// Forced to Main Menu
			if (IgApp.isDemoVersion)
			{
				DemoModeChanges();
			}
            RadicalRoutine.CreateAndRunSimple(ShowMain());
            UnlockInput(1);
        }
        else
        {
            bool needUI4 = false;
			if (IgMissionLoader.Parameters != null && IgMissionLoader.Parameters.mission!=null)
            {
				IgDatabase.Mission mission = IgMissionLoader.Parameters.mission;
                if (mission.IsMultiPlayer)
                {
                    needUI4 = true;
                }
            }
			
            RadicalRoutine.CreateAndRunSimple(ShowMissions(needUI4));
			
            // UnlockInput(2) releases only the EventSystemExtensions lock, and UnlockInput(1) only
            // the UIManager lock, taken in Start.
            if (needUI4)
            {
                UnlockInput(2);
            }
            else
            {
                UnlockInput(1);
            }
        }

	    PlayMenuMusic(false);
	}

	private IEnumerator ShowMain()
	{
        IgNotificationUI.i.Disable(this);
		
        // The three branches are tested in order, but each sets state to MAIN first, so at most
        // one of them runs per call; from team or a shop the screen is left unchanged.
        if (state == SCREEN.UI4)
        {
            LockInput(2);
            state = SCREEN.MAIN;

            // Waits for the UI4 menu's hide coroutine before switching cameras.
            yield return menuUI4.Hide();

            yield return null;
            UpdateCams();
            demoLogic.Show();

			yield return Wait();
			UnlockInput(1);
        }

		// From missions
		if (state == SCREEN.MISSIONS)
		{
			HideNoMainGeneralElements();
			missionsLogic.HideMissions();
			state = SCREEN.MAIN;
			LockInput(1);

			yield return Wait();
			demoLogic.Show();

			yield return Wait();
			UnlockInput(1);
		}

		// First opening: after the demo scene is shown, the loading screen is dismissed.
		if (state == SCREEN.NONE)
		{
			state = SCREEN.MAIN;
			LockInput();
			UpdateCams();

			yield return Wait();
			demoLogic.Show();
			UnlockInput(1);

            HideloadingUI();
		}
	}

    private void HideloadingUI()
    {
        // The art-mode switch is attached to onDismissed before Dismiss is called.
        IgLoadingUI.i.onDismissed += () => IgLoadingUI.i.SwitchArtMode(false, true);
        IgLoadingUI.i.Dismiss();
        IgLoadingUI.i.SetupScreenParameters();
    }

    private void FromMissionsToMain()
    {
        RadicalRoutine.CreateAndRunSimple(ShowMain());
    }

    private void FromTeamToMissions()
    {
        RadicalRoutine.CreateAndRunSimple(ShowMissions(false));
    }

    private void FromMainToMissions()
    {
		RadicalRoutine.CreateAndRunSimple(ShowMissions(false));
    }

    private void FromMainToUI4()
    {
		RadicalRoutine.CreateAndRunSimple(ShowMissions(true));
    }

    private void FromUI4ToMain()
    {
        RadicalRoutine.CreateAndRunSimple(ShowMain());
    }

	private IEnumerator ShowMissions(bool needUI4)
	{
		// Only MAIN/NONE, TEAM and the three shop states lead anywhere; called in MISSIONS or UI4,
		// the coroutine ends without changes.
		if (state == SCREEN.MAIN || state == SCREEN.NONE)
		{
			demoLogic.wasfirst = true;
            if (state == SCREEN.NONE) HideloadingUI();

            if (needUI4)
            {
                state = SCREEN.UI4;
                demoLogic.Hide();
    
                // LockInput() takes both locks, while UnlockInput(2) below releases only the
                // EventSystemExtensions one; stateMainBack is left unchanged on this route.
                LockInput();

                yield return Wait();
                UpdateCams();
                menuUI4.ShowMissions();

                yield return Wait();
                UnlockInput(2);
            }
		    else
		    {
		        HideNoMainGeneralElements();
		
		        state = SCREEN.MISSIONS;
		        stateMainBack = SCREEN.MISSIONS;
		
		        // The missions screen's next and back buttons are rewired on each entry.
		        missionsLogic.MissionsNextClick = FromMissionsToTeam;
		        missionsLogic.MissionBackClick = FromMissionsToMain;
		
		        LockInput(1);
		        demoLogic.Hide();

		        yield return Wait();
		
		        missionsLogic.ShowMissions();
		        ShowNoMainGeneralElements();

		        yield return Wait();
		        IgNotificationUI.instance.Enable(this);
		        UnlockInput(1);
		    }

			yield break;
		}

		if (state == SCREEN.TEAM)
		{
			state = SCREEN.MISSIONS;
			stateMainBack = SCREEN.MISSIONS;
			LockInput(1);
			teamLogic.HideTeam();
			if (IgChallengePanel.isInstantiated)
				IgChallengePanel.instance.HideChallengePanel(true);

			yield return Wait();
			missionsLogic.ShowMissions();

			yield return Wait();
			UnlockInput(1);
			yield break;
		}

		if (state == SCREEN.GEMS_SHOP || state == SCREEN.COINS_SHOP || state == SCREEN.ITEMS_SHOP)
		{
			// From GemsShop back to missionLogic.
            if (needUI4)
            {
                state = SCREEN.UI4;
                HideNoMainGeneralElements();
                LockInput(1);

                UpdateCams();
                menuUI4.ShowMissions();

                yield return Wait();
                UnlockInput(2);		                   
            }
            else
            {
                state = SCREEN.MISSIONS;
                stateMainBack = SCREEN.MISSIONS;
                
                LockInput(1);

                yield return null;
                ShowNoMainGeneralElements();
				missionsLogic.ShowMissions();

                yield return Wait();
                UnlockInput(1);
            }
            yield break;
		}
	}

    #region - Music - 

    /// <summary>
    /// Does nothing while music already plays; force is passed inverted as the second Play
    /// argument.
    /// </summary>
    public static void PlayMenuMusic(bool force)
    {
	    if (IgAudioManager.instance.isPlaying)
	        return;

        IgAudioManager.instance.Play(TypeSound.Menu, !force);
    }

    #endregion - Music -

    ////////// Method for DEMO
    private void DemoModeChanges()
    {
        IgDatabase.MissionPack mp_tutor = IgDatabase.instance.GetMissionPackByIdentificator(IgDatabase.MissionPack.Ident.TUTOR);
        // Returns silently when the tutorial pack or its single-player missions are absent or
        // empty.
        if (mp_tutor == null || mp_tutor.missions_single == null || mp_tutor.missions_single.Length == 0)
            return;

        // Fires three victory MissionEnd events for the first single-player tutorial mission, each
        // with one enemy and one assault character.
        for (int i=0; i<3; i++)
        {
            IgGameEvent.MissionEnd me = new IgGameEvent.MissionEnd();
            me.mission = IgDatabase.instance.GetMissionByIdentificator(mp_tutor.missions_single[0].ident);
            me.victory = true;
            me.team = new []{ "CHA_Assault_1" };
            me.enemies = 1;
            IgGameEventDispatcher.Fire(me);
        }
    }

	private void LoginToGameService()
	{
        StartCoroutine(WaitLoginToGameService());
	}

    private static IEnumerator WaitLoginToGameService()
    {
        // Polls the login operation every frame until isDone; the result is not inspected.
        var login = IgSocialGameServiceHelper.LoginOnStart();
        while (!login.isDone)
        {
            yield return null;
        }
    }

    private void UpdateCams()
    {
        // Exactly one camera group is active: the UI4 cameras in UI4 state, the others in every
        // other state.
        Util.SetActiveSafe(camsNoUI4, state!=SCREEN.UI4, false);
        Util.SetActiveSafe(camsUI4, state==SCREEN.UI4, false);
    }
	
	private void UnlockInput(int k = 0)
	{
		// k selects the lock: 1 releases the UIManager lock, 2 releases the EventSystemExtensions
		// locks held under both its own key and this object, and the default 0 releases nothing.
		if (k == 1)
			UIManager.instance.UnlockInput(this);

		if (k == 2)
		{
			EventSystemExtensions.i.UnlockInput(EventSystemExtensions.i, string.Empty);
            EventSystemExtensions.i.UnlockInput(this, string.Empty);
		}
	}
	
	private void LockInput(int k = 0)
	{
		// Here 0 locks both systems, 1 only UIManager and 2 only EventSystemExtensions.
		if (k == 0 || k == 1)
			UIManager.instance.LockInput(this);

		if (k == 0 || k == 2)
			EventSystemExtensions.i.LockInput(this, string.Empty);
	}	
	
	private void FromMissionsToTeam()
	{
		// The team screen opens only from the missions screen through this callback.
		if (state != SCREEN.MISSIONS)
			return;

		RadicalRoutine.CreateAndRunSimple(ShowTeam());
	}

	private IEnumerator ShowTeam()
	{
		// The previous state is kept to choose what to hide; state and stateMainBack already read
		// TEAM, so later transitions see the new screen.
		var prevst = state;
		state = SCREEN.TEAM;
		stateMainBack = SCREEN.TEAM;
		LockInput(1);
		teamLogic.backFromTeam = FromTeamToMissions;

		switch (prevst)
		{
			case SCREEN.MISSIONS:
				missionsLogic.HideMissions();
				if (IgChallengePanel.isInstantiated)
					IgChallengePanel.instance.HideChallengePanel(true);
				yield return Wait();
				break;

			case SCREEN.COINS_SHOP:
			case SCREEN.GEMS_SHOP:
			case SCREEN.ITEMS_SHOP:
			    // Coming back from a shop, the shared panels hidden by the shop are shown again;
			    // any other previous state hides nothing here.
			    ShowNoMainGeneralElements();
				yield return null;
				break;
		}

		teamLogic.ShowTeam();
		yield return Wait();
		UnlockInput(1);
	}


    #region Hide/Show

    private void HideNoMainGeneralElements(bool hidemoneypanel = true, bool hideChest = true)
    {
        // hidemoneypanel false keeps the money and gems panel; hideChest false shows the chest
        // button instead of hiding it.
        IgGUIManager.SetStatePanels(noMainPanels, false, false);

        if (IgMainMenu_Logic_MoneyGemsPanel.isInstantiated)
        {
            if (hidemoneypanel)
                IgMainMenu_Logic_MoneyGemsPanel.instance.StandartHide();
        }


        if (IgChallengePanel.isInstantiated)
        {
            IgChallengePanel.instance.HideChallengeButton();
            IgChallengePanel.instance.HideChallengePanel(true);
        }

        if (IgChestStorageButton.isInstantiated)
        {
            if (hideChest)
                IgChestStorageButton.i.Hide();
            else
                IgChestStorageButton.i.Show();
        }

        if (IgShopItemButton.isInstantiated)
        {
            IgShopItemButton.i.StandartHide();
        }
    }

    private void ShowNoMainGeneralElements()
    {
        IgGUIManager.SetStatePanels(noMainPanels, true, false);

        if (IgMainMenu_Logic_MoneyGemsPanel.isInstantiated)
        {
            IgMainMenu_Logic_MoneyGemsPanel.instance.StandartShow();
        }


        if (IgChallengePanel.isInstantiated && IgGameMode.isChallengesEnabled)
        {
            IgChallengePanel.instance.ShowChallengeButton();
        }

        if (IgChestStorageButton.isInstantiated)
        {
            IgChestStorageButton.i.Show();
        }

        if (IgShopItemButton.isInstantiated)
        {
            IgShopItemButton.i.StandartShow();
        }
    }

    #endregion
    
    #region ItemShop

    public void ShowItemShop(string itemId)
    {
        RadicalRoutine.CreateAndRunSimple(ShowItemShopImpl(itemId));
    }

    private IEnumerator ShowItemShopImpl(string itemId)
    {
        LockInput(1);
        // The money panel stays visible in the item shop.
        HideNoMainGeneralElements(false);

        switch (state)
        {
            case SCREEN.MISSIONS:
                missionsLogic.HideMissions();
                // stateMainBack records where HideItemShop returns; entered from a shop state, it
                // keeps its earlier value.
                stateMainBack = SCREEN.MISSIONS;

                yield return Wait();
                break;
            case SCREEN.TEAM:
                teamLogic.HideTeam();
                stateMainBack = SCREEN.TEAM;

                yield return Wait();
                break;

            case SCREEN.COINS_SHOP:
            case SCREEN.GEMS_SHOP:
                yield return null;
                break;
        }

        state = SCREEN.ITEMS_SHOP;
        // HideItemShop is passed as the close callback.
        IgShopItemButton.i.shop.StandartShow(itemId, false, HideItemShop, false, true);
        yield return Wait();
        UnlockInput(1);
    }

    private void HideItemShop()
    {
        // Only MISSIONS and TEAM are handled, and stateMainBack is never set to any other value in
        // this class.
        switch (stateMainBack)
        {
            case SCREEN.MISSIONS:
                RadicalRoutine.CreateAndRunSimple(ShowMissions(false));
                break;

            case SCREEN.TEAM:
                RadicalRoutine.CreateAndRunSimple(ShowTeam());
                break;
        }
    }
    
    #endregion ItemShop

    #region Challenge
    private void ChallengeButtonClick(IgChallengePanel.StateOther st)
    {
        // Challenge clicks are forwarded to the visible screen's logic; in other states they are
        // ignored.
        switch (state)
        {
            case SCREEN.MISSIONS:
                missionsLogic.ChallengeClick();
                break;
            case SCREEN.TEAM:
                teamLogic.ChallengeClick();
                break;
        }
    }
    #endregion

    void AchievementNotification(IgAchievementInfo a)
    {
        // The notification's callback marks the achievement as shown by its idx.
        IgNotificationUI.i.Add(a, () => IgAchievementsManager.i.SetShown(a.idx));
    }

    public override void OnDestroy()
    {
        IgAchievementsManager.i.onAchievement -= AchievementNotification;
        base.OnDestroy();
    }
    
    public bool canShowCloudDialog
    {
        get
        {
            // UIManager's block flag counts only when the manager exists.
            bool blocker = UIManager.IsInstantiated && UIManager.instance.blockInput;

            switch (state)
            {
                case IgMainMenu_Logic.SCREEN.MAIN:
                    return demoLogic.isIdle && !blocker;

                case IgMainMenu_Logic.SCREEN.MISSIONS:
                    return !blocker;

                case IgMainMenu_Logic.SCREEN.TEAM:
                    return teamLogic.isIdle && !blocker;

                case IgMainMenu_Logic.SCREEN.COINS_SHOP:
                    return !blocker;

                case IgMainMenu_Logic.SCREEN.GEMS_SHOP:
                    return !blocker;
            }

            // ITEMS_SHOP, UI4 and NONE fall through to false.
            return false;
        }
    }    
}
