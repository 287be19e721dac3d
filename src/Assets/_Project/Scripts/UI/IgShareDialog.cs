/*
 * Runs a singleton dialog that posts a localized message, with a picture or icon, to Facebook
 * and/or Twitter, and grants sharing rewards. The ShowSimple, ShowIcon, ShowWithMoneyCheck and
 * ShowShot methods choose the picture and then call Show, which opens the panels, pauses the game
 * and disables input; OnClose undoes each of these steps. Each LoginButton wraps one IgSocial and
 * is redrawn by UpdateButton whenever its network raises a state change. OnShare posts to every
 * network whose mustPost holds, then calls AfterSharing, which adds a sharing point the first time
 * a network shares a given reason or id. A login window for one network at a time lives inside
 * loginPanel and is tracked by activeLoginButton; while it is open, the other network's buttons
 * are blocked.
 */
using System.Collections.Generic;

using UnityEngine;

public class IgShareDialog : IgSingletonMonoBehaviour<IgShareDialog> {
	/// <summary>
	/// Chooses the reward bookkeeping in AfterSharing and the Twitter post format in OnShare; OVER
	/// has no case in AfterSharing.
	/// </summary>
	public enum ShowReason {
		OVER = 0,
		ACHIEVEMENT = 1,
		CHALLENGE = 2,
		MISSION_VICTORY = 3
	}

	[System.Serializable]
	public class LoginButton {
		public SimpleSprite avatar;

		public PackedSprite sign;
		public IgGUIInputHelper signButton;

		public IgGUIInputHelper button;

		public Texture defaultTexture;
		public Texture unloggedTexture;

		public bool UseDefaultTexture { get; set; }

		public IgSocial social;
		public GameObject loginPrefab;

		public PackedSprite sandClock;
		public SpriteText userName;
		public SpriteText userId;
		public IgAutoSetupIcon sharingMoneyIcon;

		public IgGUIInputHelper loginButton;
		public IgLocalized loginButtonText;

		/// <summary>
		/// True only when posting is toggled on, the user is logged in and no social operation is
		/// pending.
		/// </summary>
		public bool mustPost {
			get {
				return social.post && social.loggedIn && !social.isWaiting;
			}
		}

		/// <summary>
		/// Returns the icon name shown on sharingMoneyIcon; Awake binds it to
		/// GetMoneyIdentificator, which yields "EMPTY" or "COIN".
		/// </summary>
		public System.ActionR<string, LoginButton> getMoneyIconState;

		private bool blockedButtonValue = false;
		/// <summary>
		/// The setter reapplies UpdateButtonState at once, so the block takes effect as soon as
		/// another network's login window opens or closes.
		/// </summary>
		public bool blockedButton {
			get {
				return blockedButtonValue;
			} set {
				blockedButtonValue = value;
				UpdateButtonState();
			}
		}

		/// <summary>
		/// The login button is blocked while blockedButton is set or while a login is in progress.
		/// </summary>
		protected virtual void UpdateButtonState() {
			if (loginButtonText != null) {
				loginButtonText.Localize(IgLocTag.FB_LOGIN);
			}
			if (loginButton != null) {
				loginButton.block = blockedButton || social.isProcessLogin;
			}
		}

		/// <summary>
		/// When true, the avatar and the login button are mutually exclusive: the avatar shows only
		/// when logged in, the login button only when logged out.
		/// </summary>
		protected virtual bool hideLogoutButton() {
			return true;
		}

		public void PostPicture(bool linkToSite, string userText, string mainText, byte[] picture, OnSocialPostResult res) {
			social.PostPicture(linkToSite, picture, userText, mainText, true, res);
		}

		public void PostText(string userText, string mainText, string picture, OnSocialPostResult res) {
			social.PostText(true, userText, mainText, picture, true, res);
		}

		/// <summary>
		/// Picture choice: the social avatar if loaded, otherwise defaultTexture with
		/// UseDefaultTexture true; when logged out, unloggedTexture replaces both and
		/// UseDefaultTexture is false.
		/// </summary>
		public virtual void UpdateState(ChangeStateReason reason) {
			bool isLogged = social.loggedIn;
			bool needPost = social.post;

			bool showAvatar = true;
			bool showLogout = true;
			if (hideLogoutButton()) {
				showAvatar = isLogged;
				showLogout = !isLogged;
			}

			Texture pic = social.avatar;
			if (pic == null) {
				pic = defaultTexture;
				UseDefaultTexture = true;
			} else {
				UseDefaultTexture = false;
			}

			// Use unlogged pic
			if (!isLogged) {
				pic = unloggedTexture;
				UseDefaultTexture = false;
			}

			avatar.renderer.material.mainTexture = pic;
			avatar.SetUVs(new Rect(0, 0, 1, 1));
			// Sign frame 0 means the post will go out (posting on and logged in); frame 1 covers
			// every other case.
			sign.SetState(needPost && isLogged ? 0 : 1);

			sign.SetRenderableRecursively(showAvatar);
			signButton.block = !showAvatar;

			avatar.SetRenderableRecursively(showAvatar);
			button.block = !showAvatar;

			if (loginButton != null) {
				IgGUIManager.SetEnableEZGUI(loginButton.gameObject, showLogout);
				loginButton.block = !showLogout;
			}

			if (sandClock != null) {
				// The sand clock shows only while the social is waiting and the avatar is visible;
				// loopCycles is set to -1 before PlayAnim so the animation keeps cycling during
				// the wait.
				bool clockenable = social.isWaiting && showAvatar;
				sandClock.SetRenderableRecursively(clockenable);
				if (clockenable) {
					sandClock.animations[0].loopCycles = -1;
					sandClock.PlayAnim(0);
				}
			}

			if (userName != null) {
				userName.Text = showAvatar ? social.userName : string.Empty;
			}

			if (userId != null) {
				userId.Text = showAvatar ? social.userId : string.Empty;
			}

			UpdateMoneyIconState(showAvatar);	
			UpdateButtonState();
		}

		void UpdateMoneyIconState(bool show) {
			if (sharingMoneyIcon == null) {
				return;
			}
			// A missing callback or a hidden avatar both give an empty money icon.
			if (getMoneyIconState == null || show == false) {
				sharingMoneyIcon.SetupEmptyIcon();
			} else {
				sharingMoneyIcon.SetupIcon(getMoneyIconState(this));
			}
		}
	}

	/// <summary>
	/// Width and height, in pixels, of both the render texture and the readback texture built by
	/// MakeIcon.
	/// </summary>
	private const int iconTargetSize = 64;

	public bool IsShow { get; private set; }

	public UIPanel[] panels;

	public LoginButton buttonFacebook = new LoginButton();
	public LoginButton buttonTwitter = new LoginButton();

	public SimpleSprite picture;
	public UITextField editor;
	public SpriteText text;

	public IgGUIInputHelper shareButton;
	public IgGUIInputHelper backButton;

	public UIPanel loginPanel;

	public Material winshotMaterial;
	public Material pictureMaterial;

	/// <summary>
	/// The big size is used by SetFullPicture for simple and screenshot posts; the small size is
	/// used by ShowIcon.
	/// </summary>
	public Vector2 picSize_big = new Vector2(254, 246);
	public Vector2 picSize_small = new Vector2(128, 128);

	string postText;
	System.Action onClose;

	private GameObject loginWindow;
	/// <summary>
	/// Network whose login window is currently open, or null; LoginToSocial refuses to start a
	/// second login while it is set.
	/// </summary>
	private LoginButton activeLoginButton = null;
	private bool shownLoginPanel = false;
	/// <summary>
	/// Set by OnShare so isPostEnabled turns false and the share cannot be repeated; Show clears
	/// it.
	/// </summary>
	private bool afterPostMode = false;

	/// <summary>
	/// Texture that is PNG-encoded on share; null for ShowSimple, so that path has no upload bytes.
	/// </summary>
	Texture2D pictureToPost;
	RenderTexture iconTarget = null;
	Texture2D iconTexture2D = null;

	/// <summary>
	/// Maps icon names to file names that OnShare appends to IgFacebookManager.picturesLink for
	/// Facebook link posts.
	/// </summary>
	Dictionary<string, string> icons = new Dictionary<string, string>();
	string iconName;

	private bool isPostEnabled {
		get {
			return (buttonFacebook.mustPost || buttonTwitter.mustPost) && !afterPostMode;
		}
	}

	public bool testShare = false;

	/// <summary>
	/// Challenge or achievement id used for the already-shared checks; only ShowWithMoneyCheck
	/// assigns it.
	/// </summary>
	string reasonid = string.Empty;

	public string err_netw_title = IgLocTag.GUI_NOINTERNET_TITLE.tag;
	public string err_netw_message = IgLocTag.GUI_NOINTERNET_MESSAGE.tag;

	ShowReason showReason {
		get;
		set;
	}

	/// <summary>
	/// Stops when the base Awake returns false. Otherwise it wires each network's avatar and sign
	/// clicks to ProcessButtonInput and its login button to ProcessButtonLogin, and subscribes to
	/// both state-change events that OnDestroy removes.
	/// </summary>
	public override bool Awake() {
		if (!base.Awake()) {
			return false;
		}
		FillIcons();

		buttonFacebook.social = IgSingletonMonoBehaviourAuto<IgFacebookManager>.instance;
		buttonFacebook.button.Clicked += () => { ProcessButtonInput(buttonFacebook); };
		if (buttonFacebook.signButton != null) {
			buttonFacebook.signButton.Clicked += () => { ProcessButtonInput(buttonFacebook); };
		}

		buttonFacebook.getMoneyIconState += GetMoneyIdentificator;

		if (buttonFacebook.loginButton != null) {
			buttonFacebook.loginButton.Clicked += () => { ProcessButtonLogin(buttonFacebook); };
		}

		buttonTwitter.social = IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance;
		buttonTwitter.button.Clicked += () => { ProcessButtonInput(buttonTwitter); };
		if (buttonTwitter.signButton != null) {
			buttonTwitter.signButton.Clicked += () => { ProcessButtonInput(buttonTwitter); };
		}
		buttonTwitter.getMoneyIconState += GetMoneyIdentificator;

		if (buttonTwitter.loginButton != null) {
			buttonTwitter.loginButton.Clicked += () => { ProcessButtonLogin(buttonTwitter); };
		}

		IgSingletonMonoBehaviourAuto<IgFacebookManager>.instance.changeFacebookState += UpdateFacebookButton;
		IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance.changeTwitterState += UpdateTwitterButton;

		shareButton.Clicked += OnShare;
		backButton.Clicked += OnClose;
		return true;
	}

	/// <summary>
	/// Starts hidden: the panels are turned off and the login panel is dismissed and deactivated.
	/// </summary>
	void Start() {
		testShare = false;
		IgGUIManager.SetStatePanels(panels, false, true);
		loginPanel.DismissImmediate();
		loginPanel.gameObject.SetActiveRecursivelySafe(false);
	}

	/// <summary>
	/// Set in OnDestroy so AfterSharing grants nothing once destruction has begun.
	/// </summary>
	private bool dest;

	/// <summary>
	/// Unsubscribes only from singletons that currently exist, frees the icon textures, and
	/// re-enables input in case the dialog is destroyed while shown.
	/// </summary>
	public override void OnDestroy() {
		dest = true;
		if (IgSingletonMonoBehaviourAuto<IgFacebookManager>.isInstantiated) {
			IgSingletonMonoBehaviourAuto<IgFacebookManager>.instance.changeFacebookState -= UpdateFacebookButton;
		}

		if (IgSingletonMonoBehaviourAuto<IgTwitterManager>.isInstantiated) {
			IgSingletonMonoBehaviourAuto<IgTwitterManager>.instance.changeTwitterState -= UpdateTwitterButton;
		}

		if (UIManager.IsInstantiated) {
			UIManager.instance.keyBoardActivity -= OnKeyboardChange;
		}

		IgUtils.SafeDestroyImmediate<RenderTexture>(ref iconTarget);
		IgUtils.SafeDestroyImmediate<Texture2D>(ref iconTexture2D);

		if (IgSingletonMonoBehaviour<IgInput>.isInstantiated) {
			IgSingletonMonoBehaviour<IgInput>.i.Enable(this);
		}
		base.OnDestroy();
	}

	/// <summary>
	/// The Count guard makes repeat calls harmless, since Dictionary.Add throws on a duplicate key.
	/// </summary>
	void FillIcons() {
		if (icons.Count != 0) {
			return;
		}
		icons.Add("ACHIEVEMENT_ALLY", "GUI_ACHIEV_Ally.png");
		icons.Add("ACHIEVEMENT_CHALLENGE", "GUI_ACHIEV_Challenge.png");
		icons.Add("ACHIEVEMENT_ENEMY", "GUI_ACHIEV_Enemy.png");
		icons.Add("ACHIEVEMENT_ITEM", "GUI_ACHIEV_Item.png");
		icons.Add("ACHIEVEMENT_MISSION", "GUI_ACHIEV_Mission.png");
		icons.Add("ACHIEVEMENT_UNSORTED", "GUI_ACHIEV_Unsorted.png");
		icons.Add("CHALLENGE_DIFF_1", "GUI_Challenge_dif_1.png");
		icons.Add("CHALLENGE_DIFF_2", "GUI_Challenge_dif_2.png");
		icons.Add("CHALLENGE_DIFF_3", "GUI_Challenge_dif_3.png");
		icons.Add("simple", "Icon.png");
	}

	/// <summary>
	/// iconName "simple" maps to Icon.png, so Facebook receives a link post and no picture is
	/// passed to Show.
	/// </summary>
	public void ShowSimple(IgLocalizationTag constText, System.Action action, ShowReason reason) {
		iconName = "simple";
		SetFullPicture(pictureMaterial);
		Show(constText, null, action, reason);
	}

	/// <summary>
	/// The icon is drawn on screen at the small size and also rendered into a 64x64 texture for
	/// posting; if the name has an entry in icons, Facebook gets a link post instead of that
	/// texture.
	/// </summary>
	public void ShowIcon(IgLocalizationTag constText, string icon, System.Action action, ShowReason reason) {
		iconName = icon;
		var desc = IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon(icon, false);
		picture.SetSize(picSize_small.x, picSize_small.y);
		IgIconsTools.SetupIcon(picture, desc);
		Show(constText, MakeIcon(desc), action, reason);
	}

	public void ShowWithMoneyCheck(IgLocalizationTag constText, string icon, System.Action action, ShowReason reason, string ids) {
		reasonid = ids;
		ShowIcon(constText, icon, action, reason);
	}


	/// <summary>
	/// iconName null makes Facebook upload the PNG with linkToSite false; the "as" cast yields null
	/// when the shot texture is not a Texture2D, and MakePicture then returns null.
	/// </summary>
	public void ShowShot(IgLocalizationTag constText, System.Action action, ShowReason reason) {
		iconName = null;
		winshotMaterial.mainTexture = IgSingletonMonoBehaviour<IgWinshotMaker>.i.shotMaterial.mainTexture;
		SetFullPicture(winshotMaterial);
		Show(constText, winshotMaterial.mainTexture as Texture2D, action, reason);
	}


	/// <summary>
	/// Resets the per-show state before the buttons are refreshed, because isPostEnabled reads
	/// afterPostMode. The text is clipped to 5.3 line spans below its origin: for example, a
	/// LineSpan of 20 allows 106 units of height across maxWidth.
	/// </summary>
	void Show(IgLocalizationTag constText, Texture2D picture, System.Action action, ShowReason reason) {
		IsShow = true;
		showReason = reason;
		pictureToPost = picture;
		postText = IgSingletonClassic<IgLocalization>.i.GetString(constText);
		onClose = action;
		text.Text = postText;
		afterPostMode = false;

		UpdateFacebookButton(ChangeStateReason.NOREASON);
		UpdateTwitterButton(ChangeStateReason.NOREASON);


		float maxheight = text.LineSpan * 5.3f;
		var allowedRect = new Rect3D(new Rect(text.transform.position.x, text.transform.position.y - maxheight, text.maxWidth, maxheight));
		text.ClippingRect = allowedRect;

		editor.showCaretOnMobile = true;
		editor.ShowCaret();
		UIManager.instance.keyBoardActivity += OnKeyboardChange;

		IgGUIManager.SetStatePanels(panels, true, false);
		loginPanel.gameObject.SetActiveRecursivelySafe(true);

		if (IgSingletonMonoBehaviour<IgBackground>.isInstantiated) {
			IgSingletonMonoBehaviour<IgBackground>.i.Show(this, OnClose, false);
		}

		if (IgSingletonMonoBehaviour<IgGame>.isInstantiated) {
			// Adding this dialog to the pause set pauses gameplay while the dialog is shown;
			// OnClose removes it.
			IgSingletonMonoBehaviour<IgGame>.i.pause += this;
		}

		if (IgSingletonMonoBehaviour<IgInput>.isInstantiated) {
			IgSingletonMonoBehaviour<IgInput>.i.Disable(this);
		}
	}

	/// <summary>
	/// When the keyboard closes (st false), the caret is shown again, but only while the dialog is
	/// open.
	/// </summary>
	void OnKeyboardChange(bool st) {
		if (!IsShow) {
			return;
		}

		if (editor == null) {
			return;
		}
		if (!st) {
			editor.ShowCaret();
		}
	}

	/// <summary>
	/// Reward bookkeeping runs before each post call and does not wait for the result, since both
	/// posts pass a null callback. Facebook sends a link post when iconName resolves in icons;
	/// otherwise it uploads the PNG, linking to the site when an icon name exists. Twitter sends
	/// text alone, with an empty user text, for achievements and challenges, and uploads the
	/// picture with the user's text in every other case.
	/// </summary>
	void OnShare() {
		if (!isPostEnabled) {
			return;
		}

		var picture = MakePicture(pictureToPost);
		afterPostMode = true;
		if (buttonFacebook.mustPost) {
			AfterSharing(SocialType.FACEBOOK, reasonid, showReason);
			string iconLink = null;
			if (!string.IsNullOrEmpty(iconName)) {
				icons.TryGetValue(iconName, out iconLink);
			}
			if (!string.IsNullOrEmpty(iconLink)) {
				buttonFacebook.PostText(editor.text, postText, IgFacebookManager.picturesLink + iconLink, null);
			} else {
				buttonFacebook.PostPicture(!string.IsNullOrEmpty(iconName), editor.text, postText, picture, null);
			}

			IgStatistics.Event("Share", "type", "facebook");
		}

		if (buttonTwitter.mustPost) {
			AfterSharing(SocialType.TWITTER, reasonid, showReason);
			if (showReason == ShowReason.ACHIEVEMENT || showReason == ShowReason.CHALLENGE) {
				buttonTwitter.PostText(string.Empty, postText, null, null);
			} else {
				buttonTwitter.PostPicture(false, editor.text, postText, picture, null);
			}
			IgStatistics.Event("Share", "type", "twitter");
		}

		UpdateShareButton();
		OnClose();
	}
	/// <summary>
	/// Hides the caret and drops the keyboard handler even when the dialog is not shown. The
	/// caller's onClose runs before IsShow turns false; the login panel is deactivated only after
	/// it finishes dismissing.
	/// </summary>
	void OnClose() {
		if (editor != null) {
			editor.HideCaret();
		}
		UIManager.instance.keyBoardActivity -= OnKeyboardChange;
		if (!IsShow) {
			return;
		}
		if (IgSingletonMonoBehaviour<IgBackground>.isInstantiated) {
			IgSingletonMonoBehaviour<IgBackground>.i.Hide(this);
		}
		if (IgSingletonMonoBehaviour<IgGame>.isInstantiated) {
			IgSingletonMonoBehaviour<IgGame>.i.pause -= this;
		}
		if (onClose != null) {
			onClose();
		}
		IsShow = false;

		HideLoginPanel(() => {
			loginPanel.gameObject.SetActiveRecursivelySafe(false);
		});
		IgGUIManager.SetStatePanels(panels, false, false);

		if (IgSingletonMonoBehaviour<IgInput>.isInstantiated) {
			IgSingletonMonoBehaviour<IgInput>.i.Enable(this);
		}
	}
	void UpdateFacebookButton(ChangeStateReason reason) {
		UpdateButton(buttonFacebook, reason);
	}
	void UpdateTwitterButton(ChangeStateReason reason) {
		UpdateButton(buttonTwitter, reason);
	}
	void UpdateShareButton() {
		using (new TemporaryActivate(shareButton.gameObject)) {
			shareButton.Control.controlIsEnabled = isPostEnabled;
		}
	}

	/// <summary>
	/// After the redraw, a network whose social is disabled has its main button turned off, and the
	/// share button is re-evaluated because mustPost may have changed.
	/// </summary>
	void UpdateButton(LoginButton button, ChangeStateReason reason) {
		button.UpdateState(reason);
		if (!button.social.isEnabled) {
			IgGUIManager.SetEnableEZGUI(button.button.gameObject, false);
		}
		UpdateShareButton();

	}

	/// <summary>
	/// Clicking the network whose login window is open closes it. A logged-in network toggles its
	/// post flag; a logged-out one starts a login.
	/// </summary>
	void ProcessButtonInput(LoginButton button) {
		if (button == activeLoginButton && !loginPanel.IsTransitioning) {
			HideLoginPanel(() => { });
			return;
		}

		if (button.social.loggedIn) {
			button.social.post = !button.social.post;
			UpdateButton(button, ChangeStateReason.NOREASON);
		} else {
			LoginToSocial(button);
		}
	}

	/// <summary>
	/// Ignored while another login window is open or the panel is animating. A failed reachability
	/// check only refreshes the button, and the login still proceeds.
	/// </summary>
	void LoginToSocial(LoginButton button) {
		if (activeLoginButton != null) {
			return;
		}
		if (loginPanel.IsTransitioning) {
			return;
		}

		if (!IgWWWInputHelper.CheckReachability(new IgLocalizationTag(err_netw_title), new IgLocalizationTag(err_netw_message))) {
			UpdateButton(button, ChangeStateReason.NOREASON);
		}

		button.social.post = true;
		// Runs after any previous window has been destroyed. The prefab is parented at the panel's
		// origin and activated, and "AutoStartLogin" is sent without requiring a receiver;
		// activeLoginButton is set only then, and the other network is blocked.
		HideLoginPanel(delegate() {
			loginWindow = Util.InstantiateGameObject(button.loginPrefab);
			loginWindow.transform.parent = loginPanel.transform;
			loginWindow.transform.localPosition = Vector3.zero;
			loginWindow.transform.localEulerAngles = Vector3.zero;
			loginPanel.AddSubjects(loginWindow);

			loginPanel.gameObject.SetActiveRecursivelySafe(true);
			loginPanel.AllActionsToNull();
			loginPanel.DismissImmediate();
			loginPanel.gameObject.SetActiveSafe(true);
			loginWindow.SetActiveSafe(true);
			loginWindow.SendMessage("AutoStartLogin", null, SendMessageOptions.DontRequireReceiver);

			activeLoginButton = button;

			if (buttonFacebook != activeLoginButton) {
				buttonFacebook.blockedButton = true;
			}
			if (buttonTwitter != activeLoginButton) {
				buttonTwitter.blockedButton = true;
			}
		});
	}

	/// <summary>
	/// Same close-on-repeat rule as ProcessButtonInput, but a logged-in network is left unchanged.
	/// </summary>
	void ProcessButtonLogin(LoginButton button) {
		if (button == activeLoginButton && !loginPanel.IsTransitioning) {
			HideLoginPanel(() => { });
			return;
		}

		if (button.social.loggedIn) {
			return;
		}
		LoginToSocial(button);
	}

	/// <summary>
	/// The first call animates the panel in and runs onFinish after it arrives; while already
	/// shown, onFinish runs at once.
	/// </summary>
	public void ShowLoginPanel(System.Action onFinish) {
		if (!shownLoginPanel) {
			shownLoginPanel = true;
			if (onFinish != null) {
				loginPanel.onBroughtIn += ()=> { onFinish(); };
			}
			loginPanel.BringIn();
		} else if (onFinish != null) {
			onFinish();
		}
	}

	/// <summary>
	/// Unblocks both networks whenever a login was active. The animated dismiss, with the destroy
	/// and onFinish deferred to onDismissed, happens only when the panel was shown; every other
	/// case destroys the window and calls onFinish synchronously.
	/// </summary>
	public void HideLoginPanel(System.Action onFinish) {
		if (activeLoginButton != null) {
			activeLoginButton = null;
			buttonFacebook.blockedButton = false;
			buttonTwitter.blockedButton = false;
			if (shownLoginPanel) {
				shownLoginPanel = false;
				loginPanel.onDismissed += ()=> {
					IgUtils.SafeDestroy(ref loginWindow);
					if (onFinish != null) {
						onFinish();
					}
				};
				loginPanel.Dismiss();
				return;
			}
		}
		IgUtils.SafeDestroy(ref loginWindow);
		if (onFinish != null) {
			onFinish();
		}
	}

	/// <summary>
	/// Both textures are created once and reused, so each call overwrites the last result, and
	/// OnDestroy frees them. The pixel matrix puts y=0 at the top; the icon's uv region is drawn
	/// over a light-grey clear and then read back from the active render target into RGB24.
	/// </summary>
	private Texture2D MakeIcon(IgIconDesc desc) {
		if (iconTarget == null) {

			iconTarget = new RenderTexture(iconTargetSize, iconTargetSize, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
		}

		if (iconTexture2D == null) {
			iconTexture2D = new Texture2D(iconTargetSize, iconTargetSize, TextureFormat.RGB24, false) {
				name = "Share icon",
				filterMode = FilterMode.Bilinear,
			};
		}

		Graphics.SetRenderTarget(iconTarget);
		GL.Clear(false, true, new Color32(247, 247, 247, 1));
		GL.PushMatrix();
		GL.LoadPixelMatrix(0, iconTargetSize, iconTargetSize, 0);
		Graphics.DrawTexture(new Rect(0, 0, iconTargetSize, iconTargetSize), desc.material.mainTexture, desc.uv, 0, 0, 0, 0);
		GL.PopMatrix();
		iconTexture2D.ReadPixels(new Rect(0, 0, iconTexture2D.width, iconTexture2D.height), 0, 0);
		iconTexture2D.Apply();

		// Restores the default render target so later rendering is not drawn into iconTarget.
		Graphics.SetRenderTarget(null);
		return iconTexture2D;
	}

	/// <summary>
	/// Returns null when there is no texture or when PNG encoding throws, and the post then carries
	/// no picture bytes.
	/// </summary>
	byte[] MakePicture(Texture2D texture) {
		if (texture == null) {
			return null;
		}

		byte[] final;
		try {
			final = texture.EncodeToPNG();
		} catch (System.Exception) {
			final = null;
		}
		return final;
	}

	public static IgLocalizationTag FormatAchievementTag(string id) {
		return new IgLocalizationTag(id);
	}
	/// <summary>
	/// For example, id "5" gives the tag "FB_CHALLENG_NAME_5".
	/// </summary>
	public static IgLocalizationTag FormatChallengeTag(string id) {
		return new IgLocalizationTag("FB_CHALLENG_NAME_" + id);
	}

	/// <summary>
	/// For example, id "m1" with a difficulty whose integer value is 2 gives the tag "FB_M1_2".
	/// </summary>
	public static IgLocalizationTag FormatMissionTag(string id, IgMissionDifficulty _diff) {
		return new IgLocalizationTag("FB_" + id.ToUpper() + "_" + (int)_diff);
	}

	/// <summary>
	/// OVER falls through the switch, so it grants nothing; the share button is re-evaluated either
	/// way.
	/// </summary>
	void AfterSharing(SocialType st, string ids, ShowReason sr) {
		if (dest) {
			return;
		}

		switch (sr) {
		case ShowReason.CHALLENGE:
			ShareChallengeInSocial(st, ids);
			break;
		case ShowReason.ACHIEVEMENT:
			ShareAchievementInSocial(st, ids);
			break;
		case ShowReason.MISSION_VICTORY:
			ShareMissionVictoryInSocial(st);
			break;
		}
		UpdateShareButton();
	}

	void ShareChallengeInSocial(SocialType st, string id) {
		// Grants only once per network and id, and only when the social network is available; the
		// id is marked shared before the point is added.
		if (!IgGameMode.IsSocialAvailable(st) || IgSingletonClassic<IgChallengesManager>.instance.GetShared(st, id)) {
			return;
		}
		IgSingletonClassic<IgChallengesManager>.instance.SetShared(st, id);
		AddSharePoint(st);
	}

	void ShareAchievementInSocial(SocialType st, string id) {
		if (!IgGameMode.IsSocialAvailable(st) || IgAchievementsManager.i.GetShared(st, id)) {
			return;
		}
		IgAchievementsManager.i.SetShared(st, id);
		AddSharePoint(st);
	}

	/// <summary>
	/// Kept per dialog instance, so each network earns one mission-victory reward for the dialog's
	/// lifetime.
	/// </summary>
	private bool twmissionShared = false;
	private bool fbmissionShared = false;

	void ShareMissionVictoryInSocial(SocialType st) {
		if (st == SocialType.FACEBOOK) {
			if (fbmissionShared) {
				return;
			}
			fbmissionShared = true;
		}
		if (st == SocialType.TWITTER) {
			if (twmissionShared) {
				return;
			}
			twmissionShared = true;
		}
		AddSharePoint(st);
	}

	/// <summary>
	/// Adds one point and compares the returned total with each sharing mark. For example, with
	/// marks at 3 and 10, a share that brings the total to 3 grants that mark's gems; a total of 4
	/// grants sharing_coins after MoneyRoundUp. The matching button is then redrawn so its money
	/// icon reflects the grant.
	/// </summary>
	void AddSharePoint(SocialType st) {
		int points = IgSingletonClassic<IgPlayerProfile>.instance.AddSharingPoints(1);
		// find gems
		var list = IgSingletonClassic<IgDatabase>.instance.sharingMarks;
		bool coins = true;
		for (int i = 0; i < list.Count; i++) {
			if (list[i].progress == points) {
				var rew = IgCurrencyConverter.GetShareSpecialReward(list[i].gems);
				IgCurrencyConverter.AddCurrency(rew);
				PlayShareEffect(st, rew);
				coins = false;
				break;
			}
		}
		if (coins) {
			int money = IgGameMode.MoneyRoundUp(IgSingletonClassic<IgDatabase>.instance.GetGeneralVariables().sharing_coins);
			IgSingletonClassic<IgPlayerProfile>.instance.AddMoney(money);

			var rew = new IgCurrencyConverter.Price() {
				curr = IgCurrency.Money,
				price = money
			};
			PlayShareEffect(st, rew);
		}

		
		if (!IsShow) {
			return;
		}

		switch (st) {
		case SocialType.FACEBOOK:
			UpdateFacebookButton(ChangeStateReason.NOREASON);
			break;
		case SocialType.TWITTER:
			UpdateTwitterButton(ChangeStateReason.NOREASON);
			break;
		}

	}

	public GameObject rewardPrefab;
	/// <summary>
	/// Skipped when hidden, when no prefab is set or when the amount is not positive. In combat the
	/// combat UI shows the reward; otherwise notifications are disabled under a key built from the
	/// network and reward, and are re-enabled when the effect finishes.
	/// </summary>
	void PlayShareEffect(SocialType st, IgCurrencyConverter.Price rew) {
		if (!IsShow || rewardPrefab == null || rew.price <= 0) {
			return;
		}
		string tag = IgSpecialReward.GetCurrencyTag(rew.curr);
		if (IgSingletonMonoBehaviour<IgGame>.isInstantiated && IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated) {
			IgSingletonMonoBehaviour<IgCombatUI>.i.ShowSpecialReward(tag, rew.price);
		} else {
			string blocker = "ShowSpecialReward_" + st + "_" + rew.ToString();
			if (IgSingletonMonoBehaviour<IgNotificationUI>.isInstantiated) {
				IgSingletonMonoBehaviour<IgNotificationUI>.i.Disable(blocker);
			}
			IgSpecialReward.ShowSpecialReward(rewardPrefab, tag, rew.price, () => {
				if (IgSingletonMonoBehaviour<IgNotificationUI>.isInstantiated) {
					IgSingletonMonoBehaviour<IgNotificationUI>.i.Enable(blocker);
				}
			}, null, IgSpecialReward.mainmenupos);
		}
	}

	/// <summary>
	/// Unknown buttons default to Facebook. "EMPTY" means the reward for this reason or id is
	/// already taken or the social network is unavailable; every other case, OVER included, returns
	/// "COIN".
	/// </summary>
	string GetMoneyIdentificator(LoginButton button) {

		SocialType st = SocialType.FACEBOOK;
		if (button == buttonFacebook) {
			st = SocialType.FACEBOOK;
		}
		if (button == buttonTwitter) {
			st = SocialType.TWITTER;
		}


		if (st == SocialType.FACEBOOK && fbmissionShared && showReason == ShowReason.MISSION_VICTORY) {
			return "EMPTY";
		}
		if (st == SocialType.TWITTER && twmissionShared && showReason == ShowReason.MISSION_VICTORY) {
			return "EMPTY";
		}

		if (!IgGameMode.IsSocialAvailable(st)) {
			return "EMPTY";
		}

		if (showReason == ShowReason.CHALLENGE) {
			if (IgSingletonClassic<IgChallengesManager>.instance.GetShared(st, reasonid)) {
				return "EMPTY";
			}
			return "COIN";
		} else if (showReason == ShowReason.ACHIEVEMENT) {
			if (IgAchievementsManager.i.GetShared(st, reasonid)) {
				return "EMPTY";
			}
			return "COIN";
		} else {
			return "COIN";
		}
	}

	/// <summary>
	/// Shows the whole material at the big picture size.
	/// </summary>
	void SetFullPicture(Material mat) {
		picture.SetMaterial(mat);
		picture.SetUVs(new Rect(0f, 0f, 1f, 1f));
		picture.SetSize(picSize_big.x, picSize_big.y);
		picture.SetBleedCompensation();
		picture.UpdateUVs();
	}

}
