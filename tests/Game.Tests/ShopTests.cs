using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ShopTests : GameTest
{
	IgShopListItem shop;
	IgNoMoneyMessage noMoney;

	void BuildScene()
	{
		MenuViews.SceneServices();
		MenuScene.ShopButton();
		EngineHost.RunFrames(2);
		shop = IgShopItemButton.i.shop;
		noMoney = shop.GetComponentInChildren<IgNoMoneyMessage>(true);
	}

	// A player who has played a while: a soldier of rank 1, so the shop offers the items of that rank
	static IgPlayerProfile Player(int money)
	{
		IgPlayerProfile profile = IgPlayerProfile.i;
		profile.GetUnitInfo("CHA_Assault_1").upgrades.GetStatByType(IgUnitUpgrades.ParamType.Level).level = 1;
		profile.AddMoney(money);
		return profile;
	}

	static int Count(string item)
	{
		return IgPlayerProfile.i.GetAvailableShopItemCount(item);
	}

	// The main menu opens the item shop on an item: the list shows it with the player's count, the info its name
	// and the buy buttons its packs; a pack bought takes its price in coins, adds its items and tells the game;
	// back hides the shop and hands over to the menu once it is gone
	[Fact]
	public void BuyingAnItemPackAddsTheItems()
	{
		IgPlayerProfile profile = Player(1000);
		int money = profile.money;
		BuildScene();
		var purchases = new List<string>();
		IgGameEventDispatcher.AddHandler(e =>
		{
			IgGameEvent.ItemPurchase purchase = e as IgGameEvent.ItemPurchase;
			if(purchase != null)
				purchases.Add(purchase.item + " " + purchase.count);
		});

		bool closed = false;
		shop.StandartShow("i_medikit_1", false, () => closed = true, false, true);
		EngineHost.RunFrames(30);
		Assert.True(shop.isActive);
		Assert.True(shop.panelRight.gameObject.activeSelf);
		Assert.Equal("i_medikit_1", shop.SelectedButton.item.raw.id);
		Assert.Equal("i_medikit_1", shop.SelectedButton.icon.icontag);
		Assert.Equal("0", shop.SelectedButton.count.Text);
		Assert.Equal(MenuViews.Loc(IgDatabase.GetItemNameTag("i_medikit_1")), shop.label.Text);
		Assert.Equal("300", shop.buttonThree[0].price.Text);
		Assert.Equal("+1", shop.buttonThree[0].count.Text);
		Assert.Equal("+3", shop.buttonThree[1].count.Text);

		MenuViews.Press(shop.buttonThree[1].button);
		Assert.Equal(money - 800, profile.money);
		Assert.Equal(3, Count("i_medikit_1"));
		Assert.Equal("3", shop.SelectedButton.count.Text);
		Assert.Equal(new[] { "i_medikit_1 3" }, purchases);

		MenuViews.Press(shop.buttonBack);
		Assert.False(shop.isActive);
		Assert.True(closed);
		Assert.False(shop.panelRight.gameObject.activeSelf);
	}

	// Too few coins for a pack: the no-money message says so in place of the buy buttons; "no" takes it away and
	// brings the buttons back, nothing bought
	[Fact]
	public void TooFewCoinsShowTheNoMoneyMessage()
	{
		IgPlayerProfile profile = Player(0);
		profile.SpentMoney(profile.money - 100, IgReasonForSpending.PurchaseItem);
		BuildScene();
		shop.StandartShow("i_medikit_1", false, null, false, true);
		EngineHost.RunFrames(30);
		Assert.True(shop.panelBuy3Info.gameObject.activeSelf);

		MenuViews.Press(shop.buttonThree[0].button);
		Assert.True(noMoney.IsShow);
		Assert.True(noMoney.parentPanel.gameObject.activeSelf);
		Assert.Equal("Not enough coins.", MenuViews.TextOf(noMoney.message));
		Assert.False(shop.panelBuy3Info.gameObject.activeSelf);

		Assert.True(UIManager.instance.Tap(noMoney.noBtn));
		EngineHost.RunFrames(30);
		Assert.False(noMoney.IsShow);
		Assert.False(noMoney.parentPanel.gameObject.activeSelf);
		Assert.True(shop.panelBuy3Info.gameObject.activeSelf);
		Assert.Equal(100, profile.money);
		Assert.Equal(0, Count("i_medikit_1"));
	}

	// The workshop tab lists the recipes of the items the player has seen; the combine button uses the selected one:
	// its items and coins go, its result comes (and is known from then on); with too few items left it is blocked
	[Fact]
	public void WorkshopCombinesItemsByRecipe()
	{
		IgPlayerProfile profile = Player(1000);
		profile.AddShopItem("i_medikit_1", 2);
		int money = profile.money;
		BuildScene();
		shop.StandartShow("i_medikit_1", false, null, false, true);
		EngineHost.RunFrames(30);

		MenuViews.Press(MenuViews.Part<IgGUIInputHelper>(shop, "buttonWorkshop"));
		IgShopListRecipeItem recipes = shop.GetComponentInChildren<IgShopListRecipeItem>();
		Assert.False(shop.panelLeft.gameObject.activeSelf);
		Assert.Equal(1, recipes.scrollList.Count);
		Assert.Equal("i_medikit_2", recipes.GetSelectedResultItemId());
		Assert.Equal(MenuViews.Loc(IgLocTag.GUI_SHOP_UNKNOWN_ITEM_NAME), shop.label.Text);
		Assert.False(shop.buttonCombine.button.block);

		MenuViews.Press(shop.buttonCombine.button);
		Assert.Equal(0, Count("i_medikit_1"));
		Assert.Equal(1, Count("i_medikit_2"));
		Assert.Equal(money - 100, profile.money);
		Assert.Equal(MenuViews.Loc(IgDatabase.GetItemNameTag("i_medikit_2")), shop.label.Text);
		Assert.True(shop.buttonCombine.button.block);

		MenuViews.Press(shop.buttonCombine.button);
		Assert.Equal(1, Count("i_medikit_2"));
		Assert.Equal(money - 100, profile.money);
	}
}
