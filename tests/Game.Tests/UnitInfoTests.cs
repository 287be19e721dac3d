using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class UnitInfoTests : GameTest
{
	// The prefab of an info button (a big one for a parameter, a small one for its details): its named parts
	static GameObject InfoButtonPrefab(GameObject holder, string name)
	{
		GameObject prefab = Views.Child(holder, name);
		prefab.AddComponent<UIListItemContainer>();
		Views.Child<IgAutoSetupIcon>(prefab, "icon");
		Views.Label(prefab, "text");
		Views.Child<PackedSprite>(prefab, "corner");
		Views.Child<SimpleSprite>(prefab, "green");
		// There are two states, "empty" first and "up" second.
		Views.Child<PackedSprite>(prefab, "arrowcap").States = new TextureAnim[] { new TextureAnim("empty"), new TextureAnim("up") };
		Views.Child<SpriteText>(prefab, "count");
		Views.Child<SpriteText>(prefab, "count_up");
		Views.Button(prefab, "button");
		return prefab;
	}

	// The unit info panel as the unit info scene and the team page hold it: the list of the unit's parameters (info
	// button prefabs), the description, the price and the upgrade button, the equipment list, and the "no money" message;
	// the tutorial balloon of the scene
	internal static IgUnitInfo UnitInfo()
	{
		IgSingletonClassic<IgDatabase>.Instantiate();
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
		Views.GuiManager();
		GuideTests.Dialog();
		// a player who has seen the hint about the upgrades
		IgPlayerProfile.i.SetHint(IgPlayerProfile.TutorialHint.UNIT_INFO_UPGRADE_CHRACTERISTICS);
		GameObject holder = new GameObject("Prefabs");
		// The holder is inactive, so the components of the prefabs under it never awake.
		holder.SetActive(false);
		GameObject equip = Views.Child(holder, "Equipment");
		equip.AddComponent<UIListItemContainer>();
		Views.Child<IgAutoSetupIcon>(equip, "_typeIcon");
		// Four equipment slots are made, with children "0" to "3" and "Text0" to "Text3".
		for (int i = 0; i < 4; ++i)
		{
			Views.Child<IgAutoSetupIcon>(equip, i.ToString());
			Views.Child<SpriteText>(Views.Child(equip, "Text" + i), i.ToString());
		}

		GameObject root = new GameObject("UnitInfo");
		// The root stays inactive while its fields are set. IgUnitInfo's Awake and OnEnable run
		// only at the activation below, after they are filled.
		root.SetActive(false);
		IgUnitInfo info = root.AddComponent<IgUnitInfo>();
		Views.Set(info, "prefabButtonBig", InfoButtonPrefab(holder, "InfoButtonBig"));
		Views.Set(info, "prefabButtonSmall", InfoButtonPrefab(holder, "InfoButtonSmall"));
		Views.Set(info, "equipPrefab", equip);
		Views.Set(info, "desc_text", Views.ListText(root, "Description"));
		Views.Set(info, "message", MessageBoxTests.NoMoneyMessage());
		Views.Fill(info);
		Views.Set(info, "generalPanels", new UIPanel[] { Views.Child<UIPanel>(root, "General") });
		root.SetActive(true);
		return info;
	}

	// A soldier of the player as the team page sets him up: his description from the profile, his parameters,
	// ammunition and model
	internal static IgUnit Soldier(string statId)
	{
		IgUnit unit = new GameObject("CHA").AddComponent<IgUnit>();
		unit.SetupTeam(new IgTeam(true));
		unit.RemoveAmmunition();
		unit.SetDesc(IgPlayerProfile.i.GetUnitInfo(statId).desc.Clone());
		unit.UpdateParams();
		unit.OnDefaultStart();
		unit.ApplyAmmunition();
		unit.InitComponents(true);
		return unit;
	}

	static string Price(IgUnitInfo info)
	{
		return Views.Get<SpriteText>(info, "priceCount").Text;
	}

	// The arc around a soldier on the team page, as the page holds it beside the unit info: the soldier's damage, armor
	// and health buttons, his skills, his name and rank (rank prefab), the buttons of the weapon, body and upgrade, and
	// the panels at the sides (the right one holds the "no money" message); the icons' manager of the scene
	static IgInfoArc Arc(IgUnitInfo info)
	{
		new GameObject("Icons").AddComponent<IgIconsManager>();
		GameObject holder = new GameObject("Prefabs");
		holder.SetActive(false);
		IgUnitRankPrefab rank = Views.Child<IgUnitRankPrefab>(holder, "Rank");
		rank.star = Views.Child<PackedSprite>(rank.gameObject, "Star");
		rank.sprites = new PackedSprite[] { Views.Child<PackedSprite>(rank.gameObject, "1"), Views.Child<PackedSprite>(rank.gameObject, "2"), Views.Child<PackedSprite>(rank.gameObject, "3") };

		GameObject root = new GameObject("Arc");
		// The arc follows the same rule as the unit info: it is activated only once its fields are
		// set.
		root.SetActive(false);
		root.AddComponent<Animation>();
		IgInfoArc arc = root.AddComponent<IgInfoArc>();
		Views.Set(arc, "rankPrefab", rank.gameObject);
		// The arc gets no slots.
		arc.slots = new IgInfoArc.Slot[0];
		Views.Fill(arc);
		root.SetActive(true);
		GameObject right = Views.Child(null, "RIGHT");
		// The "no money" message is moved under the right panel, which is where the arc's right
		// side holds it.
		Views.Get<IgNoMoneyMessage>(info, "message").transform.parent = right.transform;
		arc.SetupAdditionalPanels(info, Views.Button(null, "Back"), Views.Child(null, "LEFT"), right, false);
		return arc;
	}

	// The team page's arc around a soldier: his health; his health button opens his info there, with the price of his
	// next level; the upgrade button pays it and the soldier gains the level's upgrades (here health) and his rank,
	// kept in the profile
	[Fact]
	public void SoldiersInfoOpensFromTheArcAndUpgradesHim()
	{
		IgUnitInfo info = UnitInfo();
		IgInfoArc arc = Arc(info);
		// One frame lets the new components start before the test uses them.
		EngineHost.RunFrames(1);
		IgUnit soldier = Soldier("CHA_Assault_1");
		int money = IgPlayerProfile.i.money;
		int health = soldier.maxHealth;

		arc.Show(soldier, false, IgInfoArc.GUImenu.NONE);
		Views.Run(1f);
		Assert.Equal(health.ToString(), Views.Get<SpriteText>(arc, "countHEALTH").Text);
		Assert.False(info.IsShow);

		Views.Tap(Views.Get<IgGUIInputHelper>(arc, "buttonHEALTH"));
		Views.Run(2f);
		Assert.Equal(IgInfoArc.GUImenu.INFO, arc.CurrentState);
		Assert.True(info.IsShow);
		Assert.True(info.isUpgradeButtonVisible);
		// The first level costs 1000; once it is bought, the next one is priced at 2000.
		Assert.Equal("1000", Price(info));

		Views.Tap(info.button_upgrade);
		Views.Run(2f);
		Assert.Equal(money - 1000, IgPlayerProfile.i.money);
		Assert.Equal(1, IgPlayerProfile.i.GetUnitInfo("CHA_Assault_1").upgrades.level);
		// The first level adds 2 to the soldier's max health.
		Assert.Equal(health + 2, soldier.maxHealth);
		// After the first level the rank shown on the arc is 2.
		Assert.Equal(2, Views.Get<int>(Views.Get<IgUnitRankPrefab>(arc, "rank"), "_rank"));
		Assert.Equal("2000", Price(info));
	}

	// Each level the data offers comes with its upgrades: the machinegunner's first pays 1000 and brings him health
	// and the knife's upgrade
	[Fact]
	public void OfferedLevelOfASoldierIsPaidAndLandsInTheProfile()
	{
		IgUnitInfo info = UnitInfo();
		EngineHost.RunFrames(1);
		IgUnit soldier = Soldier("CHA_Machinegun_1");
		int money = IgPlayerProfile.i.money;
		int health = soldier.maxHealth;

		info.Show(soldier, IgUnitInfo.InfoButtonType.HEALTH, false);
		Views.Run(2f);
		Assert.Equal("1000", Price(info));
		Views.Tap(info.button_upgrade);
		Views.Run(2f);
		IgUnitUpgrades upgrades = IgPlayerProfile.i.GetUnitInfo("CHA_Machinegun_1").upgrades;
		Assert.Equal(money - 1000, IgPlayerProfile.i.money);
		Assert.Equal(1, upgrades.level);
		Assert.Equal(1, upgrades.FindSkill("s_knife").level);
		Assert.Equal(health + 2, soldier.maxHealth);
	}

	// A soldier the player has not hired yet: the button hires him for his price; with too little money the "no money"
	// message comes instead, and its cancel brings the button back
	[Fact]
	public void UpgradeButtonHiresASoldierWhenThereIsMoney()
	{
		IgUnitInfo info = UnitInfo();
		EngineHost.RunFrames(1);
		IgUnit scout = Soldier("CHA_Scout_2");
		IgNoMoneyMessage message = Views.Get<IgNoMoneyMessage>(info, "message");
		// Spending money minus 400 leaves exactly 400, which is under the 500 price.
		IgPlayerProfile.i.SpentMoney(IgPlayerProfile.i.money - 400, IgReasonForSpending.PurchaseUnit);
		Assert.False(IgPlayerProfile.i.UnitWasBuy("CHA_Scout_2"));

		info.Show(scout, IgUnitInfo.InfoButtonType.UNIT, false);
		Views.Run(2f);
		Assert.Equal("500", Price(info));
		Assert.Equal(IgLocalization.i.GetString(IgLocTag.GUI_HIRE), Views.Text(Views.Get<IgLocalized>(info, "button_upgrade_text")));
		Views.Tap(info.button_upgrade);
		Views.Run(1f);
		Assert.True(message.IsShow);
		// Showing the message takes no money.
		Assert.Equal(400, IgPlayerProfile.i.money);
		Views.Tap(message.noBtn);
		Views.Run(1f);
		Assert.False(message.IsShow);
		Assert.True(Views.Get<UIPanel>(info, "button_upgrade_panel").gameObject.activeSelf);

		// Adding 100 gives 500, exactly the price, so the hire leaves 0.
		IgPlayerProfile.i.AddMoneyMain(100);
		Views.Tap(info.button_upgrade);
		Views.Run(2f);
		Assert.Equal(0, IgPlayerProfile.i.money);
		Assert.True(IgPlayerProfile.i.UnitWasBuy("CHA_Scout_2"));
	}

	// The shop panel of the unit info scene (IgShopInfo) as the scene holds it: the item's name, description and icon,
	// its bonuses, the price and the buy button, the panels of the buttons, and the background that asks for a second tap
	static IgShopInfo ShopInfo(IgUnitInfo info)
	{
		// This is the background whose invisible control takes a tap beside the buy button.
		GameObject background = new GameObject("Background");
		background.AddComponent<UIPanel>();
		background.AddComponent<IgInvisibleControl>();
		background.AddComponent<IgBackground>();
		GameObject root = new GameObject("Shop");
		// The root is inactive while the fields are set, as in UnitInfo.
		root.SetActive(false);
		IgShopInfo shop = root.AddComponent<IgShopInfo>();
		shop.packs = new IgShopInfo.ShopPackButton[0];
		shop.panels = new UIPanel[] { Views.Child<UIPanel>(root, "Main") };
		shop.currPanels = new UIPanel[] { Views.Child<UIPanel>(root, "Currency") };
		shop.bonusIcon = new IgAutoSetupIcon[] { Views.Child<IgAutoSetupIcon>(root, "BonusIcon") };
		shop.bonusText = new SpriteText[] { Views.Child<SpriteText>(root, "BonusText") };
		shop.message = Views.Get<IgNoMoneyMessage>(info, "message");
		Views.Fill(shop);
		root.SetActive(true);
		return shop;
	}

	// The ammunition of a soldier in the shop panel: its price; the first tap on the buy button asks, a tap beside it
	// gives up, the second tap buys it for the soldier
	[Fact]
	public void AmmunitionIsBoughtOnTheSecondTap()
	{
		IgUnitInfo info = UnitInfo();
		IgShopInfo shop = ShopInfo(info);
		EngineHost.RunFrames(1);
		IgUnit soldier = Soldier("CHA_Assault_1");
		// 1000 is added to the start money before the test buys a 1500 item.
		IgPlayerProfile.i.AddMoneyMain(1000);
		int money = IgPlayerProfile.i.money;
		IgBackground background = IgBackground.i;

		shop.StandartShow(soldier, "w_assault_rifle_2", IgAmmunitionListPanel.ShopListState.WEAPONS_ALL, false);
		Views.Run(1f);
		Assert.Equal("1500", shop.bigPrice.Text);
		Assert.Equal(IgLocalization.i.GetString(IgLocTag.GUI_BUY_WEAPON), Views.Text(shop.ammoText));

		Views.Tap(shop.ammoButton);
		Views.Run(0.5f);
		Assert.True(background.isShown);
		Assert.Equal(IgLocalization.i.GetString(IgLocTag.GUI_MP_CONFIRM), Views.Text(shop.ammoText));
		// A tap on the background gives up the purchase and spends nothing.
		Views.Tap(background.GetComponent<IgInvisibleControl>());
		Views.Run(0.5f);
		Assert.False(background.isShown);
		Assert.Equal(money, IgPlayerProfile.i.money);

		Views.Tap(shop.ammoButton);
		Views.Run(0.5f);
		// The second tap on the same button is the one that buys.
		Views.Tap(shop.ammoButton);
		Views.Run(1f);
		Assert.Equal(money - 1500, IgPlayerProfile.i.money);
		Assert.True(IgPlayerProfile.i.AmmunitionWasBuyed("w_assault_rifle_2"));
		Assert.False(background.isShown);
		// Once the item is bought, the big button panel hides.
		Assert.False(shop.bigButtonPanel.gameObject.activeSelf);
	}
}
