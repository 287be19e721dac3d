/*
 * Shows a scrollable shop list for one unit: either the shop items the profile owns, laid out two
 * per row container, or the body or weapon ammunition for the unit, one per container.
 * StandartShow stores the unit and calls UpdateInfo. UpdateInfo rebuilds the buttons through
 * UpdateList, which calls ResizeItems or ResizeAmmunition and then SetInfo. It then selects an
 * entry through ClickButton and refreshes the marker icons. Button clicks and drops come back into
 * ClickButton and DropButton, which notify TapCallBack, DropToUnit and onUpdateItems. Purchase,
 * chest and recipe events are queued while the list is shown and replayed one per LateUpdate.
 * listState holds the shared panel, scroll list, button list and selected index.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;


public class IgAmmunitionListPanel : MonoBehaviour
{
	/// <summary>
	/// Ammunition row prefabs: UpdateList uses prefabStandartBodyItem and prefabWeaponItem in
	/// Tactics mode, and prefabIndividualBodyItem and prefabWeaponSteamItem in any other mode.
	/// </summary>
	[SerializeField]
	private GameObject prefabWeaponItem;
	[SerializeField]
	private GameObject prefabWeaponSteamItem;
	[SerializeField]
	private GameObject prefabStandartBodyItem;
	[SerializeField]
	private GameObject prefabIndividualBodyItem;
	/// <summary>
	/// Row container with "_left" and "_right" slots, used by ResizeItems; each slot receives one
	/// prefabShopItem button.
	/// </summary>
	[SerializeField]
	private GameObject prefabDoubleComponent;
	[SerializeField]
	private GameObject prefabShopItem;
	
	/// <summary>
	/// Shown and hidden together with listState.panel in Start, UpdateInfo, StandartShow and
	/// StandartHide.
	/// </summary>
	public UIPanel[] panels;
	
	/// <summary>
	/// currentState picks what UpdateList builds: ITEMS builds shop items, BODIES_ALL builds
	/// bodies, and any other value, NONE included, builds weapons; NONE has no case in UpdateInfo's
	/// selection switch.
	/// </summary>
	public enum ShopListState
	{
		NONE,
		WEAPONS_ALL,
		BODIES_ALL,
		ITEMS,
	}
	
	private IgGuideDialog.ScrollArrows scrollArrowsShop;
	private IgGuideDialog.ScrollArrows scrollArrowsInventory;
	public delegate void DropToUnitDelegate(string id);
	/// <summary>
	/// Called with an ammunition id when ClickButton selects known ammunition, or on a drop onto
	/// the slide-here target.
	/// </summary>
	public DropToUnitDelegate DropToUnit;
	public delegate void TapShopItemDelegate(string id, bool byUser, bool freeList, ShopListState _state);
	/// <summary>
	/// Receives the resolved id (possibly empty), whether the user caused it, whether the list has
	/// no buttons, and the current state.
	/// </summary>
	public TapShopItemDelegate TapCallBack;
	public delegate void ClickShopItemDelegate(string id, bool byUser);
	public delegate bool DropShopItemDelegate(string id, POINTER_INFO ptr);
	public Action onUpdateItems;
	
	/// <summary>
	/// Public entry points call Start when this is still false, so they work even if Unity has not
	/// yet run Start.
	/// </summary>
	private bool wasStarted = false;
	/// <summary>
	/// Gates UpdateInfo and the effect queue; UpdateInfo returns early while it is false.
	/// </summary>
	private bool isShow = false;
	
	private IgUnit unit;
	public ListState listState = new ListState();
	public ShopListState currentState = ShopListState.WEAPONS_ALL;
	
	/// <summary>
	/// Only a drop whose raycast first hits an object with this exact name is accepted by
	/// DropButton.
	/// </summary>
	private string slideHere = "empt_btn_slide_here_element_0";
	[HideInInspector]
	private List<SpriteRoot> objectsToShopRay;
	
	/// <summary>
	/// Pending buy effects, filled by ShowPlusItemEffect and drained one per frame in LateUpdate;
	/// cleared on hide.
	/// </summary>
	private Queue<EffectParameters> effects = new Queue<EffectParameters>();
	
	public string GetSelectedItem()
	{
		return GetAnySelectedItem();
	}
	
	/// <summary>
	/// Returns the id at listState.selected, or empty when there are no buttons or the index is out
	/// of range, such as the -1 meaning no selection.
	/// </summary>
	public string GetAnySelectedItem()
	{
		ListState sl = listState;
		if (sl == null || sl.blist == null || sl.blist.Count == 0)
			return string.Empty;
		
		if (sl.blist != null && sl.blist.Count > 0 && sl.selected >= 0 && sl.selected < sl.blist.Count)
		{
			return sl.blist[sl.selected].id;
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Runs in Start and on every StandartShow, so the profile's shop lists are updated before
	/// UpdateList reads item counts.
	/// </summary>
	private void UpdateShopStatus()
	{
		IgSingletonClassic<IgPlayerProfile>.instance.UpdateShopListForMissionProgress(false);
		IgSingletonClassic<IgPlayerProfile>.instance.UpdateShopListForMissionProgress(true);
	}
	
	/// <summary>
	/// One-time setup. isShow is raised only around the first UpdateInfo so that call is not
	/// skipped. unit is still null then, so the list is not built and the selection resolves to an
	/// empty id. The panels are then hidden immediately. The event handler added here is removed in
	/// OnDestroy.
	/// </summary>
	public void Start()
	{
		if (wasStarted)
			return;
		wasStarted = true;
		UpdateShopStatus();
		isShow = true;
		UpdateInfo(true, string.Empty, false, true);
		isShow = false;
		
		IgGameEventDispatcher.AddHandler(ShowPlusItemEffect);
		IgGUIManager.SetStatePanels(panels, false, true);
		IgGUIManager.SetStatePanel(listState.panel, false, true);
		
		if (listState != null && listState.slist != null)
		{
			IgSingletonMonoBehaviour<IgGUIManager>.i.AddScroll(listState.slist);
		}
	}
	
	/// <summary>
	/// Rebuilds the list and shows the panels. Unless dontClick is set, it clears the selection and
	/// selects an entry through ClickButton with byUser false. Modifier icons are refreshed at the
	/// end in every case.
	/// </summary>
	public void UpdateInfo(bool def, string id, bool dontClick, bool immediately)
	{
		if (!wasStarted)
			Start();
		if (!isShow)
			return;
		
		UpdateList();
		IgGUIManager.SetStatePanel(listState.panel, true, immediately);
		IgGUIManager.SetStatePanels(panels, true, immediately);
		
		ListState sl = listState;
		if (sl == null)
			return;
		
		// select button
		if (!dontClick)
		{
			switch (currentState)
			{
			case ShopListState.BODIES_ALL:
				// Reset first so ClickButton cannot fall back to a stale index; an id missing from
				// the list then resolves to empty instead of the old entry.
				sl.selected = -1;
				// An explicit id wins; with an empty id and a unit present, the unit's
				// GetDescAmmunition for the body type is used; with no unit the empty id passes
				// through.
				ClickButton(string.IsNullOrEmpty(id) == false || unit == null ? id : unit.GetDescAmmunition(IgDatabase.Ammunition.AmmunitionType.BODY), false);
				break;
			case ShopListState.WEAPONS_ALL:
				sl.selected = -1;
				ClickButton(string.IsNullOrEmpty(id) == false || unit == null ? id : unit.GetDescAmmunition(IgDatabase.Ammunition.AmmunitionType.WEAPON), false);
				break;
			case ShopListState.ITEMS:
				sl.selected = -1;
				// поиск соответствия из списка магазина
				if (sl.blist != null && sl.blist.FindIndex(obj => obj.id == id) < 0)
					id = string.Empty;
				
				if (string.IsNullOrEmpty(id) && sl.blist != null && sl.blist.Count > 0)
					ClickButton(sl.blist[0].id, false);
				else
					ClickButton(id, false);
				break;
			}
		}
		UpdateModificators();
	}
	
	/// <summary>
	/// Does nothing without a unit. The items branch keeps only shop items with a profile count
	/// above zero and gives them row positions of i/2, because two buttons share a container. The
	/// ammunition branch asks the database for the unit's list and gives position i. noItemsObject
	/// is rendered only when the resulting list is empty.
	/// </summary>
	private void UpdateList()
	{
		if (unit == null)
			return;
		ListState sl = listState;
		bool isEmpty = false;
		if (currentState == ShopListState.ITEMS) {
			// свалка
			List<IgDatabase.ShopItem> items = new List<IgDatabase.ShopItem>();
			List<IgDatabase.ShopItem> coll = IgSingletonClassic<IgDatabase>.instance.AllShopItems;
			for (int i = 0; i < coll.Count; i++) {
				if (IgSingletonClassic<IgPlayerProfile>.instance.GetShopItemCount(coll[i].id) > 0)
					items.Add(coll[i]);
			}
			ResizeItems(sl.slist, ref sl.blist, items.Count);
			
			for (int i = 0; i < sl.blist.Count; i++) {
				// Example: items 0 and 1 get position 0 and item 4 gets position 2, matching the
				// container row that ResizeItems put them in.
				sl.blist[i].SetInfo(items[i].id, i/2, unit);
			}
			isEmpty = items.Count == 0;
		}
		else {
			// кузница
			IgDatabase.Ammunition.AmmunitionTypeMask mask = currentState == ShopListState.BODIES_ALL ? IgDatabase.Ammunition.AmmunitionTypeMask.BODY : IgDatabase.Ammunition.AmmunitionTypeMask.WEAPON;
			// The ammunition list is built for the unit's statId with a mask of BODY in BODIES_ALL
			// and WEAPON otherwise.
			var colOfAmmo = IgSingletonClassic<IgDatabase>.i.CreateAmmunitionList(mask, unit.statId);
			GameObject prefab;
			if (mask == IgDatabase.Ammunition.AmmunitionTypeMask.BODY) {
				prefab = IgGameMode.gameMode == IgGameMode.Mode.Tactics ? prefabStandartBodyItem : prefabIndividualBodyItem;
			} else {
				prefab = IgGameMode.gameMode == IgGameMode.Mode.Tactics ? prefabWeaponItem : prefabWeaponSteamItem;
			}
			ResizeAmmunition(sl.slist, ref sl.blist, colOfAmmo.Count, prefab);
			
			for (int i = 0; i < sl.blist.Count; i++) {
				sl.blist[i].SetInfo(colOfAmmo[i].id, i, unit);
			}
			isEmpty = colOfAmmo.Count == 0;
		}
		if (sl.noItemsObject != null)
			sl.noItemsObject.SetRenderableRecursively(isEmpty);
	}
	
	/// <summary>
	/// Resolves the id to select. An empty id takes the current selection. A listed id becomes the
	/// selection. An unlisted id also falls back to the current selection. With no usable
	/// selection, the result is empty. Callbacks are then fired, and the list scrolls to the
	/// resolved entry's position.
	/// </summary>
	private void ClickButton(string id, bool byUser)
	{	
		ListState sl = listState;
		if (sl == null)
			return;
		
		int position = -1;
		if (string.IsNullOrEmpty(id)) {
			// blist is only indexed when selected is in range; a selection of -1 skips it, which
			// keeps this safe to reach before any button exists.
			if (sl.selected >= 0 && sl.selected < sl.blist.Count) {
				id = sl.blist[sl.selected].id;
				position = sl.blist[sl.selected].Position;
			} else
				id = string.Empty;
		} 
		else {
			int fi = sl.blist.FindIndex(obj => obj.id == id);
			if (fi != -1) {
				id = sl.blist[fi].id;
				position = sl.blist[fi].Position;
				sl.selected = fi;
			} else if (sl.selected >= 0 && sl.selected < sl.blist.Count) {
				id = sl.blist[sl.selected].id;
				position = sl.blist[sl.selected].Position;
			} else
				id = string.Empty;
		}
		
		if (TapCallBack != null)
			TapCallBack(id, byUser, IsFreeList(sl), currentState);

		// Only ammunition lists push the choice to the unit, and only for ids the database
		// resolves to ammunition.
		if (currentState == ShopListState.BODIES_ALL
			|| currentState == ShopListState.WEAPONS_ALL)
		{
			if (!string.IsNullOrEmpty(id) && DropToUnit != null && IgSingletonClassic<IgDatabase>.instance.FindAmmunitionById(id) != null)
			{
				DropToUnit(id);
			}
		}
		// Recomputes selected from the id, so an empty id leaves the selection at -1.
		SetListItemTapState(sl, id);
		// Only user clicks refresh modifiers here; UpdateInfo refreshes them itself after its
		// non-user ClickButton call.
		if (byUser)
		{
			UpdateModificators();
		}
		if (onUpdateItems != null)
		{
			onUpdateItems();
		}

		// Position stays -1 when nothing resolved, so no scroll happens for an empty selection.
		if (position >= 0)
		{
			// With the panel inactive the duration is zero, so the list jumps instead of easing;
			// while the panel is transitioning, the scroll waits for onBroughtIn.
			float tim = Util.IsActiveSafe(sl.panel.gameObject) ? sl.slist.positionEaseDuration : 0;
			if (sl.panel.IsTransitioning)
				sl.panel.onBroughtIn += () => {
					sl.slist.ScrollToItem(position, tim);
				};
			else
				sl.slist.ScrollToItem(position, tim);
			OnScrollToItem(sl.slist);
		}
	}
	
	/// <summary>
	/// Returns null unless there are buttons and a scroll list; DropButton refuses the drop in that
	/// case.
	/// </summary>
	private ListState GetCurrentListState()
	{
		ListState sl = listState;
		if (sl == null || sl.blist == null || sl.blist.Count == 0 || sl.slist == null)
			return null;
		return sl;
	}
	
	/// <summary>
	/// Marks only buttons whose id equals the given id and stores the last such index in selected;
	/// no match or a null list leaves selected at -1.
	/// </summary>
	private void SetListItemTapState(ListState ls, string id)
	{
		if (ls == null)
			return;
		ls.selected = -1;
		if (ls.blist == null)
			return;
		for (int i = 0; i < ls.blist.Count; i++)
		{
			bool isTap = id == ls.blist[i].id;
			ls.blist[i].SetTapState(isTap, false, unit);
			if (isTap)
				ls.selected = i; 
		}
	}
	
	/// <summary>
	/// Lets each button refresh its marker icon for the current unit.
	/// </summary>
	private void UpdateModificators()
	{
		ListState sl = listState;
		if (sl.blist != null && sl.blist.Count > 0)
		{
			for (int i = 0; i < sl.blist.Count; i++)
			{
				sl.blist[i].UpdateModificator(unit);
			}
		}
	}
	
	/// <summary>
	/// True when there is no list state or no buttons; this is the freeList flag passed to
	/// TapCallBack.
	/// </summary>
	private bool IsFreeList(ListState ls)
	{
		if (ls == null) 
			return true;
		return ls.blist == null || ls.blist.Count == 0;
	}
	
	public bool IsShow
	{
		get
		{
			return isShow;
		}
	}
	
	/// <summary>
	/// Order matters: isShow must be true and unit set before UpdateInfo, otherwise UpdateInfo
	/// returns early or UpdateList skips building.
	/// </summary>
	private void StandartShow(bool def, string id, IgUnit _unit)
	{
		if (!wasStarted)
			Start();
		isShow = true;
		UpdateShopStatus();
		unit = _unit;
		UpdateInfo(def, id, false, false);
		IgGUIManager.SetStatePanels(panels, true, false);
		
		// Paired with EventEnd in StandartHide, which only ends the event if the list was shown.
		IgStatistics.EventBgn("GUI Shop");
	}
	
	public void StandartShow(string id, IgUnit _unit)
	{
		StandartShow(true, id, _unit);
	}
	
	/// <summary>
	/// Hides without animation, stops coroutines and drops queued effects so nothing replays on the
	/// next show.
	/// </summary>
	public void StandartHide()
	{
		if (!wasStarted)
			Start();
		if (isShow)
			IgStatistics.EventEnd("GUI Shop");
		
		isShow = false;
		StopAllCoroutines();
		IgGUIManager.SetStatePanel(listState.panel, false, false);
		IgGUIManager.SetStatePanels(panels, false, false);
		effects.Clear();
	}
	
	/// <summary>
	/// Scrolls to the button with this id using the full ease duration, deferring until onBroughtIn
	/// while the panel transitions; an unknown id does nothing.
	/// </summary>
	public void ScrollToItem(string _id)
	{
		ListState sl = listState;
		if (sl == null || sl.blist == null || sl.blist.Count == 0 || sl.slist == null)
			return;
		
		int position = -1;
		for (int i = 0; i < sl.blist.Count; i++) 
		{
			if (_id == sl.blist[i].id)
			{
				position = sl.blist[i].Position;
				break;
			}
		}
		if (position != -1) 
		{
			if (sl.panel != null && sl.panel.IsTransitioning)
				sl.panel.onBroughtIn += () => {
					sl.slist.ScrollToItem(position, sl.slist.positionEaseDuration);
				};
			else
				sl.slist.ScrollToItem(position, sl.slist.positionEaseDuration);
			OnScrollToItem(sl.slist);
		}
	}
	
	private void OnScrollToItem(UIScrollList list)
	{
	}
	
	public void ClearObjectsToShopRay() 
	{
		objectsToShopRay = null;
	}
	
	/// <summary>
	/// Creates the list on first use and ignores duplicates, so each target is raycast once per
	/// drop.
	/// </summary>
	public void AddObjectsToShopRay(SpriteRoot sr) 
	{
		if (objectsToShopRay == null)
		{
			objectsToShopRay = new List<SpriteRoot>();
			objectsToShopRay.Add(sr);
		}
		else
		{
			if (objectsToShopRay.Contains(sr)) 
				return;
			objectsToShopRay.Add(sr);
		}
	}
	
	/// <summary>
	/// Casts a ray from each target's render camera through the pointer's device position and keeps
	/// the first hit's name. Only a hit on the slide-here target is handled. For ammunition known
	/// to the database, TapCallBack fires and the tap state is updated. DropToUnit is called even
	/// for unknown ids. Returns true when the drop was handled.
	/// </summary>
	private bool DropButton(string id, POINTER_INFO ptr)
	{
		if (objectsToShopRay == null)
			return false; 
		
		string name = string.Empty;
		RaycastHit hit;
		Ray ray;
		for (int i = 0; i < objectsToShopRay.Count; i++)
		{
			ray = objectsToShopRay[i].renderCamera.ScreenPointToRay(ptr.devicePos);
			float distance = float.PositiveInfinity;
			if (objectsToShopRay[i].collider != null && objectsToShopRay[i].collider.Raycast(ray, out hit, distance)) 
			{
				name = objectsToShopRay[i].gameObject.name;
				break;
			}
		}
		if (string.IsNullOrEmpty(name))
			return false;
		
		if (name == slideHere && DropToUnit != null)
		{
			bool found = IgSingletonClassic<IgDatabase>.instance.FindAmmunitionById(id) != null;
			if (found)
			{
				ListState sl = GetCurrentListState();
				// Known ammunition with no usable list state aborts before DropToUnit runs.
				if (sl == null)
					return false;
				if (TapCallBack != null)
					TapCallBack(id, true, IsFreeList(sl), currentState);
			}
			if (DropToUnit != null)
				DropToUnit(id);
			if (found)
				SetListItemTapState(GetCurrentListState(), id);
			
			UpdateModificators();
			if (onUpdateItems != null)
				onUpdateItems();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Keeps n buttons in ceil(n/2) two-slot containers: for n=5, containern is 2+1=3. Excess
	/// buttons and containers are trimmed from the end, missing containers are added, and missing
	/// buttons are added. Everything runs inside a TemporaryActivate scope on the scroll list's
	/// object.
	/// </summary>
	private void ResizeItems(UIScrollList slist, ref List<ShopItemButton> blist, int n)
	{
		if (blist == null) {
			blist = new List<ShopItemButton>(); // list source button sprite
		}
		using (new TemporaryActivate(slist.gameObject)) {
			int containern = (n/2) + (n%2); // container count
			int containerCnt = slist.Count;
			int blistCnt = blist.Count;
			if (n < blistCnt) 
			{
				for (int i = n; i < blistCnt; i++)
				{
					blist[blist.Count - 1].Destroy();
					blist.RemoveAt(blist.Count - 1);
				}
			}
			if (n < blistCnt)
				slist.ReScan();
			if (containern < containerCnt)
			{
				for (int i = containern; i < containerCnt; i++)
				{
					GameObject g = slist.GetItem(slist.Count - 1).gameObject;
					slist.RemoveItem(slist.Count - 1, false);
					IgSingletonMonoBehaviour<IgGUIManager>.instance.DestroyGameObject(g);
				}
			}
			// add & remove container
			if (containern > containerCnt)
			{
				GameObject go = null;
				for (int i = containerCnt; i < containern; i++) 
				{
					go = Radical.AddChild(gameObject, prefabDoubleComponent.transform);
					go.layer = gameObject.layer;
					slist.AddItem(go.GetComponent<UIListItemContainer>());
				}
			}
			if (containern != containerCnt)
				slist.ReScan();

			if (n > blistCnt)
			{
				// With an odd count the last container's "_right" slot is empty. For blistCnt=3
				// the index is 1+1-1=1, so button 3 goes into container 1 unmirrored, and the
				// following loop always starts at an even index.
				if ((blistCnt % 2) == 1) // если список заполнен ими, то кнопку добавляем в правый контроллер крайнего
				{
					GameObject cntr = slist.GetItem((blistCnt % 2) + (blistCnt/2) - 1).gameObject;
					var trans = cntr.GetComponentsInChildren<Transform>(true);
					GameObject parent = null;
					for (int i = 0; i < trans.Length; i++)
					{
						if (trans[i].gameObject.name == "_right")
						{
							parent = trans[i].gameObject;
							break;
						}
					}
					GameObject g = Radical.AddChild(parent, prefabShopItem.transform);
					g.layer = gameObject.layer;
					ShopItemButton nib = new ShopItemButton();
					nib.Initial(g, slist, false);
					nib.clickCallBack = ClickButton;
					nib.dropCallBack = DropButton;
					blist.Add(nib);
				}
				
				GameObject left = null;
				GameObject right = null;
				GameObject rightSelf = null;
				for (int i = blist.Count; i < n; i++) 
				{
					// An even index i creates a mirrored button under the "_left" child of
					// container i/2 and remembers its "_right" child. The next odd index fills
					// that "_right" child, which relies on the loop starting at an even index.
					if (i % 2 == 0)
					{
						left = slist.GetItem(i/2).gameObject;
						left.layer = gameObject.layer;
						// find container
						var trans = left.gameObject.GetComponentsInChildren<Transform>(true);
						for (int j = 0; j < trans.Length; j++)
						{
							switch (trans[j].gameObject.name)
							{
							case "_left": right = trans[j].gameObject; break;
							case "_right": rightSelf = trans[j].gameObject;  break;
							default: break;
							}
						}
						// add element
						GameObject g = Radical.AddChild(right, prefabShopItem.transform);
						g.layer = gameObject.layer;
						ShopItemButton nib = new ShopItemButton();
						nib.Initial(g, slist, true);
						nib.clickCallBack = ClickButton;
						nib.dropCallBack = DropButton;
						blist.Add(nib);
					}
					else 
					{
						GameObject g = Radical.AddChild(rightSelf, prefabShopItem.transform);
						g.layer = gameObject.layer;
						ShopItemButton nib = new ShopItemButton();
						nib.Initial(g, slist, false);
						nib.clickCallBack = ClickButton;
						nib.dropCallBack = DropButton;
						blist.Add(nib);
					}
				}
			}
			if (containern != containerCnt || n > blistCnt)
				slist.ReScan();
		}
	}
	
	/// <summary>
	/// For ammunition, each container prefab is also its button's root, so buttons and containers
	/// are added one for one. Trimming destroys buttons from the end first. The list is then
	/// rescanned before its count is compared with n and extra containers are removed.
	/// </summary>
	private void ResizeAmmunition(UIScrollList slist, ref List<ShopItemButton> blist, int n, GameObject prefab)
	{
		if (blist == null) {
			blist = new List<ShopItemButton>(); // list source button sprite
		}
		using (new TemporaryActivate(slist.gameObject)) {
			int blistCnt = blist.Count;
			if (n < blistCnt) 
			{
				for (int i = n; i < blistCnt; i++)
				{
					blist[blist.Count - 1].Destroy();
					blist.RemoveAt(blist.Count - 1);
				}
			}
			slist.ReScan();
			int containerCnt = slist.Count;
			if (n < containerCnt)
			{
				for (int i = n; i < containerCnt; i++)
				{
					GameObject g = slist.GetItem(slist.Count - 1).gameObject;
					slist.RemoveItem(slist.Count - 1, false);
					IgSingletonMonoBehaviour<IgGUIManager>.instance.DestroyGameObject(g);
				}
			}
			// add & remove container
			if (n > containerCnt)
			{
				GameObject go = null;
				for (int i = containerCnt; i < n; i++) 
				{
					go = Radical.AddChild(gameObject, prefab.transform);
					go.layer = gameObject.layer;
					slist.AddItem(go.GetComponent<UIListItemContainer>());
					AmmunitionButton nib = new AmmunitionButton();
					nib.Initial(go, slist, false);
					nib.clickCallBack = ClickButton;
					nib.dropCallBack = DropButton;
					blist.Add(nib);
				}
			}
			slist.ReScan();
			
		}
	}

	/// <summary>
	/// Queues a buy effect while the list is shown. Item purchases count only when made from the
	/// shop, and chest openings only when they yield an item. Recipes queue every item output and
	/// carry canNextRecipeByItem as dontChangeSelection.
	/// </summary>
	public void ShowPlusItemEffect(IgGameEventDispatcher.GameEvent evt)
	{
		if (!wasStarted)
			Start();
		if (!IsShow)
			return;
 
		var buyEvt = evt as IgGameEvent.ItemPurchase;
		if (buyEvt != null)
		{
			if (buyEvt.from != IgGameEvent.ItemPurchase.From.Shop)
				return;
			effects.Enqueue(new EffectParameters(buyEvt.item));
			return;
		}
		var buyAmmoEvt = evt as IgGameEvent.AmmoPurchase;
		if (buyAmmoEvt != null)
		{
			effects.Enqueue(new EffectParameters(buyAmmoEvt.id));
			return;
		}
		var chestOpenEvt = evt as IgGameEvent.ChestOpen;
		if (chestOpenEvt != null)
		{
			if (!string.IsNullOrEmpty(chestOpenEvt.item))
				effects.Enqueue(new EffectParameters(chestOpenEvt.item));
			return;
		}
		var recipeEvt = evt as IgGameEvent.RecipeUsed;
		if (recipeEvt != null)
		{
			var rto = recipeEvt.recipe.RecipeTo;
			if (rto == null || rto.Length <= 0)
				return;
			for (int i = 0; i < rto.Length; i++)
			{
				var item = rto[i] as IgDatabase.Recipe.ItemRecipe;
				if (item == null)
					continue;
				var buy = new EffectParameters(item.item.id);
				buy.dontChangeSelection = recipeEvt.canNextRecipeByItem;
				effects.Enqueue(buy);
			}
		}
	}

	void OnDestroy()
	{
		IgGameEventDispatcher.RmHandler(ShowPlusItemEffect);
	}

	/// <summary>
	/// Plays at most one queued effect per frame. Effects stay queued while the chest storage view
	/// is open or input is blocked. A dequeued effect is dropped when the list has no buttons.
	/// Otherwise the list is rebuilt, the item is selected unless dontChangeSelection is set, and
	/// the matching button plays its buy effect.
	/// </summary>
	void LateUpdate()
	{
		if (!wasStarted)
			return;
		if (!IsShow)
			return;
		if (effects.Count == 0)
			return;
		if (IgSingletonMonoBehaviour<IgChestStorageButton>.isInstantiated && IgSingletonMonoBehaviour<IgChestStorageButton>.i.storage.IsShow)
			return;
		if (UIManager.IsInstantiated && UIManager.instance.blockInput)
			return;

		EffectParameters r = effects.Dequeue();
		ListState sl = listState;
		if (sl.blist == null || sl.blist.Count == 0)
			return;
		UpdateInfo(false, r.item, r.dontChangeSelection, false);
		for (int i = 0; i < sl.blist.Count; i++)
		{
			if (sl.blist[i].id == r.item)
			{
				sl.blist[i].PlayBuyEffect();
				break;
			}
		}
	}
	
	/// <summary>
	/// Yields each available, non-internal ammunition name tag twice, once with the "_name" label
	/// of each of the two prefab variants for its type.
	/// </summary>
	[LocalizationTag]
	private IEnumerator LocalizationTags()
	{
		IgLocalized standartBodyName = IgGUIManager.GetComponent<IgLocalized>(prefabStandartBodyItem, "_name");
		IgLocalized weaponName = IgGUIManager.GetComponent<IgLocalized>(prefabWeaponItem, "_name");
		IgLocalized individualBodyName = IgGUIManager.GetComponent<IgLocalized>(prefabIndividualBodyItem, "_name");
		IgLocalized weaponSteamName = IgGUIManager.GetComponent<IgLocalized>(prefabWeaponSteamItem, "_name");
		foreach (IgDatabase.Ammunition amm in IgSingletonClassic<IgDatabase>.i.ammunitions)
		{
			if (!IgSingletonClassic<IgDatabase>.i.IsAmmunitionAvailable(amm))
				continue;
			if (amm.internal_use)
				continue;
			IgLocalizationTag tag = IgDatabase.GetAmmunitionNameTag(amm.id);
			if (amm.type == IgDatabase.Ammunition.AmmunitionType.BODY)
			{
				yield return new IgLocalizationTagInfo(tag, new Component[] { standartBodyName });
				yield return new IgLocalizationTagInfo(tag, new Component[] { individualBodyName });
			}
			else
			{
				yield return new IgLocalizationTagInfo(tag, new Component[] { weaponName });
				yield return new IgLocalizationTagInfo(tag, new Component[] { weaponSteamName });
			}
		}
	}
	
	/// <summary>
	/// Carries a queued item id and whether replaying it should leave the selection unchanged.
	/// </summary>
	private class EffectParameters
	{
		public string item;
		public bool dontChangeSelection;
		
		public EffectParameters(string id)
		{
			item = id;
		}
	}
	
	// ---
	
	public class ShopItemButton
	{
		/// <summary>
		/// Also serves as the change check in SetInfo: the icon is reloaded and resized only when
		/// the id differs.
		/// </summary>
		public string id;
		protected SpriteText count;
		protected SpriteText count_plus;
		protected int _count;
		protected IgGUIInputHelper button;
		private SimpleSprite icon;
		protected IgAutoSetupIcon bubble;
		private Vector2 iconSize;
		private IgGUIInputHelper yellow;
		private UIStateToggleBtn yellow_btn;
		public ClickShopItemDelegate clickCallBack;
		public DropShopItemDelegate dropCallBack;
		protected GameObject go;
		
		public GameObject obj
		{
			get
			{
				return go;
			}
		}
		
		private int position;
		public int Position
		{
			get { return position; }
		}
		
		/// <summary>
		/// Looks up child controls by name. Both click handlers read id at click time, so a reused
		/// button reports its current item. With reposition, the button, drag button and count
		/// labels are mirrored on x, the button width is negated, and selection inversion is set to
		/// ONX.
		/// </summary>
		public virtual void Initial(GameObject obj, UIScrollList _list, bool reposition)
		{
			go = obj;
			button = IgGUIManager.GetComponent<IgGUIInputHelper>(obj, "btn");
			yellow = IgGUIManager.GetComponent<IgGUIInputHelper>(obj, "drag_btn");
			button.Clicked += () => { 
				if (clickCallBack != null)
					clickCallBack(id, true);
			};
			yellow.Clicked += () => {
				if (clickCallBack != null) 
					clickCallBack(id, true);
			};
			yellow_btn = yellow.Control as UIStateToggleBtn;
			icon = IgGUIManager.GetComponent<SimpleSprite>(obj, "icon");
			iconSize = new Vector2(icon.width, icon.height);
			bubble = IgGUIManager.GetComponent<IgAutoSetupIcon>(obj, "modificator");
			count = IgGUIManager.GetComponent<SpriteText>(obj, "_count");
			count_plus = IgGUIManager.GetComponent<SpriteText>(obj, "_count_plus");
			
			if (reposition) {
				// реверсирование x icon + bubble + bkg + yellow + text
				// используем raw btn, т.к. может уже создан эффект позитива
				var raw = button.Control as UIStateToggleBtn;
				raw.gameObject.transform.localPosition = new Vector3(-raw.gameObject.transform.localPosition.x,
				                                                     raw.gameObject.transform.localPosition.y,
				                                                     raw.gameObject.transform.localPosition.z);
				raw.SetSize(-raw.width, raw.height);
				yellow.gameObject.transform.localPosition = new Vector3(-yellow.gameObject.transform.localPosition.x,
				                                                     yellow.gameObject.transform.localPosition.y,
				                                                     yellow.gameObject.transform.localPosition.z);
				count.gameObject.transform.localPosition = new Vector3(-count.gameObject.transform.localPosition.x,
				                                                     count.gameObject.transform.localPosition.y,
				                                                     count.gameObject.transform.localPosition.z);
				count_plus.gameObject.transform.localPosition = new Vector3(-count_plus.gameObject.transform.localPosition.x,
				                                                     count_plus.gameObject.transform.localPosition.y,
				                                                     count_plus.gameObject.transform.localPosition.z);
			}
			if (reposition)
				button.selectionInverse = IgGUISelection.SelectionInversion.ONX;
			else
				button.selectionInverse = IgGUISelection.SelectionInversion.NONE;
		}
		
		/// <summary>
		/// Fits the icon into the original slot size while keeping its aspect. Example: a 100x50
		/// slot has aspect 2 and a square icon has aspect 1, so the icon becomes 50x50. A zero uv
		/// height counts as aspect 1. The position is updated on every call.
		/// </summary>
		public void SetInfo(string _id, int p, IgUnit unit)
		{
			if (_id != id)
			{
				id = _id;
				
				// load icon
				IgIconDesc ico = IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon(GetIconName(), false);
				IgIconsTools.SetupIcon(icon, ico);
				
				// resize
				float testAspect = ico.uv.width;
				float iconAspect = ico.uv.height > 0f ? testAspect / ico.uv.height : 1f;
				float buttonAspect = this.iconSize.x / this.iconSize.y;
				if (iconAspect >= buttonAspect)
					icon.SetSize(this.iconSize.x, this.iconSize.y * buttonAspect / iconAspect);
				else
					icon.SetSize(this.iconSize.x * iconAspect / buttonAspect, this.iconSize.y);
			}
			this.position = p;
			UpdateInfo(unit);
		}
		
		public virtual string GetIconName()
		{
			return id;
		}
		
		/// <summary>
		/// A count of zero or less makes the drag button's selection defer to the main button.
		/// </summary>
		public virtual void UpdateInfo(IgUnit unit)
		{
			_count = IgSingletonClassic<IgPlayerProfile>.instance.GetAvailableShopItemCount(id);
			count.Text = _count.ToString();
			if (count_plus != null)
				count_plus.Text = string.Empty;
			yellow.overrideSelectionControl = _count <= 0 ? button : null;
			UpdateModificator(unit);
		}
		
		public virtual void PlayBuyEffect()
		{
			// The effect is placed 5 units beyond the icon's render camera along z.
			PlayFXEffect(icon, icon.renderCamera.gameObject.transform.position.z + 5f);
		}

		protected virtual void PlayFXEffect(SimpleSprite par, float z)
		{
		}

		public virtual void UpdateModificator(IgUnit unit)
		{
			bubble.SetupIcon("EMPTY");
		}
		
		public bool IsTap
		{
			get
			{
				return button.Tap;
			}
		}
		
		/// <summary>
		/// Deselecting a button whose marker is showing tells the profile the item was viewed.
		/// </summary>
		public virtual void SetTapState(bool istap, bool update, IgUnit unit)
		{
			bool wasTap = IsTap;
			button.Tap = istap;
			if (update)
				UpdateInfo(unit);
			if (wasTap && !istap && !bubble.IsEmpty)
				IgSingletonClassic<IgPlayerProfile>.instance.SeeViewShopItem(id, false);
		}
		
		/// <summary>
		/// Cancels any drag without the default animation and detargets the object before
		/// destroying it.
		/// </summary>
		public void Destroy()
		{
			if (go != null) {
				yellow_btn.UseDefaultCancelDragAnim = false;
				yellow_btn.CancelDrag();
				UIManager.instance.Detarget(go);
				IgSingletonMonoBehaviour<IgGUIManager>.instance.DestroyGameObject(go);
			}
		}
	}

	/// <summary>
	/// Ammunition row; it is never mirrored and keeps its count labels blank.
	/// </summary>
	public class AmmunitionButton : ShopItemButton
	{
		private IgAutoSetupIcon[] bonusIcon;
		private SpriteText[] bonusText;
		private IgLocalized locName;
		
		public override void Initial(GameObject obj, UIScrollList _list, bool reposition)
		{
			base.Initial(obj, _list, false);
			if (count != null) 
				count.Text = string.Empty;
			if (count_plus != null)
				count_plus.Text = string.Empty;
			// Collects bonus_icon_N and bonus_text_N pairs from N=0 until either one is missing.
			for (int i = 0; true; i++)
			{
				var bi = IgGUIManager.GetComponent<IgAutoSetupIcon>(go, "bonus_icon_" + i);
				var bt = IgGUIManager.GetComponent<SpriteText>(go, "bonus_text_" + i);
				if (bi == null || bt == null)
					break;
				IgUtils.ArrayAppend(ref bonusIcon, bi);
				IgUtils.ArrayAppend(ref bonusText, bt);
			}
			locName = IgGUIManager.GetComponent<IgLocalized>(go, "_name");
		}
		
		/// <summary>
		/// Always refreshes the row and marks the item as viewed whenever it is tapped.
		/// </summary>
		public override void SetTapState(bool istap, bool update, IgUnit unit)
		{
			button.Tap = istap;
			UpdateInfo(unit);
			if (istap)
			{
				IgSingletonClassic<IgPlayerProfile>.instance.SeeViewShopItem(id, true);
			}
		}
		
		/// <summary>
		/// With standard ammunition icons enabled, a non-empty database icon name is used;
		/// otherwise the id is used.
		/// </summary>
		public override string GetIconName()
		{
			if (IgGameMode.useStandartAmmunitionIcons)
			{
				// get ammo
				IgDatabase.Ammunition s = IgSingletonClassic<IgDatabase>.instance.FindAmmunitionById(id);
				if (s != null && !string.IsNullOrEmpty(s.icon))
				{
					return s.icon;
				}
			}
			return id;
		}
		
		/// <summary>
		/// Leaves the row unchanged when the id is not in the database; the count is fixed at 1.
		/// </summary>
		public override void UpdateInfo(IgUnit unit)
		{
			IgDatabase.Ammunition s = IgSingletonClassic<IgDatabase>.instance.FindAmmunitionById(id);
			if (s == null)
				return;
			locName.Localize(IgDatabase.GetAmmunitionNameTag(s.id));
			// bonuses
			IgGUIManager.InfoUpdater up = new IgGUIManager.InfoUpdater();
			IgShopInfo.GetBonusElementsDelegate del = (out IgAutoSetupIcon[] bi, out SpriteText[] bt) => {
				bi = bonusIcon;
				bt = bonusText;
			};
			IgShopInfo.SetupBonus(up, s, del, true);
			up.UpdateImmediately(false);
			
			_count = 1;
			UpdateModificator(unit);
		}
		
		/// <summary>
		/// Bought ammunition shows whether this unit has it equipped; unbought ammunition shows
		/// NEW_RED while the profile reports it unseen, and EMPTY otherwise.
		/// </summary>
		public override void UpdateModificator(IgUnit unit)
		{
			string t = "EMPTY";
			if (IgSingletonClassic<IgPlayerProfile>.instance.AmmunitionWasBuyed(id)) {
				t = unit.IsAmmunitionEquipped(id) ? "CHALLENGE_COMPLETE" : "CHALLENGE_UNCOMPLETE";
			} else if (IgSingletonClassic<IgPlayerProfile>.i.IsNewViewShopItem(id, true)) {
				t = "NEW_RED";
			}
			bubble.SetupIcon(t);
		}
		
		protected override void PlayFXEffect(SimpleSprite par, float z)
		{
		}
	}
	
	/// <summary>
	/// Serialized for the inspector; blist and selected are runtime state filled by UpdateList and
	/// the selection code.
	/// </summary>
	[Serializable]
	public class ListState
	{
		public UIPanel panel;
		public UIScrollList slist;
		public GameObject noItemsObject;
		[HideInInspector]
		public List<ShopItemButton> blist;
		[HideInInspector]
		public int selected = -1;
	}
}
