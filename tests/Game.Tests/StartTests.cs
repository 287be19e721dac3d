using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	// The message box prefab as the Start scene's messageBoxPrefab holds it: the dialog, its panel and camera,
	// its texts and one row of buttons (OK and its label). A prefab is not in the scene: it waits under an inactive holder.
	static GameObject MessageBoxPrefab()
	{
		GameObject holder = new GameObject("Prefabs");
		holder.SetActive(false);
		GameObject root = new GameObject("MessageBox");
		root.transform.parent = holder.transform;
		IgMessageBoxDialog dialog = root.AddComponent<IgMessageBoxDialog>();
		dialog.panel = root.AddComponent<UIPanel>();
		dialog.cameraUI = Child(root, "Camera").AddComponent<Camera>();
		dialog.text = Label(root, "Text");
		dialog.informationTitle = Label(root, "Title");
		dialog.nonTitleObject = Child(root, "NoTitle");
		dialog.listSprite = Child(root, "List").AddComponent<Sprite>();
		dialog.scrollList = Child(root, "Scroll").AddComponent<UIScrollList>();
		GameObject ok = Child(root, "OK");
		ok.AddComponent<UIButton>();
		dialog.dialogButons = new IgMessageBoxDialog.DialogButtons[]
		{
			new IgMessageBoxDialog.DialogButtons { yesBtn = ok.AddComponent<IgGUIInputHelper>(), yesText = Label(ok, "Label") }
		};
		return root;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	static IgLocalized Label(GameObject parent, string name)
	{
		GameObject label = Child(parent, name);
		label.AddComponent<SpriteText>();
		return label.AddComponent<IgLocalized>();
	}

	[Fact]
	public void StartStopsAtTheLicenceMessageWhoseOkQuits()
	{
		EngineHost.levels.Add("Start");
		EngineHost.scenes["Start"] = () => new GameObject("StartGame").AddComponent<IgStartGame>();
		EngineHost.LoadScene("Start");
		IgStartGame start = Object.FindObjectOfType<IgStartGame>();
		start.messageBoxPrefab = MessageBoxPrefab();
		EngineHost.RunFrames(60);

		Assert.True(IgApp.isInstantiated);
		Assert.True(IgGameOptions.isInstantiated);
		Assert.True(IgLocalization.isInstantiated);
		Assert.True(IgPlayerProfile.isInstantiated);
		Assert.True(IgUtils.waitSystemMessage);
		Assert.False(IgLoadingUI.isInstantiated);
		Assert.Equal("Start", Application.loadedLevelName);
		Assert.False(EngineHost.hasQuit);

		IgMessageBoxDialog.Create(start.messageBoxPrefab);
		EngineHost.RunFrames(2);
		IgMessageBoxDialog box = IgMessageBoxDialog.i;
		Assert.True(box.IsShow);
		Assert.Equal(IgLocalization.i.GetString(IgLocTag.GUI_ERROR_LICENSE_CHECK), box.text.GetComponent<SpriteText>().text);
		Assert.Equal(IgLocalization.i.GetString(IgLocTag.GUI_CONTINUE), box.dialogButons[0].yesText.GetComponent<SpriteText>().text);
		Assert.False(EngineHost.hasQuit);

		box.dialogButons[0].yesBtn.Click();
		EngineHost.RunFrames(120);
		Assert.True(EngineHost.hasQuit);
		Assert.False(IgUtils.waitSystemMessage);
	}
}
