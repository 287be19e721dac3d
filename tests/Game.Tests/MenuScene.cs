using System.Collections.Generic;
using UnityEngine;

// The main menu scene and the screens it holds, each built as the scene holds it (MenuViews has the parts): the
// options screen, the chest storage with the menu's chest button, the item shop with the menu's shop button, the
// missions screen, the team page, the button bar of the main menu (IgDemoMainMenu_Logic) and the main menu logic
// over them, the challenges button, and the loading screen the start scene leaves behind.
public static class MenuScene
{
	public const string name = "MainMenu_mobile";

	// The whole main menu scene, loaded as the game loads it after the start (the loading screen is already up) or
	// back from a mission (its parameters kept by the mission loader)
	public static IgMainMenu_Logic Load(IgMissionParameters fromMission = null)
	{
		// Always assigned, null included, so parameters left by an earlier load never reach a
		// start-path load.
		IgMissionLoader.Parameters = fromMission;
		MenuViews.HintsSeen();
		IgApp.SkipDefaultStart();
		// The loading screen is up before the level loads, as the start scene leaves it.
		LoadingUI();
		EngineHost.levels.Add(name);
		// The scene is built only when EngineHost loads the level, not here.
		EngineHost.scenes[name] = () => MainMenu();
		EngineHost.LoadScene(name);
		// Finds the logic built by MainMenu during the load above.
		return Object.FindObjectOfType<IgMainMenu_Logic>();
	}

	// The scene's objects: the GUI services, the fade, the input extensions and the notifications, the screens,
	// and the main menu logic with its screens and the panels it hides away from the main screen
	public static IgMainMenu_Logic MainMenu()
	{
		GameObject gui = new GameObject("GUIManager");
		gui.AddComponent<IgGUIManager>();
		gui.AddComponent<IgIconsManager>();
		MenuViews.Background();
		new GameObject("EventSystem").AddComponent<UI4.EventSystemExtensions>();
		MenuViews.Fill(new GameObject("Notification").AddComponent<IgNotificationUI>());
		MenuViews.Fill(new GameObject("MoneyGemsPanel").AddComponent<IgMainMenu_Logic_MoneyGemsPanel>());
		ChallengePanel();
		Options(OptionsTab(IgOptionsMenu.OptionState.GENERAL, IgOptionsSlider.OPTIONTYPE.MUSIC));
		ChestStorage();
		ShopButton();

		GameObject root = new GameObject("MainMenu");
		// Inactive until every field and screen is wired, so the components' startup on activation
		// at the end sees them all.
		root.SetActive(false);
		IgMainMenu_Logic logic = root.AddComponent<IgMainMenu_Logic>();
		logic.missionsLogic = Missions(root);
		logic.teamLogic = Team(root);
		logic.demoLogic = DemoMenu(root);
		logic.noMainPanels = MenuViews.Panels(root, "NoMain");
		GameObject ui4 = Views.Child(root, "UI4");
		// The UI4 menu stays inactive; the menu logic gets it only by field name.
		ui4.SetActive(false);
		MenuViews.Set(logic, "menuUI4", ui4.AddComponent<QuataNor.UI.IgMainMenuUI>());
		MenuViews.Set(logic, "camsNoUI4", Views.Child(root, "Cameras"));
		MenuViews.Set(logic, "camsUI4", Views.Child(root, "CamerasUI4"));
		root.SetActive(true);
		return logic;
	}

	// The challenges button with its panel; the list of challenges it opens (not opened here) waits inactive
	public static IgChallengePanel ChallengePanel()
	{
		GameObject root = new GameObject("ChallengePanel");
		IgChallengePanel panel = root.AddComponent<IgChallengePanel>();
		GameObject list = Views.Child(root, "ChallengeList");
		// The challenge list waits inactive; nothing here opens it.
		list.SetActive(false);
		panel.challengeList = list.AddComponent<IgChallengeList>();
		MenuViews.Fill(panel);
		return panel;
	}

	// The loading screen: created at the start from its prefab, kept over level loads; it is up when a scene loads
	public static IgLoadingUI LoadingUI()
	{
		// The same prefab-built screen as in the loading screen tests.
		return LoadingScreenTests.Create();
	}

	#region Options

	// The options screen: the background and the general panel with the back button, and a tab for each option
	// state, each with its tab button, its panel and the scroll list its option rows (list item prefabs, each with
	// an IgOptionsSlider) go into
	public static IgOptionsMenu Options(params IgOptionsMenu.OptionTab[] tabs)
	{
		GameObject root = new GameObject("Options");
		IgOptionsMenu menu = root.AddComponent<IgOptionsMenu>();
		menu.parentPanels = MenuViews.Panels(root, "Background");
		UIPanel general = MenuViews.Panel(root, "General");
		menu.generalPanels = new UIPanel[] { general };
		menu.backBtn = Views.Button(general.gameObject, "Back");
		// The tabs are built with no parent. Here each tab button goes under the general panel and
		// each state panel under the options root.
		foreach(IgOptionsMenu.OptionTab tab in tabs)
		{
			tab.tabButton.transform.parent = general.transform;
			tab.statePanels[0].transform.parent = root.transform;
		}
		menu.tabs = tabs;
		return menu;
	}

	public static IgOptionsMenu.OptionTab OptionsTab(IgOptionsMenu.OptionState state, params IgOptionsSlider.OPTIONTYPE[] rows)
	{
		IgOptionsMenu.OptionTab tab = new IgOptionsMenu.OptionTab();
		tab.state = state;
		tab.tabPlatform = IgOptionsMenu.OptionTab.TabPlatform.ALL;
		// No parent yet; Options moves this button under the general panel.
		tab.tabButton = MenuViews.Toggle(null, "Tab " + state);
		// No parent yet; Options moves this panel under the options root.
		UIPanel panel = MenuViews.Panel(null, "Panel " + state);
		tab.statePanels = new UIPanel[] { panel };
		tab.stateList = Views.Child(panel.gameObject, "List").AddComponent<UIScrollList>();
		tab.stateContainers = new List<UIListItemContainer>();
		foreach(IgOptionsSlider.OPTIONTYPE type in rows)
			tab.stateContainers.Add(OptionRow(type));
		return tab;
	}

	// An option row prefab: the list item with the option's slider; the slider prefab (an EZ slider with its click
	// helper, which lays an empty button over it) and the knob prefab (its icon and text)
	static UIListItemContainer OptionRow(IgOptionsSlider.OPTIONTYPE type)
	{
		GameObject row = MenuViews.Prefab("Row " + type);
		UIListItemContainer container = row.AddComponent<UIListItemContainer>();
		IgOptionsSlider option = Views.Child(row, "Option").AddComponent<IgOptionsSlider>();
		option.sliderType = type;

		GameObject slider = MenuViews.Prefab("Slider");
		// The slider gets a nonzero size of 100 by 10.
		slider.AddComponent<UISlider>().SetSize(100f, 10f);
		GameObject empty = MenuViews.Prefab("EmptyButton");
		empty.AddComponent<BoxCollider>();
		// The click helper lays this empty button over the slider, so the button is created as
		// part of the slider prefab.
		slider.AddComponent<IgSliderClickHelper>().emptyButtonPrefab = empty.AddComponent<UIButton>();
		option.slider_prefab = slider;

		GameObject knob = MenuViews.Prefab("Knob");
		Views.Child(knob, "Icon").AddComponent<SimpleSprite>();
		MenuViews.Text(knob, "Value");
		option.slider_knob_prefab = knob;
		return container;
	}

	#endregion

	#region Chest storage

	// The chest storage: its panels for each step (storage, confirmations, the roulette, results, no money), the
	// chest button prefab and a placement for each chest slot, the step buttons, the roulette dialog, the texts and
	// icons; and the menu's chest button, which opens it
	public static IgChestStorageButton ChestStorage()
	{
		GameObject root = new GameObject("ChestStorage");
		IgChestStorage storage = root.AddComponent<IgChestStorage>();
		storage.COINS_tag = "MESS_NO_COINS";
		storage.GEMS_tag = "MESS_NO_GEMS";
		UIPanel basePanel = MenuViews.Panel(root, "Base");
		storage.basePanels = new UIPanel[] { basePanel };
		GameObject b = basePanel.gameObject;
		storage.chestStoragePanels = MenuViews.Panels(b, "Storage");
		storage.chestOpenResultPanels = MenuViews.Panels(b, "OpenResult");
		storage.chestOpenConfirmPanels = MenuViews.Panels(b, "OpenConfirm");
		storage.chestRemoveResultPanels = MenuViews.Panels(b, "RemoveResult");
		storage.chestRemoveConfirmPanels = MenuViews.Panels(b, "RemoveConfirm");
		storage.chestRandomPanels = MenuViews.Panels(b, "Random");
		storage.noMoneyPanels = MenuViews.Panels(b, "NoMoney");

		GameObject chest = MenuViews.Prefab("ChestButton");
		MenuViews.Toggle(chest, "button");
		Views.Label(chest, "chestName");
		MenuViews.Icon(chest, "chestIcon");
		MenuViews.Icon(chest, "currIcon");
		MenuViews.Text(chest, "priseText");
		Views.Child(chest, "noChestObject");
		storage.chestButtonPrefab = chest;
		// The chest buttons go into the first storage panel, the same panel that holds the
		// placements.
		storage.chestButtonsContainer = storage.chestStoragePanels[0];
		// One placement per chest slot, named Place0 up to Place(LOOT_CAP - 1).
		storage.chestButtons = new IgChestStorage.ChestButton[IgPlayerProfile.LOOT_CAP];
		for(int i = 0; i < storage.chestButtons.Length; i++)
			storage.chestButtons[i] = new IgChestStorage.ChestButton { placement = Views.Child(storage.chestStoragePanels[0].gameObject, "Place" + i) };

		storage.openChestButton = Views.Button(storage.chestStoragePanels[0].gameObject, "Open");
		storage.removeChestButton = Views.Button(storage.chestStoragePanels[0].gameObject, "Remove");
		storage.openChestConfirmButton = Views.Button(storage.chestOpenConfirmPanels[0].gameObject, "OpenConfirm");
		storage.removeChestButtonConfirm = Views.Button(storage.chestRemoveConfirmPanels[0].gameObject, "RemoveConfirm");
		storage.stopButton = Views.Button(storage.chestRandomPanels[0].gameObject, "Stop");
		storage.closeButton = Views.Button(b, "Close");
		storage.toshopButton = Views.Button(b, "ToShop");

		GameObject slotsGo = Views.Child(storage.chestRandomPanels[0].gameObject, "Slots");
		storage.slots = slotsGo.AddComponent<IgChestSlotsDialog>();
		// Three roulette slots; the frames are an empty array, not null.
		storage.slots.slotIcons = new IgAutoSetupIcon[] { MenuViews.Icon(slotsGo, "Slot0"), MenuViews.Icon(slotsGo, "Slot1"), MenuViews.Icon(slotsGo, "Slot2") };
		storage.slots.slotFrames = new PackedSprite[0];
		storage.soundOpenChest = b.AddComponent<AudioSource>();
		storage.soundLoseChest = b.AddComponent<AudioSource>();
		MenuViews.Fill(storage, b);

		GameObject buttonRoot = new GameObject("ChestStorageButton");
		IgChestStorageButton chestButton = buttonRoot.AddComponent<IgChestStorageButton>();
		chestButton.storage = storage;
		UIPanel left = MenuViews.Panel(buttonRoot, "Left");
		chestButton.panelsLeft = new UIPanel[] { left };
		chestButton.buttonLeft = Views.Button(left.gameObject, "Chest");
		chestButton.chestIconLeft = MenuViews.Icon(left.gameObject, "ChestIcon");
		chestButton.CharacterCamera = new GameObject("CharacterCamera").AddComponent<Camera>();
		return chestButton;
	}

	#endregion

	#region Item shop

	// The menu's shop button (IgShopItemButton) with the shop prefab it puts under its parent. The prefab: the item
	// list (a scroll list, a list item with one place and the item button prefab: button, icon, count, marks), the
	// info and buy panels with the three pack buttons, the single and the combine button, the shop and workshop tabs,
	// the no-money message prefab and the workshop's recipe list.
	public static IgShopItemButton ShopButton()
	{
		GameObject buttonRoot = new GameObject("ShopItemButton");
		IgShopItemButton shopButton = buttonRoot.AddComponent<IgShopItemButton>();
		shopButton.panel = MenuViews.Panel(buttonRoot, "Panel");
		shopButton.button = Views.Button(shopButton.panel.gameObject, "Button");
		shopButton.parentShop = Views.Child(buttonRoot, "Shops");
		shopButton.prefabShop = ShopPrefab();
		MenuViews.Fill(shopButton);
		return shopButton;
	}

	static GameObject ShopPrefab()
	{
		GameObject root = MenuViews.Prefab("Shop");
		IgShopListItem list = root.AddComponent<IgShopListItem>();
		list.scrollList = Views.Child(root, "Items").AddComponent<UIScrollList>();
		list.containerPrefab = ListContainerPrefab();
		// The first icon is "icon", so ListButtonPrefab also adds the count text.
		list.buttonPrefabs = new GameObject[] { ListButtonPrefab("icon", "modificator", "green") };
		list.buttonThree = new IgShopListItem.ButtonThree[] { BuyButton(root, "Buy0"), BuyButton(root, "Buy1"), BuyButton(root, "Buy2") };
		list.buttonSingle = BuyButton(root, "BuySingle");
		list.buttonCombine = BuyButton(root, "Combine");
		// The real no-money prefab, loaded from resources.
		list.prefabNoMoney = Resources.Load<GameObject>("Prefabs/UI/Combat/NoMoney");

		GameObject recipesRoot = Views.Child(root, "Recipes");
		IgShopListRecipeItem recipes = recipesRoot.AddComponent<IgShopListRecipeItem>();
		recipes.scrollList = Views.Child(recipesRoot, "List").AddComponent<UIScrollList>();
		recipes.containerPrefab = ListContainerPrefab();
		// The first icon is not "icon", so the recipe button gets no count text from
		// ListButtonPrefab; its own counts are added below.
		GameObject recipeButton = ListButtonPrefab("itemIcon", "itemRecipeTo", "moneyRecipeToIcon");
		foreach(string text in new string[] { "kolvoItemRecipeFrom", "kolvoItemRecipeTo", "moneyRecipeTo", "unknowItemRecipeTo", "countFromItems", "countToItems" })
			MenuViews.Text(recipeButton, text);
		Views.Child(recipeButton, "convertArrow").AddComponent<PackedSprite>().SetSize(10f, 10f);
		recipes.buttonPrefabs = new GameObject[] { recipeButton };
		// The recipe list is set by field name, not through a public field.
		MenuViews.Set(list, "recipeList", recipes);
		MenuViews.Fill(list);
		return root;
	}

	static GameObject ListContainerPrefab()
	{
		GameObject container = MenuViews.Prefab("Container");
		container.AddComponent<UIListItemContainer>();
		Views.Child(container, "place_0");
		return container;
	}

	// A list button prefab: the button and the named icons (and, for an item, its count)
	static GameObject ListButtonPrefab(params string[] icons)
	{
		GameObject button = MenuViews.Prefab("ListButton");
		MenuViews.Toggle(button, "button");
		foreach(string icon in icons)
			MenuViews.Icon(button, icon);
		// The first name decides the count text, so at least one icon name must be given.
		if(icons[0] == "icon")
			MenuViews.Text(button, "count");
		return button;
	}

	static IgShopListItem.ButtonThree BuyButton(GameObject root, string name)
	{
		IgShopListItem.ButtonThree buy = new IgShopListItem.ButtonThree();
		MenuViews.Fill(buy, Views.Child(root, name));
		return buy;
	}

	#endregion

	#region Missions

	// The missions screen: a button for each mission pack of the game data (its button, its marks and its tapped
	// back), the mission list with the mission button prefab, the map picture, the paged mission text, the
	// character icons, the price panels, the buy button and the no-money message; the rest of its panels, buttons
	// and texts wired as the scene wires them
	public static IgMissions_Logic Missions(GameObject parent)
	{
		GameObject root = Views.Child(parent, "Missions");
		IgMissions_Logic missions = root.AddComponent<IgMissions_Logic>();
		GameObject packs = Views.Child(root, "Packs");
		// One button per pack: ELDEDEX, KNDR and SOMA. TUTOR has no button.
		missions.packButtons = new IgMissions_Logic.PackButton[]
		{
			PackButton(packs, IgDatabase.MissionPack.Ident.ELDEDEX),
			PackButton(packs, IgDatabase.MissionPack.Ident.KNDR),
			PackButton(packs, IgDatabase.MissionPack.Ident.SOMA)
		};

		GameObject mission = MenuViews.Prefab("MissionButton");
		mission.AddComponent<UIListItemContainer>();
		MenuViews.Toggle(mission, "Button");
		MenuViews.Text(mission, "_name");
		MenuViews.Icon(mission, "Mark");
		MenuViews.Panel(mission, "HideEffect");
		missions.prefabMB = mission;

		missions.imaps = MenuViews.Sprite(root, "Map", "default", "CAP");
		missions.idesc = Views.ListText(root, "Description");
		GameObject characters = Views.Child(root, "Characters");
		// Three character icons, named 0 to 2.
		missions.characters = new IgAutoSetupIcon[] { MenuViews.Icon(characters, "0"), MenuViews.Icon(characters, "1"), MenuViews.Icon(characters, "2") };
		missions.priceBuy = PackPrice(root, "PriceBuy");
		missions.priceUnlock = PackPrice(root, "PriceUnlock");
		missions.priceUnlockSmall = PackPrice(root, "PriceUnlockSmall");
		missions.noMoneyMessage = MenuViews.NoMoneyMessage(root);
		MenuViews.Fill(missions);
		return missions;
	}

	static IgMissions_Logic.PackButton PackButton(GameObject parent, IgDatabase.MissionPack.Ident id)
	{
		GameObject obj = Views.Child(parent, id.ToString());
		Views.Button(obj, "Button");
		MenuViews.Icon(obj, "mod_l");
		MenuViews.Icon(obj, "mod_r");
		MenuViews.Icon(obj, "mod_d");
		Views.Child(obj, "tap_back").AddComponent<SimpleSprite>();
		return new IgMissions_Logic.PackButton { obj = obj, id = id };
	}

	static IgMissions_Logic.PackPriceInfo PackPrice(GameObject parent, string name)
	{
		IgMissions_Logic.PackPriceInfo price = new IgMissions_Logic.PackPriceInfo();
		MenuViews.Fill(price, Views.Child(parent, name));
		return price;
	}

	#endregion

	#region Main menu buttons

	// The main menu's button bar: the title, the panel of the buttons (play, hot-seat, options, achievements,
	// credits, guide, comics, exit with its placement), the version texts, the links, the character camera, the
	// background, and one place of menu characters (the player's assault and sniper) with its panel
	public static IgDemoMainMenu_Logic DemoMenu(GameObject parent)
	{
		GameObject root = Views.Child(parent, "DemoMenu");
		IgDemoMainMenu_Logic demo = root.AddComponent<IgDemoMainMenu_Logic>();
		UIPanel buttons = MenuViews.Panel(root, "Buttons");
		MenuViews.Set(demo, "buttonsAll", new UIPanel[] { buttons });
		GameObject b = buttons.gameObject;
		demo.playbtn = Views.Button(b, "Play");
		// The hot-seat button is built always; the menu is what removes it when no hot-seat
		// mission is open.
		demo.playHSbtn = Views.Button(b, "HotSeat");
		demo.options = Views.Button(b, "Options");
		demo.creditsBtn = Views.Button(b, "Credits");
		demo.achcenter = Views.Button(b, "Achievements");
		demo.guide = Views.Button(b, "Guide");
		demo.comics = Views.Button(b, "Comics");
		demo.exitButton = Views.Button(b, "Exit");
		demo.exitButton.gameObject.AddComponent<IgPlacement>();
		demo.CharMainCam = Views.Child(root, "CharacterCamera").AddComponent<Camera>();

		IgDemoMainMenu_Logic.UnitsPlace place = new IgDemoMainMenu_Logic.UnitsPlace();
		GameObject units = Views.Child(root, "Units");
		// The two places are named after the character idents.
		MenuViews.Set(place, "unitsPlaces", new GameObject[] { Views.Child(units, "CHA_Assault_1"), Views.Child(units, "CHA_Sniper_1") });
		// The place is the only entry, with probability 1, tied to the TUTOR pack.
		place.probability = 1;
		place.packProp = IgDatabase.MissionPack.Ident.TUTOR;
		demo.unitPlaces = new IgDemoMainMenu_Logic.UnitsPlace[] { place };
		IgDemoMainMenu_Logic.PlacePanels panels = new IgDemoMainMenu_Logic.PlacePanels();
		panels.panels = MenuViews.Panels(root, "PlacePanel");
		panels.animations = new Animation[0];
		// The place panels match the unit place: one entry, TUTOR, probability 1.
		panels.packProp = IgDatabase.MissionPack.Ident.TUTOR;
		panels.probability = 1;
		panels.backgroundTexture = "Tutor";
		demo.placePanels = new IgDemoMainMenu_Logic.PlacePanels[] { panels };
		MenuViews.Fill(demo);
		return demo;
	}

	#endregion

	#region Team

	// The team page under the menu, with the unit arc menu and the unit info it finds beside it (under the same
	// parent): the carousel of three places for the unit models and its camera, the icon list of the characters
	// (laid across, as IgTeamIconList sizes it by element widths; a list item prefab: the toggle, the marks, the
	// icon, the selection back and its own panel), the three "slide here" places (each with its empty button), the
	// GO button, the message panel and the rest of its panels
	public static IgTeam_Logic Team(GameObject parent)
	{
		GameObject root = Views.Child(parent, "Team");
		IgTeam_Logic team = root.AddComponent<IgTeam_Logic>();
		GameObject carouselGo = Views.Child(root, "Carousel");
		team.carousel = carouselGo.AddComponent<IgTeamCarousel>();
		team.carousel.centerPoint = Views.Child(carouselGo, "Center");
		team.carousel.rightPoint = Views.Child(carouselGo, "Right");
		team.carousel.leftPoint = Views.Child(carouselGo, "Left");

		GameObject iconsGo = Views.Child(root, "Icons");
		team.iconList = iconsGo.AddComponent<IgTeamIconList>();
		team.iconList.parentPanel = MenuViews.Panel(iconsGo, "Panel");
		team.iconList.rotatePanel = MenuViews.Panel(team.iconList.parentPanel.gameObject, "Rotate");
		team.iconList.scrollList = Views.Child(team.iconList.rotatePanel.gameObject, "List").AddComponent<UIScrollList>();
		// Horizontal, because IgTeamIconList lays the icons across by element widths.
		team.iconList.scrollList.orientation = UIScrollList.ORIENTATION.HORIZONTAL;
		GameObject icon = MenuViews.Prefab("TeamIcon");
		icon.AddComponent<UIListItemContainer>();
		GameObject iconPanel = MenuViews.Panel(icon, "IconPanel").gameObject;
		Views.Child(iconPanel, "Border").AddComponent<UIStateToggleBtn>();
		MenuViews.Sprite(iconPanel, "modificator", "buy", "none", "block");
		MenuViews.Sprite(iconPanel, "is_draggable", "Default");
		MenuViews.Text(iconPanel, "modtext");
		MenuViews.Text(iconPanel, "modtextBig");
		foreach(string sprite in new string[] { "back", "icon", "border_white" })
			Views.Child(iconPanel, sprite).AddComponent<SimpleSprite>().SetSize(10f, 10f);
		team.iconList.prefabScroolComponent = icon;
		MenuViews.Fill(team.iconList);

		GameObject places = Views.Child(root, "SlideHere");
		// Three places; the array size and the loop bound must stay equal.
		team.slideHereElements = new IgSlideHereElement[3];
		for(int i = 0; i < 3; i++)
		{
			GameObject place = Views.Child(places, "Place" + i);
			IgSlideHereElement element = place.AddComponent<IgSlideHereElement>();
			element.emptyBtn = Views.Child(place, "Empty").AddComponent<UIButton>();
			// The empty button gets a collider of its own.
			element.emptyBtn.gameObject.AddComponent<BoxCollider>();
			MenuViews.Fill(element);
			team.slideHereElements[i] = element;
		}
		team.goPanel = MenuViews.Panel(root, "GoPanel");
		team.goButton = MenuViews.Toggle(team.goPanel.gameObject, "Go");
		MenuViews.Fill(team);

		// The arc menu and the unit info go under the parent, beside the team page, where the team
		// finds them.
		InfoArc(parent);
		UnitInfo(parent);
		return team;
	}

	// The unit arc menu: its panels, buttons, counts and icons, the rank prefab (an IgUnitRankPrefab) and no item slots
	static IgInfoArc InfoArc(GameObject parent)
	{
		GameObject root = Views.Child(parent, "InfoArc");
		IgInfoArc arc = root.AddComponent<IgInfoArc>();
		GameObject rank = MenuViews.Prefab("Rank");
		MenuViews.Fill(rank.AddComponent<IgUnitRankPrefab>());
		MenuViews.Set(arc, "rankPrefab", rank);
		// An empty array, so the arc menu has no item slots rather than a null list.
		arc.slots = new IgInfoArc.Slot[0];
		MenuViews.Fill(arc);
		return arc;
	}

	// The unit info: its panels, the paged description, the stats list, the upgrade button and its no-money message
	static IgUnitInfo UnitInfo(GameObject parent)
	{
		GameObject root = Views.Child(parent, "UnitInfo");
		IgUnitInfo info = root.AddComponent<IgUnitInfo>();
		MenuViews.Set(info, "desc_text", Views.ListText(root, "Description"));
		MenuViews.Set(info, "message", MenuViews.NoMoneyMessage(root));
		MenuViews.Fill(info);
		return info;
	}

	#endregion
}
