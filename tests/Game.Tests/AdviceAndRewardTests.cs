using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AdviceAndRewardTests : GameTest
{
	// The advice bubble of the main menu as the menu holds it: its text with the bubble's animation (AdviceIn, AdviceOut),
	// the 3D button to tap, and the panels of the flying money
	static IgMainMenuAdvice Advice()
	{
		Views.GuiManager();
		GameObject root = new GameObject("AdviceMoney");
		// Kept inactive until every field is set, so the advice wakes with them in place.
		root.SetActive(false);
		IgMainMenuAdvice advice = root.AddComponent<IgMainMenuAdvice>();
		advice.adviceText = Views.Child<SpriteText>(root, "Text");
		advice.adviceAnimation = root.AddComponent<Animation>();
		advice.adviceAnimation.AddClip(new AnimationClip(), "AdviceIn");
		advice.adviceAnimation.AddClip(new AnimationClip(), "AdviceOut");
		advice.advice3Dbutton = Views.Child<UIButton>(root, "Button");
		advice.moneyPanel = Views.Child<UIPanel>(root, "Money");
		advice.moneyFly = Views.Child<UIPanel>(advice.moneyPanel.gameObject, "Fly");
		advice.posMoneyLeft = Views.Child(root, "Left");
		advice.posMoneyRigth = Views.Child(root, "Right");
		root.SetActive(true);
		return advice;
	}

	static string Advice(int n)
	{
		return IgLocalization.i.GetString(new IgLocalizationTag("MAIN_MENU_ADVICE_C_" + n));
	}

	// The advice bubble of the main menu: the first tap on an advice pays its money, once; the next advice comes sooner
	[Fact]
	public void AdviceBubblePaysForTheFirstTap()
	{
		IgMainMenuAdvice advice = Advice();
		EngineHost.RunFrames(1);
		Assert.False(advice.gameObject.activeSelf);
		int money = IgPlayerProfile.i.money;

		advice.StandartShow();
		Views.Run(1.5f);
		Assert.True(advice.isShow);
		Assert.Equal(Advice(0), advice.adviceText.Text);
		Views.Tap(advice.advice3Dbutton);
		// The first tap pays 500, and the second tap pays nothing.
		Assert.Equal(money + 500, IgPlayerProfile.i.money);
		Views.Tap(advice.advice3Dbutton);
		Assert.Equal(money + 500, IgPlayerProfile.i.money);

		// the next advice after three seconds instead of ten
		Views.Run(2.5f);
		// Three seconds lies between the 2.5 s checked here and the 4.5 s checked next.
		Assert.Equal(Advice(0), advice.adviceText.Text);
		Views.Run(2f);
		Assert.Equal(Advice(1), advice.adviceText.Text);
	}

	// When every advice has been tapped the bubble goes away for the day; a message box hides it while shown
	[Fact]
	public void AdviceStopsForTheDayOnceAllAreTapped()
	{
		IgMainMenuAdvice advice = Advice();
		EngineHost.RunFrames(1);
		int money = IgPlayerProfile.i.money;
		advice.StandartShow();
		Views.Run(1.5f);
		Assert.True(advice.adviceText.gameObject.activeInHierarchy);
		IgMessageBoxDialog box = MessageBoxTests.Dialog();
		box.ShowYesNo(new IgLocString(IgLocTag.GUI_CONFIRM_ABORT_MISSION), null, null);
		Views.Run(1f);
		// The open message box hides the bubble, and it comes back once the box is answered.
		Assert.False(advice.adviceText.gameObject.activeInHierarchy);
		Views.Tap(box.dialogButons[0].yesBtn);
		Views.Run(2f);
		Assert.True(advice.adviceText.gameObject.activeInHierarchy);

		var shown = new List<string>();
		for (int n = 0; n < 4; ++n)
		{
			shown.Add(advice.adviceText.Text);
			Views.Tap(advice.advice3Dbutton);
			// Six seconds per advice is more than the three-second wait after a tap.
			Views.Run(6f);
		}
		Assert.Equal(new[] { Advice(0), Advice(1), Advice(2), Advice(3) }, shown);
		// Four advices at 500 each make 2000.
		Assert.Equal(money + 2000, IgPlayerProfile.i.money);
		Assert.False(advice.isShow);
		Assert.False(advice.gameObject.activeSelf);

		// Once all the advices are tapped, a new show the same day does nothing.
		advice.StandartShow();
		Assert.False(advice.isShow);
	}

	// The special reward window (the menu's prefabSpecialReward): its text, the reward's icon and count, the take button
	static GameObject RewardPrefab()
	{
		GameObject holder = new GameObject("Prefabs");
		// An inactive holder keeps the prefab itself from running.
		holder.SetActive(false);
		GameObject root = Views.Child(holder, "SpecialReward");
		root.AddComponent<UIPanel>();
		Views.Label(root, "Text");
		Views.Child<IgAutoSetupIcon>(root, "Icon");
		Views.Child<SpriteText>(root, "_count");
		Views.Button(root, "Take");
		return root;
	}

	static GameObject Window()
	{
		foreach (UIPanel panel in Object.FindObjectsOfType<UIPanel>())
		{
			// The shown window is an instance, whose name may carry a suffix such as "(Clone)".
			if (panel.name.StartsWith("SpecialReward"))
				return panel.gameObject;
		}
		return null;
	}

	// The rewards of the game data that the player has not had show one by one and are his when taken; chests only as
	// many as there is room for, the rest waits
	[Fact]
	public void SpecialRewardsAreTakenOneByOne()
	{
		Views.GuiManager();
		GameObject prefab = RewardPrefab();
		int money = IgPlayerProfile.i.money;

		IgSpecialReward.ShowSpecialRewards(prefab);
		Views.Run(1f);
		GameObject window = Window();
		Assert.True(IgSpecialReward.isShow);
		Assert.Equal(IgLocalization.i.GetString(new IgLocalizationTag("SPECIAL_REWARD_WELCOME")), Views.Text(IgGUIManager.GetComponent<IgLocalized>(window)));
		Assert.Equal("1000", IgGUIManager.GetComponent<SpriteText>(window, "_count").Text);
		Assert.Equal("COIN", IgGUIManager.GetComponent<IgAutoSetupIcon>(window).icontag);
		Views.Tap(IgGUIManager.GetComponent<IgGUIInputHelper>(window));
		Views.Run(1f);
		Assert.Equal(money + 1000, IgPlayerProfile.i.money);

		Assert.Equal("3", IgGUIManager.GetComponent<SpriteText>(window, "_count").Text);
		Views.Tap(IgGUIManager.GetComponent<IgGUIInputHelper>(window));
		Views.Run(1f);
		Assert.Equal(IgPlayerProfile.LOOT_CAP, IgPlayerProfile.i.GetLootCount());
		Assert.False(IgSpecialReward.isShow);
		// Unity's == sees a destroyed object as null, which Assert.Null would not.
		Assert.True(window == null);

		// nothing more while the chests fill the room; the two chests left come with room for them
		IgSpecialReward.ShowSpecialRewards(prefab);
		Views.Run(1f);
		Assert.False(IgSpecialReward.isShow);
		IgPlayerProfile.i.RemoveLoot(0);
		IgSpecialReward.ShowSpecialRewards(prefab);
		Views.Run(1f);
		window = Window();
		// With one slot freed, only one chest is offered, and the other waits as a reward part of
		// count 1.
		Assert.Equal("1", IgGUIManager.GetComponent<SpriteText>(window, "_count").Text);
		Views.Tap(IgGUIManager.GetComponent<IgGUIInputHelper>(window));
		Views.Run(1f);
		Assert.Equal(IgPlayerProfile.LOOT_CAP, IgPlayerProfile.i.GetLootCount());
		Assert.Single(IgPlayerProfile.i.GetSpecialRewardParts());
		Assert.Equal(1, IgPlayerProfile.i.GetSpecialRewardParts()[0].count);
	}
}
