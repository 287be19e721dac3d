using UnityEngine;
using Xunit;

public class SocialTests : GameTest
{
	static void StartProfile()
	{
		if(!IgGUIManager.isInstantiated)
			Views.GuiManager();
		IgSingletonClassic<IgGameOptions>.Instantiate();
		IgSingletonClassic<IgLocalization>.Instantiate();
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
	}

	// The Facebook part of the options (also the login window of the share dialog), inactive as a prefab is
	static IgOptionsFacebook MakeFacebookOptions()
	{
		GameObject panel = new GameObject("OptionsFacebook");
		panel.SetActive(false);
		IgOptionsFacebook options = panel.AddComponent<IgOptionsFacebook>();
		options.userName = Views.Child<SpriteText>(panel, "Name");
		options.message = Views.Label(panel, "Message");
		options.loginButton = Views.Child<UIButton>(panel, "Login");
		options.loginText = Views.Label(options.loginButton.gameObject, "Caption");
		options.wait = Views.Child(panel, "Wait");
		return options;
	}

	[Fact]
	public void FacebookLoginFromTheOptionsNeverSucceedsAndThePanelSaysSo()
	{
		StartProfile();
		IgOptionsFacebook options = MakeFacebookOptions();
		options.gameObject.SetActive(true);
		EngineHost.RunFrames(2);
		Assert.Equal("Log in", Views.Text(options.loginText));

		Views.Tap(options.loginButton);
		Assert.True(IgFacebookManager.instance.isWaiting);
		Assert.False(options.loginButton.enabled);
		Views.Run(1f);

		Assert.False(IgFacebookManager.instance.loggedIn);
		Assert.False(IgFacebookManager.instance.isWaiting);
		Assert.Equal("Could not connect. Please try again later.", Views.Text(options.message));
		Assert.Equal("Log in", Views.Text(options.loginText));
		Assert.True(options.loginButton.enabled);
		Assert.Equal(string.Empty, options.userName.Text);

		// Twitter's sign-in answers no as well
		bool? twitter = null;
		IgTwitterManager.instance.Login(ok => twitter = ok);
		EngineHost.RunFrames(2);
		Assert.False(twitter);
		Assert.False(IgTwitterManager.instance.loggedIn);
		Assert.False(IgTwitterManager.instance.isWaiting);
	}

	class ShareDialog
	{
		public IgShareDialog dialog;
		public UIButton share, back, facebookLogin, twitterAvatar;
	}

	// The share dialog as its prefab holds it: the picture and text to post, the editor, share and back buttons,
	// and for each network an avatar with its post sign, a login button and a login panel
	static ShareDialog MakeShareDialog()
	{
		ShareDialog made = new ShareDialog();
		GameObject root = new GameObject("Share");
		root.SetActive(false);
		IgShareDialog dialog = root.AddComponent<IgShareDialog>();
		dialog.panels = new[] { Views.Child<UIPanel>(root, "Panel") };
		dialog.loginPanel = Views.Child<UIPanel>(root, "LoginPanel");
		dialog.picture = Views.Child<SimpleSprite>(root, "Picture");
		dialog.editor = Views.Child<UITextField>(root, "Editor");
		dialog.text = Views.Child<SpriteText>(root, "Text");
		dialog.pictureMaterial = new Material(Shader.Find("Diffuse"));
		dialog.winshotMaterial = new Material(Shader.Find("Diffuse"));
		made.share = Views.Child<UIButton>(root, "ShareButton");
		dialog.shareButton = made.share.gameObject.AddComponent<IgGUIInputHelper>();
		made.back = Views.Child<UIButton>(root, "BackButton");
		dialog.backButton = made.back.gameObject.AddComponent<IgGUIInputHelper>();
		made.facebookLogin = MakeLoginButton(root, dialog.buttonFacebook, "Facebook");
		dialog.buttonFacebook.loginPrefab = MakeFacebookOptions().gameObject;
		made.twitterAvatar = MakeLoginButton(root, dialog.buttonTwitter, "Twitter");
		root.SetActive(true);
		made.dialog = dialog;
		return made;
	}

	// returns the login button for Facebook's, the avatar button for Twitter's (the ones a test taps)
	static UIButton MakeLoginButton(GameObject root, IgShareDialog.LoginButton button, string name)
	{
		button.avatar = Views.Child<SimpleSprite>(root, name + "Avatar");
		button.avatar.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
		UIButton avatar = button.avatar.gameObject.AddComponent<UIButton>();
		button.button = button.avatar.gameObject.AddComponent<IgGUIInputHelper>();
		button.sign = Views.Child<PackedSprite>(root, name + "Sign");
		button.signButton = button.sign.gameObject.AddComponent<IgGUIInputHelper>();
		UIButton login = Views.Child<UIButton>(root, name + "Login");
		button.loginButton = login.gameObject.AddComponent<IgGUIInputHelper>();
		button.loginButtonText = Views.Label(login.gameObject, "Caption");
		button.userName = Views.Child<SpriteText>(root, name + "Name");
		return name == "Facebook" ? login : avatar;
	}

	[Fact]
	public void WithoutALoginTheShareDialogHasNothingToShareToAndItsLoginFails()
	{
		StartProfile();
		IgMessageBoxDialog box = MessageBoxTests.Dialog();
		ShareDialog share = MakeShareDialog();
		EngineHost.RunFrames(2);
		bool closed = false;

		// not logged in anywhere: nothing to share to, the login buttons are offered
		share.dialog.ShowSimple(IgLocTag.FB_LINK_NAME, () => closed = true, IgShareDialog.ShowReason.MISSION_VICTORY);
		EngineHost.RunFrames(2);
		Assert.True(share.dialog.IsShow);
		Assert.False(share.share.controlIsEnabled);
		Assert.Equal("Log in", Views.Text(share.dialog.buttonFacebook.loginButtonText));
		Views.Tap(share.share);
		Assert.False(closed);
		Assert.Equal(0, IgPlayerProfile.i.SharingProgressPoints);

		// logging in to Facebook from here: the device is offline, and the login window that opens fails and goes away
		Views.Tap(share.facebookLogin);
		EngineHost.RunFrames(2);
		Assert.True(box.IsShow);
		Assert.Equal("Please check your internet connection and try again.", Views.Text(box.text));
		Views.Tap(box.dialogButons[0].yesBtn);
		Views.Run(1f);
		IgOptionsFacebook window = share.dialog.loginPanel.GetComponentInChildren<IgOptionsFacebook>();
		Assert.NotNull(window);
		Assert.Equal("Could not connect. Please try again later.", Views.Text(window.message));
		Assert.False(IgFacebookManager.instance.loggedIn);
		Assert.False(share.share.controlIsEnabled);
		Views.Run(6f);
		Assert.Null(share.dialog.loginPanel.GetComponentInChildren<IgOptionsFacebook>(true));
		Assert.False(IgUtils.waitSystemMessage);

		Views.Tap(share.back);
		Assert.True(closed);
		Assert.False(share.dialog.IsShow);
	}

	[Fact]
	public void ATwitterLoginKeptFromBeforeSharesAVictoryRewardedOnce()
	{
		StartProfile();
		IgPlayerProfile.i.SetTwitterPref("42", "commander", "token", "secret", true);
		ShareDialog share = MakeShareDialog();
		EngineHost.RunFrames(2);
		Assert.True(IgTwitterManager.instance.loggedIn);
		Assert.False(IgTwitterManager.instance.isWaiting);

		share.dialog.ShowSimple(IgLocTag.FB_LINK_NAME, null, IgShareDialog.ShowReason.MISSION_VICTORY);
		EngineHost.RunFrames(2);
		Assert.Equal("commander", share.dialog.buttonTwitter.userName.Text);
		Assert.True(share.share.controlIsEnabled);
		int money = IgPlayerProfile.i.money;

		// the first share reaches the first mark: its gems are paid (in coins, as this version pays gems)
		Views.Tap(share.share);
		EngineHost.RunFrames(2);
		Assert.False(share.dialog.IsShow);
		Assert.Equal(1, IgPlayerProfile.i.SharingProgressPoints);
		Assert.Equal(money + IgCurrencyConverter.GetShareSpecialReward(IgDatabase.i.sharingMarks[0].gems).price, IgPlayerProfile.i.money);

		// the avatar switches posting off and on; the same victory shared again earns nothing more
		share.dialog.ShowSimple(IgLocTag.FB_LINK_NAME, null, IgShareDialog.ShowReason.MISSION_VICTORY);
		EngineHost.RunFrames(2);
		Views.Tap(share.twitterAvatar);
		Assert.False(IgTwitterManager.instance.post);
		Assert.False(share.share.controlIsEnabled);
		Views.Tap(share.twitterAvatar);
		Assert.True(share.share.controlIsEnabled);
		Views.Tap(share.share);
		Assert.False(share.dialog.IsShow);
		Assert.Equal(1, IgPlayerProfile.i.SharingProgressPoints);

		// logging out forgets the kept login
		IgTwitterManager.instance.UnLogin();
		Assert.False(IgTwitterManager.instance.loggedIn);
		Assert.Null(IgPlayerProfile.i.GetTwitterPref().user_token);
	}

	// The shares part of the social options (without its login buttons): the player's shares on a slider that runs to
	// the next mark but one of the game data, the marks on it
	[Fact]
	public void SocialOptionsShowTheSharesUpToTheNextMarks()
	{
		StartProfile();
		GameObject mark = new GameObject("Mark");
		mark.SetActive(false);
		Views.Child<UIPanel>(mark, "Effect");
		Views.Child<SpriteText>(mark, "Count");
		GameObject root = new GameObject("SocialOptions");
		root.SetActive(false);
		IgSocialOptions options = root.AddComponent<IgSocialOptions>();
		options.loginButtons = new IgSocialOptions.LoginOptionButton[0];
		options.markPrefab = mark;
		options.slider = Views.Child<SimpleSprite>(root, "Slider");
		options.sliderPanel = Views.Child<UIPanel>(root, "SliderPanel");
		options.sliderCount = Views.Child<SpriteText>(root, "Count");
		root.SetActive(true);
		EngineHost.RunFrames(2);

		Assert.Equal("0", options.sliderCount.Text);
		var marks = System.Array.ConvertAll(options.slider.GetComponentsInChildren<SpriteText>(true), text => text.Text);
		Assert.Equal(new[] { "1", "5" }, marks);
	}

	[Fact]
	public void AFacebookTokenKeptFromBeforeIsNotTrustedWhenFacebookCannotConfirmIt()
	{
		StartProfile();
		IgPlayerProfile.i.SetFacebookPref("commander", "token", true);
		IgFacebookManager facebook = IgFacebookManager.instance;
		Views.Run(1f);

		Assert.False(facebook.loggedIn);
		Assert.False(facebook.isWaiting);
		Assert.Equal(IgLocTag.TWI_ERR_CONNECT.tag, facebook.errorMessage.tag);
		bool? posted = null;
		facebook.PostText(true, "text", null, null, true, ok => posted = ok);
		Assert.False(posted);
	}
}
