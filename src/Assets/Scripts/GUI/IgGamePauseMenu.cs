/*
 * Runs the in-game pause menu as a singleton: ShowPauseMenu brings in the panels, fills in mission
 * name and difficulty, and locks or unlocks the challenges and help buttons. Button clicks route
 * to Challenges, Options or HelpClick, which dismiss the pause panels and hand control to another
 * menu. The state field records which screen is active and decides what each click does. While
 * state is EXIT_GAME, EXIT_APP or RESTART, most clicks only call RestoreFromExitState. The back
 * button and background taps pass the current state to BackClickCallBack, and back_PAUSE resumes
 * play from PAUSE through BackToPlay and Hide.
 */
using UnityEngine;
using System.Collections;

public partial class IgGamePauseMenu : IgSingletonMonoBehaviour<IgGamePauseMenu> {
	
	/// <summary>
	/// HIDE is set only by BackToPlay; ShowElements and BackFromBuyEnergy do nothing while it
	/// holds. EXIT_GAME, EXIT_APP and RESTART act as confirm states that most input leaves through
	/// RestoreFromExitState.
	/// </summary>
	public enum StateEnum {
		HIDE,
		PAUSE,
		OPTIONS,
		CHALLENGES,
		DIALOGS,
		HELP,
		EXIT_GAME,
		EXIT_APP,
		RESTART,
		ENERGY
	}
	
	[SerializeField]
	private UIPanel[] elements;
	[SerializeField]
	private UIPanel parentPanel;
	[SerializeField]
	private UIPanel[] parentSmallSizePanels;
	[SerializeField]
	private UIPanel backbuttonPanel;
	[SerializeField]
	private IgSimpleSpriteResizer backsprite;
	
	public System.Action onBackToPlay;
	public System.Action onExitGame;
	[SerializeField]
	private IgGUIInputHelper backButton;
	[SerializeField]
	private IgLocalized missionName; // Mission name
	[SerializeField]
	private IgLocalized difficulty;
	[SerializeField]
	private IgGUIInputHelper exitGameBtn; // Go back to main menu
	[SerializeField]
	private IgGUIInputHelper challengesBtn; // Go to challenges
	[SerializeField]
	private IgGUIInputHelper optionsBtn; // Go to options
	[SerializeField]
	private IgGUIInputHelper helpBtn; // Tutorials
	[SerializeField]
	private IgGUIInputHelper exitAppBtn;
	[SerializeField]
	public UIPanel challengesTutorSelectedPanel;
	
	[SerializeField]
	private IgGUIInputHelper restartBtn; // Restart mission
	
	[SerializeField]
	private UIPanel pauseStatePanel;
	[SerializeField]
	private UIPanel confirmExitPanel;
	[SerializeField]
	private SpriteText confirmExitTitle;
	[SerializeField]
	private SpriteText confirmExitDesc;
	[LocalizationField("GameExitButton")]
	public SpriteText exitBtnText;
	[LocalizationField("AppExitButton")]
	public SpriteText exitAppBtnText;
	[LocalizationField("RestartButton")]
	public SpriteText restartBtnText;
	[SerializeField]
	private SpriteText energy_count;
	[SerializeField]
	private IgAutoSetupIcon energy_icon;
	
	[SerializeField]
	private GameObject exitAppBtnIcon;
	
	public IgInvisibleControl debug;

	[SerializeField]
	private GameObject energy_placement;
	[SerializeField]
	private GameObject energy_prefab;
	private IgEnergyList energyList;

	/// <summary>
	/// Starts at PAUSE rather than HIDE, so ShowElements and BackFromBuyEnergy act even before
	/// ShowPauseMenu has run.
	/// </summary>
	private StateEnum state = StateEnum.PAUSE;
	
	public bool isShow {get; private set;}

	#region Helpers
	/// <summary>
	/// Multicast: Start adds back_PAUSE, BackClick passes the current state, and BackFromHelp
	/// invokes it directly with HELP.
	/// </summary>
	public delegate void BackClickDelegate(StateEnum _state);
	public BackClickDelegate BackClickCallBack;
	#endregion
	
	/// <summary>
	/// Guards the subscriptions below; a second run would add each handler again, and one click
	/// would then fire it twice.
	/// </summary>
	bool wasStarted;
	private void Start() {
		if (wasStarted) return;
		wasStarted = true;
		
		exitGameBtn.Clicked    += ExitGame;
		challengesBtn.Clicked  += Challenges;
		optionsBtn.Clicked     += Options;
		helpBtn.Clicked        += HelpClick;
		BackClickCallBack      += back_PAUSE;
		backButton.Clicked     += BackClick;
		restartBtn.Clicked     += Restart;
		exitAppBtn.Clicked     += ExitApp;
		
		// Taps on the parent panel go to ControlPanelInput, so tapping the backdrop can cancel a
		// confirm state.
		parentPanel.AddInputDelegate(ControlPanelInput);
		
		// energyList stays null when the energy list is unavailable.
		if (IgEnergyList.IsAvailable) {
			energyList = IgGUIManager.GetComponent<IgEnergyList>(
				Radical.AddChild(energy_placement, energy_prefab.transform)
			);
		}
		
		// Dismissed without animation so the menu starts hidden rather than animating out on load.
		pauseStatePanel.DismissImmediate();
		confirmExitPanel.DismissImmediate();
		parentPanel.DismissImmediate();
		IgGUIManager.SetStatePanels(elements, false, true);
		IgGUIManager.SetStatePanels(parentSmallSizePanels, false, true);
		
		if (debug != null) {
			debug.controlIsEnabled = false;
			IgGUIManager.SetEnableEZGUI(debug.gameObject, false);
		}
	}
	
	/// <summary>
	/// The Activate methods put a button into confirm mode (Tap set, shared confirm label), and the
	/// Restore methods undo it. The exit-app button swaps its icon and text visibility instead of
	/// only relabelling.
	/// </summary>
	private void ActivateExitGameButton() {
		exitGameBtn.Tap = true;
		exitBtnText.Text = IgLocalization.instance.GetString(IgLocTag.GUI_PAUSE_EXITCONFIRM);
	}
	
	private void RestoreExitGameButton() {
		exitGameBtn.Tap = false;
		exitBtnText.Text = IgLocalization.instance.GetString(IgLocTag.GUI_PAUSE_EXITGAME);
	}
	
	private void ActivateExitAppButton() {
		exitAppBtn.Tap = true;
		exitAppBtnText.Text = IgLocalization.instance.GetString(IgLocTag.GUI_PAUSE_EXITCONFIRM);
		exitAppBtnText.SetRenderableRecursively(true);
		exitAppBtnIcon.SetRenderableRecursively(false);
	}
	
	private void RestoreExitAppButton() {
		exitAppBtn.Tap = false;
		exitAppBtnText.SetRenderableRecursively(false);
		exitAppBtnIcon.SetRenderableRecursively(true);
	}
	
	private void ActivateChallengesButton() {
		// Controls visibility from the game mode only; the lock and click state are set separately
		// in ShowPauseMenu.
		challengesBtn.SetRenderableRecursively(IgGameMode.isChallengesEnabled);
	}
	
	private void ActivateRestartButton() {
		restartBtn.Tap = true;
		restartBtnText.Text = IgLocalization.instance.GetString(IgLocTag.GUI_PAUSE_EXITCONFIRM);
	}
	
	private void RestoreRestartButton() {
		restartBtn.Tap = false;
		restartBtnText.Text = IgLocalization.instance.GetString(IgLocTag.GUI_PAUSE_RESTARTGAME);
	}
	
	public void ShowBack() {
		// Blocked until the bring-in animation ends, so a tap during the animation never reaches
		// BackClick; a new handler is added to onBroughtIn on every call.
		backButton.block = true;
		parentPanel.onBroughtIn += delegate {
			backButton.block = false;
		};
		parentPanel.BringIn();
		IgGUIManager.SetStatePanels(parentSmallSizePanels, true, false);
	}
	
	public void HideBack() {
		parentPanel.Dismiss();
		IgGUIManager.SetStatePanels(parentSmallSizePanels, false, false);
	}

	private void SetMissionName() {
		// Falls back to fixed text when no game exists or the mission parameters are incomplete.
		if (!IgGame.isInstantiated || 
			IgGame.i.missionParams == null ||
			IgGame.i.missionParams.mission == null
		) {
			missionName.SetText("Unknown mission");
			difficulty.SetText("Unknown difficulty");
		} else {
			missionName.Localize(IgGame.i.missionParams.mission.GetNameTag());
			difficulty.Localize(GetDifficultyTag(IgGame.i.missionParams.difficulty));
		}
	}
	
	private static IgLocalizationTag GetDifficultyTag(IgMissionDifficulty d) {
		// The tag is "GUI_MISS_" plus the enum member name, so a value named X looks up
		// GUI_MISS_X.
		return new IgLocalizationTag("GUI_MISS_" + d.ToString());
	}
	
	public void ShowPauseMenu() {
		isShow = true;
		state = StateEnum.PAUSE;
		
		ShowBack();
		// BackClick is passed as the background's callback, so tapping the background acts like
		// the back button.
		IgBackground.i.Show(this, BackClick, false);
		
		pauseStatePanel.BringIn();
		IgGUIManager.SetStatePanels(elements, true, false);
		SetMissionName();
		
		RestoreExitGameButton();
		RestoreExitAppButton();
		RestoreRestartButton();
		
		ActivateChallengesButton();
		
		// Lock, click and control state are set together so a disabled button neither reacts nor
		// looks active.
		bool challengesDisabled = ChallengesIsDisabled();
		challengesBtn.Lock = challengesDisabled;
		challengesBtn.enableClick = !challengesDisabled;
		challengesBtn.Control.controlIsEnabled = !challengesDisabled;
		
		SpriteText chbl = IgGUIManager.GetComponent<SpriteText>(challengesBtn.gameObject);
		if (chbl != null) {
			// Greys the label to 0.5 while keeping its alpha. The tutorial blink starts only when
			// challenges are enabled.
			float alpha = chbl.Color.a;
			if (!challengesDisabled) {
				chbl.SetColor(new Color(1,1,1, alpha));
				ShowSelectChallenge();
			} else {
				chbl.SetColor(new Color(0.5f, 0.5f, 0.5f, alpha));
			}
		}
		
		// Help is unlocked only once the first tutorial is complete.
		bool helpClicked = IgPlayerProfile.instance.IsFirstTutorialComplete();
		helpBtn.Lock = !helpClicked;
		helpBtn.enableClick = helpClicked;
		helpBtn.Control.controlIsEnabled = helpClicked;
		SpriteText hblb = IgGUIManager.GetComponent<SpriteText>(helpBtn.gameObject);
		if (hblb != null) {
			float alpha = hblb.Color.a;
			if (helpClicked) {
				hblb.SetColor(new Color(1,1,1, alpha));
			} else {
				hblb.SetColor(new Color(0.5f, 0.5f, 0.5f, alpha));
			}
		}
		
		UpdateRestartInfo();
	}

	private bool ChallengesIsDisabled() {
		// True when no game instance exists or the game reports challenges off.
		return !(IgGame.isInstantiated && IgGame.instance.IsChallengesEnabled());
	}
	
	public void BackToPlay() {
		state = StateEnum.HIDE;
		if (onBackToPlay != null) {
			// Hooked to onDismissed so onBackToPlay runs after the dismiss animation; it is added
			// on every call.
			parentPanel.onDismissed += onBackToPlay;
		}
		Hide();
	}
	
	private void UpdateRestartInfo() {
		
		bool free;
		bool energy;
		int counter;
		int maximum;
		// CheckRestart always reports a free restart, so the first branch runs: icon emptied,
		// count cleared and restart unblocked.
		CheckRestart(out free, out energy, out counter, out maximum);

		if (free) {
			energy_icon.SetupEmptyIcon();
			energy_count.Text = string.Empty;
			restartBtn.block = false;
		} else {
			energy_icon.SetupIcon(
				!energy ? IgAutoSetupIcon.empty_tag : "GUI_CARS_A"
			);
			energy_count.Text = string.Empty;
		}	
	}
	
	/// <summary>
	/// Fixed outputs: free restart, no energy, counter 0 and maximum 1.
	/// </summary>
	private void CheckRestart(out bool free, out bool energy, out int c, out int m) {
		free   = true;
		energy = false;
		c = 0;
		m = 1;
	}
	
	private void ApplicationQuit() {
		IgApp.i.Quit();
	}
	
	private void Challenges() {
		// In a confirm state the click only cancels it. Otherwise the challenge guide opens over
		// the active-list bar, using the combat UI camera if present or null.
		if (state == StateEnum.EXIT_GAME || 
		    state == StateEnum.EXIT_APP || 
		    state == StateEnum.RESTART)
		{
			RestoreFromExitState();
		} else if (IgChallengeActiveList.isInstantiated) {
			Camera cam = null;
			if (IgCombatUI.isInstantiated) {
				cam = IgCombatUI.instance.camera;
			}
			IgGuideDialog.ShowChallengesInfo(IgChallengeActiveList.i.bar, cam);
			
			HideSelectChallenge();
			state = StateEnum.CHALLENGES;
			
			confirmExitPanel.Dismiss();
			pauseStatePanel.Dismiss();
			// The elements hide first, and the active list appears through the completion
			// callback.
			IgGUIManager.SetStatePanels(elements, false, false, IgChallengeActiveList.instance.ShowChallengeActiveList);
		}
	}
	
	private void Options() {                   
		if (state == StateEnum.EXIT_GAME || 
		    state == StateEnum.EXIT_APP || 
		    state == StateEnum.RESTART)
		{
			RestoreFromExitState();
			// Returns before HideSelectChallenge, which otherwise runs even when the options menu
			// does not exist.
			return;
		} else if (IgOptionsMenu.isInstantiated) {
			state = StateEnum.OPTIONS;
			
			confirmExitPanel.Dismiss();
			pauseStatePanel.Dismiss();
			IgGUIManager.SetStatePanels(elements, false, false, delegate {
				IgOptionsMenu.instance.ShowOptions(backsprite);
			});
		}
		
		HideSelectChallenge();
	}
	
	private void HelpClick() {
		if (state == StateEnum.EXIT_GAME || 
		    state == StateEnum.EXIT_APP || 
		    state == StateEnum.RESTART)
		{
			RestoreFromExitState();
		} else if (IgGuideTitle.isInstantiated) {
			// The background object is deactivated and the back controls are hidden because the
			// guide title takes over the screen. mainMenu is pointed at BackFromHelp so the guide
			// can return here.
			Util.SetActiveRecursivelySafe(IgBackground.i.gameObject, false);
			state = StateEnum.HELP;
			
			confirmExitPanel.Dismiss();
			pauseStatePanel.Dismiss();
			IgGUIManager.SetStatePanels(parentSmallSizePanels, false, false);
			backsprite.SetRegim(false);
			backbuttonPanel.Dismiss();
			IgGuideTitle.instance.mainMenu = BackFromHelp;
			IgGUIManager.SetStatePanels(elements, false, false, IgGuideTitle.instance.StandartShow);
		}
	}
	
	private void BackFromHelp() {
		// Ignores calls once state has left HELP, for example after the menu was hidden.
		if (state != StateEnum.HELP) return;
		
		Util.SetActiveRecursivelySafe(IgBackground.i.gameObject, true);
		backbuttonPanel.BringIn();
		backsprite.SetRegim(true);
		IgGUIManager.SetStatePanels(parentSmallSizePanels, true, false);
		
		state = StateEnum.PAUSE;
		IgGUIManager.SetStatePanels(elements, true, false);
		pauseStatePanel.BringIn();
		
		RestoreExitGameButton();
		RestoreExitAppButton();
		RestoreRestartButton();
		
		ActivateChallengesButton();
		
		// With HELP, back_PAUSE skips both the resume and the cancel branches, so only
		// ShowSelectChallenge runs.
		BackClickCallBack(StateEnum.HELP);
	}
	
	private void BackInput(ref POINTER_INFO ptr) {
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			BackClick();
		}
	}
	
	private void BackClick() {
		if (BackClickCallBack != null) {
			BackClickCallBack(state);
		}
	}
	
	/// <summary>
	/// PAUSE resumes play. A confirm state is cancelled and the blink retried; for example,
	/// EXIT_GAME calls RestoreFromExitState and then ShowSelectChallenge. Other states such as
	/// OPTIONS only retry the blink.
	/// </summary>
	private void back_PAUSE(StateEnum _state) {
		if (_state == StateEnum.PAUSE) {
			BackToPlay();
			return;
		}
		
		if (_state == StateEnum.EXIT_GAME || 
		    _state == StateEnum.EXIT_APP || 
		    _state == StateEnum.RESTART)
		{
			RestoreFromExitState();
		}
		
		ShowSelectChallenge();
	}
	
	/// <summary>
	/// Does not touch state; BackToPlay sets HIDE before calling it.
	/// </summary>
	private void Hide() {
		IgGUIManager.SetStatePanels(elements, false, false);
		IgBackground.i.Hide(this);
		confirmExitPanel.Dismiss();
		pauseStatePanel.Dismiss();
		HideBack();
		
		// The active list is hidden only if it is currently showing.
		if (IgChallengeActiveList.isInstantiated &&
		    IgChallengeActiveList.instance.IsShow) {
			IgChallengeActiveList.instance.HideChallengeActiveList();
		}
		
		HideSelectChallenge();
		
		isShow = false;
	}
	
	/// <summary>
	/// Same steps as ShowElements apart from order, so the pause screen returns after the energy
	/// purchase.
	/// </summary>
	public void BackFromBuyEnergy() {
		if (state == StateEnum.HIDE) {
			return;
		}
		
		state = StateEnum.PAUSE;
		IgGUIManager.SetStatePanels(elements, true, false);
		RestoreExitGameButton();
		RestoreExitAppButton();
		
		pauseStatePanel.BringIn();
		RestoreRestartButton();
		ActivateChallengesButton();
	}
	
	public void ShowElements() {
		if (state == StateEnum.HIDE) {
			return;
		}
		
		state = StateEnum.PAUSE;
		IgGUIManager.SetStatePanels(elements, true, false);
		pauseStatePanel.BringIn();
		
		RestoreExitGameButton();
		RestoreExitAppButton();
		RestoreRestartButton();
		
		ActivateChallengesButton();
	}
	
	private void ControlPanelInput(ref POINTER_INFO ptr) {
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) {
			return;
		}
		
		if (state == StateEnum.EXIT_GAME ||
		    state == StateEnum.EXIT_APP ||
		    state == StateEnum.RESTART)
		{
			// Only taps whose target is the parent panel itself cancel the confirm state; taps on
			// child controls do not.
			if (ptr.targetObj == parentPanel) {
				RestoreFromExitState();
			}
		}
	}
	
	/// <summary>
	/// Toggles the combat UI debug flag on each tap.
	/// </summary>
	private void OnDebug(ref POINTER_INFO ptr) {
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && 
		    IgCombatUI.i.DebugOptions != null)
		{
			IgCombatUI.i.DebugOptions.enableDebug = !IgCombatUI.i.DebugOptions.enableDebug;
		}
	}
	
	/// <summary>
	/// Three guards, in order: challenges disabled, hint already recorded, or blink already
	/// running. chal_selected keeps the coroutine from starting twice.
	/// </summary>
	private void ShowSelectChallenge() {
		if (ChallengesIsDisabled()) return;
		
		if (IgPlayerProfile.instance.GetHint(IgPlayerProfile.TutorialHint.CHALLENGE_PAUSEINFO)) return;
		
		if (chal_selected) return;
		chal_selected = true;
		
		StartCoroutine("ChallengeButtonTutorEffect");
	}
	
	private void HideSelectChallenge() {
		if (!chal_selected) return;
		chal_selected = false;
		
		// Stopped by name, which Unity requires because StartCoroutine was given a string.
		StopCoroutine("ChallengeButtonTutorEffect");
		challengesTutorSelectedPanel.DismissImmediate();
	}
	
	bool chbsel;
	private bool chal_selected;
	
	/// <summary>
	/// After 0.5 s, toggles the highlight panel every 0.5 s until stopped. While input is blocked
	/// it waits one extra frame before the next toggle.
	/// </summary>
	private IEnumerator ChallengeButtonTutorEffect() {
		chbsel = false;
		yield return new WaitForSeconds(0.5f);
		while (true) {
			if (UIManager.IsInstantiated && UIManager.instance.blockInput) {
				yield return null;
			}
			IgGUIManager.SetStatePanel(challengesTutorSelectedPanel, !chbsel, false);
			chbsel = !chbsel;
			yield return new WaitForSeconds(0.5f);
		}
	}
	
	#region Localization
	[LocalizationTag]
	private IEnumerator LocalizationTags() {
		for (int i = 0; i < IgDatabase.i.GetMissionsCount(); ++i) {
			var mis = IgDatabase.i.GetMissionByIndex(i);
			yield return new IgLocalizationTagInfo(mis.GetNameTag(), new Component[] { missionName });
		}
		var diff = System.Enum.GetValues(typeof(IgMissionDifficulty)) as IgMissionDifficulty[];
		foreach (var d in diff) yield return new IgLocalizationTagInfo(GetDifficultyTag(d), new Component[] { difficulty });
	}
	#endregion
}
