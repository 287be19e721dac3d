using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class GuideTests : GameTest
{
	// The tutorial speech balloon of the menus as the scene holds it: the balloon (a panel with its text) and the
	// tap catcher behind it
	internal static IgGUIDialog Dialog()
	{
		GameObject root = new GameObject("GUIDialog");
		// The root stays inactive while its parts are assigned; activating it starts the dialog
		// with balloon and back already set.
		root.SetActive(false);
		IgGUIDialog dialog = root.AddComponent<IgGUIDialog>();
		GameObject balloon = Views.Child(root, "Balloon");
		balloon.AddComponent<UIPanel>();
		Views.Child<SpriteText>(balloon, "Text");
		dialog.balloon = balloon.AddComponent<IgSpeechBalloon>();
		dialog.back = Views.Child(root, "Back");
		dialog.back.AddComponent<IgInvisibleControl>();
		root.SetActive(true);
		return dialog;
	}

	static string Tip(IgLocalizationTag tag)
	{
		return IgLocalization.i.GetString(tag);
	}

	static GameObject Arrow(GameObject place)
	{
		// By default inactive children are not searched, so a hidden arrow counts as gone.
		foreach (Transform t in place.GetComponentsInChildren<Transform>())
		{
			if (t.name == "GuideArrow")
				return t.gameObject;
		}
		return null;
	}

	// The first visit of the missions screen: the hint points at the campaigns and then at the missions, each tip
	// waiting for a tap once read; it is shown once
	[Fact]
	public void MissionsHintLeadsThroughItsTipsOnce()
	{
		Views.GuiManager();
		IgGUIDialog dialog = Dialog();
		GameObject packs = new GameObject("Packs");
		GameObject missions = new GameObject("Missions");
		// One frame lets the dialog start before the hint is shown.
		EngineHost.RunFrames(1);

		IgGuideDialog.ShowMissionsAbout(packs, missions, null);
		Views.Run(1f);
		Assert.True(IgGuideDialog.isDialogLocked);
		Assert.Equal(Tip(IgLocTag.GUI_TIP_MISSION_1), dialog.balloon.text);
		Assert.NotNull(Arrow(packs));
		Assert.True(dialog.back.activeSelf);
		// read first
		Views.Tap(dialog.back.transform);
		Views.Run(1f);
		Assert.Equal(Tip(IgLocTag.GUI_TIP_MISSION_1), dialog.balloon.text);

		// A tap after one second does not move the tip on; a tap after two seconds does.
		Views.Run(1f);
		Views.Tap(dialog.back.transform);
		Views.Run(1f);
		Assert.Equal(Tip(IgLocTag.GUI_TIP_MISSION_2), dialog.balloon.text);
		Assert.Null(Arrow(packs));
		Assert.NotNull(Arrow(missions));

		Views.Run(2f);
		Views.Tap(dialog.back.transform);
		Views.Run(1f);
		Assert.False(IgGuideDialog.isDialogLocked);
		Assert.Null(Arrow(missions));
		Assert.False(dialog.back.activeSelf);
		Assert.False(dialog.balloon.gameObject.activeSelf);

		// The hint shows only once, so a second call shows nothing.
		IgGuideDialog.ShowMissionsAbout(packs, missions, null);
		Views.Run(1f);
		Assert.False(IgGuideDialog.isDialogLocked);
		Assert.False(dialog.balloon.gameObject.activeSelf);
	}

	// A phrase with "\\e" is two phrases, the wait for it ends with the second; a balloon that does not go on by itself
	// hands the taps to its owner, who moves it on
	[Fact]
	public void DialogPhrasesWaitForTheirTaps()
	{
		Views.GuiManager();
		IgGUIDialog dialog = Dialog();
		EngineHost.RunFrames(1);
		var taps = new List<POINTER_INFO.INPUT_EVENT>();

		// "\\e" in the source is a backslash and an e, which splits the phrase in two.
		IgGUIDialog.WaitPhrase wait = dialog.AddPhrase("One\\eTwo", 0.5f);
		Views.Run(1f);
		Assert.Equal("One", dialog.balloon.text);
		Views.Tap(dialog.back.transform);
		Views.Run(1f);
		Assert.Equal("Two", dialog.balloon.text);
		// The wait is still running at the second phrase.
		Assert.False(wait.finished);

		// With autonext off, the tap goes to tapInput and the balloon stays on "Two" until Next is
		// called.
		dialog.autonext = false;
		dialog.tapInput += (ref POINTER_INFO ptr) => taps.Add(ptr.evt);
		Views.Tap(dialog.back.transform);
		Views.Run(1f);
		Assert.Equal(new[] { POINTER_INFO.INPUT_EVENT.TAP }, taps);
		Assert.Equal("Two", dialog.balloon.text);
		Assert.False(wait.finished);
		dialog.Next();
		Views.Run(1f);
		Assert.True(wait.finished);
		Assert.False(dialog.balloon.gameObject.activeSelf);
	}

	// The help guide of the pause menu, the shipped prefab as the combat HUD makes it, opened on its list of topics;
	// leaving it calls onLeave
	static IgGuideTitle Guide(IgGuideTitle.showLastMenu onLeave)
	{
		// the game runs with its data and the player's profile loaded
		IgSingletonClassic<IgDatabase>.Instantiate();
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
		Views.GuiManager();
		IgGuideTitle title = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/Combat/HelpGuide")).GetComponent<IgGuideTitle>();
		EngineHost.RunFrames(1);
		title.mainMenu = onLeave;
		title.StandartShow();
		Views.Run(1f);
		return title;
	}

	static IgGUIInputHelper Topic(IgGuideTitle title, string id)
	{
		for (int i = 0; i < title.scroll.Count; ++i)
		{
			Component item = (Component)title.scroll.GetItem(i);
			// The topic is found by its icon's frame, which is the id's place in this list: hud 0,
			// lustre 1, info 2, loot 3.
			if (item.GetComponentInChildren<PackedSprite>().CurAnimIndex == Array.IndexOf(new[] { "hud", "lustre", "info", "loot" }, id))
				return item.GetComponentInChildren<IgGUIInputHelper>();
		}
		return null;
	}

	// The guide lists the topics the player has reached (no loot without a skirmish); a topic's page tells what its
	// controls do; back goes to the list, and back again leaves the guide
	[Fact]
	public void HelpGuideOpensTheTopicsPages()
	{
		bool left = false;
		IgGuideTitle title = Guide(() => left = true);
		// Three topics are listed: loot needs a skirmish the profile does not have.
		Assert.Equal(3, title.scroll.Count);
		Assert.Null(Topic(title, "loot"));
		Assert.NotNull(Topic(title, "hud"));
		Assert.Equal("Battle screen", Topic(title, "hud").transform.parent.GetComponentInChildren<SpriteText>().Text);

		Views.Tap(Topic(title, "hud"));
		Views.Run(1f);
		Assert.False(title.panel.gameObject.activeSelf);
		Assert.True(title.hud.panel.gameObject.activeSelf);
		// Opening the topic records its hint in the profile.
		Assert.True(IgPlayerProfile.i.GetHint(IgPlayerProfile.TutorialHint.SHOWN_GUIDE_HUD));
		Assert.Equal("Battle screen", title.hud.textInfo.Text);
		Views.Tap(title.hud.helpClick[0].buttonHud);
		Views.Run(1f);
		Assert.Equal("End turn", title.desc.label.Text);
		Assert.Equal("Ends your turn: the enemy moves next.", title.desc.descriptionListText.Text);

		Views.Tap(title.buttonBack);
		Views.Run(1f);
		Assert.False(title.hud.panel.gameObject.activeSelf);
		Assert.True(title.panel.gameObject.activeSelf);
		Assert.False(left);
		Views.Tap(title.buttonBack);
		Views.Run(1f);
		Assert.True(left);
		Assert.False(title.panelLabel.gameObject.activeSelf);
	}

	// Each back from a topic returns to the list, the guide staying open: from the fourth topic opened too (the
	// soldiers' page, turned to its enemy side, ends its dismissal at once)
	[Fact]
	public void BackFromTheFourthTopicReturnsToTheList()
	{
		bool left = false;
		IgGuideTitle title = Guide(() => left = true);

		// "lustre" comes up a second time, so the fourth topic opened is the soldiers' page again,
		// turned to its enemy side before back is pressed.
		foreach (string topic in new[] { "hud", "lustre", "info", "lustre" })
		{
			Views.Tap(Topic(title, topic));
			Views.Run(1f);
			Assert.False(title.panel.gameObject.activeSelf);
			if (topic == "lustre")
				Views.Tap(title.lustre.butEnemy);
			Views.Run(1f);
			Views.Tap(title.buttonBack);
			Views.Run(1f);
			Assert.True(title.panel.gameObject.activeSelf);
		}
		Assert.False(left);
		Assert.True(title.panelLabel.gameObject.activeSelf);
	}
}
