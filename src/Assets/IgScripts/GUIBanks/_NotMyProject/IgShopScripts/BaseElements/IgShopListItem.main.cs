/*
 * Drives the shop screen in two modes: Shop, a list of item rows, and Workshop, a recipe list
 * owned by recipeList. Start builds the item list from the database, wires the buttons and hides
 * every panel at once. StandartShow picks the mode, fills the left list and selects an item, and
 * UpdateRight refreshes the info panel and buy buttons. Buy buttons carry a BuyButtonMode state:
 * ShowButtonThree sets it and brings panels in, and HideButtonThree resets it to None and
 * dismisses them. Purchases and recipe use refresh the lists and queue upgrade effects.
 * StandartHide reverses the show and can run a callback once the left panel is dismissed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class IgShopListItem : IgDragableScrollList<IgShopListItem.ItemScroll>
{
	/// <summary>
	/// Fallback selection when neither the caller, the current selection nor the last selection
	/// gives an id.
	/// </summary>
	private const string defaultItem = "i_medikit_1";

	/// <summary>
	/// Built once in Start. It holds every eligible item whether or not it is currently shown; the
	/// show flag is checked at each use.
	/// </summary>
	private	List<Item> all;
	private int count;
	/// <summary>
	/// Current selection in Shop mode. StandartHide clears it unless saveLastItem is set, and
	/// ImmediateHide always clears it.
	/// </summary>
	private Item activ = null;   //! выбранный предмет
	/// <summary>
	/// Id of the item selected the last time the shop was open.
	/// </summary>
	private string lastSelectedItem;
	/// <summary>
	/// Copied from StandartShow's autoClose. A row click or combine click clears it; if it is still
	/// set after a purchase, the shop closes 0.7 seconds later.
	/// </summary>
	private bool autoHide;
	/// <summary>
	/// Item ids whose rows should play the upgrade effect on the next UpdateItemsList. That pass
	/// clears the list, so each effect plays once.
	/// </summary>
	private List<string> needAnimationItem;

	/// <summary>
	/// Effect objects paired with the row they sit on. ItemScroll.SetInfo fills this list, and
	/// LateUpdate prunes it.
	/// </summary>
	private readonly List<IgPair<GameObject,ItemScroll>> animatedItems = new List<IgPair<GameObject, ItemScroll>>();

	private static readonly IgLocalizationTag alchbuy = IgLocTag.GUI_ALCHEMYGEM_BUY;

	public	List<Item>		All { get { return all; } }
	/// <summary>
	/// Guards StandartShow and StandartHide against running twice in a row.
	/// </summary>
	public	bool			isActive { get; private set; }

	public	UIPanel			panelLeft;
	public	UIPanel[]		panelAlpha;
	public	UIPanel			panelBack;
	public	IgGUIInputHelper	buttonBack;

	/// <summary>
	/// Callback passed to StandartShow. On a hide with doAfter, it is attached to the left panel's
	/// dismissal and then dropped here.
	/// </summary>
	System.Action afterClose;

	private	bool			fromUnitInfo;	// Вызов был периодом итемов юнита (нажали кнопку юнита), а не из игры или основного меню

	[SerializeField]
	private UIPanel panelUp;

	[SerializeField]
	private IgGUIInputHelper buttonShop;

	[SerializeField]
	private IgGUIInputHelper buttonWorkshop;

	[SerializeField]
	[LocalizationField("ShopModeLabel")]
	private IgLocalized modeLabel;

	[SerializeField]
	[LocalizationField("ShopSelectLabel")]
	private IgLocalized selectLabel;

	[SerializeField]
	private UIPanel panelRecipesList;

	public	UIPanel			panelRight;
	public	SpriteText		label;
	public	SpriteText		desc;
	[SerializeField] private IgAutoSetupIcon			iconItem;
	[SerializeField] private SpriteText					iconItemUnknown;
	public	ButtonThree[]	buttonThree;
	public	ButtonThree		buttonSingle;
	public	ButtonThree		buttonCombine;
	public	UIPanel			panelBuy3Bg;
	public	UIPanel			panelBuy3Info;
	public	UIPanel			panelBuy1Bg;
	public	UIPanel			panelBuy1Info;
	public	UIPanel			panelCombineBg;

	public	GameObject			centrePlashka;
	public	GameObject			centrePlashkaPosNoRecipe;
	public	GameObject			centrePlashkaPosYesRecipe;
	public	Sprite				panelNoRecipe;
	public	IgAutoSetupIcon[]	iconsMoneyNoRecipe;
	public	GameObject			blackBg;
	[LocalizationField("BlackPlashkaText")] public SpriteText blackText;
	public	GameObject		parentNoMoney;
	public	GameObject		prefabNoMoney;
	private					IgNoMoneyMessage	messageNoMoney;
	/// <summary>
	/// None means no buy panels are shown. OnePack uses the single-button panels, TreePack the
	/// three-button panels, and Convert the combine background with the single info panel.
	/// </summary>
	enum BuyButtonMode { None, OnePack, TreePack, Convert }
	enum Mode { Shop,Workshop }
	private	Mode			currentMode = Mode.Shop;
	/// <summary>
	/// False after any hide, so the first UpdateRight after showing applies instantly instead of
	/// animating.
	/// </summary>
	private	bool			shownRightInfo;
	BuyButtonMode	buyButtonMode;

	[SerializeField]
	private	IgShopListRecipeItem recipeList;

	/// <summary>
	/// Left panel of the current mode. Dismissing it before currentMode changes hides the old
	/// mode's panel.
	/// </summary>
	UIPanel selectLeftPanel {
		get {
			switch ( currentMode ) {
			case Mode.Shop:
				return panelLeft;
			case Mode.Workshop:
				return panelRecipesList;
			}
			return panelLeft;
		}
	}

	/// <summary>
	/// Guarded by wasStarted so the setup runs once. StandartShow calls it when the shop is opened
	/// before Unity started it.
	/// </summary>
	public override void Start()
	{
		if ( wasStarted )
			return;
		base.Start();
		//
		activ = null;
		afterClose = null;
		needAnimationItem = new List<string>();
		//
		GameObject obj = Radical.AddChild(parentNoMoney, prefabNoMoney.transform);
		IgNoMoneyMessage[] noMessage = obj.GetComponentsInChildren<IgNoMoneyMessage>(true);
		if (noMessage != null && noMessage.Length == 1)
			messageNoMoney = noMessage[0];
		//
		buttonBack.Clicked = StandartHide;
        buttonBack.SetBackButton(true);
		for ( int i = 0; i<buttonThree.Length; i++ ) {
			// Copies the loop index. Without the copy, every lambda would share the loop variable
			// and see buttonThree.Length after the loop ends.
			int n = i;
			buttonThree[i].button.ClickedControl = (b) => ButtonThreeClick(b, n);
		}
		// The single button buys pack 0, the same as the first of the three buttons.
		buttonSingle.button.ClickedControl = b => ButtonThreeClick(b, 0);
		buttonCombine.button.Clicked = ButtonCombineClick;
		buttonShop.Tap = true;
		buttonShop.Clicked = OnShopClick;
		buttonWorkshop.Tap = false;
		buttonWorkshop.Clicked = OnWorkshopClick;
		//
		List<IgDatabase.ShopItem>	inventory = IgSingletonClassic<IgDatabase>.i.AllShopItems;
		all = new List<Item>();
		// Заполнение, заметьте только то, что в инвентаре
		for ( int i = 0; i<inventory.Count; i++ ) {
			IgDatabase.ShopItem	sho = inventory[i];
			if ( sho==null )
				continue;
			// Only items, recipers, openers and grind entries enter the shop list; other shop item
			// kinds are left out.
			if ( sho.IsItem(false) || (sho.IsReciper()) || (sho.IsOpener()) || (sho.IsGrind()) )
				all.Add(new Item(sho));
		}
		SetDragable();
		//
		if ( recipeList != null )
			recipeList.onSelectRecipe += UpdateRight;
		// Starts hidden, without animation, until StandartShow is called.
		ImmediateHide();
	}

	/// <summary>
	/// Runs only when the unit info scene exists. It brings in that scene's back panel and enables
	/// its back camera. The camera depth is set 0.001 below the combat UI camera, and the old depth
	/// is saved for AfterHideBackground.
	/// </summary>
	void ShowBackground()
	{
		// показываем фон под меню, чтобы он перезаграждал реинкарнацию и тд.
		if ( IgSingletonMonoBehaviour<IgUnitInfoScene>.isInstantiated ) {
			backgroundPanel = IgSingletonMonoBehaviour<IgUnitInfoScene>.i.BackPanel;
			backgroundPanel.SetDuration(0.3f);
			backgroundPanel.DismissImmediate();
			backgroundPanel.BringIn();
			//
			backCameraDepth = IgSingletonMonoBehaviour<IgUnitInfoScene>.i.backCamera.depth;
			IgSingletonMonoBehaviour<IgUnitInfoScene>.i.backCamera.depth = IgSingletonMonoBehaviour<IgCombatUI>.i.camera.depth-0.001f;
			IgSingletonMonoBehaviour<IgUnitInfoScene>.i.backCamera.enabled = true;
		}
	}

	void HideBackground()
	{
		// убираем фон под меню, чтобы он перезаграждал реинкарнацию и тд.
		if ( backgroundPanel==null ) {
			return;
		}
		// Camera restore waits until the panel has finished dismissing. The handler unsubscribes
		// itself, so it runs once per hide.
		backgroundPanel.onDismissed += AfterHideBackground;
		backgroundPanel.Dismiss();
	}

	float	backCameraDepth;
	void AfterHideBackground()
	{
		backgroundPanel.onDismissed -= AfterHideBackground;
		IgSingletonMonoBehaviour<IgUnitInfoScene>.i.backCamera.depth = backCameraDepth;
		IgSingletonMonoBehaviour<IgUnitInfoScene>.i.backCamera.enabled = false;
		backgroundPanel = null;
	}

	UIPanel	backgroundPanel;

	/// <summary>
	/// Reopens with the current selection, or the default item, and keeps the pending afterClose
	/// callback.
	/// </summary>
	void ShowAfterMoneyShopBack()
	{
		StandartShow( activ==null ? defaultItem : activ.raw.id, false,afterClose, false, false);
	}

	// functionAfterClose вызывается после завершения hide анимации меню
	public	void		StandartShow( string idItem, bool autoClose, System.Action functionAfterClose, bool fromUnitInfo, bool forceShopMode )
	{
		if ( isActive )
            return;
		//
		isActive = true;
		this.fromUnitInfo = fromUnitInfo;
		//
		if ( !wasStarted ) {
			Start();
		}
		if (forceShopMode) {
			currentMode = Mode.Shop;
		}
		//
		IgSingletonClassic<IgPlayerProfile>.instance.UpdateShopListForMissionProgress(false);
		if ( !fromUnitInfo ) {
			ShowBackground();
		}
		afterClose = functionAfterClose;
		ShowPanels();
		// Если не указан id итема, то открываем предыдущий
		SetupMoneyShopActions();
		UpdateLeftList();
		UpdateMode();
		switch ( currentMode ) {
		case Mode.Shop:
			InitialSelectItem(idItem);
			break;
		case Mode.Workshop:
			UpdateRight();
			break;
		}
		autoHide = autoClose;
		switch ( currentMode ) {
		case Mode.Shop:
			IgGuideDialog.ShowShop();
			break;
		case Mode.Workshop:
			IgGuideDialog.ShowWorkshop();
			break;
		}
	}

	/// <summary>
	/// Выделяет нужный итем в списке или ставит первый, если нужного не найдено.
	/// </summary>
	/// <param name="idItem">Id предмета, который нужно выделить</param>
	private void InitialSelectItem( string idItem )
	{
		var  id = idItem;
		if ( string.IsNullOrEmpty(id) ) {
			if ( activ != null )
				id = activ.raw.id;
			else if ( !string.IsNullOrEmpty(lastSelectedItem) )
				id = lastSelectedItem;
			else
				id = defaultItem;
		}
		var firstButton = FindButton(id) ?? FindButton(defaultItem);
		SelectedButton = null;
		if ( firstButton!=null )
			OnClickButton(firstButton.u_id);
	}

	/// <summary>
	/// The money panel is shown only outside the main menu logic and when not opened from unit
	/// info; StandartHide checks the same conditions before hiding it.
	/// </summary>
	private void SetupMoneyShopActions()
	{
		//
		if ( IgSingletonMonoBehaviour<IgMainMenu_Logic_MoneyGemsPanel>.isInstantiated && !IgSingletonMonoBehaviour<IgMainMenu_Logic>.isInstantiated && !fromUnitInfo )
			IgSingletonMonoBehaviour<IgMainMenu_Logic_MoneyGemsPanel>.instance.StandartShow();
	}

	public void SelectItem(string idItem)
	{
		ItemScroll firstButton = FindButton(idItem);
		if (firstButton != null)
			OnClickButton(firstButton.u_id);
	}

	/// <summary>
	/// Linear search over the rows; rows without an item are skipped, and the first match wins.
	/// </summary>
	ItemScroll FindButton(string idItem)
	{
		foreach (ItemScroll itemScroll in allButtons)
		{
			if (itemScroll.item != null && itemScroll.item.raw.id == idItem)
			{
				return itemScroll;
			}
		}
		return null;
	}

	/// <summary>
	/// With doAfter, afterClose is attached to the left panel's dismissal and cleared; without it,
	/// afterClose stays stored. The left panel, right panel and buy buttons all start dismissing.
	/// </summary>
	public	void		StandartHide( bool saveLastItem, bool doAfter )
	{
		if ( !isActive )
			return;
		isActive = false;
		if ( !saveLastItem )
			activ = null;
		// чтобы задизаблить красиво своё отображение конечно все впустую - ибо сериализовать это состояние на будущее
		// просто бесмысленно. Но Gui красоту любят!

		if ( doAfter ) {
			if ( afterClose != null )
				selectLeftPanel.onDismissed += afterClose;
			afterClose = null;
		}
		//
		if ( IgSingletonMonoBehaviour<IgMainMenu_Logic_MoneyGemsPanel>.isInstantiated && !IgSingletonMonoBehaviour<IgMainMenu_Logic>.isInstantiated && !fromUnitInfo )
			IgSingletonMonoBehaviour<IgMainMenu_Logic_MoneyGemsPanel>.instance.StandartHide();
		HideBackground();
		HidePanels();
	}

	void ShowPanels()
	{
		selectLeftPanel.BringIn();
		panelRight.BringIn();
		panelBack.BringIn();
		panelUp.BringIn();
		IgGUIManager.SetStatePanels( panelAlpha, true, false);
	}
	/// <summary>
	/// Also hides the buy buttons, which resets buyButtonMode to None.
	/// </summary>
	void HidePanels()
	{
		IgGUIManager.SetStatePanels( panelAlpha, false, false);
		selectLeftPanel.Dismiss();
		panelRight.Dismiss();
		shownRightInfo = false;
		panelBack.Dismiss();
		panelUp.Dismiss();
		HideButtonThree();
	}

	void StandartHide()
	{
		StandartHide( false, true );
	}

	/// <summary>
	/// Resets every panel of both modes and every buy panel without animation, and sets
	/// buyButtonMode to None.
	/// </summary>
	private	void	ImmediateHide()
	{
		activ = null;
		afterClose = null;
		IgGUIManager.SetStatePanels( panelAlpha, false, true);
		panelLeft.DismissImmediate();
		panelRecipesList.DismissImmediate();
		panelRight.DismissImmediate();
		shownRightInfo = false;
		panelBack.DismissImmediate();
		panelUp.DismissImmediate();
		panelCombineBg.DismissImmediate();
		panelBuy1Bg.DismissImmediate();
		panelBuy1Info.DismissImmediate();
		panelBuy3Bg.DismissImmediate();
		panelBuy3Info.DismissImmediate();
		buyButtonMode = BuyButtonMode.None;
	}

	/// <summary>
	/// Returns an item only when it is currently shown; an empty id or an unbuilt list gives null.
	/// </summary>
	Item Find( string id )
	{
		if ( string.IsNullOrEmpty(id) )
			return null;
		if ( all==null )
			return null;
		for ( int i = 0; i<all.Count; i++ ) {
			if ( all[i].raw.id==id && all[i].show ) {
				return all[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Обновить все кнопочки + left text & descr
	/// </summary>
	void UpdateItemsList()
	{
		if ( currentMode != Mode.Shop )
			return;
		count = 0;
		// Количество диспоза
		for ( int i = 0; i<all.Count; i++ ) {
			if ( all[i].show )
				count++;
		}
		ResizeList(count);
		int	cnt = 0;
		for ( int i = 0; i<allButtons.Length; i++ ) {
			while ( cnt<all.Count && !all[cnt].show )
				cnt++;
			if ( cnt>=all.Count )
				break;
			// Обновление скроллвиев
			// Без update, т.к. всё равно триггернули фунция перемещения
			// по списку (bool move = (scrollList.scrollForce!=null && scrollList.scrollForce.length>0.0f);)

			if ( allButtons[i].IsHidden ) {
				continue;
			}
			//
			allButtons[i].SetInfo( all[cnt], i / buttonPrefabs.Length, scrollList, NeedAnimationItem( all[cnt].raw.id ),this );
			cnt++;
		}
		needAnimationItem.Clear();
	}

	void UpdateRecipesList()
	{
		if ( recipeList == null ) {
			return;
		}
		if ( currentMode != Mode.Workshop )
			return;
		recipeList.UpdateRecipesList();
	}

	/// <summary>
	/// Turns dragging off for every row.
	/// </summary>
	protected override void SetDragable()
	{
		for ( int i = 0; i<allButtons.Length; i++ )
		{
			allButtons[i].SetDragable(false);
		}
	}

	/// <summary>
	/// Out-of-range ids and clicks on the already selected row are ignored. A valid click records
	/// the selection, refreshes the right panel, and marks the item as viewed, which also clears
	/// its NEW marker. It then cancels autoHide and scrolls to the row.
	/// </summary>
	protected override void OnClickButton( int id )
	{
		//
		if ( !wasStarted || id<0 || allButtons==null || id>=allButtons.Length )
			return;
		if ( allButtons[id] != null && allButtons[id] == SelectedButton )
			return;
		base.OnClickButton(id);
		//
		activ = allButtons[id].item;
		lastSelectedItem = activ == null ? null : activ.raw.id;
		UpdateRight();
		// Сохранение, что предмет осмотрен
		IgSingletonClassic<IgPlayerProfile>.i.SeeViewShopItem(allButtons[id].item.raw.id,false);
		allButtons[id].modificator.SetupEmptyIcon();
		//
		autoHide = false;
		scrollList.ScrollToItem( allButtons[id].numberScrollPosition, 0.1f );
	}

	/// <summary>
	/// Clears queued effects before refreshing, so no upgrade effect plays for this refresh.
	/// </summary>
	public void AfterCloseChest()
	{
		needAnimationItem.Clear();
		UpdateItemsList();
		UpdateRight();
	}

	bool NeedAnimationItem( string id )
	{
		for ( int i = 0; i<needAnimationItem.Count; i++ ) {
			if ( needAnimationItem[i]==id )
				return	true;
		}
		return	false;
	}
	/// <summary>
	/// Queues an id only once, however often it is added.
	/// </summary>
	public	void		AddNeedAnimation( string id )
	{
		for ( int i = 0; i<needAnimationItem.Count; i++ ) {
			if ( needAnimationItem[i]==id )
				return;
		}
		needAnimationItem.Add(id);
	}

	/// <summary>
	/// Обновление панели с инфо об итеме
	/// </summary>
	void			UpdateRight()
	{
		//
		IgGUIManager.InfoUpdater	updater = new IgGUIManager.InfoUpdater();
		//
		string		locName = string.Empty;
		string		locDesc = string.Empty;
		string		itemIconId = "EMPTY";
		string		itemUnknownChar = string.Empty;
		bool		itemIconContour = false;
		//
		switch(currentMode)
		{
		case Mode.Shop:
			if (activ != null)
			{
				locName = IgSingletonClassic<IgLocalization>.i.GetString( IgDatabase.GetItemNameTag(activ.raw.id) );
				// Для начала найдём описание в Database
				locDesc = IgSkillDescription.GetSkillRawDescString(activ.raw.id);
				itemIconId = activ.raw.id;
			}
			// A selected item that is not buyable shows the rare-item label and hides the buy
			// buttons.
			if (activ != null && !activ.raw.buy)
			{
				// Предмет поинтересней
				BlackPlashkaShow( updater, IgLocTag.GUI_SHOP_RARITEM );
			} else {
				// Так чтобы был предмет полезный с реальной ценой
				BlackPlashkaShow( updater, IgLocalizationTag.empty );
			}
			ShowBuyButtons(activ!=null && !activ.raw.buy);
			break;

		case Mode.Workshop:
			if ( recipeList == null ) {
				break;
			}
			var reciperResultId = recipeList.GetSelectedResultItemId();
			if ( !string.IsNullOrEmpty(reciperResultId) ) {
				itemIconId = reciperResultId;
				if ( IgSingletonClassic<IgPlayerProfile>.i.IsViewShopItem(reciperResultId, false) ) {
					locName = IgSingletonClassic<IgLocalization>.i.GetString( IgDatabase.GetItemNameTag(itemIconId) );
					locDesc     = IgSkillDescription.GetSkillRawDescString(itemIconId);
				} else {
					locName		= IgSingletonClassic<IgLocalization>.i.GetString( IgLocTag.GUI_SHOP_UNKNOWN_ITEM_NAME );
					locDesc		= IgSingletonClassic<IgLocalization>.i.GetString( IgLocTag.GUI_SHOP_UNKNOWN_ITEM_DESC );
					itemUnknownChar	= "?";
					itemIconContour	= true;
				}
			}
			if ( recipeList.SelectedRecipe==null ) {
				BlackPlashkaShow(updater, IgLocalizationTag.space);
				ShowBuyButtons(true);
			} else {
				BlackPlashkaShow(updater, IgLocalizationTag.empty);
				ShowBuyButtons(false);
			}
			break;
		}
		//
		updater.AddElement(label, locName);
		updater.AddElement(desc,locDesc);
		// The second lambda reports whether the icon tag or contour mode differs from the target,
		// so the icon is reset only when needed.
		updater.AddAction(iconItem.gameObject,()=>{iconItem.contourRegim = itemIconContour; iconItem.SetupIcon(itemIconId);},()=>iconItem.icontag!=itemIconId || iconItem.contourRegim!=itemIconContour);
		updater.AddElement(iconItemUnknown, itemUnknownChar);
		updater.ProcessUpdate(!shownRightInfo ? 0.0f : 0.3f );
		//
		shownRightInfo = true;
	}

	/// <summary>
	/// Passing true hides the buttons. Otherwise nothing changes while the no-money message is
	/// open. If the buttons are hidden, they are shown. If the mode changed, they are hidden and
	/// shown again after dismissal. If the mode is the same but the texts are stale, the info panel
	/// is dismissed and refilled by ShowBuyInfo.
	/// </summary>
	void		ShowBuyButtons(bool rarItemMode)
	{
		if (rarItemMode)
		{
			HideButtonThree();
		}
		else if (!messageNoMoney.IsShow)//Если сообщение не показывается
		{
			// The combine button is blocked when there is no recipe list or the selected recipe's
			// item cannot be made.
			buttonCombine.button.block = recipeList == null || !recipeList.CanSelectedRecipeItem();
			if ( buyButtonMode == BuyButtonMode.None ) {
				ShowButtonThree();
			} else {
				BuyButtonMode	newType = GetBuyButtonMode();
				if ( newType!=buyButtonMode ) {
					HideButtonThree(ShowButtonThree);
				} else if ( !EqualBuy() ) {
					GetShownBuyInfo().onDismissed += ShowBuyInfo;
					GetShownBuyInfo().Dismiss();
				}
			}
		}
	}

	/// <summary>
	/// An empty tag hides the black background, clears its text, moves centrePlashka to the
	/// no-recipe position and activates panelNoRecipe; any other tag does the opposite. The move
	/// runs only when the squared distance exceeds 1.
	/// </summary>
	void		BlackPlashkaShow( IgGUIManager.InfoUpdater updater, [LocalizationTag("BlackPlashkaText")] IgLocalizationTag tagText )
	{
		updater.AddActivator(blackBg, !tagText.IsEmpty());
		updater.AddElement(blackText, tagText.IsEmpty() ? string.Empty : IgSingletonClassic<IgLocalization>.i.GetString(tagText) );
		bool		empLocStr = tagText.IsEmpty();
		var			setPos = (empLocStr ? centrePlashkaPosNoRecipe : centrePlashkaPosYesRecipe).transform.position;
		updater.AddAction(centrePlashka.gameObject, () => centrePlashka.transform.position = setPos, () => (centrePlashka.transform.position-setPos).sqrMagnitude>1);
		updater.AddActivator(panelNoRecipe.gameObject, empLocStr);
	}

	/// <summary>
	/// Reports whether the shown buy texts still match the data. OnePack needs exactly one pack.
	/// TreePack compares the first min(buttons, packs) entries. Convert compares the selected
	/// recipe, and counts as equal when there is no recipe list.
	/// </summary>
	bool EqualBuy()
	{
		switch( buyButtonMode )
		{
		case BuyButtonMode.OnePack:
			if ( activ.raw.packs.Count != 1 )
				return	false;
			return buttonSingle.CompareInfo( activ.raw.packs[0] );
		case BuyButtonMode.TreePack:
			for ( int i = 0; i<Mathf.Min(buttonThree.Length,activ.raw.packs.Count) ; i++ ) {
				if ( !buttonThree[i].CompareInfo( activ.raw.packs[i] ) ) {
					return	false;
				}
			}
			return	true;
		case BuyButtonMode.Convert:
			if ( recipeList==null ) {
				return	true;
			}
			return buttonCombine.CompareInfo( recipeList.SelectedRecipe );
		}
		return	true;
	}

	/// <summary>
	/// Парит надписи надписи плашек емнип
	/// </summary>
	void ShowBuyInfo()
	{
		if ( activ==null && buyButtonMode != BuyButtonMode.Convert )
			return;
		GetShownBuyInfo().BringIn();
		//
		IgCurrencyConverter.Price	price = null;
		switch ( buyButtonMode )
		{
		case BuyButtonMode.OnePack:
			if ( activ.raw.packs.Count==1 ) {
				price = activ.raw.packs[0].price;
				buttonSingle.SetupInfo( activ.raw.packs[0] );
			}
			break;
		case BuyButtonMode.TreePack:
			price = activ.raw.packs[0].price;
			for ( int i = 0; i<Mathf.Min(buttonThree.Length,activ.raw.packs.Count) ; i++ ) {
				buttonThree[i].SetupInfo( activ.raw.packs[i] );
			}
			break;
		case BuyButtonMode.Convert:
			if ( recipeList==null ) {
				break;
			}
			price = MakeRecipePrice(recipeList.SelectedRecipe);
			buttonCombine.SetupInfo( recipeList.SelectedRecipe );
			break;
		}

		foreach ( var i in iconsMoneyNoRecipe ) {
			if ( Util.IsActiveSafe(i.gameObject) && price != null )
				i.SetupCurrencyIcon(price.curr);
		}
	}

	/// <summary>
	/// Получить плашку, которая должна быть видна
	/// </summary>
	/// <returns></returns>
	UIPanel		GetShownBuyInfo()
	{
		switch ( buyButtonMode )
		{
		case BuyButtonMode.OnePack:
			return	panelBuy1Info;
		case BuyButtonMode.TreePack:
			return	panelBuy3Info;
		case BuyButtonMode.Convert:
			return	panelBuy1Info;
		}
		return panelBuy1Info;
	}
	/// <summary>
	/// Each mode has its own background; None falls back to the combine background.
	/// </summary>
	UIPanel		GetShownBuyBackground()
	{
		switch ( buyButtonMode )
		{
		case BuyButtonMode.OnePack:
			return	panelBuy1Bg;
		case BuyButtonMode.TreePack:
			return	panelBuy3Bg;
		case BuyButtonMode.Convert:
			return	panelCombineBg;
		}
		return panelCombineBg;
	}

	/// <summary>
	/// number is the pack index; the click is ignored with no selection or an index past the packs.
	/// An affordable gem price asks for confirmation, with the buttons hidden during the message
	/// and shown again on confirm. Another affordable currency buys at once. An unaffordable price
	/// shows the no-money message for that currency.
	/// </summary>
	void ButtonThreeClick( IgGUIInputHelper button, int number )
	{
		if ( activ==null )
			return;
		if ( activ.raw.packs.Count<=number )
			return;
		IgDatabase.ShopItemPack	_pack = activ.raw.packs[number];
		IgCurrencyConverter.Price validPrice = _pack.price;

		if ( IgCurrencyConverter.CheckCurrency(validPrice) ) {
			if ( validPrice.curr == IgCurrency.Gems ) {
				HideButtonThree();
				messageNoMoney.ShowMessage(IgLocTag.GUI_ITEMGEM_BUY,()
				=>{
					ShowButtonThree();
					ByuItemPack( _pack );
				},true,ShowButtonThree, true);
			} else {
				ByuItemPack( _pack );
			}
		} else {
			HideButtonThree();
			messageNoMoney.ShowMessage(validPrice.curr,null,true,ShowButtonThree, true);
		}
	}

	/// <summary>
	/// Adds the pack to the profile, spends the price, saves, and fires the purchase event. It then
	/// queues the row effect and refreshes both panels.
	/// </summary>
	void ByuItemPack( IgDatabase.ShopItemPack _pack )
	{
		if (activ == null)
			return;
		IgSingletonClassic<IgPlayerProfile>.instance.AddShopItem( _pack.contains_id, _pack.amount );
		IgCurrencyConverter.SpentCurrency( _pack.price, IgReasonForSpending.PurchaseItem );
		IgSingletonClassic<IgPlayerProfile>.instance.Save();
		//
		IgGameEvent.ItemPurchase	event_ = new IgGameEvent.ItemPurchase();
		event_.item = _pack.contains_id;
		event_.count = _pack.amount;
		event_.price = _pack.price;
		IgGameEventDispatcher.Fire(event_);
		//
		AddNeedAnimation(activ.raw.id);
		UpdateItemsList();
		UpdateRight();
		if ( autoHide ) {
			StartCoroutine(AutoHide(0.7f));
		}
	}

	/// <summary>
	/// Input is locked during the wait so nothing can be clicked before the shop closes.
	/// </summary>
	IEnumerator AutoHide( float t )
	{
		UIManager.instance.LockInput(this);
		yield return new WaitForSeconds(t);
		UIManager.instance.UnlockInput(this);
		StandartHide();
	}

	/// <summary>
	/// Extracts money price from recipe.
	/// </summary>
	/// <returns>Money price or null.</returns>
	/// <param name="validRecipe">Valid recipe.</param>
	private static IgCurrencyConverter.Price MakeRecipePrice(IgDatabase.Recipe validRecipe) {
		if ( validRecipe == null ) {
			return null;
		}
		for ( int i = 0; i<validRecipe.RecipeFrom.Length; i++ ) {
			if ( validRecipe.RecipeFrom[i] is IgDatabase.Recipe.CurrencyRecipe && validRecipe.RecipeFrom[i].count>0 ) {
				return IgCurrencyConverter.GetRecipePrice(validRecipe.RecipeFrom[i] as IgDatabase.Recipe.CurrencyRecipe);
			}
		}
		return null;
	}

	/// <summary>
	/// Использование рецепта
	/// </summary>
	void ButtonCombineClick()
	{
		if ( recipeList==null )
			return;
		var storedRecipe = recipeList.SelectedRecipe;
		if ( storedRecipe==null )
			return;
		autoHide = false;
		//
		var validPrice = recipeList.GetSelectedRecipePrice();
		//
		if ( recipeList.CanSelectedRecipe() ) {
			UseRecipe(storedRecipe);
		} else if ( !recipeList.CanSelectedRecipeMoney() ) {
			HideButtonThree();
			messageNoMoney.ShowMessage(validPrice.curr, null, true, () => ShowButtonThree(), true);
		}
	}

	/// <summary>
	/// canNextRecipeByItem tells listeners whether the profile still holds enough of the first item
	/// ingredient for another use; it is true when the recipe has no item ingredient. The effect is
	/// queued for the first item output.
	/// </summary>
	void UseRecipe( IgDatabase.Recipe storedRecipe )
	{
		//
		storedRecipe.UseRecipe();
		bool	canNextRecipeByItem = true;
		var	itemRecipe = Array.Find(storedRecipe.RecipeFrom, (obj) => obj is IgDatabase.Recipe.ItemRecipe) as IgDatabase.Recipe.ItemRecipe;
		if ( itemRecipe != null ) {
			canNextRecipeByItem = IgSingletonClassic<IgPlayerProfile>.i.GetAvailableShopItemCount(itemRecipe.item.id) >= itemRecipe.count;
		}
		//
		IgGameEvent.RecipeUsed		event_ = new IgGameEvent.RecipeUsed();
		event_.recipe = storedRecipe;
		event_.canNextRecipeByItem = canNextRecipeByItem;
		IgGameEventDispatcher.Fire(event_);
		//
		IgDatabase.Recipe.ItemRecipe	item_recipe = Array.Find(storedRecipe.RecipeTo,(obj)=>obj is IgDatabase.Recipe.ItemRecipe) as IgDatabase.Recipe.ItemRecipe;
		AddNeedAnimation(item_recipe.id);
		//
		UpdateRecipesList();
		UpdateRight();
	}

	/// <summary>
	/// Closes while keeping the selection and without running afterClose.
	/// </summary>
	void OnClickYes()
	{
		StandartHide( true,false );
	}

	/// <summary>
	/// In Shop mode, exactly one pack gives OnePack; any other pack count, or no selection, gives
	/// TreePack.
	/// </summary>
	BuyButtonMode	GetBuyButtonMode()
	{
		switch (currentMode)
		{
			case Mode.Shop:
				return	activ==null || activ.raw.packs.Count!=1 ? BuyButtonMode.TreePack : BuyButtonMode.OnePack;
			case Mode.Workshop:
				return BuyButtonMode.Convert;
		}
		return BuyButtonMode.None;
	}

	/// <summary>
	/// Returns without changes when Shop mode has no buyable selection or Workshop mode has no
	/// selected recipe. Otherwise it sets the mode first, because the panel getters depend on it.
	/// </summary>
	void		ShowButtonThree()
	{
		switch ( currentMode ) {
		case Mode.Shop:
			if ( activ == null ) {
				return;
			}
			if ( !activ.raw.buy ) {
				return;
			}
			break;
		case Mode.Workshop:
			if ( recipeList != null && recipeList.SelectedRecipe == null ) {
				return;
			}
			break;
		}
		//
		buyButtonMode = GetBuyButtonMode();
		GetShownBuyBackground().BringIn();
		ShowBuyInfo();
	}

	/// <summary>
	/// Does nothing when no buttons are shown. The panels are read before the mode resets to None,
	/// because the getters would otherwise return the fallback panels. The optional callback runs
	/// when the info panel finishes dismissing.
	/// </summary>
	void		HideButtonThree(System.Action onDismissed = null)
	{
		if (buyButtonMode == BuyButtonMode.None)
			return;

		var	info = GetShownBuyInfo();
		var	back = GetShownBuyBackground();
		buyButtonMode = BuyButtonMode.None;
		if ( onDismissed != null )
			info.onDismissed += onDismissed;
		back.Dismiss();
		info.Dismiss();
	}

	void LateUpdate()
	{
		UpdateAnimatedItems();
	}

	/// <summary>
	/// Compacts the list in place. Entries whose effect or row is destroyed are dropped, and the
	/// rest move forward in order with their rendering set from the row's visibility. For example,
	/// [alive, destroyed, alive] keeps 2 entries and removes 1. The counter holds the number kept.
	/// </summary>
	void UpdateAnimatedItems()
	{
		int removeItemNumbers = 0;
		for ( int i = 0; i < animatedItems.Count; i++ ) {
			var animatedItem = animatedItems[i];
			if ( animatedItem.first== null ) {
				continue;
			}
			if ( animatedItem.second == null ) {
				continue;
			}
			animatedItem.first.SetRenderableRecursively(animatedItem.second.IsFullVisible());
			animatedItems[removeItemNumbers++] = animatedItem;
		}
		if ( removeItemNumbers < animatedItems.Count ) {
			animatedItems.RemoveRange(removeItemNumbers, animatedItems.Count-removeItemNumbers);
		}
	}

	/// <summary>
	/// Yields the name and description tag of every shop item in the database.
	/// </summary>
	[LocalizationTag]
	IEnumerator	LocalizationTags()
	{
		foreach ( IgDatabase.ShopItem skill in IgDatabase.i.AllShopItems ) {
			yield return IgDatabase.GetItemNameTag(skill.id);
			yield return IgDatabase.GetAmmunitionDescTag(skill.id);
		}
	}

	/// <summary>
	/// The mode buttons update at once, but currentMode changes only after the old left panel has
	/// dismissed. Then the new panel comes in and the list, labels and right panel are refreshed.
	/// </summary>
	private void SwitchMode( Mode _mode )
	{
		if ( currentMode == _mode ) {
			return;
		}
		UpdateModeButtons(_mode);
		selectLeftPanel.onDismissed += () =>
		{
			currentMode = _mode;
 			selectLeftPanel.BringIn();
			UpdateLeftList();
			UpdateMode();
			UpdateRight();
			if ( currentMode == Mode.Workshop ) {
				IgGuideDialog.ShowWorkshop();
			}
		};
		selectLeftPanel.Dismiss();
	}

	void	UpdateLeftList()
	{
		switch( currentMode )
		{
			case Mode.Shop:
				UpdateItemsList();
				break;
			case Mode.Workshop:
				UpdateRecipesList();
				break;
		}
	}

	/// <summary>
	/// The active mode's button is marked tapped and locked; the other is released.
	/// </summary>
	void UpdateModeButtons( Mode _mode )
	{
		buttonShop.Tap = buttonShop.Lock = _mode == Mode.Shop;
		buttonWorkshop.Tap = buttonWorkshop.Lock = _mode == Mode.Workshop;
	}

	void UpdateMode()
	{
		UpdateModeButtons( currentMode );
		switch( currentMode ) {
		case Mode.Shop:
			SetModeLabel( IgLocTag.GUI_SHOP );
			SetSelectLabel( IgLocTag.GUI_SELECT_ITEMS );
			break;
		case Mode.Workshop:
			SetModeLabel( IgLocTag.GUI_WORKSHOP );
			SetSelectLabel( IgLocTag.GUI_SELECT_RECIPES );
			break;
		}
	}

	void SetModeLabel([LocalizationTag("ShopModeLabel")]IgLocalizationTag _tag)
	{
		modeLabel.Localize(_tag);
	}

	void SetSelectLabel([LocalizationTag("ShopSelectLabel")]IgLocalizationTag _tag)
	{
		selectLabel.Localize(_tag);
	}

	private void	OnShopClick()
	{
		SwitchMode( Mode.Shop );
	}

	private void	OnWorkshopClick()
	{
		SwitchMode( Mode.Workshop );
	}
}
