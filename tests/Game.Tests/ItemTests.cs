using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ItemTests : GameTest
{
	// The wounded sniper takes a medikit from the item bar: it heals him up to his health, costs its action points
	// and leaves the player's store
	[Fact]
	public void MedikitFromTheItemBarHealsTheSoldier()
	{
		var level = new BattleLevel(new[] { ".P.", "...", ".H." }, new[] { "CHA_Sniper_1" });
		IgUnit sniper = level.Unit("CHA_Sniper_1");
		Wound(level, sniper);
		IgPlayerProfile.i.AddShopItem("i_medikit_1", 2);
		var uses = new List<IgGameEvent.ItemUse>();
		IgGameEventDispatcher.AddHandler(e => { if (e is IgGameEvent.ItemUse u) uses.Add(u); });

		ItemButton("i_medikit_1").Click();
		level.RunUntilIdle();

		// Wound leaves him at 5; the medikit brings him back up to his health of 7 and no higher.
		Assert.Equal(7, sniper.health);
		// 15 points after the shot, minus the medikit's 6, leaves 9.
		Assert.Equal(15 - 6, sniper.ap);
		// Two medikits were added and one was used.
		Assert.Equal(1, IgPlayerProfile.i.GetShopItemCount("i_medikit_1"));
		Assert.Equal("i_medikit_1", uses[0].item.id);
		Assert.Equal(sniper, uses[0].owner);
	}

	// Without a medikit in the store, or without the action points, nothing is used nor spent
	[Fact]
	public void ItemIsRefusedWithoutStockOrActionPoints()
	{
		var level = new BattleLevel(new[] { ".P.", "...", ".H." }, new[] { "CHA_Sniper_1" });
		IgUnit sniper = level.Unit("CHA_Sniper_1");
		Wound(level, sniper);
		IgSkill medikit = IgUnitParams.CreateItemSkill("i_medikit_1", sniper);

		// Nothing is in the store yet, so the item is refused before any points are spent.
		Assert.False(level.combat.TryUseItem(sniper, medikit, "i_medikit_1"));
		ItemButton("i_medikit_1").Click();
		level.RunUntilIdle();
		Assert.Equal(5, sniper.health);
		Assert.Equal(15, sniper.ap);

		// two steps aside leave him too few points
		IgPlayerProfile.i.AddShopItem("i_medikit_1", 1);
		level.Walk(sniper, new IgCoord(1, 0));
		// 15 - 12 leaves 3 points, under the 6 the medikit takes.
		Assert.Equal(15 - 2 * 6, sniper.ap);
		Assert.Equal(IgCombat.CantUseSkill.NotEnoughAP, level.combat.CanUseSkill(medikit, sniper, sniper.coord));
		ItemButton("i_medikit_1").Click();
		level.RunUntilIdle();
		// The refused use leaves the medikit in the store.
		Assert.Equal(1, IgPlayerProfile.i.GetShopItemCount("i_medikit_1"));
		Assert.Equal(5, sniper.health);
	}

	// In a battle the player taps the item bar's medikit, of which he has none: the HUD's shop comes up on it over
	// the paused battle, and its back returns to the battle. Opened so again, a pack bought takes its coins and lands
	// in the profile; the shop then closes by itself and the bar counts the medikits
	[Fact]
	public void ItemBarOpensTheShopOnAnItemThePlayerHasNone()
	{
		BattleLevel.Load(BattleTests.BuildScene);
		IgShopListItem shop = IgCombatUI.i.Shop;
		IgPlayerProfile.i.AddMoney(1000);
		int money = IgPlayerProfile.i.money;
		Transform medikit = GameObject.Find("i_medikit_1").transform;

		TapBar(medikit);
		Assert.True(shop.isActive);
		Assert.True(IgCombatUI.i.isPaused);
		Assert.Equal("i_medikit_1", shop.SelectedButton.item.raw.id);
		Views.Tap(shop.buttonBack);
		Views.Run(1f);
		Assert.False(shop.isActive);
		Assert.False(IgCombatUI.i.isPaused);
		Assert.True(IgCombatUI.i.MainPanel.gameObject.activeSelf);

		TapBar(medikit);
		// The second pack costs 800 coins and brings the medikit count from none to 3.
		Assert.True(Views.Tap(shop.buttonThree[1].button));
		Assert.Equal(money - 800, IgPlayerProfile.i.money);
		Assert.Equal(3, IgPlayerProfile.i.GetShopItemCount("i_medikit_1"));
		// The shop closes by itself within these two seconds after the purchase.
		Views.Run(2f);
		Assert.False(shop.isActive);
		Assert.False(IgCombatUI.i.isPaused);
		Assert.Equal("3", medikit.Find("count").GetComponent<SpriteText>().Text);
	}

	// In a mission started from the main menu after the game's start (its loading screen kept), the back key in the
	// battle's shop closes it; opened again without the coins for a pack, the back key takes the no-money message
	// away and leaves the shop, where a pack then bought lands in the bar; the battle goes on
	[Fact]
	public void BackKeyClosesTheBattleShop()
	{
		CombatUITests.StartMissionAfterTheStart();
		IgShopListItem shop = IgCombatUI.i.Shop;
		Transform medikit = GameObject.Find("i_medikit_1").transform;
		TapBar(medikit);
		Assert.True(shop.isActive);

		EngineHost.PressKey(KeyCode.Escape);
		Views.Run(1f);
		Assert.False(shop.isActive);
		Assert.False(IgCombatUI.i.isPaused);

		// All the coins are spent, so any pack brings the no-money message.
		IgPlayerProfile.i.SpentMoney(IgPlayerProfile.i.money, IgReasonForSpending.PurchaseItem);
		TapBar(medikit);
		IgNoMoneyMessage noMoney = shop.GetComponentInChildren<IgNoMoneyMessage>(true);
		Assert.True(Views.Tap(shop.buttonThree[0].button));
		Assert.True(noMoney.IsShow);
		EngineHost.PressKey(KeyCode.Escape);
		Views.Run(1f);
		Assert.False(noMoney.IsShow);
		Assert.True(shop.isActive);

		IgPlayerProfile.i.AddMoney(1000);
		Assert.True(Views.Tap(shop.buttonThree[1].button));
		// The money was emptied before the 1000 were added, so 1000 - 800 leaves 200.
		Assert.Equal(1000 - 800, IgPlayerProfile.i.money);
		Views.Run(2f);
		Assert.False(shop.isActive);
		Assert.False(IgCombatUI.i.isPaused);
		Assert.Equal("3", medikit.Find("count").GetComponent<SpriteText>().Text);
		// The battle goes on: the next-turn button takes the tap and waits.
		Assert.True(Views.Tap(IgCombatUI.i.NextTurnButton.button));
		Assert.Equal(IgControlButtonBase.State.Waiting, IgCombatUI.i.NextTurnButton.CurrentState);
	}

	// The player owns a second medikit, so the battle's item bar holds more items than it shows: a tap on its right
	// arrow brings the next item to the middle; the bar hidden by its ear and shown again stays on that item
	[Fact]
	public void ItemBarShownAgainStaysOnTheItemItsArrowMovedTo()
	{
		IgPlayerProfile.i.AddShopItem("i_medikit_2", 1);
		BattleLevel.Load(BattleTests.BuildScene);
		IgItemGamePlay bar = IgCombatUI.i.ItemsPanel;
		Views.Run(1f);
		Assert.Equal("i_adrenaline", bar.scroll.SnappedItem.gameObject.name);

		Assert.True(Views.Tap(bar.buttonRigth));
		Views.Run(1f);
		Assert.Equal("i_stimulator", bar.scroll.SnappedItem.gameObject.name);

		// The first tap on the ear hides the bar to READY_TO_OPEN; the second opens it again.
		Assert.True(Views.Tap(bar.leftOpenSmallButton));
		Views.Run(1f);
		Assert.Equal(IgItemGamePlay.PanelState.READY_TO_OPEN, bar.GetCurrentShowState());
		Assert.True(Views.Tap(bar.leftOpenSmallButton));
		Views.Run(1f);
		Assert.Equal(IgItemGamePlay.PanelState.OPENED, bar.GetCurrentShowState());
		Assert.Equal("i_stimulator", bar.scroll.SnappedItem.gameObject.name);
	}

	static void TapBar(Transform item)
	{
		UIButton button = item.Find("button").GetComponent<UIButton>();
		// Both the press and the tap must be handled by the button; ten frames pass between them.
		Assert.True(Views.Send(button, POINTER_INFO.INPUT_EVENT.PRESS));
		EngineHost.RunFrames(10);
		Assert.True(Views.Send(button, POINTER_INFO.INPUT_EVENT.TAP));
		Views.Run(1f);
	}

	// The sniper's shot is returned: he is wounded, with action points left
	static void Wound(BattleLevel level, IgUnit sniper)
	{
		// He shoots the bandit and the shot is returned: health 7 - 2 = 5 and points 24 - 9 = 15.
		Assert.True(level.combat.TryUseSkill(sniper.parms.primary, level.Unit("ENM_BanditHood")));
		level.RunUntilIdle();
		Assert.Equal(7 - 2, sniper.health);
		Assert.Equal(24 - 9, sniper.ap);
	}

	// A button of the item bar (IgItemGamePlay) made as the bar makes it of its item prefab, set to the item
	static IgItemGamePlay.Element ItemButton(string id)
	{
		// A GUIManager is made only if none exists yet.
		if (!IgGUIManager.isInstantiated)
			new GameObject("GUIManager").AddComponent<IgGUIManager>();

		GameObject prefab = new GameObject("Item");
		prefab.AddComponent<UIListItemContainer>();
		AddChild(prefab, "button", typeof(UIButton), typeof(IgGUIInputHelper));
		AddChild(prefab, "effect", typeof(UIPanel));
		AddChild(prefab, "icon", typeof(PackedSprite), typeof(IgAutoSetupIcon));
		AddChild(prefab, "green", typeof(PackedSprite), typeof(IgAutoSetupIcon));
		AddChild(prefab, "count_bg", typeof(PackedSprite));
		AddChild(prefab, "count", typeof(SpriteText));
		AddChild(prefab, "rank_placement");
		AddChild(prefab, "selection");
		IgUnitRankPrefab rank = new GameObject("Rank").AddComponent<IgUnitRankPrefab>();
		rank.star = rank.gameObject.AddComponent<PackedSprite>();
		// The rank has an empty sprite array rather than none.
		rank.sprites = new PackedSprite[0];

		var element = new IgItemGamePlay.Element();
		Assert.NotNull(element.Create(prefab, rank.gameObject, 0.1f, 0.8f, null));
		element.SetInfo(id);
		return element;
	}

	static void AddChild(GameObject parent, string name, params Type[] components)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		foreach (Type type in components)
			child.AddComponent(type);
	}
}
