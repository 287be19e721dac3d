using System;
using System.Reflection;
using UnityEngine;
using Xunit;

public class CloudTests : GameTest
{
	const string cloudKey = "STORED_DATA_PREMIUM";

	public CloudTests()
	{
		// the cloud manager is static: each test starts without a cloud
		IgCloudManager.CloseCloud();
	}

	public override void Dispose()
	{
		// Closing again keeps a cloud opened here out of the next test.
		IgCloudManager.CloseCloud();
		base.Dispose();
	}

	// The restore dialog from the prefab of the Start scene's cloudDialogPrefab
	static IgCloudRestoreDialog RestoreDialog()
	{
		if(!IgGUIManager.isInstantiated)
			new GameObject("GUI").AddComponent<IgGUIManager>();
		IgCloudRestoreDialog.Create(Resources.Load<GameObject>("Prefabs/UI/CloudDialog"));
		return IgCloudRestoreDialog.i;
	}

	static void StartGameServices()
	{
		IgSingletonClassic<IgGameOptions>.Instantiate();
		IgSingletonClassic<IgLocalization>.Instantiate();
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
	}

	// The cloud the game's developers keep in a file (IgFileCloud) in place of Google's, which never signs in here
	static IgFileCloud UseFileCloud()
	{
		IgGameCloud.Init();
		IgFileCloud cloud = new IgFileCloud();
		// Set after IgGameCloud.Init, so the file cloud stands in the manager's private static
		// field.
		typeof(IgCloudManager).GetField("cloud", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, cloud);
		return cloud;
	}

	static string Header(int version, DateTime time)
	{
		// "MGCK" plus the version as two hex digits plus the time's ToBinary as sixteen hex
		// digits. Version 100 gives "MGCK64". The header is always 22 characters, whatever the
		// time.
		return "MGCK" + version.ToString("X2") + time.ToBinary().ToString("X16");
	}

	static void RunSeconds(float seconds)
	{
		EngineHost.RunFrames((int)(seconds / EngineHost.frameTime) + 1);
	}

	[Fact]
	public void WithoutGooglePlayTheCloudIsOffAndAFailedProfileLoadOffersToContinue()
	{
		// An unreadable profile in the store makes the load fail.
		IgDataStore.SetString(IgPlayerProfile.PREFS_KEY, "damaged");
		StartGameServices();
		Assert.False(IgPlayerProfile.i.wasSuccessLoaded);

		IgGameCloud.Init();
		Assert.True(IgCloudManager.isCloudServicePresent);
		Assert.False(IgCloudManager.isCloudAvailable);
		Assert.False(IgCloudManager.isCloudEnabled);

		IgCloudRestoreDialog restore = RestoreDialog();
		IgApp.i.StartCoroutine(IgGameCloud.ProfileRestoreDialog());
		EngineHost.RunFrames(30);

		Assert.Equal("The cloud could not be reached. You can continue without it.", restore.text.Text);
		Assert.Equal("Continue", Views.Text(restore.onRestoreText));
		Assert.False(restore.onReplaceButton.gameObject.activeSelf);
		Assert.Equal("Exit", Views.Text(restore.onExitText));

		Views.Tap(restore.onRestoreButton);
		EngineHost.RunFrames(30);

		// a new profile is kept, and the next cloud check knows this device's data came after a failed load
		Assert.True(IgPlayerProfile.i.wasSuccessLoaded);
		Assert.True(IgCloudManager.WasErrorProfileLoad());
		Assert.NotEqual("damaged", IgDataStore.GetString(IgPlayerProfile.PREFS_KEY));
		Assert.False(restore.IsActivated);
	}

	[Fact]
	public void SavesGoToTheCloudAfterADelayAndNewerOrUnreadableCloudDataIsTold()
	{
		StartGameServices();
		IgFileCloud cloud = UseFileCloud();
		// 3.5 s lets the first cloud load finish before anything is checked.
		RunSeconds(3.5f);
		Assert.False(IgCloudManager.isLoadingCloudData);
		Assert.Null(IgCloudManager.DataInCloudIsNewestKey());
		Assert.True(IgCloudManager.CanReplaceDataInCloud());

		// a save reaches the cloud 3 s after the last change, stamped with the time both sides now share
		IgPlayerProfile.i.AddMoney(500);
		IgPlayerProfile.i.SaveAll();
		// 2 s is still within the 3 s delay, so nothing is in the cloud yet. The next 1.5 s passes
		// it.
		RunSeconds(2f);
		string owner;
		Assert.Null(cloud.GetData(cloudKey, out owner));
		RunSeconds(1.5f);
		string saved = cloud.GetData(cloudKey, out owner);
		Assert.StartsWith("MGCK64", saved);
		Assert.Equal(IgCloudManager.localTimestamp, IgCloudManager.iCloudTimestamp);
		Assert.Null(IgCloudManager.DataInCloudIsNewestKey());

		// losing the focus pushes a pending save at once
		IgPlayerProfile.i.AddMoney(100);
		IgPlayerProfile.i.SaveAll();
		// Losing focus is sent as the engine would send it. The save reaches the cloud without
		// running any frames.
		IgApp.i.SendMessage("OnApplicationFocus", false);
		Assert.NotEqual(saved, cloud.GetData(cloudKey, out owner));
		saved = cloud.GetData(cloudKey, out owner);

		// another device stored a later game: the cloud's is newest, and a sync does not overwrite it
		string payload = saved.Substring(Header(100, DateTime.UtcNow).Length);
		string later = Header(100, IgCloudManager.localTimestamp.AddMinutes(5)) + payload;
		cloud.SaveData(cloudKey, later, string.Empty);
		Assert.Equal(cloudKey, IgCloudManager.DataInCloudIsNewestKey());
		IgPlayerProfile.i.AddMoney(100);
		IgPlayerProfile.i.SaveAll();
		RunSeconds(3.5f);
		Assert.Equal(later, cloud.GetData(cloudKey, out owner));

		// an older game in the cloud counts as newest when this device's data came after a failed load
		string earlier = Header(100, IgCloudManager.localTimestamp.AddMinutes(-5)) + payload;
		cloud.SaveData(cloudKey, earlier, string.Empty);
		Assert.Null(IgCloudManager.DataInCloudIsNewestKey());
		IgCloudManager.SetErrorProfileLoad(true);
		Assert.Equal(cloudKey, IgCloudManager.DataInCloudIsNewestKey());

		// a game saved by a newer build of the game can be neither read nor replaced
		cloud.SaveData(cloudKey, Header(101, DateTime.UtcNow) + payload, string.Empty);
		Assert.Null(IgCloudManager.DataInCloudIsNewestKey());
		Assert.False(IgCloudManager.CanReplaceDataInCloud());
	}

	[Fact]
	public void AProfileLostOnTheDeviceComesBackFromTheCloud()
	{
		StartGameServices();
		IgFileCloud cloud = UseFileCloud();
		RunSeconds(3.5f);
		IgPlayerProfile.i.AddMoney(500);
		int money = IgPlayerProfile.i.money;
		IgPlayerProfile.i.SaveAll();
		RunSeconds(3.5f);
		string owner;
		Assert.NotNull(cloud.GetData(cloudKey, out owner));

		// the next run finds the profile on the device damaged
		IgDataStore.SetString(IgPlayerProfile.PREFS_KEY, "damaged");
		IgCloudManager.CloseCloud();
		// Clearing the singleton's instance makes Instantiate build a new profile. That profile
		// reads the damaged store.
		typeof(IgSingletonClassic<IgPlayerProfile>).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
		Assert.False(IgPlayerProfile.i.wasSuccessLoaded);
		Assert.NotEqual(money, IgPlayerProfile.i.money);
		UseFileCloud();

		IgCloudRestoreDialog restore = RestoreDialog();
		IgApp.i.StartCoroutine(IgGameCloud.ProfileRestoreDialog());
		EngineHost.RunFrames(5);
		Assert.Equal("Synchronising with the cloud...", restore.text.Text);
		// Four more seconds let the cloud read finish before the dialog's final text is read.
		RunSeconds(4f);
		Assert.Equal("The saved game could not be restored from the cloud.", restore.text.Text);
		Assert.Equal("Restore from the cloud", Views.Text(restore.onRestoreText));
		Assert.Equal("Start a new game", Views.Text(restore.onReplaceText));

		Views.Tap(restore.onRestoreButton);
		EngineHost.RunFrames(30);
		Assert.True(IgPlayerProfile.i.wasSuccessLoaded);
		Assert.Equal(money, IgPlayerProfile.i.money);
	}

	// In a battle the other device's game reaches the cloud while the player is in the pause menu, so the sync
	// dialog waits; before the player goes back to the battle the other device erases its cloud data (a blank, as
	// IgCloudManager.EraseCloudData stores). Back in the battle the sync check finds nothing newer in the cloud:
	// no dialog, and the battle goes on
	[Fact]
	public void ASyncCheckInABattleWithNothingNewerInTheCloudLeavesTheBattleRunning()
	{
		BattleLevel.Load(BattleTests.BuildScene);
		IgCloudRestoreDialog restore = RestoreDialog();
		IgFileCloud cloud = UseFileCloud();
		RunSeconds(3.5f);
		Assert.Null(IgCloudManager.DataInCloudIsNewestKey());

		IgCombatUI hud = IgCombatUI.i;
		Assert.True(Views.Tap(hud.IngameMenuButton.button));
		EngineHost.RunFrames(60);
		Assert.True(IgGame.i.isPaused);
		IgFileCloud other = new IgFileCloud();
		other.SaveData(cloudKey, Header(100, DateTime.UtcNow) + "other device", string.Empty);
		EngineHost.RunFrames(5);
		Assert.Equal(cloudKey, IgCloudManager.DataInCloudIsNewestKey());
		// A blank stored value counts as no data, so nothing in the cloud is newer any more.
		other.SaveData(cloudKey, " ", string.Empty);
		EngineHost.RunFrames(5);
		Assert.Null(IgCloudManager.DataInCloudIsNewestKey());

		Views.Tap(Views.Get<IgGUIInputHelper>(IgGamePauseMenu.i, "backButton"));
		EngineHost.RunFrames(60);
		Assert.False(restore.IsActivated);
		Assert.False(hud.isPaused);
		Assert.False(IgGame.i.isPaused);
		Assert.True(IgInput.i.IsEnabled);
	}
}
