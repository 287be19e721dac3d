using UnityEngine;
using Xunit;

public class GameServicesTests : GameTest
{
	static void StartProfile()
	{
		Views.GuiManager();
		IgSingletonClassic<IgGameOptions>.Instantiate();
		IgSingletonClassic<IgLocalization>.Instantiate();
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
	}

	[Fact]
	public void GooglePlayNeverSignsInAndTheAchievementsButtonSaysThereIsNoConnection()
	{
		StartProfile();
		// The box is made before the tap so the failed sign-in has a dialog to show in.
		IgMessageBoxDialog box = MessageBoxTests.Dialog();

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
		// The prefab and the spawner stay inactive while their fields are set, so the components
		// start with the fields already in place.
		prefab.SetActive(false);
		prefab.AddComponent<UIButton>();
		prefab.AddComponent<IgGUIInputHelper>();
		Views.Child<PackedSprite>(prefab, "Icon").gameObject.AddComponent<Animation>();
		GameObject spawnerObject = new GameObject("AchievementsButton");
		spawnerObject.SetActive(false);
		IgGameCenterButtonSpawner spawner = spawnerObject.AddComponent<IgGameCenterButtonSpawner>();
		spawner.objectPrefab = prefab;
		// This is set so the button spawns in this run.
		spawner.SpawnOnAndroid = true;
		spawnerObject.SetActive(true);
		spawner.helper.gameObject.SetActive(true);
		SpriteText name = new GameObject("PlayerName").AddComponent<SpriteText>();
		name.gameObject.AddComponent<IgGameCenterPlayerName>();
		// Two frames let the button spawn and the name label fill in.
		EngineHost.RunFrames(2);
		Assert.Equal("Player", name.Text);

		Views.Tap(spawner.helper);
		EngineHost.RunFrames(5);
		Assert.False(service.loggedIn);
		Assert.True(box.IsShow);
		Assert.Equal("Please check your internet connection and try again.", Views.Text(box.text));
		// The flag stays set while the message box is up and is cleared once it closes.
		Assert.True(IgUtils.waitSystemMessage);

		Views.Tap(box.dialogButons[0].yesBtn);
		EngineHost.RunFrames(30);
		Assert.False(box.IsShow);
		Assert.False(IgUtils.waitSystemMessage);
	}
}
