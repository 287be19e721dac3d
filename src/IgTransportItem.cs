/*
 * Shows a popup for moving a shop item into one of a unit's slots, prices the move, and on
 * confirmation charges money and writes the item to the live unit and to the player profile.
 * ShowTransportInfo stores the slot, unit, slot views and shop list it is given, then brings the
 * panels in through ShowTransport. A tap on the full-screen block or the back key calls
 * HideTransportInfo. Both that path and a successful ConfirmTransport invoke the caller's
 * HideInfoDelegate once the back panel finishes dismissing. The price comes from the static
 * CalculateRetransportPrice, which adjusts CalculateTransportPrice's result using the coin prices
 * of the old and new items.
 */
using UnityEngine;
using System.Collections;

public class IgTransportItem : MonoBehaviour {

	public UIPanel	 backPanel = null;
	public SpriteText itemName = null;
	public SpriteText price = null;
	public UIPanel	 buttonPanel = null;
	public IgGUIInputHelper	 button = null;
	public SpriteText	buttonText = null;
	public IgFullscreenPanel	block = null;
	public SimpleSprite	icon = null;


	private string	item_id = null;
	private string  old_item_id = null;
	private int	slot = -1;
	//	items price
	private int	trprice = 0;
	private IgUnit	unit = null;
	private IgInfoArc.Slot[] slots = null;
	private IgAmmunitionListPanel shopList = null;
	private IgPlayerProfile.UnitInfo uInfo = null;

	public string ItemId { get { return item_id; } }

	/// <summary>
	/// Makes Start run once: ShowTransportInfo calls it directly when shown before Unity has
	/// started the component, and the later engine call must not subscribe the handlers a second
	/// time.
	/// </summary>
	bool wasStarted = false;
	void	Start () {
		
		if (wasStarted)
			return;
		wasStarted = true;

		button.Clicked += ConfirmTransport;
		block.AddInputDelegate(OnBlockInput);
		// All panels start dismissed, so nothing is visible until ShowTransportInfo.
		backPanel.DismissImmediate ();
		buttonPanel.DismissImmediate ();
		block.DismissImmediate ();
		IgGUIManager.instance.AddPressBackDelegate (OnPressBack);
	}

	void OnDestroy() {
		// The manager may already be gone during teardown, so the back-key delegate is removed
		// only while it exists.
		if (IgGUIManager.isInstantiated)
			IgGUIManager.instance.DelPressBackDelegate (OnPressBack);
	}

	public enum State{
		HIDE,
		SHOW
	};
	/// <summary>
	/// SHOW from ShowTransportInfo until HideTransportInfo or a successful purchase; the block tap
	/// and back key act only in SHOW.
	/// </summary>
	State state = State.HIDE;
	public delegate void HideInfoDelegate();

	public State	currentState { get { return state; } }

	/// <summary>
	/// Caller callback, replaced on every ShowTransportInfo and invoked through _HID after the back
	/// panel has dismissed.
	/// </summary>
	HideInfoDelegate hid = null;

	public void	ShowTransportInfo(int _slot, string _item_id, IgUnit _unit, IgInfoArc.Slot[] _slots, IgAmmunitionListPanel _shopList, HideInfoDelegate _hid) {
		if (!wasStarted)
			Start ();

		if (_unit == null)
			return;

		slot = _slot;
		unit = _unit;
		// Remembers the item now in the slot so the price reflects replacing it, while the slot
		// view previews the candidate icon.
		old_item_id = unit.GetUnitItems()[slot];
		uInfo = IgPlayerProfile.instance.GetUnitInfo(unit.statId);
		slots = _slots;
		slots[slot].SetTransportIcon(_item_id);
		shopList = _shopList;
		hid = _hid;

		// Same item again: the content is refreshed in place. A different item while shown: the
		// back panel is dismissed first and ShowTransport runs from its onDismissed event, so the
		// new content comes in after the old leaves.
		if (item_id == _item_id) {
			state = State.SHOW;
			ShowTransport ();
		} else {
			item_id = _item_id;

			if (state != State.HIDE) {
				state = State.SHOW;
				backPanel.onDismissed += ShowTransport;
				backPanel.Dismiss ();
				return;
			}
			state = State.SHOW;
			ShowTransport ();
		}

	}

	/// <summary>
	/// With imchs true the slot shows the trash icon; otherwise the slot is redrawn from its own
	/// state, undoing the preview set in ShowTransportInfo.
	/// </summary>
	public void	HideTransportInfo(bool imchs) {
		if (state == State.HIDE)
			return;

		if (slots != null && slot >= 0 && slot <= slots.Length) {
			if (imchs)
				slots [slot].TrashIcon ();
			else
				slots[slot].SetIcon( slots[slot].State, slots[slot].IsActive, slots[slot].isDragable, false);
		}

		state = State.HIDE;
		// _HID is attached before Dismiss so the caller is told only once the dismissal completes.
		backPanel.onDismissed += _HID;
		backPanel.Dismiss ();
		buttonPanel.Dismiss ();
		block.DismissImmediate ();
	}

	void	ShowTransport () {
		block.BringInImmediate ();
		// Recomputed on each show, so it follows the current mission and unit level; kept in
		// trprice for ConfirmTransport to charge. It is -1 when the new id is not a shop item.
		trprice = CalculateRetransportPrice(old_item_id, item_id, unit.statId);
		price.Text = trprice.ToString();
		itemName.Text = IgLocalization.instance.GetString(IgDatabase.GetItemNameTag(item_id));
		IgIconDesc id = IgIconsManager.instance.GetIcon(item_id, false);
		IgIconsTools.SetupIcon (icon, id);
		buttonText.Text = IgLocalization.instance.GetString(IgLocTag.GUI_TRANSPORT);
		backPanel.BringIn();
		buttonPanel.BringIn ();
	}
	[HideInInspector]
	public	IgNoMoneyMessage message = null;
	[HideInInspector]
	public	UIPanel downPanel = null;

	void	ConfirmTransport() {
		// Enough money: charge, record the item in the profile, apply it to the live unit, save,
		// refresh the shop list, close the popup, then fire an ItemTransfer event with the item
		// and the unit info's id.
		if (IgPlayerProfile.instance.money >= trprice) {
			IgPlayerProfile.instance.SpentMoney (trprice, IgReasonForSpending.TransferItem);
			IgPlayerProfile.instance.SetShopItemToUnit (unit.statId, item_id, slot);
			unit.SetItem (item_id, slot);
			unit.Modified ();
			slots [slot].SetIcon(item_id, true, slots [slot].isDragable, false);
			state = State.HIDE;
			IgPlayerProfile.instance.Save ();
			shopList.UpdateInfo (true, item_id, true, true);
			backPanel.onDismissed += _HID;
			backPanel.Dismiss ();
			buttonPanel.Dismiss ();
			block.DismissImmediate ();

			SaveGameAfterTransport();

			IgGameEvent.ItemTransfer ev = new IgGameEvent.ItemTransfer ();
			ev.item = item_id;
			ev.unit = uInfo.id;
			IgGameEventDispatcher.Fire (ev);
			return;
		} else {
			// Too little money: the popup and the lower panel are hidden and the no-money message
			// shown; its callback re-shows the transport info and the lower panel, and state stays
			// SHOW.
			buttonPanel.Dismiss ();
			downPanel.Dismiss ();
			block.DismissImmediate ();
			message.ShowMessage (IgCurrency.Money, null, true, delegate {
				ShowTransport ();
				downPanel.BringIn ();
			}, true);

			return;
		}
	}

	void	OnBlockInput(ref POINTER_INFO ptr) {
		// Only taps on the block close the popup; other pointer events are ignored.
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
			return;
		if (state == State.SHOW)
			HideTransportInfo (true);
	}
	bool	OnPressBack () {
		// Returning true tells the GUI manager the back press was handled; false when nothing is
		// shown.
		if (state != State.SHOW)
			return false;
		HideTransportInfo (true);
		return true;
	}
	/// <summary>
	/// Result is round((tr*(a + 0.1*n) - tr*(b + 0.1*(0.5*level + mon))) / 100) * 100, clamped at
	/// 0, where n is the mission's place in its pack. Example: tr=1000, a=1, b=0.5, n=2, level 4,
	/// mon 0 gives 1200 - 700 = 500 before MoneyRoundUp.
	/// </summary>
	private static int CalculateTransportPrice(IgDatabase.ShopItem _item, string _unitStatId) {
		// Integer division: a pack of 3 costing 100 coins gives 33 per item, before
		// MultiplyItemPrice.
		int tr_price = IgCurrencyConverter.MultiplyItemPrice(_item.packs[0].shop_price_coins / _item.packs[0].amount);
		float tr_a = IgDatabase.instance.GetGeneralVariables().mod_transport_a;
		float tr_b = IgDatabase.instance.GetGeneralVariables().mod_transport_b;

		IgDatabase.Mission mission = null;
		if (IgGame.isInstantiated)
			mission = IgGame.instance.missionParams.mission;

		// 1-based; stays 1 outside a game, without a mission or pack, or when the mission is not
		// in missions_single.
		int numMissionPack = 1;
		if (mission != null) {
			IgDatabase.MissionPack pack = mission.pack;
			if (pack != null && pack.missions_single != null) {
				for (int i = 0; i < pack.missions_single.Length; ++i) {
					if (pack.missions_single[i].ident == mission.ident) {
						numMissionPack = i + 1;
						break;
					}
				}
			}
		}

		int unitLevel = 0;
		int unitMonetization = 0;

		IgPlayerProfile.UnitInfo profInfo = IgPlayerProfile.instance.GetUnitInfo (_unitStatId);
		if (profInfo != null) {
			unitLevel = profInfo.upgrades.level;
			// Negative level and monetization are clamped to 0, so these terms can only lower the
			// price.
			if (unitLevel < 0)
				unitLevel = 0;

			unitMonetization = CalculateMonetizationModificator (profInfo.desc.ammunitions);
			if (unitMonetization < 0)
				unitMonetization = 0;
		}

		int pricefloat = Mathf.Max(0, Mathf.RoundToInt((tr_price * (tr_a + numMissionPack * 0.1f) - tr_price * (tr_b + (unitLevel * 0.5f + unitMonetization) * 0.1f)) * 0.01f) * 100);
		return (IgGameMode.MoneyRoundUp (pricefloat));
	}
	/// <summary>
	/// Sums monetization over the ids that resolve to ammunition; unknown ids are skipped, and null
	/// or empty input gives 0.
	/// </summary>
	private static int CalculateMonetizationModificator(string[] ammunition) {
		if (ammunition == null || ammunition.Length == 0)
			return 0;

		int mod = 0;
		for (int i=0; i<ammunition.Length; ++i) {
			IgDatabase.Ammunition ammo = IgDatabase.instance.FindAmmunitionById (ammunition [i]);
			if (ammo == null)
				continue;
			mod += ammo.monetization;
		}
		return mod;
	}

	/// <summary>
	/// Returns -1 for an unknown new item, and the plain transport price when there is no old item
	/// or it is unknown.
	/// </summary>
	public static int CalculateRetransportPrice(string _item_old, string _item_new, string _unitStatId) {
		IgDatabase.ShopItem item_new = IgDatabase.instance.FindShopItemById (_item_new);
		if (item_new == null)
			return -1;
		
		int new_price = CalculateTransportPrice (item_new, _unitStatId);

		IgDatabase.ShopItem item_old = _item_old == null ? null : IgDatabase.instance.FindShopItemById (_item_old);
		if (item_old == null)
			return new_price;

		// Discount percent is mod_transport_c minus one per thousand coins the old item costs
		// above the new, truncated. Example: c=30, old 15000, new 5000 gives 20, so 1000 becomes
		// 800. A negative result leaves the price as is.
		int	disc = (int)(IgDatabase.instance.GetGeneralVariables().mod_transport_c - 0.001f * (item_old.packs[0].shop_price_coins - item_new.packs[0].shop_price_coins));
		if (disc < 0)
			return new_price;

		// Rounds down to whole hundreds, never below 0, before MoneyRoundUp.
		int pricefloat = Mathf.Max((int)(new_price - new_price * disc * 0.01f) / 100 * 100, 0);
		return (IgGameMode.MoneyRoundUp (pricefloat));
	}

	/// <summary>
	/// Reads hid when the dismissal completes, so the callback from the latest ShowTransportInfo is
	/// the one called.
	/// </summary>
	void	_HID () {
		if (hid != null)
			hid ();
	}

	#region	event_modify
	/// <summary>
	/// Flags the mission for saving after a transfer, beside the profile save in ConfirmTransport.
	/// </summary>
	void 	SaveGameAfterTransport() {

		IgGame.NeedSaveMission ();

	}

	[LocalizationTag]
	IEnumerator LocalizationTags()
	{

		yield break;
	}
	#endregion
}
