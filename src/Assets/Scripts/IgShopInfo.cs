/*
 * Drives an info panel for one shop entry, plus buying packs, buying ammunition and using a
 * conversion recipe. StandartShow looks an id up first among shop items and then among ammunition,
 * and falls back to localized "empty" texts chosen by list state. It feeds the icon, name,
 * description and bonus slots through one InfoUpdater, and keeps the match in item for the click
 * handlers. Each purchase checks currency, spends it, updates and saves the player profile and
 * fires a game event; when funds are short it hides the lower panels and shows a message whose
 * callback is SetButtons. Start must run before any show, and StandartShow calls it when needed. A
 * first show registers Cancel as a back-press handler, which StandartHide and OnDestroy remove
 * again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

public partial class IgShopInfo : MonoBehaviour 
{
	/// <summary>
	/// Each entry gets a button cloned from prefabPackButon under its own parent in Start, and
	/// stays hidden until SetInfo receives a pack with a contains_id.
	/// </summary>
	public ShopPackButton[] packs;
	public GameObject prefabPackButon;

	public UIPanel[] panels;

	/// <summary>
	/// Turned off on their own when a no-money message appears, while panels stay as they are.
	/// </summary>
	public UIPanel[] currPanels;

	public IgAutoSetupIcon moneyIcon;	
	public IgAutoSetupIcon moneyIconDown;
	public SpriteText bigPrice;
	public GameObject saleObject;


	public UIPanel hideElementsPanel;

	public PackedSprite downSprite;
	public UIPanel downPanel;
	public UIPanel downNonePanel;
	public GameObject rarElement;

	[HideInInspector]
	public IgNoMoneyMessage message;

	public UIPanel hidePackButtonsPanel;

	public SpriteText shopItemName;
	public SpriteText shopItemDesc;
	public IgAutoSetupIcon icon;

	public IgAutoSetupIcon[] bonusIcon;
	public SpriteText[] bonusText;

	// ammunition buy button
	public UIPanel bigButtonPanel;
	public IgGUIInputHelper ammoButton;
	public IgLocalized ammoText;

	public IgTransportItem transportInfo;

	/// <summary>
	/// Lets Start run only once, whether Unity calls it or StandartShow does first.
	/// </summary>
	private bool wasStarted = false;
	public bool IsActive { get { return isActive; } }
	/// <summary>
	/// True from StandartShow until StandartHide; StandartShow derives firstShow from it to bring
	/// panels in and register the back handler only once per showing.
	/// </summary>
	private bool isActive = false;
	public GameObject arrowdesc_place;
	public GameObject arrowpacks_place;
	/// <summary>
	/// Holds the shown IgDatabase.ShopItem or IgDatabase.Ammunition, or null for an empty entry;
	/// Cancel, AmmoButtonClick and GetCurrentItemID branch on its type.
	/// </summary>
	private object item;

	/// <summary>
	/// Kept with isFreeList so StandartShowRestore can repeat the last show and LocalizationTags
	/// can report the matching empty-entry tags.
	/// </summary>
	private IgAmmunitionListPanel.ShopListState shopState;
	private bool isFreeList;

	private IgUnit _unit;

	[Serializable]
	public class ShopPackButton
	{
		public GameObject parent;
		private SpriteText count;
		private SpriteText price;
		private SpriteText promo;

		public IgGUIInputHelper button;

		private UIPanel panel;

		private IgDatabase.ShopItemPack pack;

		private PackClickDelegate del;

	    /// <summary>
	    /// Maps child object names to the text slots filled in Initial; for example a child named
	    /// "_price" gives index 1 and becomes the price field, and any other name is ignored.
	    /// </summary>
	    static private Dictionary<string, int> _p = new Dictionary<string, int>(3)
	    {
	        {"_count", 0},
            {"_price", 1},
            {"_promo", 2},
	    };

		public ShopPackButton()
		{
		}

		public void Initial(GameObject prefab)
		{
			GameObject localObj = Radical.AddChild(parent, prefab.transform);

			button = IgGUIManager.GetComponent<IgGUIInputHelper>( localObj );
			// The handler reads del and pack when the click happens, so later SetInfo calls are
			// respected and a click on a cleared button does nothing.
			button.Clicked += delegate {
				if (del != null && pack != null) 
				{
					del(pack);
				}    
			};

			// Passing true also collects inactive children, so texts under hidden parts of the
			// prefab are still found.
			var localComp = localObj.GetComponentsInChildren<SpriteText>(true);

			foreach (var t in localComp)
			{
			    string _str = t.gameObject.name;
				if (_str != null)
				{
				    int index;

				    if (_p.TryGetValue(_str, out index))
				    {
				        switch (index)
				        {
				            case 0:
				                count = t;
				                break;

				            case 1:
				                price = t;
				                break;

				            case 2:
				                promo = t;
				                break;
				        }
				    }
				}
			}

			panel = localObj.GetComponent<UIPanel>();
		}

		public void SetInfo(IgDatabase.ShopItemPack p)
		{
			// A null pack, or one with no contains_id, hides the button and clears pack, so Id
			// returns empty and clicks are ignored.
			if (p == null || p.contains_id == null)
			{
				panel.Dismiss();
				pack = null;

				return;
			}

			pack = p;

			// For example an amount of 5 shows as "+5"; the price shows only its number, with no
			// currency sign.
			count.Text = "+" + pack.amount.ToString();
			price.Text = pack.price.price.ToString();
			promo.Text = pack.promo;

			panel.BringIn();
		}

		public void SetInputDelegate(PackClickDelegate d)
		{
			del = d;
		}


		public string Id
		{
			get
			{
				return (pack == null) ? string.Empty : pack.id;
			}
		}

		public void HideNow()
		{
			panel.DismissImmediate();
		}

		private void ClickFunction( ref POINTER_INFO ptr )
		{
			if( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP ||
				ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE )
			{
				if( IgGUIManager.instance.IsScrollingList() ) 
					return;
			}
		}
	};
	
	/// <summary>
	/// Back-press handler. It returns false, leaving the press to others, unless the background is
	/// shown and the current item is ammunition; then it restores the buy button's label and hides
	/// the background.
	/// </summary>
	private bool Cancel() 
	{
		if (IgSingletonMonoBehaviour<IgBackground>.i.isShown == false)
		{
			return false;
		}

		IgDatabase.Ammunition ia = item as IgDatabase.Ammunition;
		if (ia == null)
		{
			return false;
		}

		// BODY ammunition gets the body label; every other type gets the weapon label.
		IgLocalizationTag tag = (ia.type == IgDatabase.Ammunition.AmmunitionType.BODY) ? IgLocTag.GUI_BUY_BODY : IgLocTag.GUI_BUY_WEAPON;

		ammoText.Localize(tag);

		IgSingletonMonoBehaviour<IgBackground>.instance.Hide( ammoButton.gameObject);

		return true;
	}

	/// <summary>
	/// Sets up the pack buttons, hides every panel at once without animation, and attaches the ammo
	/// and recipe button handlers; the wasStarted guard keeps the handlers from being attached
	/// twice.
	/// </summary>
	public void Start()
	{
		if( wasStarted ) 
			return;
		
		wasStarted = true;
		isActive = false;

		for (int i = 0; i < packs.Length; ++i)
		{
			packs[i].Initial( prefabPackButon );
			packs[i].SetInputDelegate(PackClick);
			packs[i].HideNow();
		}

		IgGUIManager.SetStatePanels( panels, false, true );
		IgGUIManager.SetStatePanels( currPanels, false, true );

		hideElementsPanel.DismissImmediate();

		// The sprite is activated and started here so that SetDownState can switch its animation
		// state later.
		Util.SetActiveSafe(downSprite.gameObject, true, true);
		downSprite.Start();
		// convert slot
		if ( convertAnimation != null )
		{
			IgGUIManager.SetEnableEZGUI(convertAnimation, false);
		}

		downPanel.DismissImmediate();
		downNonePanel.DismissImmediate();

		ammoButton.Clicked += AmmoButtonClick;

		bigButtonPanel.DismissImmediate();

		convertButton.Clicked += OnClickRecipeButton;

		convertButtonPanel.DismissImmediate();

        convertCount.Text = string.Empty;
        convertIconText.Text = string.Empty;
	}

	/// <summary>
	/// Clearing isActive makes the next StandartShow a first show again, which registers Cancel
	/// once more; that is why Cancel is removed here.
	/// </summary>
	public void StandartHide()
	{
		isActive = false;

		IgGUIManager.SetStatePanels( panels, false, false );
		IgGUIManager.SetStatePanels( currPanels, false, false );

		IgSingletonMonoBehaviour<IgGUIManager>.instance.DelPressBackDelegate(Cancel);

		hideElementsPanel.Dismiss();
		hidePackButtonsPanel.Dismiss();
		downPanel.Dismiss();
		downNonePanel.Dismiss();
		bigButtonPanel.Dismiss();
		convertButtonPanel.Dismiss();
	}

	/// <summary>
	/// Shows the same item, list state and free-list flag again; with nothing selected the id is
	/// empty and the empty-entry texts appear.
	/// </summary>
	public void StandartShowRestore(IgUnit unit)
	{
		StandartShow(unit, GetCurrentItemID(), false, this.shopState, isFreeList);
	}

	public string GetCurrentItemID()
	{
		IgDatabase.ShopItem i = item as IgDatabase.ShopItem;
		if (i != null)
		{
			return i.id;
		}
		IgDatabase.Ammunition a = item as IgDatabase.Ammunition;
		if (a != null)
		{
			return a.id;
		}
		return string.Empty;
	}

	public void StandartShow(IgUnit unit, string id, IgAmmunitionListPanel.ShopListState _state, bool freeList)
	{
		StandartShow(unit, id, true, _state, freeList);
	}

	/// <summary>
	/// The lookup order matters: an id found among shop items is never tried as ammunition.
	/// </summary>
	private void StandartShow(IgUnit unit, string id, bool trasheffect, IgAmmunitionListPanel.ShopListState _state, bool freeList)
	{
		if (wasStarted == false)
		{
			Start();
		}

		// Captured before isActive is set, because it marks the change from hidden to shown.
		bool firstShow = !isActive;

		this.shopState = _state;
		this.isFreeList = freeList;

		Util.SetActiveSafe(gameObject, true, true);

		isActive = true;
		_unit = unit;

		// Reset first, so that a failed lookup leaves it null and the empty-entry branch runs.
		item = null;

		IgGUIManager.InfoUpdater updater = new IgGUIManager.InfoUpdater();

		string docName = "EMPTY";
		IgLocalizationTag tag = IgLocalizationTag.empty;

		string desc = string.Empty;

		//find IgDatabase.ShopItem
		IgDatabase.ShopItem sI = IgDatabase.instance.FindShopItemById( id );
		if( sI!=null )
		{
			tag = IgDatabase.GetItemNameTag(id);
			desc = IgSkillDescription.GetSkillRawDescString(id);
			docName = id;
			// Shop items show no bonuses; passing null fills every bonus icon with "EMPTY" and
			// every bonus text with an empty string.
			SetupBonus( null, updater );
			item = sI;
		}

		// try find ammunition
		if (item == null)
		{
			IgDatabase.Ammunition amm = IgDatabase.instance.FindAmmunitionById( id );
			if( amm!=null )
			{
				tag = IgDatabase.GetAmmunitionNameTag(id);

				IgLocalizationTag descTag = IgDatabase.GetAmmunitionDescTag(id);
				desc = descTag.IsEmpty() ? string.Empty : IgLocalization.instance.GetString(descTag);

				docName = "EMPTY";

				// Ammunition keeps "EMPTY" as its main icon name, and its bonus icons and texts
				// come from its bonus fields.
				SetupBonus( amm, updater );

				item = amm;
			}
		}

		if (item == null)
		{
			// Only weapon and body lists have empty-entry texts, which depend on freeList; other
			// states get empty tags, and those resolve to empty strings below.
			tag = GetEmptyItemName(shopState, freeList);

			IgLocalizationTag localTag = GetEmptyItemDesc(shopState, freeList);
			desc = localTag.IsEmpty() ? string.Empty : IgLocalization.instance.GetString(localTag);

			docName = "EMPTY";

			SetupBonus( null, updater );

			// Hides the buy button because there is nothing to buy.
			bigButtonPanel.Dismiss();
		}

		if( firstShow )
		{
			IgGUIManager.SetStatePanels( panels, true, false );
			IgGUIManager.SetStatePanels( currPanels, true, false );

			IgSingletonMonoBehaviour<IgGUIManager>.instance.AddPressBackDelegate(Cancel);

			hideElementsPanel.BringIn();
		}

		updater.AddElement( icon, docName );
		updater.AddElement( shopItemName, tag.IsEmpty() ? string.Empty : IgLocalization.instance.GetString(tag) );
		updater.AddElement( shopItemDesc, desc );

		// The first show updates at once; later shows use a 0.3 delay.
		updater.ProcessUpdate( firstShow ? 0f : 0.3f );

		// The recipe view is rebuilt for every item change before SetButtons refreshes the
		// buttons.
		storedRecipe = IsConvertionEnabled();

		UpdateRecipeView( storedRecipe );
		
		SetButtons();
	}

	// BODY SLOT FIX - статик метод bonus на любого
	private void SetupBonus( IgDatabase.Ammunition amd, IgGUIManager.InfoUpdater updater )
	{
		// BODY SLOT FIX - берем статик метод
		SetupBonus(updater, amd, delegate (out IgAutoSetupIcon[] bi, out SpriteText[] bt) { bi = bonusIcon; bt = bonusText; });
	}

	public delegate void GetBonusElementsDelegate(out IgAutoSetupIcon[] bonusIcon, out SpriteText[] bonusText);

	public delegate void PackClickDelegate(IgDatabase.ShopItemPack pack);

	/// <summary>
	/// Splits the '|'-separated bonus_text and bonus_icon and pairs them by index. For example,
	/// icons "A|SLOT|B" with texts "x|y|z", when withSlot is false or slot mode is off, lose index
	/// 1 and become [A,B] and [x,z]. UI slots beyond the parsed count get "EMPTY" or an empty
	/// string.
	/// </summary>
	public static void SetupBonus(IgGUIManager.InfoUpdater updater, IgDatabase.Ammunition amd, GetBonusElementsDelegate del, bool withSlot = true)
	{
        string[] textBonuses = new string[0];
        string[] iconBonuses = new string[0];

		if( amd != null )
		{
			if( !string.IsNullOrEmpty(amd.bonus_text) )
                textBonuses = amd.bonus_text.Split(new[] { '|' });

			if( !string.IsNullOrEmpty(amd.bonus_icon) )
                iconBonuses = amd.bonus_icon.Split(new[] { '|' });
		}

		if (!withSlot || !IgPlayerProfile.itemSlotsMode)
		{
		    // The match ignores case through ToUpper, and only the first SLOT entry is removed.
		    int slotIndex = Array.FindIndex(iconBonuses, (string obj) => { return !string.IsNullOrEmpty(obj) && obj.ToUpper() == slotAmmunitionIcon; });

		    if (slotIndex != -1)
            {
                IgUtils.ArrayRemoveAt<string>(ref textBonuses, slotIndex);
                IgUtils.ArrayRemoveAt<string>(ref iconBonuses, slotIndex);
            }
		}

		// When the two lists differ in length, even after removing SLOT, every bonus is dropped
		// rather than shown with the wrong pairs.
		if (textBonuses.Length != iconBonuses.Length)
		{
			textBonuses = new string[0];
			iconBonuses = new string[0];
		}
		
		IgAutoSetupIcon[] bonusIcon = null;
		SpriteText[] bonusText = null;

		// The caller's delegate supplies the target arrays, so this static method can fill the
		// bonus elements of any panel.
		del(out bonusIcon, out bonusText);

		for( int i=0; i<bonusIcon.Length; ++i )
		{
			updater.AddElement( bonusIcon[i], 
				(i >= iconBonuses.Length) ? "EMPTY" : iconBonuses[i]     
				);
		}

		for( int i=0; i<bonusText.Length; ++i )
		{
			string bt;
			if (i < textBonuses.Length)
			{
				bt = textBonuses[i];
			}
			else
			{
				bt = string.Empty;
			}

			updater.AddElement( bonusText[i], 
				bt	
				);
		}
	}
		
	/// <summary>
	/// Casts each index from 0 up to the number of AmmunitionType names to a type, and collects the
	/// unit's ammunition of that type when it exists and has a bonus_icon. Here the whole
	/// bonus_icon string is compared with SLOT, not its '|' parts.
	/// </summary>
	public static void FindBonusAmmunition(IgUnit unit, bool skipSlots, out IgDatabase.Ammunition[] ammos)
	{	// BODY SLOT FIX - static, skip slot, array
		int ammosLength = Enum.GetNames (typeof(IgDatabase.Ammunition.AmmunitionType)).Length;

		ammos = new IgDatabase.Ammunition[0];

		for (int ii = 0; ii < ammosLength; ii++)
		{
			IgDatabase.Ammunition amm = IgDatabase.i.FindAmmunitionById (unit.GetDescAmmunition((IgDatabase.Ammunition.AmmunitionType)ii));

			if (amm == null)
			{
				continue;
			}

			if (string.IsNullOrEmpty(amm.bonus_icon))
			{
				continue;
			}

			if ((skipSlots || !IgPlayerProfile.itemSlotsMode) && amm.bonus_icon.ToUpper() == slotAmmunitionIcon)
			{
				continue;
			}

			IgUtils.ArrayAppend<IgDatabase.Ammunition> (ref ammos, amm);
		}
	}

	private static readonly string slotAmmunitionIcon = "SLOT";

	/// <summary>
	/// Free lists get the NOBUY name, other weapon or body lists get the NOTARGET name; ITEMS and
	/// every other state get an empty tag.
	/// </summary>
	private static IgLocalizationTag GetEmptyItemName(IgAmmunitionListPanel.ShopListState state, bool stateFreeList)
	{
		switch (state)
		{
		case IgAmmunitionListPanel.ShopListState.WEAPONS_ALL:
		case IgAmmunitionListPanel.ShopListState.BODIES_ALL:
			if (stateFreeList)
			{
				return IgLocTag.GUI_SHOP_NOBUY_NAME;
			}
			return IgLocTag.GUI_SHOP_NOTARGET_NAME;
		case IgAmmunitionListPanel.ShopListState.ITEMS:
			return IgLocalizationTag.empty;
		default:
			return IgLocalizationTag.empty;
		}
	}

	private static IgLocalizationTag GetEmptyItemDesc(IgAmmunitionListPanel.ShopListState state, bool stateFreeList)
	{
		switch (state)
		{
		case IgAmmunitionListPanel.ShopListState.WEAPONS_ALL:
		case IgAmmunitionListPanel.ShopListState.BODIES_ALL:
			if (stateFreeList)
			{
				return IgLocTag.GUI_SHOP_NOBUY;
			}
			return IgLocTag.GUI_SHOP_NOTARGET;
		case IgAmmunitionListPanel.ShopListState.ITEMS:
			return IgLocalizationTag.empty;
		default:
			return IgLocalizationTag.empty;
		}
	}

	/// <summary>
	/// Yields the tags this component may request: the empty name and description for the current
	/// state, the tag of every shop item type, and the empty name of every list state under the
	/// current free-list flag.
	/// </summary>
	[LocalizationTag]
	private IEnumerator LocalizationTags()
	{
		var _b = new[] { GetEmptyItemName(shopState, isFreeList), GetEmptyItemDesc(shopState, isFreeList) };
		foreach (var _v in _b) 
		{
			yield return _v;
		}

		foreach (int i in Enum.GetValues(typeof(IgShopItemType.Type)))
		{
			yield return IgShopItemType.GetLocalizationTag((IgShopItemType.Type)i);
		}

		foreach (int i in Enum.GetValues(typeof(IgAmmunitionListPanel.ShopListState)))
		{
			yield return GetEmptyItemName((IgAmmunitionListPanel.ShopListState)i, isFreeList);
		}
	}

	/// <summary>
	/// Shows the lower panel with downSprite in state i. It waits for downNonePanel to finish
	/// dismissing if that panel is active, and skips SetState when the current animation already
	/// has index i.
	/// </summary>
	private void SetDownState(int i)
	{
		// убираем иконку, пока не сетапимся
		IgUtilsExtensions.SetRenderableRecursively(rarElement, false);

		Action newstate = () =>
		{
			UVAnimation _uv = downSprite.GetCurAnim();

			if (_uv != null && _uv.index == i)
			{
				downPanel.BringIn();
			} 
			else
			{
				downSprite.SetState(i);

				downPanel.BringIn();
			}
		};

		if ( Util.IsActiveSafe ( downNonePanel.gameObject ) )
		{
			downNonePanel.onDismissed += newstate;
			downNonePanel.Dismiss();
		}
		else
		{
			newstate();
		}
	}

	/// <summary>
	/// On success the order is: add the items, spend the currency, save the profile, then fire
	/// ItemPurchase with the item, amount and price.
	/// </summary>
	private void PackClick(IgDatabase.ShopItemPack _pack)
	{
		IgCurrencyConverter.Price price = _pack.price;

		if( IgCurrencyConverter.CheckCurrency(price) )
		{
			IgSingletonClassic<IgPlayerProfile>.instance.AddShopItem(_pack.contains_id, _pack.amount);

			IgCurrencyConverter.SpentCurrency (price, IgReasonForSpending.PurchaseItem);
			
			IgSingletonClassic<IgPlayerProfile>.instance.Save();

			IgGameEvent.ItemPurchase ip = new IgGameEvent.ItemPurchase();

			ip.item = _pack.contains_id;
			ip.count = _pack.amount;
			ip.price = price;

			IgGameEventDispatcher.Fire (ip);
		} 
		else
		{
			// Not enough currency: the pack buttons and lower panels are hidden, and SetButtons
			// runs as the message's callback to bring the buttons back.
			hidePackButtonsPanel.Dismiss();
			downPanel.Dismiss();
			IgGUIManager.SetStatePanels( currPanels, false, false );
			
			message.ShowMessage(price.curr, null, true, SetButtons, true);
		}
	}

	/// <summary>
	/// A shop item only opens its shop page. Ammunition is bought when the price is affordable and
	/// either the background is shown or the price currency is None; in any other case the no-money
	/// path runs.
	/// </summary>
	private void AmmoButtonClick()
	{
		if (item is IgDatabase.ShopItem)
		{
			IgShopItemButton.ToShop((item as IgDatabase.ShopItem).id);
			return;
		}

		var ammunition = item as IgDatabase.Ammunition;
		if (ammunition == null)
		{
			return;
		}

		IgCurrencyConverter.Price price = IgCurrencyConverter.GetAmmunitionSalePrice(ammunition);

		bool bCanBuy = (IgCurrencyConverter.CheckCurrency(price)) ? true : false;

		if( ((IgSingletonMonoBehaviour<IgBackground>.instance.isShown) || price.curr == IgCurrency.None) && bCanBuy )
		{  
			IgCurrencyConverter.SpentCurrency(price, IgReasonForSpending.PurchaseAmmunition);		
			IgSingletonClassic<IgPlayerProfile>.instance.BuyAmmunition( ammunition.id );

			IgGameEvent.AmmoPurchase ap = new IgGameEvent.AmmoPurchase();

			ap.id = ammunition.id;
			ap.price= price;
			
			IgGameEventDispatcher.Fire (ap);
			// The unit's ammunition is written to the profile before Save, so the saved profile
			// includes the purchase.
			_unit.SaveAmmunitionToProfile();
			IgSingletonClassic<IgPlayerProfile>.instance.Save();

			if( IgSingletonMonoBehaviour<IgBackground>.instance.isShown )
			{
				IgSingletonMonoBehaviour<IgBackground>.instance.Hide( ammoButton.gameObject);
			}

			SetButtons();
		} 
		else
		{		
			bigButtonPanel.Dismiss();
			downPanel.Dismiss();
			IgGUIManager.SetStatePanels( currPanels, false, false );

			message.ShowMessage(price.curr, null, true, SetButtons, true);
		}
	}

	private void FadeClick()
	{		
		Cancel();
	}


	/// <summary>
	/// The recipe chosen by the last StandartShow; OnClickRecipeButton uses it.
	/// </summary>
	public IgDatabase.Recipe StoredRecipe
	{
		get
		{
			return storedRecipe;
		}
	}

	private IgDatabase.Recipe IsConvertionEnabled()
	{	
		if (IgSingletonMonoBehaviour<IgGame>.isInstantiated)
		{
			return null;
		}
		
        return null;
	}
	
	/// <summary>
	/// A null recipe clears the conversion slot and storedRecipePrice, which also disables the
	/// recipe button's action. Otherwise it shows the inputs' price and count and the first output
	/// from RecipeTo.
	/// </summary>
	private void UpdateRecipeView(IgDatabase.Recipe r)
	{
        // convert slot
		if ( convertAnimation != null )
		{
			IgGUIManager.SetEnableEZGUI(convertAnimation, r != null);
		}

		if (r == null) 
		{
		    convertIcon.SetupEmptyIcon();
            convertCount.Text = string.Empty;
            convertIconText.Text = string.Empty;

            // CONVERT SLOT
		    if ( convertAnimation != null && convertAnimation.animation != null )
		    {
		        convertAnimation.animation.Stop();
            }

		    storedRecipePrice = null;
		    IgGUIManager.SetEnableEZGUI(convertUnknown, false);
		    return;
		}

		var rr = r.RecipeFrom;
		var prr = r.RecipeTo;

		IgDatabase.Recipe.CurrencyRecipe ctr = null;
		IgDatabase.Recipe.ItemRecipe itr = null;

		var p = prr[0];

		// When RecipeFrom holds several entries of the same kind, the last one wins.
		for (int i=0; i < r.RecipeFrom.Length; i++)
		{
			if (rr[i]==null)
				continue;

			if (rr[i] is IgDatabase.Recipe.CurrencyRecipe)
				ctr = rr[i] as IgDatabase.Recipe.CurrencyRecipe;
			if (rr[i] is IgDatabase.Recipe.ItemRecipe)
				itr = rr[i] as IgDatabase.Recipe.ItemRecipe;
		}
		moneyIcon.SetupEmptyIcon();

		// Without a currency input the price shows "0" in Money, and storedRecipePrice is a new
		// Price rather than null, so OnClickRecipeButton can still go on.
		if (ctr == null)
		{
			moneyIconDown.SetupCurrencyIcon(IgCurrency.Money);
			bigPrice.Text = "0";
			storedRecipePrice = new IgCurrencyConverter.Price();
		} 
		else
		{
			moneyIconDown.SetupCurrencyIcon(ctr.price.curr);
			bigPrice.Text = ctr.price.price.ToString();
			storedRecipePrice = ctr.price;
		}

		convertCount.Text = itr.count.ToString();
		// The recipe can be used when the profile holds at least the required item count and the
		// currency input, if there is one, is affordable.
		if (IgSingletonClassic<IgPlayerProfile>.i.GetAvailableShopItemCount(itr.item.id) >= itr.count
			&& (ctr==null || IgCurrencyConverter.CheckCurrency(ctr.price))
			)
		{
            SetConvertionAnimation(true);
			canUseRecipe = true;
			convertButton.block = false;
		} 
		else
		{
            // CONVERT SLOT
            SetConvertionAnimation(false);

			// The button is blocked only when items are short; when only currency is short it
			// stays clickable, so a click shows the no-money message.
			convertButton.block = (IgSingletonClassic<IgPlayerProfile>.i.GetAvailableShopItemCount(itr.item.id) < itr.count);
			canUseRecipe = false;
		}
		
		if (p is IgDatabase.Recipe.CurrencyRecipe)
		{
			var ncp = p as IgDatabase.Recipe.CurrencyRecipe;

			// A currency output with currency None shows a coin icon chosen by its count;
			// otherwise it shows the currency icon. Either way the price number goes beside it.
			convertIcon.contourRegim = false;
			if (ncp.price.curr == IgCurrency.None)
				convertIcon.SetupIcon(IgChestStorage.GetCoinsTag(ncp.count));
			else
				convertIcon.SetupCurrencyIcon(ncp.price.curr);
			convertIconText.Text = ncp.price.price.ToString();

			IgGUIManager.SetEnableEZGUI(convertUnknown, false);
		} 
		else 
		{
			var nip = p as IgDatabase.Recipe.ItemRecipe;
			// An item output not yet viewed by the player is drawn in contour mode, together with
			// the convertUnknown marker.
			convertIcon.contourRegim = !IgSingletonClassic<IgPlayerProfile>.i.IsViewShopItem(nip.id, false);

			IgGUIManager.SetEnableEZGUI(convertUnknown, convertIcon.contourRegim);

			convertIcon.SetupIcon(nip.id);

			// A single item shows no count; for example a count of 3 shows "3".
			if (nip.count == 1)
			{
				convertIconText.Text = string.Empty;
			}
			else
			{
				convertIconText.Text = nip.count.ToString();
			}
		}
	}

    // CONVERT SLOT
    private void SetConvertionAnimation(bool play)
    {
        // Toggling enabled before Play restarts the clip. The stop branch plays, samples and stops
        // again to leave the object in the clip's start pose, and the tint switches to the gray
        // color.
        if (play)
        {
            if (convertAnimation != null && convertAnimation.animation != null)
            {
                convertAnimation.animation.enabled = false;
                convertAnimation.animation.enabled = true;
                convertAnimation.animation.Play();
            }
        }
        else
        {
            if (convertAnimation != null && convertAnimation.animation != null)
            {
                convertAnimation.animation.enabled = false;
                convertAnimation.animation.enabled = true;
                convertAnimation.animation.Stop();
                convertAnimation.animation.Play();
                convertAnimation.animation.Sample();
                convertAnimation.animation.Stop();
            }
        }

        if (convertCount != null)
        {
            convertCount.SetColor(play ? convertColor : grayConvertColor);
        }

        if (convertAnimation != null)
        {
            SpriteRoot root = IgGUIManager.GetComponent<SpriteRoot>(convertAnimation);
            if (root != null)
            {
                root.SetColor(play ? convertColor : grayConvertColor);
            }
        }
    }

    /// <summary>
    /// Tint for the count text and the animation sprite while the recipe cannot be used;
    /// convertColor applies when it can.
    /// </summary>
    public Color grayConvertColor = new Color(0.3f, 0.3f, 0.3f, 0.5f);
    public Color convertColor = Color.white;

	public SpriteText convertCount;
	public IgAutoSetupIcon convertIcon;
	public SpriteText convertIconText;

    // CONVERT SLOT
    public GameObject convertAnimation;

	public IgGUIInputHelper convertButton;
	public GameObject convertUnknown;
	public UIPanel convertButtonPanel;

	private IgDatabase.Recipe storedRecipe;
	/// <summary>
	/// Set by UpdateRecipeView; decides whether a click uses the recipe or shows the no-money
	/// message.
	/// </summary>
	private bool canUseRecipe;
	private IgCurrencyConverter.Price storedRecipePrice;

	/// <summary>
	/// Does nothing unless UpdateRecipeView has stored both a recipe and a price.
	/// </summary>
	private void OnClickRecipeButton()
	{
		if (storedRecipe == null || storedRecipePrice == null)
		{
			return;
		}

		if( canUseRecipe )
		{
			storedRecipe.UseRecipe();

			bool canUseNextRecipeByItem = true;
			
			// After use, checks whether enough of the item input remains for another use; the
			// RecipeUsed event carries the result, and the view is rebuilt only when it is true.
			var itemR = Array.Find<IgDatabase.Recipe.AbstractRecipe>(storedRecipe.RecipeFrom, (IgDatabase.Recipe.AbstractRecipe obj) => (obj is IgDatabase.Recipe.ItemRecipe)) as IgDatabase.Recipe.ItemRecipe;
			
			if (itemR != null)
			{
				canUseNextRecipeByItem = IgSingletonClassic<IgPlayerProfile>.i
					.GetAvailableShopItemCount(itemR.item.id) >= itemR.count;
			}
			
			var e = new IgGameEvent.RecipeUsed();
			
			e.recipe = storedRecipe;
			e.canNextRecipeByItem = canUseNextRecipeByItem;
			
			IgGameEventDispatcher.Fire(e);
			
			if( canUseNextRecipeByItem )
			{
				UpdateRecipeView(storedRecipe);
			}
		} else
		{
			// Same failure path as PackClick, also hiding the conversion and buy buttons; the
			// message uses the recipe price's currency.
			hidePackButtonsPanel.Dismiss();
			downPanel.Dismiss();
			convertButtonPanel.Dismiss();
			bigButtonPanel.Dismiss();
			IgGUIManager.SetStatePanels( currPanels, false, false );

			message.ShowMessage(storedRecipePrice.curr, null, true, SetButtons, true);
		}
	}

	/// <summary>
	/// Hands message and downPanel to the transport panel and clears every pack button. When
	/// OnDismissedNull is true it switches the lower area to state 1 and opens the transport info
	/// only after hideElementsPanel has dismissed; otherwise it opens it at once.
	/// </summary>
	public void ShowTransportInfo( int _slot, string _item_id, IgUnit _unit, IgInfoArc.Slot[] _slots, IgAmmunitionListPanel _shopList )
	{
		if ( transportInfo == null ) 
			return;

		transportInfo.message = message;
		transportInfo.downPanel = downPanel;
		
		for (int i = 0; i < packs.Length; ++i)
		{
			packs[i].SetInfo(null);
		}

		if (hideElementsPanel.OnDismissedNull)
		{
			SetDownState(1);
			hideElementsPanel.onDismissed += delegate { ShoTRI(_slot, _item_id, _unit, _slots, _shopList); };
			hideElementsPanel.Dismiss();
		} 
		else
		{
			ShoTRI(_slot, _item_id, _unit, _slots, _shopList);
		}

		if (currPanels != null)
		{
			foreach (var pa in currPanels)
			{
				pa.Dismiss();
			}
		}

		bigButtonPanel.Dismiss();
	}

	private void ShoTRI( int _slot, string _item_id, IgUnit _unit, IgInfoArc.Slot[] _slots, IgAmmunitionListPanel _shopList )
	{
		transportInfo.ShowTransportInfo
			(
				_slot, 
				_item_id, 
				_unit, 
				_slots, 
				_shopList, 
				HideTransportInfoCallback
			);
	}

	/// <summary>
	/// Runs when the transport info closes. Nothing happens if StandartHide ran in the meantime;
	/// otherwise state 0, the buttons and the hidden elements return.
	/// </summary>
	private void HideTransportInfoCallback()
	{
		if( !isActive ) 
			return;

		SetDownState(0);
		SetButtons();

		hideElementsPanel.BringIn();
	}

	private void OnDestroy()
	{
		// The manager's isInstantiated flag is checked before Cancel is removed.
		if (IgSingletonMonoBehaviour<IgGUIManager>.isInstantiated)
		{
			IgSingletonMonoBehaviour<IgGUIManager>.i.DelPressBackDelegate(Cancel);
		}
	}
}
