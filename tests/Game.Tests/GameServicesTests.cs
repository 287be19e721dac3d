using UnityEngine;
using Xunit;

public class GameServicesTests : GameTest
{
	static void StartProfile()
	{
		new GameObject("GUI").AddComponent<IgGUIManager>();
		IgSingletonClassic<IgGameOptions>.Instantiate();
		IgSingletonClassic<IgLocalization>.Instantiate();
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	static IgLocalized Caption(GameObject parent, string name)
	{
		return Child<SpriteText>(parent, name).gameObject.AddComponent<IgLocalized>();
	}

	static void Tap(UIButton button)
	{
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		ptr.targetObj = button;
		ptr.pressObject = button;
		button.OnInput(ref ptr);
	}

	// The message box of the scene (it shows the system messages): its text, title and one pair of buttons
	static IgMessageBoxDialog MakeMessageBox(out UIButton ok)
	{
		GameObject root = new GameObject("MessageBox");
		root.SetActive(false);
		IgMessageBoxDialog box = root.AddComponent<IgMessageBoxDialog>();
		box.panel = Child<UIPanel>(root, "Panel");
		box.cameraUI = root.AddComponent<Camera>();
		box.text = Caption(root, "Text");
		box.informationTitle = Caption(root, "Title");
		box.nonTitleObject = new GameObject("NoTitle");
		box.scrollList = Child<UIScrollList>(root, "List");
		box.listSprite = Child<Sprite>(root, "ListBack");
		ok = Child<UIButton>(root, "Yes");
		UIButton no = Child<UIButton>(root, "No");
		box.dialogButons = new[]
		{
			new IgMessageBoxDialog.DialogButtons
			{
				yesBtn = ok.gameObject.AddComponent<IgGUIInputHelper>(),
				noBtn = no.gameObject.AddComponent<IgGUIInputHelper>(),
				yesText = Caption(ok.gameObject, "Caption"),
				noText = Caption(no.gameObject, "Caption"),
				objects = new GameObject[0],
			},
		};
		root.SetActive(true);
		return box;
	}

	[Fact]
	public void GooglePlayNeverSignsInAndTheAchievementsButtonSaysThereIsNoConnection()
	{
		StartProfile();
		UIButton ok;
		IgMessageBoxDialog box = MakeMessageBox(out ok);

		// the start's sign-in is over at once, signed out
		IgProgress login = IgSocialGameServiceHelper.LoginOnStart();
		Assert.True(login.isDone);
		IgSocialGameService service = IgSocialGameServiceHelper.getService;
		Assert.False(service.loggedIn);
		Assert.Equal("Player", service.playerName);
		Assert.False(service.ShowAchievements());
		Assert.False(service.ShowLeaderBoards());

		// the Google Play button of the achievement centre, with the player's name beside it
		GameObject prefab = new GameObject("GooglePlayButton");
		prefab.SetActive(false);
		prefab.AddComponent<UIButton>();
		prefab.AddComponent<IgGUIInputHelper>();
		Child<PackedSprite>(prefab, "Icon").gameObject.AddComponent<Animation>();
		GameObject spawnerObject = new GameObject("AchievementsButton");
		spawnerObject.SetActive(false);
		IgGameCenterButtonSpawner spawner = spawnerObject.AddComponent<IgGameCenterButtonSpawner>();
		spawner.objectPrefab = prefab;
		spawner.SpawnOnAndroid = true;
		spawnerObject.SetActive(true);
		spawner.helper.gameObject.SetActive(true);
		SpriteText name = new GameObject("PlayerName").AddComponent<SpriteText>();
		name.gameObject.AddComponent<IgGameCenterPlayerName>();
		EngineHost.RunFrames(2);
		Assert.Equal("Player", name.Text);

		Tap(spawner.helper.GetComponent<UIButton>());
		EngineHost.RunFrames(5);
		Assert.False(service.loggedIn);
		Assert.True(box.IsShow);
		Assert.Equal("Please check your internet connection and try again.", box.text.GetComponent<SpriteText>().Text);
		Assert.True(IgUtils.waitSystemMessage);

		Tap(ok);
		EngineHost.RunFrames(30);
		Assert.False(box.IsShow);
		Assert.False(IgUtils.waitSystemMessage);
	}
}
