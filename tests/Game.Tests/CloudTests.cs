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
		IgCloudManager.CloseCloud();
		base.Dispose();
	}

	class RestoreDialog
	{
		public IgCloudRestoreDialog dialog;
		public UIButton restore, replace, exit;
	}

	// The restore dialog as its prefab holds it: a panel (hidden until shown), the message and three buttons with their captions
	static RestoreDialog MakeRestoreDialog()
	{
		if(!IgGUIManager.isInstantiated)
			new GameObject("GUI").AddComponent<IgGUIManager>();

		RestoreDialog made = new RestoreDialog();
		GameObject root = new GameObject("CloudDialog");
		root.SetActive(false);
		IgCloudRestoreDialog dialog = root.AddComponent<IgCloudRestoreDialog>();
		GameObject panel = new GameObject("Panel");
		panel.transform.parent = root.transform;
		panel.SetActive(false);
		dialog.panel = panel.AddComponent<UIPanel>();
		dialog.cameraUI = root.AddComponent<Camera>();
		GameObject text = new GameObject("Text");
		text.transform.parent = panel.transform;
		dialog.text = text.AddComponent<SpriteText>();
		made.restore = MakeButton(panel, out dialog.onRestoreButton, out dialog.onRestoreText);
		made.replace = MakeButton(panel, out dialog.onReplaceButton, out dialog.onReplaceText);
		made.exit = MakeButton(panel, out dialog.onExitButton, out dialog.onExitText);
		root.SetActive(true);
		made.dialog = dialog;
		return made;
	}

	static UIButton MakeButton(GameObject panel, out IgGUIInputHelper helper, out IgLocalized caption)
	{
		GameObject go = new GameObject("Button");
		go.transform.parent = panel.transform;
		UIButton button = go.AddComponent<UIButton>();
		helper = go.AddComponent<IgGUIInputHelper>();
		GameObject label = new GameObject("Caption");
		label.transform.parent = go.transform;
		label.AddComponent<SpriteText>();
		caption = label.AddComponent<IgLocalized>();
		return button;
	}

	static void Tap(UIButton button)
	{
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		ptr.targetObj = button;
		ptr.pressObject = button;
		button.OnInput(ref ptr);
	}

	static string Caption(UIButton button)
	{
		return button.GetComponentInChildren<SpriteText>(true).Text;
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
		typeof(IgCloudManager).GetField("cloud", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, cloud);
		return cloud;
	}

	static string Header(int version, DateTime time)
	{
		return "MGCK" + version.ToString("X2") + time.ToBinary().ToString("X16");
	}

	static void RunSeconds(float seconds)
	{
		EngineHost.RunFrames((int)(seconds / EngineHost.frameTime) + 1);
	}

	[Fact]
	public void WithoutGooglePlayTheCloudIsOffAndAFailedProfileLoadOffersToContinue()
	{
		IgDataStore.SetString(IgPlayerProfile.PREFS_KEY, "damaged");
		StartGameServices();
		Assert.False(IgPlayerProfile.i.wasSuccessLoaded);

		IgGameCloud.Init();
		Assert.True(IgCloudManager.isCloudServicePresent);
		Assert.False(IgCloudManager.isCloudAvailable);
		Assert.False(IgCloudManager.isCloudEnabled);

		RestoreDialog restore = MakeRestoreDialog();
		IgApp.i.StartCoroutine(IgGameCloud.ProfileRestoreDialog());
		EngineHost.RunFrames(30);

		Assert.Equal("The cloud could not be reached. You can continue without it.", restore.dialog.text.Text);
		Assert.Equal("Continue", Caption(restore.restore));
		Assert.False(restore.replace.gameObject.activeSelf);
		Assert.Equal("Exit", Caption(restore.exit));

		Tap(restore.restore);
		EngineHost.RunFrames(30);

		// a new profile is kept, and the next cloud check knows this device's data came after a failed load
		Assert.True(IgPlayerProfile.i.wasSuccessLoaded);
		Assert.True(IgCloudManager.WasErrorProfileLoad());
		Assert.NotEqual("damaged", IgDataStore.GetString(IgPlayerProfile.PREFS_KEY));
		Assert.False(restore.dialog.IsActivated);
	}

	[Fact]
	public void SavesGoToTheCloudAfterADelayAndNewerOrUnreadableCloudDataIsTold()
	{
		StartGameServices();
		IgFileCloud cloud = UseFileCloud();
		RunSeconds(3.5f);
		Assert.False(IgCloudManager.isLoadingCloudData);
		Assert.Null(IgCloudManager.DataInCloudIsNewestKey());
		Assert.True(IgCloudManager.CanReplaceDataInCloud());

		// a save reaches the cloud 3 s after the last change, stamped with the time both sides now share
		IgPlayerProfile.i.AddMoney(500);
		IgPlayerProfile.i.SaveAll();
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
		typeof(IgSingletonClassic<IgPlayerProfile>).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
		Assert.False(IgPlayerProfile.i.wasSuccessLoaded);
		Assert.NotEqual(money, IgPlayerProfile.i.money);
		UseFileCloud();

		RestoreDialog restore = MakeRestoreDialog();
		IgApp.i.StartCoroutine(IgGameCloud.ProfileRestoreDialog());
		EngineHost.RunFrames(5);
		Assert.Equal("Synchronising with the cloud...", restore.dialog.text.Text);
		RunSeconds(4f);
		Assert.Equal("The saved game could not be restored from the cloud.", restore.dialog.text.Text);
		Assert.Equal("Restore from the cloud", Caption(restore.restore));
		Assert.Equal("Start a new game", Caption(restore.replace));

		Tap(restore.restore);
		EngineHost.RunFrames(30);
		Assert.True(IgPlayerProfile.i.wasSuccessLoaded);
		Assert.Equal(money, IgPlayerProfile.i.money);
	}
}
