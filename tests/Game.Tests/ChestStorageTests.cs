using UnityEngine;
using Xunit;

public class ChestStorageTests : GameTest
{
	IgChestStorage storage;
	IgChestStorageButton chestButton;

	void BuildScene()
	{
		MenuViews.SceneServices();
		chestButton = MenuScene.ChestStorage();
		storage = chestButton.storage;
		// Two frames run the scene's start before the button is used.
		EngineHost.RunFrames(2);
	}

	static bool Shown(UIPanel[] panels)
	{
		// Only the first panel of a set is checked to tell whether the set is shown.
		return panels[0].gameObject.activeSelf;
	}

	// The menu's chest button shows the best chest; the storage opens with it selected and its price (the gems of
	// the data, in coins); the opening takes the price, runs the roulette and gives what the chest held; the chest
	// is gone, and back in the menu the button has no chest left to show
	[Fact]
	public void OpeningAChestGivesItsContent()
	{
		IgPlayerProfile profile = IgPlayerProfile.i;
		profile.SetHint(IgPlayerProfile.TutorialHint.UNIT_INFO_CHESTS);
		profile.AddLoot("chest_wood");
		// Money becomes 100300. After the 100000 price, 300 is left, and the checks below compare
		// against that.
		profile.AddMoney(100000 - profile.money + 300);
		BuildScene();

		chestButton.Show();
		EngineHost.RunFrames(30);
		Assert.Equal("chest_wood", chestButton.chestIconLeft.icontag);
		MenuViews.Press(chestButton.buttonLeft);
		Assert.True(storage.IsShow);
		Assert.True(Shown(storage.chestStoragePanels));
		Assert.False(chestButton.CharacterCamera.enabled);
		Assert.True(storage.chestButtons[0].price.curr == IgCurrency.Money);
		Assert.Equal(100000, storage.chestButtons[0].price.price);

		MenuViews.Press(storage.openChestButton);
		Assert.Equal(IgChestStorage.ChestState.RANDOM, storage.currentChestState);
		Assert.True(Shown(storage.chestRandomPanels));
		// The chest leaves the loot as soon as the opening starts, before the roulette stops.
		Assert.Null(profile.loot(0));

		MenuViews.Press(storage.stopButton);
		Assert.Equal(IgChestStorage.ChestState.OPENEND, storage.currentChestState);
		Assert.True(Shown(storage.chestOpenResultPanels));
		// the wooden chest holds coins or a medikit
		if(profile.GetAvailableShopItemCount("i_medikit_1") == 1)
			Assert.Equal(300, profile.money);
		else
			Assert.True(profile.money > 300);

		MenuViews.Press(storage.closeButton);
		Assert.False(storage.IsShow);
		Assert.True(chestButton.CharacterCamera.enabled);
		Assert.Equal("LOOT", chestButton.chestIconLeft.icontag);
		Assert.True(chestButton.buttonLeft.block);
	}

	// Too few coins: the no-money step says so and shows what is missing, and back returns to the storage with the
	// chest kept. Throwing a chest away asks first, then removes it without paying or giving anything
	[Fact]
	public void NoMoneyKeepsTheChestAndRemovingAsksFirst()
	{
		IgPlayerProfile profile = IgPlayerProfile.i;
		profile.SetHint(IgPlayerProfile.TutorialHint.UNIT_INFO_CHESTS);
		profile.AddLoot("chest_wood");
		int money = profile.money;
		BuildScene();
		chestButton.Show();
		EngineHost.RunFrames(30);
		MenuViews.Press(chestButton.buttonLeft);

		MenuViews.Press(storage.openChestButton);
		Assert.Equal(IgChestStorage.ChestState.NOMONEY, storage.currentChestState);
		Assert.True(Shown(storage.noMoneyPanels));
		Assert.False(Shown(storage.chestStoragePanels));
		Assert.Equal("Not enough coins.", MenuViews.TextOf(storage.description));
		// The shown shortfall is the price minus the player's coins.
		Assert.Equal((100000 - money).ToString(), storage.coinsTextCenter.Text);
		Assert.Equal("chest_wood", profile.loot(0));

		MenuViews.Press(storage.closeButton);
		Assert.Equal(IgChestStorage.ChestState.STORAGE, storage.currentChestState);
		Assert.True(Shown(storage.chestStoragePanels));
		Assert.True(storage.IsShow);

		MenuViews.Press(storage.removeChestButton);
		Assert.Equal(IgChestStorage.ChestState.REMCONF, storage.currentChestState);
		Assert.True(Shown(storage.chestRemoveConfirmPanels));
		Assert.Equal(MenuViews.Loc(IgLocTag.GUI_REMOVECHEST), MenuViews.TextOf(storage.title));
		Assert.Equal("chest_wood", profile.loot(0));

		MenuViews.Press(storage.removeChestButtonConfirm);
		Assert.Equal(IgChestStorage.ChestState.REMEND, storage.currentChestState);
		Assert.True(Shown(storage.chestRemoveResultPanels));
		Assert.Null(profile.loot(0));
		// Removal neither charges nor gives anything.
		Assert.Equal(money, profile.money);
		Assert.Equal(0, profile.GetAvailableShopItemCount("i_medikit_1"));

		MenuViews.Press(storage.closeButton);
		Assert.False(storage.IsShow);
	}
}
