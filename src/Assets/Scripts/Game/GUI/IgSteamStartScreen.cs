/*
 * Drives a start menu that switches between tab states, lets the player pick a screen resolution,
 * window mode, GUI options and key bindings, and finally hands off a chosen game mode. Start
 * (guarded by wasStarted and optionally run early through Init) reads saved options, wires every
 * button, builds the resolution and input lists and sets the first tab. The CurrentState and
 * CurrentOptionState setters show and hide the panel groups. PlayMode writes the selections back
 * to IgGameOptions and switches to HIDE, after which isFinished turns true once all panel
 * transitions end. LateUpdate keeps the camera letterboxed or pillarboxed to the 1024x576 design
 * size, and the static helpers resize the window before the menu exists and reset Unity's startup
 * resolution on quit.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class IgSteamStartScreen : MonoBehaviour, IgLocalize
{
	/// <summary>
	/// Design size of the menu, a 16:9 area; it drives letterboxing in UpdateScreenRatio, window
	/// sizing in CorrectWindowSize and the size written back on quit.
	/// </summary>
	private const int		windowWidth = 1024;
	private const int 		windowHeight = 576;
	/// <summary>
	/// Accepted aspect ratios, in priority order: RatioIndex returns the first match, and
	/// IsBetterResolution prefers a lower index.
	/// </summary>
	private static readonly Resolution[] ratios = new Resolution [] {
															new Resolution {width = 16, height =  9},
															new Resolution {width = 16, height = 10},
															new Resolution {width =  4, height =  3},
														};
	/// <summary>
	/// Last camera pixel size seen; -1 can never equal a real size, so the first UpdateScreenRatio
	/// call always does the full layout.
	/// </summary>
	private float			lastWindowWidth  = -1f;
	private float			lastWindowHeight = -1f;

	#region Basic panels

	/// <summary>
	/// Groups the panels of one top-level tab with its background panel; several tabs may reference
	/// the same bg.
	/// </summary>
	[System.Serializable] public class StateTab
	{
		public State		state;
		public UIPanel[] 	panels;
		public UIPanel		bg;
	}

	public enum State
	{
		HIDE,
		MAIN,
		TACTICS_OPTIONS,
		OPTIONS,
		DLC,
		SOCIALS,
	}

	[SerializeField] StateTab[]	tabs;
	State						currentState;
	/// <summary>
	/// Leaving OPTIONS calls IgOptionsSlider.OnHideMusicOptions and entering it calls
	/// OnShowMusicOptions(true); both happen before the tabs check, so they run even with no tabs
	/// configured.
	/// </summary>
	public State				CurrentState
	{
		get { return currentState; }
		set {
			if(currentState==value) return;
			if(currentState==State.OPTIONS) IgOptionsSlider.OnHideMusicOptions();
			currentState = value;
			if(currentState==State.OPTIONS) IgOptionsSlider.OnShowMusicOptions(true);

			if(tabs==null || tabs.Length==0) return;

			UIPanel bg = null;
			for(int i=0; i<tabs.Length; i++)
			{
				bool show = currentState == tabs[i].state;
				// The last argument is true only while Start is still running, so the first layout
				// is applied with a different flag than later switches.
				IgGUIManager.SetStatePanels(tabs[i].panels, show, !wasStarted);
				// If several tabs carry the same state, the last one's background wins.
				if(show) bg = tabs[i].bg;
			}
			// Backgrounds are set in a second pass, comparing references, so a bg shared by the
			// shown tab and another tab is turned on for every entry; toggling it inside the first
			// loop could let a later non-matching tab hide it again.
			for(int i=0; i<tabs.Length; i++)
				IgGUIManager.SetStatePanel(tabs[i].bg, tabs[i].bg == bg, !wasStarted);
		}
	}

	/// <summary>
	/// True only after HIDE is reached and neither any tab's bg nor any of its panels is still
	/// transitioning, so the caller can wait for the closing animation to finish.
	/// </summary>
	public bool isFinished
	{
		get
		{
			if(currentState != State.HIDE) return false;

			foreach(StateTab tab in tabs)
			{
				if(tab.bg.IsTransitioning) return false;

				if(tab.panels != null)
				foreach(UIPanel panel in tab.panels)
					if(panel.IsTransitioning) return false;
			}

			return true;
		}
	}

    private void OnPlayTacticsGame()
    {
    }

	#endregion

	#region Options paners

	/// <summary>
	/// HIDE is -1, which makes SCREEN (0) the default value of currentOptionState; Start assigns
	/// HIDE explicitly so the setter really runs and hides every option panel.
	/// </summary>
	public enum OptionState
	{
		HIDE = -1,
		SCREEN,
		QUALITY,
		INPUT,
		SOUND,
	}

	[System.Serializable] public class OptionTab
	{
		public OptionState			state;
		public UIPanel[] 			panels;
		public IgGUIInputHelper		button;
	}

	[SerializeField] OptionTab[]	optiontabs;
	OptionState						currentOptionState;
	/// <summary>
	/// Shows the panels of the matching option tab, taps only its button, enables qualityCamera for
	/// QUALITY only, and on entering SCREEN reapplies selectedResolutionId so the list highlights
	/// and scrolls to the current choice.
	/// </summary>
	public OptionState				CurrentOptionState
	{
		get { return currentOptionState; }
		set {
			if(currentOptionState==value) return;
			currentOptionState = value;

			if(optiontabs == null || optiontabs.Length == 0) return;

			for(int i=0; i<optiontabs.Length; i++)
			{
				bool show = currentOptionState == optiontabs[i].state;
				IgGUIManager.SetStatePanels(optiontabs[i].panels, show, !wasStarted);
				optiontabs[i].button.Tap = show;
			}

			qualityCamera.enabled = currentOptionState == OptionState.QUALITY;
			if(CurrentOptionState == OptionState.SCREEN)
				OnSelectResolution(selectedResolutionId);
		}
	}

	#endregion

	/// <summary>
	/// Pending screen settings; they reach IgGameOptions only through StoreOptions when a game mode
	/// is started.
	/// </summary>
	Resolution selectedResolution;
	bool selectedFullscreen;
	int selectedResolutionId;

	Camera	renderCamera;
	float	renderCameraSize;
	public IgGameMode.Mode gameMode { get; private set; }		// Выбранный пользователем режим игры

	[SerializeField] GameObject deluxe_content_obj;
	[SerializeField] SimpleSprite blackBorder1;
	[SerializeField] SimpleSprite blackBorder2;


	#region Global buttons

	[SerializeField] IgGUIInputHelper exitButton;
	[SerializeField] IgGUIInputHelper playButton;
	[SerializeField] IgGUIInputHelper playTacticsButton;
	[SerializeField] IgGUIInputHelper playTacticsButtonOptions;
	[SerializeField] IgGUIInputHelper playTacticsBackButton;
	[SerializeField] IgGUIInputHelper optionsButon;
	[SerializeField] IgGUIInputHelper socialsButton;
	[SerializeField] IgGUIInputHelper dlcButton;
    [SerializeField] string tacticsDLCName = "tactics_tutorial_dlc";
	[SerializeField] IgGUIInputHelper optionsBackButton;

	#endregion

	#region Options buttons

	[SerializeField] IgGUIInputHelper	screenButton;
	[SerializeField] IgGUIInputHelper	qualityButton;
	[SerializeField] IgGUIInputHelper	inputButton;
	[SerializeField] IgGUIInputHelper	soundButton;

	#endregion

	#region Resolutions

	[SerializeField] IgGUIInputHelper defaultKeysButton;
	[SerializeField] IgAutoSetupIcon  defaultKeysIcon;

	[SerializeField] UIScrollList resolutionsList;
	[SerializeField] GameObject resolutionPrefab;
	ListButton[] resolutionButtons;
	Resolution[] resolutions;

	[SerializeField] IgGUIInputHelper windowModeButton;
	[SerializeField] IgAutoSetupIcon  windowModeIcon;
	[SerializeField] SpriteText		  windowModeText;

	[SerializeField] IgGUIInputHelper mobileGUIButton;
	[SerializeField] IgAutoSetupIcon mobileGUIIcon;
	bool mobileGUI;

	[SerializeField] IgGUIInputHelper selectionButton;
	[SerializeField] IgAutoSetupIcon  selectionIcon;
	bool selectionMode;

	#endregion

	#region Input

	[SerializeField] GameObject		inputPrefab;
	InputListButton[]				inputButtons;
	[SerializeField] UIScrollList 	inputsList;

	[SerializeField] IgGUIInputHelper	keyboardButton;
	[SerializeField] SpriteRoot			keyboardButtonIcon;
	[SerializeField] IgGUIInputHelper	joystickButton;
	[SerializeField] SpriteRoot			joystickButtonIcon;

	[SerializeField] IgInvisibleControl clickPlane;					// Плейн для того, чтобы кликать мимо кнопки
	bool							clickMouse;
	bool							joystickInputMode;

	#endregion

	[SerializeField] IgGUIInputHelper socialsBackButton;
	[SerializeField] IgGUIInputHelper dlcBackButton;
	[SerializeField] Color			selColor = Color.yellow;
	[SerializeField] Color			grayColor = new Color(0.6f, 0.6f, 0.6f, 1f);
	bool							wasStarted;
	/// <summary>
	/// Sets bigPictureMode and runs Start immediately; because Start returns early once wasStarted
	/// is set, this must happen before Unity calls Start for the flag to affect the resolution list
	/// and window-mode button.
	/// </summary>
	public void Init(bool bigPictureMode)
	{
		this.bigPictureMode = bigPictureMode;
		Start();
	}

	/// <summary>
	/// Returns a constant false, so Start takes the non-Steam branches: the DLC button is blocked
	/// and hidden, CheckTacticsAvailable returns false and the first tab without showSTEAM is
	/// OPTIONS.
	/// </summary>
	private static bool steamVersion
	{
		get { return false; }
	}

	void Start()
	{
		if(wasStarted) return;
		gameMode = IgGameMode.Mode.Steam;

		renderCamera = UIManager.FindCamera(gameObject, Util.MainCamera);
		// The original orthographic size is captured before UpdateScreenRatio changes it, so every
		// later ratio fix is computed from this base instead of compounding.
		renderCameraSize = renderCamera.orthographicSize;

		UpdateScreenRatio();

		//-----------------------------------------------------------------
		// Задаем события кнопкам
		//-----------------------------------------------------------------
		selectedResolution.width  = IgSingletonClassic<IgGameOptions>.i.screenWidth;
		selectedResolution.height = IgSingletonClassic<IgGameOptions>.i.screenHeight;
		selectedFullscreen 		  = IgSingletonClassic<IgGameOptions>.i.fullScreen;
		mobileGUI = IgSingletonClassic<IgGameOptions>.i.IsMobileGUIMode;
		selectionMode = IgSingletonClassic<IgGameOptions>.i.useGUISelection;

		// Read the saved options first so the icons and the resolution search below start from the
		// stored values.
		exitButton.Clicked			+= OnExitGame;
		optionsButon.Clicked		+= OnOptions;
		socialsButton.Clicked		+= OnSocials;
		playButton.Clicked 			+= OnPlay;
		optionsBackButton.Clicked	+= OnBackToMain;
		socialsBackButton.Clicked	+= OnBackToMain;
		dlcBackButton.Clicked		+= OnBackToMain;
		playTacticsBackButton.Clicked += OnBackToMain;
			
		if(steamVersion) dlcButton.Clicked += OnDLC;
		else
		{
			dlcButton.block = true;
			dlcButton.SetRenderableRecursively(false);
		}

		// Three outcomes for the tactics buttons: wired when available, shown but blocked and
		// grayed on a Steam build, otherwise blocked and hidden.
		if(CheckTacticsAvailable())
		{
			playTacticsButton.Clicked			+= OnPlayTactics;
			playTacticsButtonOptions.Clicked	+= OnPlayTactics;
		}
		else if(steamVersion)
		{
			SpriteText[] texts = playTacticsButton.GetComponentsInChildren<SpriteText>(true);
			playTacticsButton.block = true;
			foreach(SpriteText text in texts) text.SetColorRGB(grayColor);
			playTacticsButtonOptions.block = true;
		}
		else
		{
			playTacticsButton.block = true;
			playTacticsButton.SetRenderableRecursively(false);
			playTacticsButtonOptions.block = true;
			playTacticsButtonOptions.SetRenderableRecursively(false);
		}

		SetupWindowModeIcon();
		SetupMobileGUIIcon();
		SetupSelectionModeIcon();

		SetupDLC();

		// Получаем все доступные разрешения, сораняя возможные пропорции и инициализируем кнопки выбора
		//-----------------------------------------------------------------
		IgSingletonMonoBehaviour<IgGUIManager>.i.AddScroll(resolutionsList);
		resolutions = GetSupportedResolutions();

		if(bigPictureMode)
		{
			int bestIndex = -1;
			// Big Picture keeps a single resolution, the best by IsBetterResolution, forces
			// fullscreen and disables the window-mode toggle.
			for(int i = 0; i < resolutions.Length; i++) if(bestIndex < 0 || IsBetterResolution(resolutions[i], resolutions[bestIndex])) bestIndex = i;
			if(bestIndex>=0) resolutions = new [] { resolutions[bestIndex] };

			windowModeText.SetColorRGB(Color.grey);
			windowModeButton.block = true;
			selectedFullscreen = true;
		}

		int curResIndex = System.Array.FindIndex(resolutions, obj => CompareResolutions(obj, selectedResolution));
		// When the saved resolution is not in the list, the best supported one replaces it; with
		// an empty list curResIndex stays -1.
		if(curResIndex < 0) for(int i = 0; i < resolutions.Length; i++)
								if(curResIndex < 0 || IsBetterResolution(resolutions[i], resolutions[curResIndex]))
								{
									selectedResolution = resolutions[i];
									curResIndex = i;
								}

		selectedResolutionId = curResIndex;

		SetListSize(resolutions.Length);

		resolutionButtons = new ListButton[resolutions.Length];

		// List items are added in array order, so a container's Index matches the slot in
		// resolutions and resolutionButtons that OnSelectResolution receives.
		for(int i=0; i<resolutions.Length; i++)
		{
			resolutionButtons[i] = new ListButton();
			UIListItemContainer container = resolutionButtons[i].Create(resolutionPrefab, ResolutionToString(resolutions[i]), OnSelectResolution);
			if(container != null)
				resolutionsList.AddItem(container);
		}
		//-----------------------------------------------------------------

		IgSingletonMonoBehaviour<IgGUIManager>.i.AddScroll(inputsList);

		//-----------------------------------------------------------------
		var keysInfo = IgSingletonClassic<IgInputManager>.i.GetKeysInfo();
		// One row per key entry reported by the input manager; the row keeps the key id that
		// ChangeButton later uses.
		inputButtons = new InputListButton[IgSingletonClassic<IgInputManager>.i.GetKeysInfo().Length];

		for(int i=0; i<inputButtons.Length; i++)
		{
			inputButtons[i] = new InputListButton();
			UIListItemContainer container = inputButtons[i].Create(inputPrefab, keysInfo[i].id, OnClickInput);
			if(container != null)
				inputsList.AddItem(container);
		}

		UpdateInputButtons();

		defaultKeysButton.Clicked += OnDefaultKeysButton;
		keyboardButton.Clicked	  += OnKeyboardButton;
		joystickButton.Clicked	  += OnJoystickButton;
		windowModeButton.Clicked  += OnChangeWindowMode;
		mobileGUIButton.Clicked   += OnChangeMobileGUIMode;
		selectionButton.Clicked   += OnChangeSelectionMode;
		//-----------------------------------------------------------------

		// Задаем события кнопкам подменю
		//-----------------------------------------------------------------
		inputButton.Clicked		+= OnInputButton;
		qualityButton.Clicked	+= OnQualityButton;
		screenButton.Clicked	+= OnScreenButton;
		soundButton.Clicked		+= OnSoundButton;
		//-----------------------------------------------------------------

		clickPlane.AddInputDelegate(OnClickPlane);
		// The click plane stays inactive until a key rebind is in progress.
		Util.SetActiveSafe(clickPlane.gameObject, false, true);

		//-----------------------------------------------------------------
		CreateFakeUnit();

		// Устанавливаем начальный режим интерфейса
		//-----------------------------------------------------------------
		CurrentOptionState = OptionState.HIDE;
		// Subscribed so option changes refresh the preview unit's shadow; OnDestroy removes it
		// from the singleton's event.
		IgSingletonClassic<IgGameOptions>.i.OnChangeOptions += OnChangeOptions;
		// Without showSTEAM the menu opens on OPTIONS with QUALITY selected; OnBackToMain then
		// sets showSTEAM, so later launches open on MAIN.
		if(IgSingletonClassic<IgGameOptions>.i.showSTEAM) CurrentState = State.MAIN;
		else if (steamVersion) CurrentState = State.DLC;
		else               { CurrentState = State.OPTIONS; CurrentOptionState = OptionState.QUALITY; }
		//-----------------------------------------------------------------
		wasStarted = true;
		// Passing false sends true as the second argument to IgAudioManager.Play.
		PlayStartMusic(false);
	}

	void OnDestroy()
	{
		IgSingletonClassic<IgGameOptions>.i.OnChangeOptions -= OnChangeOptions;
	}

	public static void PlayStartMusic(bool force)
	{
		IgSingletonMonoBehaviourAuto<IgAudioManager>.i.Play(TypeSound.Boss, !force);
	}

	/// <summary>
	/// Example: 5 rows of height 40 give 200; with a 300-high viewable area the area shrinks to
	/// 200, touch scrolling is turned off and the slider hidden; a longer list keeps the area and
	/// scrolls.
	/// </summary>
	void SetListSize(int num)
	{
		resolutionsList.clipContents = resolutionsList.clipWhenMoving = true;

		float pixelsHi = num * resolutionPrefab.GetComponent<UIListItemContainer>().height;

		if(pixelsHi < resolutionsList.viewableArea.y)
		{
			resolutionsList.viewableArea.y = pixelsHi;
			resolutionsList.TouchScroll = false;
			resolutionsList.slider.Hide(true);
		}
		else
		{
			resolutionsList.TouchScroll = true;
		}

		resolutionsList.SetupCameraAndSizes();
	}

	#region Tabs management

	void OnSocials()	{ CurrentState = State.SOCIALS; }
	void OnOptions()	{ CurrentState = State.OPTIONS; CurrentOptionState = OptionState.SCREEN; }
	void OnDLC()		{ CurrentState = State.DLC; }
	void OnPlay()		{ PlayMode(IgGameMode.Mode.Steam); }
	/// <summary>
	/// The first press from MAIN, while showDLC_TACTICS_OPTIONS is unset, only opens the
	/// TACTICS_OPTIONS tab; pressing again from there sets the flag and starts the mode, and later
	/// presses from MAIN start it directly.
	/// </summary>
	void OnPlayTactics()
	{
        if(!CheckTacticsAvailable()) return;

		if(currentState == State.MAIN && !IgSingletonClassic<IgGameOptions>.instance.showDLC_TACTICS_OPTIONS)
		{
			CurrentState = State.TACTICS_OPTIONS;
			return;
		}

		IgSingletonClassic<IgGameOptions>.instance.showDLC_TACTICS_OPTIONS = true;
		PlayMode(IgGameMode.Mode.Tactics); }
    /// <summary>
    /// Stores the pending settings before switching to HIDE, which is what isFinished waits for.
    /// </summary>
    private void PlayMode(IgGameMode.Mode _mode)
	{
		gameMode = _mode;
		StoreOptions();
		CurrentState = State.HIDE;
	}
	/// <summary>
	/// Coming back from DLC on the first run leads to the QUALITY options instead of MAIN;
	/// otherwise option tabs are closed and options and key bindings saved, but pending resolution
	/// and fullscreen values are not stored here.
	/// </summary>
	void OnBackToMain()
	{
		if(CurrentState == State.DLC && !IgSingletonClassic<IgGameOptions>.instance.showSTEAM)
		{
			IgSingletonClassic<IgGameOptions>.instance.showSTEAM = true;
			
			CurrentState = State.OPTIONS;
			CurrentOptionState = OptionState.QUALITY;
			
			return;
		}

		IgSingletonClassic<IgGameOptions>.instance.showSTEAM = true;
		CurrentOptionState = OptionState.HIDE;
		CurrentState = State.MAIN;
		IgSingletonClassic<IgGameOptions>.i.Save();
		IgSingletonClassic<IgInputManager>.i.Save();
	}
	void OnExitGame()
	{
		IgSingletonMonoBehaviourAuto<IgApp>.i.Quit();
	}

	#endregion Tabs management

	#region Resolution help functions

	string ResolutionToString(Resolution r)
	{
		return r.width + " : " + r.height;
	}

	bool CompareResolutions(Resolution a, Resolution b)
	{
		return a.width == b.width && a.height == b.height;
	}

	/// <summary>
	/// A resolution with no listed ratio never wins; otherwise the lower ratio index wins and ties
	/// go to the greater width, e.g. 1920x1080 beats 1920x1200, and 2560x1440 beats 1920x1080.
	/// </summary>
	bool IsBetterResolution(Resolution a, Resolution b)
	{
		int aIndex = RatioIndex(a), bIndex = RatioIndex(b);
		
		if (aIndex < 0) return false;
		else if (bIndex < 0) return true;
		else if (aIndex == bIndex) return a.width > b.width;
		else return aIndex < bIndex;
	}
	
	/// <summary>
	/// Screen.resolutions filtered to positive sizes whose aspect matches one of the ratios.
	/// </summary>
	Resolution[] GetSupportedResolutions()
	{
		Resolution[] res = Screen.resolutions;
		IgUtils.ArrayRemoveIf(ref res, x => !IsResolutionSupported(x));
		return res;
	}

	/// <summary>
	/// Cross-multiplied comparison with a tolerance below max(w, h): for 1366x768 against 16:9,
	/// |1366*9 - 768*16| = 6 &lt; 16, so it counts as 16:9; 1280x1024 against 4:3 gives 256, which
	/// fails.
	/// </summary>
	static bool CheckRatio(Resolution r, int w, int h)
	{
		return Mathf.Abs(r.width * h - r.height * w) < Mathf.Max(w, h);
	}

	static int RatioIndex(Resolution r)
	{
		for(int i=0; i < ratios.Length; i++)
			if(CheckRatio(r, ratios[i].width,  ratios[i].height)) return i;
		return -1;
	}

	static bool IsResolutionSupported(Resolution r)
	{
		if (r.width <= 0 || r.height <= 0) return false;

		return RatioIndex(r) >= 0;
	}

	#endregion Resolution help functions

	#region Resolutions buttons

	/// <summary>
	/// Called by list buttons and by the SCREEN tab setter; taps only the chosen row and scrolls it
	/// into view over 0.3 seconds.
	/// </summary>
	void OnSelectResolution(int ind)
	{
		selectedResolutionId = ind;
		selectedResolution = resolutions[ind];
		for(int i=0; i < resolutionButtons.Length; i++)
			resolutionButtons[i].Tap = ind == i;

		resolutionsList.ScrollToItem(ind, 0.3f);
	}

	void OnChangeWindowMode()
	{
		selectedFullscreen = !selectedFullscreen;
		SetupWindowModeIcon();
	}

	void OnChangeMobileGUIMode()
	{
		mobileGUI = !mobileGUI;
		SetupMobileGUIIcon();
	}

	/// <summary>
	/// Unlike resolution, window mode and mobile GUI, this choice is written to IgGameOptions
	/// immediately.
	/// </summary>
	void OnChangeSelectionMode ()
	{
		selectionMode = !selectionMode;
		IgSingletonClassic<IgGameOptions>.i.useGUISelection = selectionMode;
		SetupSelectionModeIcon();
	}

	/// <summary>
	/// The icon shows CHALLENGE_UNCOMPLETE for fullscreen or Big Picture and CHALLENGE_COMPLETE for
	/// windowed, and is grayed in Big Picture.
	/// </summary>
	void SetupWindowModeIcon()
	{
		windowModeIcon.grayRegim = bigPictureMode;
		windowModeIcon.SetupIcon(selectedFullscreen || bigPictureMode ? "CHALLENGE_UNCOMPLETE" : "CHALLENGE_COMPLETE");
	}

	void SetupMobileGUIIcon()
	{
		mobileGUIIcon.SetupIcon(mobileGUI ? "CHALLENGE_COMPLETE" : "CHALLENGE_UNCOMPLETE");
	}

	void SetupSelectionModeIcon()
	{
		selectionIcon.SetupIcon(!selectionMode ? "CHALLENGE_UNCOMPLETE" : "CHALLENGE_COMPLETE");
	}

	#endregion

	#region Options buttons

	void OnScreenButton()		{ CurrentOptionState = OptionState.SCREEN; 	}
	void OnQualityButton()		{ CurrentOptionState = OptionState.QUALITY; }
	void OnInputButton()		{ CurrentOptionState = OptionState.INPUT; 	}
	void OnSoundButton()		{ CurrentOptionState = OptionState.SOUND; 	}

	#endregion Options buttons

	#region Inputs funcs

	/// <summary>
	/// Rows with a null id are padding rows from UpdateInputButtons and do nothing; otherwise the
	/// code text is cleared and the click plane shown while WaitKeyPress listens.
	/// </summary>
	void OnClickInput(System.Int32 index)
	{
		InputListButton obj = inputButtons[index];
		if (obj.id == null) return;
		obj.Tap = true;
		obj.Code = string.Empty;
		clickMouse = false;

		Util.SetActiveSafe(clickPlane.gameObject, true, true);

		StartCoroutine(WaitKeyPress(index));
	}

	/// <summary>
	/// A tap on the plane ends the rebind loop in WaitKeyPress without changing the binding.
	/// </summary>
	private void OnClickPlane (ref POINTER_INFO ptr)
	{
		if(ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
			clickMouse = true;
	}

	/// <summary>
	/// Polls once per frame: Escape binds the empty key, the first non-empty key in the current
	/// keyboard or joystick mode becomes the binding, and a plane tap leaves it as it was; the row,
	/// plane and lockPressBack registration are then restored.
	/// </summary>
	IEnumerator WaitKeyPress (int index)
	{
		IgSingletonMonoBehaviour<IgGUIManager>.i.lockPressBack += this;

		while(!clickMouse)
		{
			if(IgSingletonClassic<IgInputManager>.i.GetEscapeDown())
			{
				IgSingletonClassic<IgInputManager>.i.ChangeButton(inputButtons[index].id, IgInputManagerAbstract.KeyID.empty, joystickInputMode);
				break;
			}

			IgInputManagerAbstract.KeyID key = IgSingletonClassic<IgInputManager>.i.GetPressedKey(null, joystickInputMode
				? IgInputManagerAbstract.PressKeyMode.JOYSTICK 
				: IgInputManagerAbstract.PressKeyMode.KEYBOARD);
			if(!key.isEmpty)
			{
				IgSingletonClassic<IgInputManager>.i.ChangeButton(inputButtons[index].id, key, joystickInputMode);
				break;
			}

			yield return null;
		}

		inputButtons[index].Tap = false;
		Util.SetActiveSafe(clickPlane.gameObject, false, true);
		UpdateInputButtons();
		IgSingletonMonoBehaviour<IgGUIManager>.i.lockPressBack -= this;
	}

	/// <summary>
	/// Rows beyond the current key list are blanked with a null id so clicks on them are ignored.
	/// </summary>
	void UpdateInputButtons()
	{
		var keysInfo = IgSingletonClassic<IgInputManager>.i.GetKeysInfo();
		for(int i=0; i<inputButtons.Length; i++)
		{
			InputListButton obj = inputButtons[i];
			if(i < keysInfo.Length)
			{
				IgInputManagerAbstract.InputKeyInfo kI = keysInfo[i];
				obj.Name = IgSingletonClassic<IgLocalization>.i.GetString(new IgLocalizationTag(kI.tag));
				obj.Code = !joystickInputMode ? kI.key : kI.joystick;
				obj.id = kI.id;
			}
			else
			{
				obj.Name = string.Empty;
				obj.Code = string.Empty;
				obj.id = null;
			}
		}

		bool onDefaultKeys = IgSingletonClassic<IgInputManager>.i.IsDefaultKeys();
		defaultKeysIcon.SetupIcon(onDefaultKeys ? "CHALLENGE_COMPLETE" : "CHALLENGE_UNCOMPLETE");

		// The button of the mode already in use is blocked and untapped, and its icon is tinted
		// with selColor.
		keyboardButton.block = !joystickInputMode;
		if(keyboardButton.block) keyboardButton.Tap = false;
		joystickButton.block = joystickInputMode;
		if (joystickButton.block) joystickButton.Tap = false;

		keyboardButtonIcon.SetColorRGB(!joystickInputMode ? selColor : Color.white);
		joystickButtonIcon.SetColorRGB( joystickInputMode ? selColor : Color.white);
	}

	void OnDefaultKeysButton()
	{
		IgSingletonClassic<IgInputManager>.i.SetDefaultKeys();
		UpdateInputButtons();
	}

	void OnKeyboardButton()
	{
		joystickInputMode = false;
		UpdateInputButtons();
	}

	void OnJoystickButton()
	{
		joystickInputMode = true;
		UpdateInputButtons();
	}

	#endregion Inputs funcs

	public void Localize()
	{
		UpdateInputButtons();
	}

	/// <summary>
	/// Yields each key's name tag bound to the prefab's "name" text, then the enumeration returned
	/// by EnumKeyCodes for the "code" text.
	/// </summary>
	[LocalizationTag]
	IEnumerator LocalizationTags()
	{
		SpriteText locName = IgGUIManager.GetComponent<SpriteText>(inputPrefab, "name");
		var keys = IgSingletonClassic<IgInputManager>.i.GetKeysInfo();
		foreach(IgInputManagerAbstract.InputKeyInfo key in keys)
			yield return new IgLocalizationTagInfo(new IgLocalizationTag(key.tag), new Component[] { locName });

		SpriteText locCode = IgGUIManager.GetComponent<SpriteText>(inputPrefab, "code");
		yield return IgSingletonClassic<IgInputManager>.i.EnumKeyCodes(locCode);
	}

	/// <summary>
	/// Only PlayMode calls this, so the resolution, fullscreen and mobile GUI choices are saved
	/// when a game mode starts.
	/// </summary>
	void StoreOptions()
	{
		IgSingletonClassic<IgGameOptions>.i.screenWidth  = selectedResolution.width;
		IgSingletonClassic<IgGameOptions>.i.screenHeight = selectedResolution.height;
		IgSingletonClassic<IgGameOptions>.i.fullScreen   = selectedFullscreen;
		IgSingletonClassic<IgGameOptions>.i.SetGUIMode(mobileGUI);
		IgSingletonClassic<IgGameOptions>.i.Save();
	}

	/// <summary>
	/// Wraps one key-binding row built from inputPrefab; clicks report the container's list Index
	/// to the callback.
	/// </summary>
	[ComponentsAllToGet]
	class InputListButton : IgPrefabClassConstructor
	{
		IgGUIInputHelper button;
		SpriteText		 name;
		SpriteText		 code;

		[ComponentNotToGet]
		UIListItemContainer cont;
		System.Action<int> onClick;
		public	string id;

		/// <summary>
		/// Returns null when Initialization fails on the new instance, and Start then skips adding
		/// that row.
		/// </summary>
		public UIListItemContainer Create(GameObject prefab, string _id, System.Action<int> _onClick)
		{
			GameObject box = Util.InstantiateGameObject(prefab);
			if (!Initialization(box)) return null;

			cont = IgGUIManager.GetComponent<UIListItemContainer>(box);

			onClick = _onClick;
			id = _id;

			button.Clicked += OnCLick;
			Tap = false;

			return cont;
		}

		public string Name
		{
			set { name.Text = value; }
		}

		public string Code
		{
			set { code.Text = value; }
		}

		public bool Tap
		{
			get { return button.Tap; }
			set { button.Tap = value; }
		}

		void OnCLick()
		{
			if(onClick != null && cont != null)
				onClick(cont.Index);
		}
	}

	/// <summary>
	/// Same pattern as InputListButton for a resolution row showing a text label.
	/// </summary>
	[ComponentsAllToGet]
	public class ListButton : IgPrefabClassConstructor
	{
		IgGUIInputHelper button;
		SpriteText		_text;

		[ComponentNotToGet]
		UIListItemContainer cont;
		System.Action<int> onClick;

		public UIListItemContainer Create(GameObject prefab, string text, System.Action<int> _onClick)
		{
			GameObject box = Util.InstantiateGameObject(prefab);
			if (!Initialization(box)) return null;

			cont = IgGUIManager.GetComponent<UIListItemContainer>(box);
			this.Text	= text;
			onClick = _onClick;

			button.Clicked += OnCLick;

			return cont;
		}

		public string Text
		{
			set { _text.Text = value; }
		}

		public bool Tap
		{
			get { return button.Tap; }
			set { button.Tap = value; }
		}

		void OnCLick()
		{
			if(onClick != null && cont != null)
				onClick(cont.Index);
		}
	}

	[System.Serializable] class DLCLink
	{
		public string name;
		public IgWWWInputHelper link;
		public IgLocalized label;
	}
	[SerializeField] DLCLink[] dlcLinks;
	/// <summary>
	/// Each link whose name resolves to a DLC gets a label of installed (owned and bundle present),
	/// purchased, or not installed, and a Steam store URL built from its id; unknown names are
	/// skipped.
	/// </summary>
	void SetupDLC()
	{
		IgGUIManager.SetEnableEZGUI(deluxe_content_obj, false);

		if(dlcLinks == null) return;

		foreach(DLCLink link in dlcLinks)
		{
			var info = IgDLC.FindDLCByName(link.name);
			if(info == null) continue;

			if(link.label != null)
			{
				if(IgDLC.CheckSteamDLC(info.id, false) && IgResources.CheckDLCBundleExist(link.name, info.isScenes))
					link.label.Localize(IgLocTag.GUI_START_DLC_INSTALLED);
				else 
				if(IgDLC.CheckSteamDLC(info.id, true))
					link.label.Localize(IgLocTag.GUI_START_DLC_PURCHASED);
				else
				{
					link.label.Localize(IgLocTag.GUI_START_DLC_NOT_INSTALLED);
				}
			}
			if(link.link != null)
			{
				link.link.SetURL( string.Format("http://store.steampowered.com/app/{0}/", info.id) );
			}
		}
	}
	
	bool bigPictureMode;

	GameObject fakeUnitBody;
	GameObject fakeUnitShadow;

	[SerializeField] Camera			qualityCamera;
	[SerializeField] GameObject		qualityUnit;

	/// <summary>
	/// Builds the preview character under qualityUnit, shown by qualityCamera on the QUALITY tab;
	/// the animator is added and set to idle before the weapon prefabs are attached.
	/// </summary>
	void CreateFakeUnit()
	{
		string[] weapons = { "", "Prefabs/Weapon/WPN_Sanny_3_U_r" };

		fakeUnitBody = IgUnitResources.InstantiatePrefab(qualityUnit, "Prefabs/Characters/CHA_Sanny_City_3", "body");
		if(fakeUnitBody == null) return;

		// Сначала добавляем анимацию, чтобы отобразить юнита
		IgUnitAnimator animator = fakeUnitBody.AddComponent<IgUnitAnimator>();
		animator.SetPrefabName("Prefabs/Characters/CHA_Sanny_City_3");
		animator.SwitchToIdle();

		IgUnitResources.SkillResources sr = new IgUnitResources.SkillResources();
		IgUnitResources.InstantiateSkillPrefabs(weapons, qualityUnit.transform, "skill1", ref sr);
		IgUnitResources.CorrectRanec(fakeUnitBody.transform, sr);

		UpdateFakeShadow();
	}

	/// <summary>
	/// Creates the blob shadow once when fake shadow mode is on and destroys it otherwise, so
	/// repeated option changes never stack shadows.
	/// </summary>
	void UpdateFakeShadow()
	{
		IgGame.SetupShadowsMode();

		if(IgUnitResources.FakeShadowMode())
		{
			if(fakeUnitShadow == null && fakeUnitBody != null)
				fakeUnitShadow = IgUnitResources.InstantiatePrefab(fakeUnitBody, "Prefabs/Shadows/GEN_Blob_Plane", "shadow", false);
		}
		else
		{
			if(fakeUnitShadow != null)  Util.DestroyImmediateSafe(fakeUnitShadow);
			fakeUnitShadow = null;
		}
	}

	void OnChangeOptions()
	{
		UpdateFakeShadow();
	}

	/// <summary>
	/// Requires a Steam build, a DLC entry named tacticsDLCName that passes CheckSteamDLC, and its
	/// bundle on disk.
	/// </summary>
	bool CheckTacticsAvailable()
	{
		if(!steamVersion) return false;

		var info = IgDLC.FindDLCByName(tacticsDLCName);
		return info != null && IgDLC.CheckSteamDLC(info.id, false) && IgResources.CheckDLCBundleExist(tacticsDLCName, info.isScenes);
	}

	void LateUpdate()
	{
		UpdateScreenRatio();
	}
	/// <summary>
	/// Runs every LateUpdate but returns early unless the camera's pixel size changed since the
	/// last call.
	/// </summary>
	void UpdateScreenRatio()
	{
		if(renderCamera == null) return;

		{
			float width = renderCamera.pixelWidth, height = renderCamera.pixelHeight;
			if(lastWindowWidth == width && lastWindowHeight == height) return;
			lastWindowWidth = width;
			lastWindowHeight = height;
		}

		int w1 = windowWidth;
		int h2 = windowHeight;

		bool visible = false;
		float size = renderCameraSize;

		// The integer cross-multiplication catches exact 16:9: 1920x1080 gives 1024*1080 =
		// 576*1920, so the base size is restored and both borders hidden.
		if((w1*lastWindowHeight != h2*lastWindowWidth) && lastWindowWidth > 0 && lastWindowHeight > 0)
		{
			// Above 1 the window is narrower than 16:9: 1280x1024 gives 1048576/737280, about
			// 1.42, and the orthographic size grows by that factor so the full design width fits
			// with bars above and below.
			float fitX = (w1 * lastWindowHeight) / (h2 * lastWindowWidth);

			// Equals lastWindowHeight / renderCameraSize and extends each bar.
			float lineSize = lastWindowHeight / (renderCameraSize * 2) * 2f;

			visible = true;
			if(fitX > 1f)
			{
				size *= fitX;
				
				float borderSize = (size * lastWindowWidth / lastWindowHeight + lineSize) * 2f;
				// Each bar starts at the design area's edge (renderCameraSize from the center) and
				// covers the added size plus lineSize.
				float top = (size - renderCameraSize) + lineSize;
				float bot = renderCameraSize;

				blackBorder1.transform.position = new Vector3(0, -bot, 0);
				blackBorder1.SetAnchor(SpriteRoot.ANCHOR_METHOD.UPPER_CENTER);
				blackBorder1.SetSize(borderSize, top);

				blackBorder2.transform.position = new Vector3(0, bot, 0);
				blackBorder2.SetAnchor(SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER);
				blackBorder2.SetSize(borderSize, top);
			}
			else
			{
				// Wider windows, e.g. 2560x1080 with fitX 0.75, keep the size; bars sit at plus or
				// minus half the design width and are sized from the difference between half the
				// design width and half the visible width, plus lineSize.
				float right = size * w1 / h2;
				float left = right - (size * lastWindowWidth / lastWindowHeight) + lineSize;
				float botTop = (size + lineSize) * 2;

				blackBorder1.transform.position = new Vector3(right, 0, 0);
				blackBorder1.SetAnchor(SpriteRoot.ANCHOR_METHOD.MIDDLE_RIGHT);
				blackBorder1.SetSize(left, botTop);

				blackBorder2.transform.position = new Vector3(-right, 0, 0);
				blackBorder2.SetAnchor(SpriteRoot.ANCHOR_METHOD.MIDDLE_LEFT);
				blackBorder2.SetSize(left, botTop);
			}
		}

		renderCamera.orthographicSize = size;
		blackBorder1.renderer.enabled = visible;
		blackBorder2.renderer.enabled = visible;
	}

	#region Big Picture help functions

	/// <summary>
	/// True when any command-line argument equals -BIGPICTURE, ignoring case.
	/// </summary>
	public static bool CheckBigPictureMode()
	{
		string[] args = System.Environment.GetCommandLineArgs();
		if(args == null) return false;
		bool bigPictureMode = false;
		foreach(var arg in args)
		{
			if(arg == null) continue;
			if(arg.ToUpper() == "-BIGPICTURE")
				bigPictureMode = true;
		}
		return bigPictureMode;
	}

	/// <summary>
	/// Big Picture switches to the monitor's resolution in fullscreen; a window that fits the
	/// monitor and is exactly 16:9 is left alone; otherwise each side is capped by monitor, window
	/// and design size and the other side shrinks to keep 16:9.
	/// </summary>
	public static void CorrectWindowSize(bool bigPictureMode)
	{
		IgSingletonMonoBehaviourAuto<IgApp>.i.onQuit += ResetStartResolution;

		// Делаем ресайз окна, чтобы оно соответствовало пропорциям 16:9
		// Но следим за тем, чтобы окно было не больше разрешения монитора и полной области ввода в игру
		Resolution curResolution = Screen.currentResolution;
		if(bigPictureMode)
		{
			IgSingletonMonoBehaviourAuto<IgApp>.i.SetResolution(curResolution.width, curResolution.height, true);
			return;
		}

		int width  = windowWidth;
		int height = windowHeight;
		int winWidth = Screen.width;
		int winHeight = Screen.height;

		if(winWidth <= curResolution.width && winHeight <= curResolution.height && width * winHeight == height * winWidth)
			return;

		int bestWidth  = Mathf.Min(Mathf.Min(curResolution.width,  winWidth),  width);
		int bestHeight = Mathf.Min(Mathf.Min(curResolution.height, winHeight), height);

		// Example: an 800x600 window caps to 800x576; 1024*576 > 576*800, so height becomes
		// 576*800/1024 = 450, giving 800x450.
		if(width * bestHeight > height * bestWidth)
		{
			height = (height*bestWidth) / width;
			width = bestWidth;
		}
		else
		{
			width = (width*bestHeight) / height;
			height = bestHeight;
		}

		IgSingletonMonoBehaviourAuto<IgApp>.i.SetResolution(width, height, false);
	}

	/// <summary>
	/// Writes the Screenmanager PlayerPrefs keys that Unity reads at startup so the next launch
	/// opens windowed at 1024x576.
	/// </summary>
	static void ResetStartResolution()
	{
		PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", 0);
		PlayerPrefs.SetInt("Screenmanager Resolution Width",  windowWidth);
		PlayerPrefs.SetInt("Screenmanager Resolution Height", windowHeight);
		PlayerPrefs.Save();
	}
	#endregion Big Picture help functions
}
