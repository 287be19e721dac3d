/*
 * Drives a unit's arc screen: a base view with damage, armor, health and secondary icons, an INFO
 * panel, a SHOP inventory list, and BODY and WEAPON ammunition lists, with the current one kept in
 * currentState. SetupAdditionalPanels must supply unitInfo, the back button and the list and shop
 * panels before Start can finish wiring the button handlers. Show runs Start lazily if needed and
 * applies a new state through SetupState, which refreshes the mode buttons through
 * UpdateStateButtons. Leaving a list state calls QuitShopMode, which can put the unit's profile
 * ammunition back. Item slots report taps to OnShopClick, which equips inventory items or starts a
 * transport preview.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public partial class IgInfoArc : MonoBehaviour 
{
	/// <summary>
	/// Screen states: NONE is the base stat view, INFO shows unitInfo, SHOP shows the inventory
	/// items list, and BODY and WEAPON show the ammunition lists chosen by
	/// CurrentAmmunitionListPanel.
	/// </summary>
	public enum GUImenu
	{
		NONE,
		INFO,
		SHOP,
		BODY,
		WEAPON
	}
	
	public UIPanel generalIconsPanel;
	[SerializeField] IgGUIInputHelper buttonDAMAGE;
	[SerializeField] IgGUIInputHelper buttonARMOR;
	[SerializeField] IgGUIInputHelper buttonHEALTH;
	
	[SerializeField] SpriteText countDAMAGE;
	[SerializeField] SpriteText countARMOR;
	[SerializeField] SpriteText countHEALTH;
	[SerializeField] IgAutoSetupIcon iconDAMAGE;
	public UIPanel secondaryIconsPanel;
	[SerializeField] IgGUIInputHelper buttonSA;
	[SerializeField] IgGUIInputHelper buttonSB;
	[SerializeField] IgAutoSetupIcon iconSA;
	[SerializeField] IgAutoSetupIcon iconSB;
	
	[SerializeField] IgAutoSetupIcon iconBackSA;
	[SerializeField] IgAutoSetupIcon iconBackSB;
	[SerializeField] UIPanel charNamePanel;

	/// <summary>
	/// Created in Start from rankPrefab under rankPlacement; Show and CurrentUnitUpgrade call it
	/// directly, so Start must have completed first.
	/// </summary>
	IgUnitRankPrefab rank;
	[SerializeField] GameObject rankPrefab;
	[SerializeField] GameObject rankPlacement;

	[SerializeField] IgGUIInputHelper unitButton;
	[SerializeField] IgLocalized unitName;
	/// <summary>
	/// Set only by SetupAdditionalPanels; Start returns early and stays unfinished while this is
	/// null.
	/// </summary>
	public IgUnitInfo unitInfo { get; private set; }

	/// <summary>
	/// When true, blocked secondary skills are drawn gray and a unit blocked by missions does not
	/// get the buttons panel.
	/// </summary>
	[NonSerialized][HideInInspector]
	public bool fixedTeamMode;

	[SerializeField] GameObject ammunitionListPanelPrefab;
	IgAmmunitionListPanel ammunitionBodyList;
	IgAmmunitionListPanel ammunitionWeaponList;
	IgAmmunitionListPanel inventoryItemsList;

	IgShopInfo shopInfo;

	[SerializeField] UIPanel buttonsPanel;
	[SerializeField] IgGUIInputHelper weaponButton;
	[SerializeField] IgAutoSetupIcon weaponButtonIcon;
	[SerializeField] IgGUIInputHelper bodyButton;
	[SerializeField] IgAutoSetupIcon bodyButtonIcon;
	[SerializeField] IgGUIInputHelper upgradeButton;
	
	[SerializeField] GameObject closedWeaponButton;
	[SerializeField] GameObject closedBodyButton;

	[SerializeField] UIPanel buttonsSlotsPanel;
	[SerializeField] IgGUIInputHelper ammunitionSlotsButton;
	[SerializeField] IgAutoSetupIcon ammunitionSlotsButtonIcon;
	[SerializeField] IgGUIInputHelper upgradeSlotsButton;
	[SerializeField] IgAutoSetupIcon upgradeSlotsButtonIcon;
	
	[SerializeField] GameObject closedAmmunitionSlotsButton;
	/// <summary>
	/// Set before the player is sent to the external shop; the next Show with NONE reopens SHOP if
	/// the profile has shop items, and every Show clears it.
	/// </summary>
	bool returnFromShopMode;

	IgGUIInputHelper backButton;

	[SerializeField] UIPanel slotsPanel;
	[SerializeField] Color grayColor = Color.gray;
	[SerializeField] float slotItemScale = 1.0f;
	[SerializeField] public Slot[] slots;

	/// <summary>
	/// The parms id of the unit last shown; it stays empty until the first Show, and
	/// UpdateEquipIconAnimation skips its lookup while it is empty.
	/// </summary>
	string unitId = string.Empty;
	
	/// <summary>
	/// SetupState raises ChangeState with the new state and false.
	/// </summary>
	public delegate void ChangeStateDelegate( GUImenu state, bool curr );
	public ChangeStateDelegate ChangeState;
	GUImenu currentState;

	public delegate void BackFromArcDelegate();
	public BackFromArcDelegate BackFromArc;

	public System.Action updateTeamList;

	IgNoMoneyMessage noMoneyMessage;
	IgRightBigMessage rightBigMessage;

	/// <summary>
	/// The layout depends on the static itemSlotsMode flag, so the slots variant of the panel and
	/// upgrade button replaces the plain one when that mode is on.
	/// </summary>
	UIPanel usedButtonsPanel
	{
		get
		{
			return IgPlayerProfile.itemSlotsMode? buttonsSlotsPanel : buttonsPanel;			
		}//get
	}//usedButtonsPanel

	public IgGUIInputHelper usedUpgradeButton
	{
		get
		{
			return IgPlayerProfile.itemSlotsMode? upgradeSlotsButton : upgradeButton;
		}//get
	}//usedUpgradeButton
	
	bool wasStarted = false;

	bool isGame;
	IgUnit unit;
	
	public GUImenu CurrentState
	{
		get
		{
			return currentState;
		}//get
	}
	
	/// <summary>
	/// Runs once, guarded by wasStarted, and only after the icons manager singleton exists and
	/// unitInfo is set; Show calls it as well, so setup can complete later if the engine's call
	/// returned early.
	/// </summary>
	void Start()
	{
		if (wasStarted) return;
		if (!IgSingletonMonoBehaviour<IgIconsManager>.isInstantiated || unitInfo == null) return;
		wasStarted = true;
		
		// Each stat button first lets the guide dialog take the tap; only when the dialog shows
		// nothing does the INFO view open with that stat selected.
		buttonDAMAGE.Clicked += () => 
		{
			if (IgGuideDialog.ShowPrimaryAbout (generalIconsPanel.gameObject)) return;
			Show(unit, isGame, GUImenu.INFO, IgUnitInfo.InfoButtonType.DAMAGE);
		};
		buttonHEALTH.Clicked += () => 
		{
			if (IgGuideDialog.ShowPrimaryAbout (generalIconsPanel.gameObject)) return;
			Show(unit, isGame, GUImenu.INFO, IgUnitInfo.InfoButtonType.HEALTH);
		};
		buttonARMOR.Clicked += () => 
		{
			if (IgGuideDialog.ShowPrimaryAbout (generalIconsPanel.gameObject)) return;
			Show(unit, isGame, GUImenu.INFO, IgUnitInfo.InfoButtonType.ARMOR);
		};
		
		buttonSA.Clicked += () => 
		{
			if (IgGuideDialog.ShowSecondaryAbout (secondaryIconsPanel.gameObject)) return;
			Show(unit, isGame, GUImenu.INFO, IgUnitInfo.InfoButtonType.SA);
		};
		buttonSB.Clicked += () => 
		{
			if (IgGuideDialog.ShowSecondaryAbout (secondaryIconsPanel.gameObject)) return;
			Show(unit, isGame, GUImenu.INFO, IgUnitInfo.InfoButtonType.SB);
		};

		rank = IgUtilsExtensions.GetComponentIfExist<IgUnitRankPrefab>(Radical.AddChild(rankPlacement, rankPrefab.transform));
		charNamePanel.AddSubjects(rankPlacement);

		unitButton.Clicked += OnUnitButtonClick;
		unitButton.State = "untap";

		// Each slot learns its index and reports taps back through OnShopClick.
		for (int i = 0; i < slots.Length; ++i)
		{
			slots[i].Initial(i);
			slots[i].slotCallBack = OnShopClick;
		}//for i	
		
		if (unitInfo != null)
		{
			unitInfo.Hide(true);
			unitInfo.unitButton = unitButton;
		}//if
				
		// The placeholder closed buttons are destroyed with no delay before the real buttons get
		// their handlers.
		IgSingletonMonoBehaviour<IgGUIManager>.instance.DestroyGameObject(closedWeaponButton, 0);
		IgSingletonMonoBehaviour<IgGUIManager>.instance.DestroyGameObject(closedBodyButton, 0);
		IgSingletonMonoBehaviour<IgGUIManager>.instance.DestroyGameObject(closedAmmunitionSlotsButton, 0);
		SetupButton(weaponButton, OnWeaponClick);
		SetupButton(bodyButton, OnBodyClick);
		// Which upgrade button gets the handler is decided by itemSlotsMode at the moment Start
		// runs.
		SetupButton(usedUpgradeButton, OnUpClick);
		SetupButton(ammunitionSlotsButton, OnAmmunitionClick);
		UpdateStateButtons();
		
		// The body and weapon lists exist only if SetupAdditionalPanels ran outside the game;
		// dropping an ammunition item on the unit then goes to DropToUnit.
		if (ammunitionBodyList != null)
		{
			ammunitionBodyList.DropToUnit += DropToUnit;
		}//if

		if (ammunitionWeaponList != null)
		{
			ammunitionWeaponList.DropToUnit += DropToUnit;
		}//if
		
		Hide(true);
	}//Start
	
	/// <summary>
	/// Null buttons are skipped; each other button is untapped, unlocked and given the click
	/// handler.
	/// </summary>
	void SetupButton(IgGUIInputHelper button, System.Action onClick)
	{
		if (button == null) return;
		button.Tap = false;
		button.Lock = false;
		button.Clicked += onClick;
	}//SetupButton
	
	public void SetBack()
	{
		if (backButton != null)
		{
			backButton.SetClickedAction( OnBackClick );
		}//if
	}//SetBack
	
	/// <summary>
	/// Falls back to UNIT when no info panel has been set.
	/// </summary>
	IgUnitInfo.InfoButtonType GetPrefedSelection()
	{
		if (unitInfo == null) return IgUnitInfo.InfoButtonType.UNIT;
		return unitInfo.GetPreferedSelection();
	}//GetPrefedSelection
	
	/// <summary>
	/// The current shop item is carried over when going into SHOP, or when leaving SHOP with NONE.
	/// By operator precedence the test reads (SHOP and NONE) or SHOP, so currentState SHOP with
	/// state NONE passes and picks the shop's current item.
	/// </summary>
	public void Show( IgUnit _unit, bool _isGame, GUImenu state )
	{
		string selectedItem = string.Empty;
		if (currentState == GUImenu.SHOP && state == GUImenu.NONE || state == GUImenu.SHOP)
		{
			selectedItem = GetLastSelectedShopItem();
		}//if
		Show(_unit, _isGame, state, GetPrefedSelection(), selectedItem);
	}//Show
	
	public void Show( IgUnit _unit, bool _isGame, GUImenu state, IgUnitInfo.InfoButtonType selection )
	{
		Show(_unit, _isGame, state, selection, string.Empty);
	}//Show
	
	/// <summary>
	/// Applies a state change and then redraws everything for the given unit; a null unit stops it
	/// after the lazy Start.
	/// </summary>
	void Show( IgUnit _unit, bool _isGame, GUImenu state, IgUnitInfo.InfoButtonType selection, string selectedItem )
	{
		if (!wasStarted) Start();
		if (_unit == null) return;
		
		isGame = _isGame;
		SetBack();
		// In the game only INFO and SHOP are allowed. Coming from any other current state forces
		// INFO, even for a NONE request. From SHOP, a BODY or WEAPON request also becomes INFO,
		// while NONE keeps SHOP.
		if (isGame)
		{
			if (currentState != GUImenu.INFO && currentState != GUImenu.SHOP)
			{
				state = GUImenu.INFO;
			}//if
			if (state != GUImenu.INFO && state != GUImenu.SHOP && state != GUImenu.NONE)
			{
				state = GUImenu.INFO;
			}//if
		}//if
		
		if (state == GUImenu.NONE && returnFromShopMode && IgSingletonClassic<IgPlayerProfile>.i.HasShopItems())
		{
			state = GUImenu.SHOP;
		}//if
		returnFromShopMode = false;
		
		// NONE leaves the current state as it is. Any other state goes through SetupState, and in
		// the game the open list is closed first without restoring ammunition.
		if (state != GUImenu.NONE)
		{
			if (isGame && state != currentState) QuitShopMode(false);
			SetupState(state, true);
		}//if
		
		// Showing the same unit again first puts back its profile ammunition;
		// RestoreUnitAmmunition does nothing in the game.
		if (unit != null && _unit.statId == unitId)
		{
			RestoreUnitAmmunition(unit);
		}//if

		// Worked out before unit and unitId are overwritten: the mode buttons are refreshed at the
		// end only when a different unit arrives or the buttons panel is hidden.
		bool showIconsPanels = unitId != _unit.parms.id || !Util.IsActiveSafe(usedButtonsPanel.gameObject);
		
		unit = _unit;
		unitId = unit.parms.id;
		
		// The callbacks and the shared no-money message are reassigned on every Show, so they
		// always act on the unit now shown.
		if (unitInfo != null)
		{
			unitInfo.onUnitUpgrade = CurrentUnitUpgrade;
			unitInfo.SetNoMoneyMessage(noMoneyMessage);
		}//if
		
		if (shopInfo != null)
		{
			shopInfo.message = noMoneyMessage;
		}//if
		
		if (ammunitionBodyList != null)
		{
			ammunitionBodyList.TapCallBack = ShopListCallback;
			ammunitionBodyList.onUpdateItems = OnUpdateAmmunition;
		}//if
		
		if (ammunitionWeaponList != null)
		{
			ammunitionWeaponList.TapCallBack = ShopListCallback;
			ammunitionWeaponList.onUpdateItems = OnUpdateAmmunition;
		}//if

		if (inventoryItemsList != null)
		{
			inventoryItemsList.TapCallBack = ShopListCallback;
		}//if
		
		// Base view outside the game: the stat texts and icons are filled in and all four panels
		// are shown. A unit with no primary gets empty damage text and a gray damage icon.
		if (CurrentState == GUImenu.NONE && !isGame)
		{
			UIPanel[] pans = new UIPanel[] { generalIconsPanel, secondaryIconsPanel, usedButtonsPanel, charNamePanel };
			
			if (unit.parms.primary == null)
			{
				countDAMAGE.Text = string.Empty;
			}
			else
			{
				countDAMAGE.Text = unit.parms.primary.actualTargetDamage.ToString();
			}//if
			countARMOR.Text = unit.maxArmor.ToString();
			countHEALTH.Text = unit.maxHealth.ToString();
			
			iconDAMAGE.grayRegim = unit.parms.primary == null || unit.parms.primary.isBlocked;
			iconDAMAGE.SetupIcon(iconDAMAGE.icontag);
			
			if (iconDAMAGE.grayRegim)
			{
				countDAMAGE.SetColorRGB(grayColor);
			}
			else
			{
				countDAMAGE.SetColorRGB(Color.white);
			}//if
			
			if (unit.parms.secondaryA == null)
			{
				iconSA.SetupEmptyIcon();
				iconBackSA.SetupEmptyIcon();
			}
			else
			{
				// A secondary icon and its backing turn gray only in fixedTeamMode when that skill
				// is blocked; a missing skill shows empty icons.
				bool isActive = !fixedTeamMode || !unit.parms.secondaryA.isBlocked;
				iconSA.grayRegim = !isActive;
				iconSA.SetupIcon(unit.parms.secondaryA.id);
				iconBackSA.grayRegim = !isActive;
				iconBackSA.SetupIcon("BACK_ON_ENEMY");
			}//if
			
			if (unit.parms.secondaryB == null)
			{
				iconSB.SetupEmptyIcon();
				iconBackSB.SetupEmptyIcon();
			}
			else
			{
				bool isActive = !fixedTeamMode || !unit.parms.secondaryB.isBlocked;
				iconSB.grayRegim = !isActive;
				iconSB.SetupIcon(unit.parms.secondaryB.id);
				iconBackSB.grayRegim = !isActive;
				iconBackSB.SetupIcon("BACK_ON_SELF");
			}//if
			
			IgGUIManager.SetStatePanels( pans, true, false );
		}
		else
		{
			// Any other state or in-game view hides the stat panels and keeps only the name panel.
			// The buttons panel stays only when items are enabled and the unit is not
			// mission-blocked in fixedTeamMode, and the ammunition slots button is then enabled
			// only outside the game.
			UIPanel[] pans;
			if (!EnabledItemsButton() || (fixedTeamMode && IgSingletonClassic<IgPlayerProfile>.i.IsUnitBlockedByMissions( unit.statId )))
			{
				pans = new UIPanel[] { generalIconsPanel, secondaryIconsPanel, usedButtonsPanel };
			}
			else
			{
				pans = new UIPanel[] { generalIconsPanel, secondaryIconsPanel };
				IgGUIManager.SetStatePanel( usedButtonsPanel, true, false );
				IgGUIManager.SetEnableEZGUI(ammunitionSlotsButton, !isGame);
			}//if
			
			IgGUIManager.SetStatePanels( pans, false, false );
			
			pans = new UIPanel[] { charNamePanel };
			IgGUIManager.SetStatePanels( pans, true, false );
		}//if

		// INFO hands the unit to unitInfo. Every other state shows the current list with
		// selectedItem and hides unitInfo, and SHOP also prompts the inventory guide.
		if (CurrentState == GUImenu.INFO)
		{
			if (unitInfo != null)
			{
				unitInfo.Show(unit, selection, isGame);
			}//if
		}
		else
		{
			var curList = CurrentAmmunitionListPanel();
			if (curList != null)
			{
				curList.StandartShow(selectedItem, unit);
			}//if
			
			if (unitInfo != null && unitInfo.IsShow)
			{
				unitInfo.Hide(false);
			}//if
			
			if (CurrentState == GUImenu.SHOP)
			{
				IgGuideDialog.ShowUnitInfoInventory();
			}//if
		}//if
		
		// Rank, slots and the localized name are refreshed on every Show, whatever the state.
		rank.SetRank(unit);
		SetSlots();
		
		unitName.Localize(IgUnit.GetNameTag(unit.statId));
		
		if (showIconsPanels)
		{
			UpdateStateButtons();
		}//if
	}//Show
	
	/// <summary>
	/// unitInfo is hidden when in INFO, when no unit is set, or when the unit is not bought.
	/// QuitShopMode restores profile ammunition only outside the game, and then all six panels are
	/// hidden.
	/// </summary>
	public void Hide( bool immediate )
	{
		UIPanel[] pans = new UIPanel[] { secondaryIconsPanel, generalIconsPanel, charNamePanel, buttonsPanel, buttonsSlotsPanel, slotsPanel  };

		if (unitInfo != null && unitInfo.IsShow && 
			(currentState == GUImenu.INFO || unit == null || !IgSingletonClassic<IgPlayerProfile>.i.UnitWasBuy(unit.statId)))
		{
			unitInfo.Hide(false);
		}//if
		
		QuitShopMode(!isGame);
		IgGUIManager.SetStatePanels( pans, false, immediate );
	}//Hide
	
	/// <summary>
	/// A tap on the unit always ends on the INFO page with UNIT selected. From a list state the
	/// list is closed and the ammunition restored first.
	/// </summary>
	public void OnUnitButtonClick()
	{
		switch (CurrentState)
		{
			case GUImenu.NONE:
				Show(unit, isGame, GUImenu.INFO, IgUnitInfo.InfoButtonType.UNIT);
				break;
			case GUImenu.INFO:
				if (unitInfo != null)
				{
					unitInfo.Show(unit, IgUnitInfo.InfoButtonType.UNIT, isGame);
				}//if
				break;
			case GUImenu.SHOP:
			case GUImenu.BODY:
			case GUImenu.WEAPON:
				QuitShopMode(true);
				Show(unit, isGame, GUImenu.INFO, IgUnitInfo.InfoButtonType.UNIT);
				break;
		}//switch
	}//OnUnitButtonClick
	
	/// <summary>
	/// Returns the BODY ammunition with the smallest slot_change above k, optionally among bought
	/// ones only. For k 2 and slot_change values 1, 3 and 5 it returns 3, or 5 when bought is
	/// required and only 5 is bought. It returns null when none qualifies.
	/// </summary>
	static IgDatabase.Ammunition FindSlotIncAmmunition(string unitId, int k, bool bought)
	{
		var list = IgSingletonClassic<IgDatabase>.i.CreateAmmunitionList(IgDatabase.Ammunition.AmmunitionTypeMask.BODY, unitId);
		IgDatabase.Ammunition min = null;
		foreach (var ammun in list)
		{
			if (ammun.slot_change > k)
			{
				if (min == null || ammun.slot_change < min.slot_change)
				{
					if (!bought || IgSingletonClassic<IgPlayerProfile>.i.AmmunitionWasBuyed( ammun.id ))
					{
						min = ammun;
					}//if
				}//if
			}//if
		}//foreach
		
		return min;
	}//FindSlotIncAmmunition
	
	/// <summary>
	/// The profile is written first. The live unit and the slot icon are updated only when this
	/// unit is the one shown and the index fits the slots. An empty item clears the slot. Returns
	/// false only for a null uInfo.
	/// </summary>
	bool SetUnitSlotItem(IgPlayerProfile.UnitInfo uInfo, string item, int slotId)
	{
		if (uInfo == null) return false;
		IgSingletonClassic<IgPlayerProfile>.instance.SetShopItemToUnit(uInfo.id, item, slotId);
		if (unit != null && unit.statId == uInfo.id)
		{
			unit.SetItem(item, slotId);
			if (slotId < slots.Length)
			{
				slots[slotId].SetIcon(item, true, !string.IsNullOrEmpty(item), false);
			}//if
		}//if
		return true;
	}//SetUnitSlotItem

	/// <summary>
	/// Returns the first slot that is active and empty, or null if there is none.
	/// </summary>
	Slot FindEmptyItemSlot()
	{
		if (slots == null) return null;
		for (int i = 0; i < slots.Length; ++i)
		{
			if (slots[i].IsEmptyAndActive())
			{
				return slots[i];
			}//if
		}//for i
		return null;
	}//FindEmptyItemSlot
	
	/// <summary>
	/// Items are off in the game unless itemSlotsMode is on, off for dead or unbought units, and
	/// off in the game for units not from the player's team. The unit must not be null.
	/// </summary>
	bool EnabledItemsButton()
	{
		if (isGame && !IgPlayerProfile.itemSlotsMode) 
		{
			return false;
		}//if
		
		if (unit.dead) return false;
		if (!IgSingletonClassic<IgPlayerProfile>.instance.UnitWasBuy(unit.statId)) return false;
		if (isGame && !unit.originalTeam.isPlayerTeam) return false;
		return true;
	}//EnabledItemsButton
	
	string GetLastSelectedShopItem()
	{
		return shopInfo != null? shopInfo.GetCurrentItemID() : string.Empty;
	}//GetLastSelectedShopItem

	/// <summary>
	/// index is a slot index, or -1 when OnUpClick opens the inventory. The tutorial block and a
	/// dead unit stop it before anything else.
	/// </summary>
	void OnShopClick(int index)
	{
		if (IgTutorialHacks.blockShop) { IgTutorialHacks.TryBlocked(); return; }
		if (unit.dead) { IgTutorialHacks.TryBlocked(); return; }
		if (!EnabledItemsButton()) return;
		if (inventoryItemsList == null) return;
		
		// Outside SHOP a tap only opens the inventory, preselecting the slot's item when the slot
		// is active and filled. With no shop items it sends the player to buy one and arranges the
		// return to SHOP.
		if (currentState != GUImenu.SHOP)
		{
			if (IgSingletonClassic<IgPlayerProfile>.i.HasShopItems())
			{
				QuitShopMode(true);
				string selectedItem = GetLastSelectedShopItem();
				if (index >= 0 && slots[index].IsActive && !string.IsNullOrEmpty(slots[index].State))
				{
					selectedItem = slots[index].State;
				}//if
				Show(unit, isGame, GUImenu.SHOP, IgUnitInfo.InfoButtonType.UNIT, selectedItem);
			}
			else
			{
				returnFromShopMode = true;
				IgShopItemButton.Click();
			}//if
			return;
		}//if
		
		if (index < 0) return;
		
		IgPlayerProfile.UnitInfo uInfo = IgSingletonClassic<IgPlayerProfile>.instance.GetUnitInfo(unit.statId);
		// An inactive slot outside the game, once the TUTOR pack is completed, offers an
		// ammunition that adds slots; in the game or before that it shows the not-enough-slots
		// message.
		if (!slots[index].IsActive)
		{
			if (IgTutorialHacks.blockInactiveSlotMessage) return;
			if (!isGame && IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackGeneralCompleted( IgDatabase.MissionPack.Ident.TUTOR ))
			{
				RedirectToBetterAmmunition(unit);
			}
			else
			{
				ShowNotEnoughSlotsMessage();
			}//if
			return;
		}//if
		
		string curSelItem = inventoryItemsList.GetSelectedItem();
		if (string.IsNullOrEmpty(curSelItem)) return;
		
		IgDatabase.ShopItem curIt = IgSingletonClassic<IgDatabase>.i.FindShopItemById( curSelItem );
		if (curIt == null || !curIt.IsItem(false)) return;
		
		// Outside the game, tapping a slot that already holds the selected item clears it, because
		// itemToSet stays empty. Otherwise the item is equipped, or the shop opens when none are
		// available.
		if (!isGame)
		{
			if (!uInfo.isbuy) return;
			string itemToSet = string.Empty;
			if (!string.IsNullOrEmpty(curSelItem) && curSelItem != slots[index].State)
			{
				if (IgSingletonClassic<IgPlayerProfile>.i.GetAvailableShopItemCount(curSelItem) <= 0)
				{
					returnFromShopMode = true;
					IgShopItemButton.ToShop(curSelItem);
					return;
				}
				itemToSet = curSelItem;
			}
			
			if (SetUnitSlotItem(uInfo, itemToSet, index))
			{
				inventoryItemsList.UpdateInfo(false, curSelItem, true, true);
			}//if
			return;
		}//if
		
		// In the game only the player's allied units may change items, and only in slots below the
		// unit's item slot count. Tapping the same item scrolls the list to it; otherwise the item
		// starts a transport.
		if (!IsTeamCharacter()) return;
		if (index >= unit.CalculateItemSlotsCount()) return;
		
		if (slots[index].State == curSelItem)
		{
			inventoryItemsList.ScrollToItem(curSelItem);
			return;
		}
		
		if (IgSingletonClassic<IgPlayerProfile>.i.GetAvailableShopItemCount(curSelItem) <= 0)
		{
			returnFromShopMode = true;
			IgShopItemButton.ToShop(curSelItem);
			return;
		}
		
		Transport(index, curSelItem);
	}//OnShopClick

	/// <summary>
	/// Shows the transport info and marks the target slot with a gray preview. Other slots still in
	/// transport mode play their trash panel, and the rest are redrawn from their stored state,
	/// which also clears their transport flag.
	/// </summary>
	void Transport(int index, string id)
	{
		shopInfo.ShowTransportInfo(index, id, unit, slots, inventoryItemsList);
		for (int i = 0; i < slots.Length; ++i)
		{
			if (i == index)
			{
				slots[index].SetTransportIcon(id);
			}
			else if (slots[i].TransportMode)
			{
				slots[i].TrashIcon();
			}
			else
			{
				slots[i].SetIcon(slots[i].State, slots[i].IsActive, slots[i].isDragable, false);
			}//if
		}//for i
	}//Transport

	bool IsTeamCharacter()
	{
		return unit.originalTeam.isPlayerTeam && IgDatabase.IsUnitAlly(unit.statId);
	}//IsTeamCharacter

	/// <summary>
	/// Looks for a body ammunition that raises the slot count above the unit's current ItemsCount,
	/// preferring one already bought. Confirming opens BODY with it selected; the other action
	/// restores the shop info. Returns false when panels or a candidate are missing.
	/// </summary>
	bool RedirectToBetterAmmunition(IgUnit unit)
	{
		if (rightBigMessage == null) return false;
		if (shopInfo == null) return false;

		var uInfo = IgSingletonClassic<IgPlayerProfile>.instance.GetUnitInfo(unit.statId);
		if (uInfo == null) return false;
		
		var amm = FindSlotIncAmmunition(unit.statId, uInfo.desc.ItemsCount, true);
		if (amm == null)
		{
			amm = FindSlotIncAmmunition(unit.statId, uInfo.desc.ItemsCount, false);
		}//if
		
		if (amm == null) return false;

		shopInfo.StandartHide();
		rightBigMessage.ShowRightBigMessage(IgLocTag.GUI_BAD_SLOT_TITLE, IgLocTag.GUI_BAD_SLOT_MESS, () =>
		{
			QuitShopMode(true);
			Show(unit, isGame, GUImenu.BODY, IgUnitInfo.InfoButtonType.UNIT, amm.id);
		},
		() =>
		{
			shopInfo.StandartShowRestore(unit);
		});
		
		return true;
	}//RedirectToBetterAmmunition
	
	void ShowNotEnoughSlotsMessage()
	{
		if (rightBigMessage == null) return;
		if (shopInfo == null) return;

		shopInfo.StandartHide();
		rightBigMessage.ShowRightBigMessage(IgLocTag.GUI_BAD_SLOT_TITLE, IgLocTag.GUI_BAD_SLOT_MESS_GAME, null,
		() =>
		{
			shopInfo.StandartShowRestore(unit);
		});
	}//ShowNotEnoughSlotsMessage

	/// <summary>
	/// Tries the dropped ammunition on the live unit. Current animations are saved, the ammunition
	/// is rebuilt, and the animations are restored, then the active weapon follows the ammunition
	/// type, with Primary for any other type.
	/// </summary>
	void DropToUnit(string id)
	{
		var ammo = IgSingletonClassic<IgDatabase>.instance.FindAmmunitionById(id);
		if (ammo == null) return;
		
		var animations = unit.animator.StoreCurrentAnimations();
		unit.RemoveAmmunition();
		unit.SetDescAmmunition(ammo.id, ammo.type);
		unit.UpdateParams();
		unit.ApplyAmmunition();
		unit.InitComponents(true);
		
		unit.animator.ForceState(IgUnitAnimator.State.Idle, IgUnitAnimator.AimSide.None, false);
		unit.animator.RestoreCurrentAnimations(animations);		
		switch (ammo.type)
		{
			case IgDatabase.Ammunition.AmmunitionType.WEAPON_SA :
				unit.resources.SwitchWeapon(IgSkill.Type.SecondaryA);
				break;
			case IgDatabase.Ammunition.AmmunitionType.WEAPON_SB :
				unit.resources.SwitchWeapon(IgSkill.Type.SecondaryB);
				break;
			default :
				unit.resources.SwitchWeapon(IgSkill.Type.Primary);
				break;
		}//switch

		// If the ammunition's source has a pose, the unit cross-fades to that special idle and
		// this component is added to disableSpecialIdle. Otherwise it is removed and plain idle
		// plays.
		var specialIdle = IgSingletonClassic<IgDatabase>.i.FindAmmunitionSource(ammo.id);

		if (specialIdle != null && specialIdle.pose.IsValuable())
		{
			unit.animator.disableSpecialIdle += this;
			if (!unit.animator.animation.IsPlaying(specialIdle.pose))
			{
				unit.animator.animation.CrossFade(specialIdle.pose, 0.2f, PlayMode.StopAll);
			}//if
		}
		else
		{
			unit.animator.disableSpecialIdle -= this;
			if (!unit.animator.animation.IsPlaying(IgUnitAnimator.a_idle))
			{
				unit.animator.animation.CrossFade(IgUnitAnimator.a_idle, 0.2f, PlayMode.StopAll);
			}//if
		}//if
		
		SetSlots();
	}//DropToUnit
	
	public void ShopListCallback(string id, bool byUser, bool freeList, IgAmmunitionListPanel.ShopListState _state)
	{
		if (shopInfo != null)
		{
			shopInfo.StandartShow(unit, id, _state, freeList);
		}//if
	}//ShopListCallback

	void OnUpdateAmmunition()
	{
		UpdateStateButtons();
	}//OnUpdateAmmunition

	/// <summary>
	/// Does nothing in the game; from WEAPON it goes to BODY, and from any other state to WEAPON.
	/// </summary>
	void OnAmmunitionClick()
	{
		if (isGame) return;
		if (currentState != GUImenu.WEAPON)
		{
			OnWeaponClick();
		}
		else
		{
			OnBodyClick();
		}//if
	}//OnAmmunitionClick
	
	/// <summary>
	/// Re-tapping the current mode is ignored; otherwise the open list is closed with its
	/// ammunition restored before the new one is shown.
	/// </summary>
	void OnWeaponClick()
	{
		if (currentState == GUImenu.WEAPON) return;
		QuitShopMode(true);
		Show(unit, isGame, GUImenu.WEAPON);
		IgGuideDialog.ShowAmmunitionInfo();
	}//OnWeaponClick
	
	void OnBodyClick()
	{
		if (currentState == GUImenu.BODY) return;
		QuitShopMode(true);
		Show(unit, isGame, GUImenu.BODY);
		IgGuideDialog.ShowAmmunitionInfo();
	}//OnBodyClick
	
	/// <summary>
	/// In INFO it does nothing, except in the game with itemSlotsMode on, where it opens the
	/// inventory like a slot tap with no slot.
	/// </summary>
	void OnUpClick()
	{
		if (currentState == GUImenu.INFO)
		{
			if (isGame && IgPlayerProfile.itemSlotsMode)
			{
				OnShopClick(-1);
			}//if
			return;
		}//if
		
		QuitShopMode(true);
		Show(unit, isGame, GUImenu.INFO);
	}//OnUpClick
	
	public void SwitchUpgradeMode()
	{
		Show(unit, isGame, GUImenu.INFO);
	}//SwitchUpgradeMode
	
	/// <summary>
	/// Sets the state before raising ChangeState. With itemSlotsMode on, this component's own
	/// animation plays only while in SHOP.
	/// </summary>
	void SetupState(GUImenu newState, bool callEvent)
	{
		currentState = newState;
		if (ChangeState != null)
		{
			if (callEvent) ChangeState(currentState, false);
		}//if
		
		if (IgPlayerProfile.itemSlotsMode)
		{
			if (currentState != GUImenu.SHOP)
			{
				animation.Stop();
			}
			else
			{
				animation.Play();
			}//if
		}//if
		
		UpdateStateButtons();
	}//SetupState
	
	/// <summary>
	/// Each mode button is locked and shown tapped while its state is current, so it cannot be
	/// tapped again. The upgrade button does this only outside the game.
	/// </summary>
	void UpdateStateButtons()
	{
		if (usedUpgradeButton != null)
		{
			bool act = currentState == GUImenu.INFO && !isGame;
			usedUpgradeButton.Lock = act;
			usedUpgradeButton.Tap = act;
		}//if
		
		if (weaponButton != null)
		{
			bool act = currentState == GUImenu.WEAPON;
			weaponButton.Lock = act;
			weaponButton.Tap = act;
		}//if
		
		if (bodyButton != null)
		{
			bool act = currentState == GUImenu.BODY;
			bodyButton.Lock = act;
			bodyButton.Tap = act;
		}//if
		
		if (ammunitionSlotsButton != null)
		{
			ammunitionSlotsButton.Tap = currentState == GUImenu.WEAPON || currentState == GUImenu.BODY;
		}//if
		
		if (unitButton != null && currentState != GUImenu.INFO)
		{
			unitButton.Tap = false;
		}//if

		// With itemSlotsMode on, the single ammunition button names where its next tap leads:
		// SKINS and body ammunition in WEAPON, WEAPONS in BODY, and EQUIP with both masks
		// elsewhere, matching OnAmmunitionClick.
		if (IgPlayerProfile.itemSlotsMode)
		{
			string tag = "EQUIP";
			IgDatabase.Ammunition.AmmunitionTypeMask mask = IgDatabase.Ammunition.AmmunitionTypeMask.BODY | IgDatabase.Ammunition.AmmunitionTypeMask.WEAPON_ALL;
			
			switch (currentState)
			{
				case GUImenu.WEAPON:
					tag = "SKINS";
					mask = IgDatabase.Ammunition.AmmunitionTypeMask.BODY;
					break;
				case GUImenu.BODY:
					tag = "WEAPONS";
					mask = IgDatabase.Ammunition.AmmunitionTypeMask.WEAPON_ALL;
					break;
			}//switch
			
			UpdateEquipIconAnimation(ammunitionSlotsButtonIcon, mask);

			if (ammunitionSlotsButtonIcon != null)
			{
				ammunitionSlotsButtonIcon.SetupIcon(tag);
			}//if
		}
		else
		{
			UpdateEquipIconAnimation(weaponButtonIcon, IgDatabase.Ammunition.AmmunitionTypeMask.WEAPON_ALL);
			UpdateEquipIconAnimation(bodyButtonIcon, IgDatabase.Ammunition.AmmunitionTypeMask.BODY);
		}//if
		
		if (upgradeSlotsButtonIcon != null)
		{
			string tag = "UPGRADE";
			if (isGame && currentState == GUImenu.INFO)
			{
				tag = "EQUIP";
			}//if
			upgradeSlotsButtonIcon.SetupIcon(tag);
		}//if
	}//UpdateStateButtons
	
	/// <summary>
	/// Pulses the icon while any ammunition in the mask for the current unit is still new to view.
	/// It does nothing in the game, without an animation, or when the play state already matches.
	/// Stopping also resets the local scale to one.
	/// </summary>
	void UpdateEquipIconAnimation(IgAutoSetupIcon icon, IgDatabase.Ammunition.AmmunitionTypeMask mask)
	{
		if (isGame) return;
		if (icon == null) return;
		if (icon.animation == null) return;
		
		bool show = false;
		if (!string.IsNullOrEmpty(unitId))
		{
			var list = IgSingletonClassic<IgDatabase>.i.CreateAmmunitionList(mask, unitId);		
			foreach (var amm in list)
			{
				if (IgSingletonClassic<IgPlayerProfile>.i.IsNewViewShopItem(amm.id, true))
				{
					show = true;
					break;
				}//if
			}//foreach
		}//if
		
		if (show == icon.animation.isPlaying) return;
		
		if (show)
		{
			icon.animation.Play();
		}
		else
		{
			icon.animation.Stop();
			icon.transform.localScale = Vector3.one;
		}//if
	}//UpdateEquipIconAnimation
	
	/// <summary>
	/// Acts only in WEAPON, BODY or SHOP. It hides the shop info and the current list without
	/// changing currentState, so callers follow with Show or SetupState.
	/// </summary>
	void QuitShopMode(bool restoreAmmunition)
	{
		if (currentState != GUImenu.WEAPON && currentState != GUImenu.BODY && currentState != GUImenu.SHOP) return;
		
		if (restoreAmmunition)
		{
			RestoreUnitAmmunition(unit);
		}//if

		if (shopInfo != null)
		{
			shopInfo.StandartHide();
		}//if
		
		IgAmmunitionListPanel curList = CurrentAmmunitionListPanel();
		if (curList != null)
		{
			curList.StandartHide();
		}//if
	}//QuitShopMode

	/// <summary>
	/// Returns null for NONE and INFO, which have no list.
	/// </summary>
	IgAmmunitionListPanel CurrentAmmunitionListPanel()
	{
		switch (currentState)
		{
			case GUImenu.WEAPON:
				return ammunitionWeaponList;
			case GUImenu.BODY :
				return ammunitionBodyList;
			case GUImenu.SHOP :
				return inventoryItemsList;
		}//switch
		return null;
	}//CurrentAmmunitionListPanel

	/// <summary>
	/// In the game a quit goes back through BackFromArc. Otherwise the state drops to NONE, and the
	/// base view is redrawn only for a bought unit.
	/// </summary>
	void ReturnToNoneState(bool quitToGame)
	{
		if (isGame && quitToGame)
		{
			if (BackFromArc != null)
			{
				BackFromArc();
			}//if
		}
		else
		{
			SetupState(GUImenu.NONE, true);
			if (IgSingletonClassic<IgPlayerProfile>.instance.UnitWasBuy(unit.statId))
			{
				Show(unit, isGame, GUImenu.NONE);
			}//if
		}//if
	}//ReturnToNoneState
	
	/// <summary>
	/// From INFO, back leaves the arc in the game or returns to NONE outside it. From a list state
	/// it returns to NONE, and from NONE it always leaves through BackFromArc.
	/// </summary>
	void OnBackClick()
	{
		switch (currentState)
		{
			case GUImenu.INFO :
				QuitShopMode(true);
				ReturnToNoneState(true);
				break;
			case GUImenu.SHOP :
			case GUImenu.BODY :
			case GUImenu.WEAPON :
				QuitShopMode(true);
				ReturnToNoneState(false);
				break;
			case GUImenu.NONE :
				if (BackFromArc != null)
				{
					BackFromArc();
				}//if
				break;
		}//switch
	}//OnBackClick

	/// <summary>
	/// After an upgrade the team list, rank and slots are refreshed. A shown rank at level 0 also
	/// brings in the buttons panel.
	/// </summary>
	void CurrentUnitUpgrade()
	{
		if (updateTeamList != null)
		{
			updateTeamList();
		}//if
		
		rank.SetRank(unit);
		SetSlots();
		if (rank.IsShow && unit.parms.level == 0)
		{
			IgGUIManager.SetStatePanel( usedButtonsPanel, true, false );
		}//if
		
		UpdateStateButtons();
	}//CurrentUnitUpgrade
	
	/// <summary>
	/// Slots past the unit's item count become inactive. The others are active only for bought
	/// units not blocked by missions. For example, four slots with two items leave slots 2 and 3
	/// inactive. Dead units lock the slots only in the game.
	/// </summary>
	void SetSlots()
	{
		if (!IgPlayerProfile.itemSlotsMode) return;
		if (slots == null || slots.Length == 0) return;

		// In the game, slots are hidden for units not from the player's team.
		bool show = !isGame || unit.originalTeam.isPlayerTeam;
		
		if (show)
		{
			slotsPanel.BringIn();
		}
		else
		{
			slotsPanel.Dismiss();
			return;
		}//if
		
		bool active = !IgSingletonClassic<IgPlayerProfile>.i.IsUnitBlockedByMissions( unit.statId ) && IgSingletonClassic<IgPlayerProfile>.i.UnitWasBuy( unit.statId );
		bool dead = isGame && unit.dead;
		string[] items = unit.GetUnitItems();
		int i = 0;
		for (i = 0; i < items.Length; ++i)
		{
			if (i >= slots.Length) break;
			if (!string.IsNullOrEmpty(items[i]))
			{
				slots[i].SetIcon(items[i], active, false, dead);
			}
			else
			{
				slots[i].SetIcon(string.Empty, active, false, dead);
			}//if
		}//for i

		for (int s = i; s < slots.Length; ++s)
		{
			slots[s].SetIcon(string.Empty, false, false, dead);
		}//for s
	}//SetSlots
	
	public void RestoreUnitAmmunition(IgUnit _unit)
	{	
		RestoreUnitAmmunition(_unit, false);
	}//RestoreUnitAmmunition

	/// <summary>
	/// Works only outside the game. If CheckAmmunition returns true, the unit's ammunition is
	/// rebuilt from the profile with its animations kept. Otherwise the unit's ammunition is saved
	/// to the profile when it differs from the stored desc.
	/// </summary>
	public void RestoreUnitAmmunition(IgUnit _unit, bool onChange)
	{
		if (_unit == null) return;
		if (isGame) return;

		unit.resources.SwitchWeapon(IgSkill.Type.Primary);

		// Sampled before the rebuild, so idle is cross-faded in afterwards only when it was not
		// playing beforehand.
		bool needAnim = !unit.animator.animation.IsPlaying(IgUnitAnimator.a_idle);
		if (_unit.CheckAmmunition())
		{
			var animations = _unit.animator.StoreCurrentAnimations();
			_unit.RemoveAmmunition();
			_unit.SetProfileAmmunition();
			_unit.UpdateParams();
			_unit.ApplyAmmunition();
			_unit.InitComponents(true);
			
			_unit.animator.disableSpecialIdle -= this;			
			_unit.animator.ForceState(IgUnitAnimator.State.Idle, IgUnitAnimator.AimSide.None, false);
			_unit.animator.RestoreCurrentAnimations(animations);
			if (!onChange && _unit == unit)
			{
				SetSlots();
			}//if
		}
		else
		{
			var uInfo = IgSingletonClassic<IgPlayerProfile>.instance.GetUnitInfo(_unit.statId);
			if (uInfo == null) return;
			if (!_unit.CompareDesc(uInfo.desc))
			{
				_unit.SaveAmmunitionToProfile();
			}//if
		}//if
		
		if (needAnim)
		{
			unit.animator.animation.CrossFade(IgUnitAnimator.a_idle, 0.2f, PlayMode.StopAll);
		}//if
	}//RestoreUnitAmmunition
	
	/// <summary>
	/// Yields, for each used unit stat known to the database, its name tag bound to the SpriteText
	/// on unitName. It stops when there are no used units or no SpriteText.
	/// </summary>
	[LocalizationTag]
	IEnumerator LocalizationTags()
	{
		if (LocalizationTag.usedUnits == null) yield break;
		SpriteText st = IgUtilsExtensions.GetComponentIfExist<SpriteText>(unitName.gameObject);
		if (st == null) yield break;

		foreach (string stat in LocalizationTag.usedUnits)
		{
			var statInfo = IgSingletonClassic<IgDatabase>.i.GetStatById(stat);
			if (statInfo == null) continue;
			yield return new IgLocalizationTagInfo(IgUnit.GetNameTag(stat), new Component[] { st });
		}//foreach stat
	}//LocalizationTags
	
	/// <summary>
	/// Must be called before Start can complete. The body and weapon lists are created only outside
	/// the game, while the inventory list and the right-panel helpers are set up in both cases.
	/// </summary>
	public void SetupAdditionalPanels(IgUnitInfo unitInfo, IgGUIInputHelper backButton, GameObject leftPanel, GameObject rightPanel, bool inGame)
	{
		this.unitInfo = unitInfo;
		this.backButton = backButton;
		if (!inGame)
		{
			CreateAmmunitionListPanel(ref ammunitionBodyList, leftPanel, IgAmmunitionListPanel.ShopListState.BODIES_ALL);
			CreateAmmunitionListPanel(ref ammunitionWeaponList, leftPanel, IgAmmunitionListPanel.ShopListState.WEAPONS_ALL);
		}//if
		
		CreateAmmunitionListPanel(ref inventoryItemsList, leftPanel, IgAmmunitionListPanel.ShopListState.ITEMS);
		
		if (rightPanel != null)
		{
			noMoneyMessage = Util.GetComponentInChildrenSafe<IgNoMoneyMessage>(rightPanel);
			rightBigMessage = Util.GetComponentInChildrenSafe<IgRightBigMessage>(rightPanel);
			shopInfo = Util.GetComponentInChildrenSafe<IgShopInfo>(rightPanel);
		}//if
	}//SetupAdditionalPanels
	
	/// <summary>
	/// Creates each list only once. The local position is saved and set again because assigning
	/// transform.parent keeps the world position.
	/// </summary>
	void CreateAmmunitionListPanel(ref IgAmmunitionListPanel list, GameObject parent, IgAmmunitionListPanel.ShopListState state)
	{
		if (ammunitionListPanelPrefab == null) return;
		if (parent == null) return;
		
		if (list != null) return;
		
		GameObject res = Util.InstantiateGameObject(ammunitionListPanelPrefab);
		if (res == null) return;
		
		Vector3 pos = res.transform.localPosition;
		res.transform.parent = parent.transform;
		res.transform.localPosition = pos;
		
		list = res.GetComponent<IgAmmunitionListPanel>();
		if (list == null) return;
		
		list.currentState = state;
	}//CreateAmmunitionListPanel

	void LateUpdate()
	{
		UpdateAnimatedSlots();
	}//LateUpdate


	/// <summary>
	/// Runs every LateUpdate. Empty active slots take slotItemScale only in SHOP while no slot is
	/// in transport mode, and scale 1 otherwise.
	/// </summary>
	void UpdateAnimatedSlots()
	{
		if (!IgPlayerProfile.itemSlotsMode) return;
		
		var scale = slotItemScale;
		if (currentState != GUImenu.SHOP)
		{
			scale = 1.0f;
		}//if
		
		foreach (var slot in slots)
		{
			if (slot.TransportMode)
			{
				scale = 1.0f;
			}//if
		}//foreach
		
		foreach (var slot in slots)
		{
			if (!slot.IsEmptyAndActive()) continue;
			slot.SetScale(scale);
		}//foreach
	}//UpdateAnimatedSlots
}//IgInfoArc
