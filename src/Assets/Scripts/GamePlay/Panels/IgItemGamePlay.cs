/*
 * Runs an in-combat item bar: a scrolling list of item buttons built from the shop database, which
 * slides between closed, ready-to-open and opened positions. It grays out items the current ally
 * can't use and can scroll to and highlight a suggested item. Start builds the candidate item list
 * and hooks input. UpdateInfo filters that list to the items to show and resizes the scroll
 * through UpdateListSize. LateUpdate then drives per-element input, the slide animation, busy
 * graying and the deferred ally refresh that game events request through needUpdateActiveAlly.
 * After the active ally changes, the advice coroutines may pick a recommended item and scroll to
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared state: storedItem is the id the list centers on, and panelState trails newPanelState
/// until the slide finishes.
/// </summary>
public class IgItemGamePlay : MonoBehaviour
{
	/// <summary>
	/// Vertical offset of the closed and ready-to-open positions. panelY moves between this and 0
	/// (opened), and UpdatePanelsAnimation clamps its target into that range.
	/// </summary>
	const float panelClosedY = -50;

	public GameObject prefabItem;

	public GameObject prefabRank;

	public UIPanel panelElements;

	public UIPanel arrowsPanel;

	public UIPanel panelScroll;

	public IgGUIInputHelper buttonLeft;

	public IgGUIInputHelper buttonRigth;

	public IgGUIInputHelper leftOpenBigButton;

	public IgGUIInputHelper leftOpenSmallButton;

	public IgGUIInputHelper rightOpenBigButton;

	public IgGUIInputHelper rightOpenSmallButton;

	/// <summary>
	/// Set by CheckButtons to either the big or the small variant, so CheckButtons must run before
	/// Start hooks OnEarsInput onto these.
	/// </summary>
	IgGUIInputHelper leftOpenButton;

	IgGUIInputHelper rightOpenButton;

	public UIScrollList scroll;

	/// <summary>
	/// While the list holds this many items or fewer, the arrow buttons and step scrolling do
	/// nothing and AutoScroll snaps to item 0.
	/// </summary>
	public int maxElementSize = 5;

	public UIButton wheelObject;

	public List<Element> elements;

	public GameObject[] scrollPosition;

	public float timeToStartContinousScroll = 0.5f;
	public float timeToHoldButtonBeforeAction = 0.1f;
	public float timeToShowItemInfo = 0.8f;

	/// <summary>
	/// Id of the item the list should stay centered on; empty means none. AutoScroll,
	/// ScrollToDelta, ShowItemArrow and the shop close callback write it.
	/// </summary>
	string storedItem = string.Empty;

	bool wasStarted;

	public enum PanelState
	{
		CLOSED,
		READY_TO_OPEN,
		OPENED
	}

	/// <summary>
	/// State actually reached; it differs from newPanelState while the panel is still sliding.
	/// </summary>
	PanelState panelState = PanelState.CLOSED;

	PanelState newPanelState = PanelState.CLOSED;

	/// <summary>
	/// Returns the target state, so callers see a requested open or close before the slide ends.
	/// </summary>
	public PanelState GetCurrentShowState()
	{
		return newPanelState;
	}

	/// <summary>
	/// Each Element gets this as its shop action, fired by tapping an item whose count is zero.
	/// Every hide call passes this component as its owner, and the matching show calls in the
	/// callback pass the same owner.
	/// </summary>
	public void OpenShop(string itemId)
	{
		IgShopListItem shop = IgCombatUI.i.Shop;
		if (shop == null)
			return;

		IgCombatUI.i.InterruptPath();

		IgCombatUI.i.PauseGame();

		IgCombatUI.i.HideItemsPanel(this);
		IgCombatUI.i.HideMainPanel(this);
		IgCombatUI.i.HideUnitHUD(this);
		IgCombatUI.i.HideTaskPanel(this);
		IgCombatUI.i.HideCounterPanel(this);
		IgCombatUI.i.Notification.Disable(this);
		IgCombatUI.i.DisableSceneActions(this);
		IgCombatUI.i.ShowDebugOptions(false, this);
		IgCombatUI.i.DefeatBox.LockPanel(this);

		IgCombatUI.i.HideSceneGUI(this);

		// The callback runs when the shop closes: it re-centers on the last selected item,
		// refreshes counts, then restores everything that was hidden.
		shop.StandartShow(itemId, true, () =>
		{
			if (shop.SelectedButton != null && shop.SelectedButton.item != null)
				storedItem = shop.SelectedButton.item.raw.id;
			UpdateInfo();

			IgCombatUI.i.ResumeGame();

			IgCombatUI.i.ShowItemsPanel(this);
			IgCombatUI.i.ShowMainPanel(this);
			IgCombatUI.i.ShowUnitHUD(this);
			IgCombatUI.i.ShowTaskPanel(this);
			IgCombatUI.i.ShowCounterPanel(this);
			IgCombatUI.i.Notification.Enable(this);
			IgCombatUI.i.EnableSceneActions(this);
			IgCombatUI.i.ShowDebugOptions(true, this);
			IgCombatUI.i.DefeatBox.UnlockPanel(this);

			IgCombatUI.i.ShowSceneGUI(this);
		}, false, true);
	}

	void Start()
	{
		// UpdateInfo may call Start before Unity does, so the flag keeps the hooks from being
		// added twice.
		if (wasStarted)
			return;
		wasStarted = true;

		IgPlayerProfile.i.UpdateShopListForMissionProgress(false);

		// Must come before the AddInputDelegate calls below, which use the buttons chosen here.
		CheckButtons();

		if (IgCombat.isInstantiated)
			IgCombat.i.ChangeActiveAllyEvent += OnChangeActiveUnit;

		IgGUIManager.i.AddScroll(scroll);

		elements = new List<Element>();

		// allGameItems keeps only non-null entries passing IsItem(false); itemsShow is a parallel
		// flag array with one slot per entry.
		List<IgDatabase.ShopItem> items = IgDatabase.i.AllShopItems;
		allGameItems = new List<IgDatabase.ShopItem>();
		for (int i = 0; i < items.Count; ++i)
		{
			IgDatabase.ShopItem it = items[i];
			if (it == null || !it.IsItem(false))
				continue;
			allGameItems.Add(it);
		}

		itemsShow = new bool[allGameItems.Count];

		buttonLeft.Clicked += delegate
		{
			Click(true);
		};
		buttonRigth.Clicked += delegate
		{
			Click(false);
		};

		buttonLeft.Control.AddInputDelegate(OnLeftArrowInput);
		buttonRigth.Control.AddInputDelegate(OnRightArrowInput);

		leftOpenButton.gameObject.GetComponent<UIButton>().AddInputDelegate(OnEarsInput);
		rightOpenButton.gameObject.GetComponent<UIButton>().AddInputDelegate(OnEarsInput);

		scroll.scrollPosChanged += OnChangeScrollPos;

		// Restores the saved open preference instantly; byUser is false so the preference itself
		// is not rewritten.
		StandartShowHide((!IgPlayerProfile.i.inventoryIsOpen) ? PanelState.READY_TO_OPEN : PanelState.OPENED, true, false);
	}

	void OnLeftArrowInput(ref POINTER_INFO ptr)
	{
		OnArrowsInput(ref ptr, true);
	}
	void OnRightArrowInput(ref POINTER_INFO ptr)
	{
		OnArrowsInput(ref ptr, false);
	}

	void CheckButtons()
	{
		float platformDpiFix = 300f;
		// Screen.dpi can report 0 when unknown, so values of 10 or less fall back to 300.
		float dpi = (Screen.dpi > 10f) ? Screen.dpi : platformDpiFix;

		bool big = false;

		float height = Screen.height;
		// Big buttons are used for screens under 3.5 inches tall. For example, 1080 px at 400 dpi
		// gives 2.7 inches, so big; 1536 px at 132 dpi gives about 11.6, so small. The unused pair
		// is disabled, and all four are made non-renderable.
		big = (height / dpi < 3.5f);

		if (big)
		{
			leftOpenButton = leftOpenBigButton;
			rightOpenButton = rightOpenBigButton;
			IgGUIManager.SetEnableEZGUI(leftOpenSmallButton.gameObject, false);
			IgGUIManager.SetEnableEZGUI(rightOpenSmallButton.gameObject, false);
		}
		else
		{
			leftOpenButton = leftOpenSmallButton;
			rightOpenButton = rightOpenSmallButton;
			IgGUIManager.SetEnableEZGUI(leftOpenBigButton.gameObject, false);
			IgGUIManager.SetEnableEZGUI(rightOpenBigButton.gameObject, false);
		}

		leftOpenSmallButton.SetRenderableRecursively(false);
		leftOpenBigButton.SetRenderableRecursively(false);
		rightOpenSmallButton.SetRenderableRecursively(false);
		rightOpenBigButton.SetRenderableRecursively(false);
	}

	void OnEnable()
	{
		IgGameEventDispatcher.AddHandler(OnGameEvent);
	}
	void OnDestroy()
	{
		IgGameEventDispatcher.RmHandler(OnGameEvent);
	}
	void OnDisable()
	{
		IgGameEventDispatcher.RmHandler(OnGameEvent);
	}

	/// <summary>
	/// The player-side death and the resurrect or phoenix skill use requests an ally refresh. Item
	/// use forgets that owner's advice record so the owner can be advised again. A new turn clears
	/// all records and storedAlly, so the first ally refresh afterwards starts no advice.
	/// </summary>
	void OnGameEvent(IgGameEventDispatcher.GameEvent e)
	{
		var de = e as IgGameEvent.Death;
		if (de != null)
		{
			if (de.victim.originalTeam.isPlayerTeam)
				OnChangeActiveUnit();
			return;
		}

		var ue = e as IgGameEvent.SkillUse;
		if (ue != null)
		{
			if (ue.skill.isResurrect || ue.skill.isPhoenix)
				OnChangeActiveUnit();
			return;
		}

		var ie = e as IgGameEvent.ItemUse;
		if (ie != null)
		{
			if (lastAdvices == null || ie.owner == null)
				return;

			IgUtils.ArrayRemoveIf(ref lastAdvices, obj => (obj.statId == ie.owner.statId));
			return;
		}

		var te = e as IgGameEvent.PreStartTurn;
		if (te != null)
		{
			lastAdvices = null;
			storedAlly = null;
			return;
		}
	}

	/// <summary>
	/// Divides by screen size so positions become 0..1 fractions per axis, making the 0.02 swipe
	/// threshold two percent of the screen at any resolution.
	/// </summary>
	Vector3 ToScreenSpace(Vector3 v)
	{
		v.x = v.x / Screen.width;
		v.y = v.y / Screen.height;
		v.z = 0;
		return v;
	}

	Vector3 earsStartClickPosition = Vector3.zero;
	/// <summary>
	/// Swipe or tap handler for the open buttons. A swipe opens or closes the panel by direction,
	/// and a short press released over the same object toggles it.
	/// </summary>
	void OnEarsInput(ref POINTER_INFO ptr)
	{
		if (IgTutorialHacks.blockUnitItem)
			return;

		switch (ptr.evt)
		{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				earsStartClickPosition = ToScreenSpace(ptr.devicePos);
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				Vector3 delta = ToScreenSpace(ptr.devicePos) - earsStartClickPosition;
				if (delta.magnitude > 0.02f)
				{
					// Unit delta dotted with up, scaled to the range -90..90. A value above 60
					// means the swipe is within about 48 degrees of straight up. For example,
					// delta (0.01, 0.05) normalizes to a y of about 0.98, giving 88, which opens.
					float dot = Vector3.Dot(delta.normalized, Vector3.up) * 90;
					if (panelState == PanelState.READY_TO_OPEN &&
						dot > 60)
					{
						StandartShowHide(PanelState.OPENED, false, true);
						IgGUIManager.i.PlaySoundClick(IgGUIManager.CLICKS.PANEL);
					}
					else if (panelState == PanelState.OPENED && dot < -60)
					{
						StandartShowHide(PanelState.READY_TO_OPEN, false, true);
						IgGUIManager.i.PlaySoundClick(IgGUIManager.CLICKS.PANEL);
					}
				}
				else if (ptr.evt != POINTER_INFO.INPUT_EVENT.RELEASE_OFF && ptr.targetObj == ptr.pressObject)
				{
					if (panelState == PanelState.OPENED)
						StandartShowHide(PanelState.READY_TO_OPEN, false, true);
					else if (panelState == PanelState.READY_TO_OPEN)
						StandartShowHide(PanelState.OPENED, false, true);
				}
				break;
		}
	}

	void OnArrowsInput(ref POINTER_INFO ptr, bool isLeft)
	{
		if (IgTutorialHacks.blockUnitItem)
			return;
		// Arrows only act when the list overflows maxElementSize.
		if (scroll.Count <= maxElementSize)
			return;

		switch (ptr.evt)
		{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				// Stops every coroutine on this component, including a running advice, before the
				// hold-to-scroll coroutine starts.
				StopAllScriptCoroutines();
				StartCoroutine(CoroutineScroll(isLeft));
				break;
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				// Ending the press stops the repeat loop in CoroutineScroll.
				coroutineScroll = false;
				break;
		}
	}

	/// <summary>
	/// Candidate order: the combat's active ally, then the first player-team unit that is not
	/// completely dead and not an NPC, then the first player-team unit that a phoenix can
	/// resurrect. Returns null when there is no combat or no such unit.
	/// </summary>
	static IgUnit AllyUnit()
	{
		if (!IgCombat.isInstantiated)
			return null;

		if (IgCombat.i.activeAlly != null)
			return IgCombat.i.activeAlly;

		IgUnit[] units = IgUnit.units;
		if (units == null || units.Length == 0)
			return null;

		foreach (IgUnit u in units)
			if (u.originalTeam.isPlayerTeam && !u.completelyDead && !u.nonPlayerCharacter)
				return u;

		foreach (IgUnit u in units)
			if (u.originalTeam.isPlayerTeam && u.canResurrectByPhoenix)
				return u;

		return null;
	}

	IgUnit storedAlly;

	bool coroutineScroll;

	bool needUpdateActiveAlly;

	bool advicing;

	/// <summary>
	/// Only sets a flag. LateUpdate applies it once the items panel is shown, so changes made while
	/// the panel is hidden are applied on the next show.
	/// </summary>
	void OnChangeActiveUnit()
	{
		needUpdateActiveAlly = true;
	}

	/// <summary>
	/// Keeps scroll items and elements index-aligned: shrinking removes both from the end, and
	/// growing appends new elements at matching indices.
	/// </summary>
	void UpdateListSize(int newSize)
	{
		if (scroll.Count == newSize)
			return;

		if (newSize < scroll.Count)
		{
			for (int i = scroll.Count - 1; i >= newSize; --i)
			{
				var lsti = scroll.GetItem(i);
				scroll.RemoveItem(i, false);
				elements.RemoveAt(i);

				if (IgGUIManager.isInstantiated)
					IgGUIManager.i.DestroyGameObject(lsti.gameObject);
				else
					Util.DestroyImmediateSafe(lsti.gameObject);
			}
		}
		else
		{
			for (int i = scroll.Count; i < newSize; ++i)
			{
				Element e = new Element();
				var container = e.Create(prefabItem, prefabRank, timeToHoldButtonBeforeAction, timeToShowItemInfo, OpenShop);
				e.SetSelection(false);

				Vector3 pos = container.gameObject.transform.position;
				// Places each new item 0.1 in front of the scroll in z.
				pos.z = scroll.transform.position.z - 0.1f;
				container.gameObject.transform.position = pos;

				elements.Add(e);
				scroll.InsertItem(container, i);
			}
		}

		AutoScroll();
	}

	/// <summary>
	/// With no overflow it snaps to the first item. Otherwise it centers on storedItem, or on the
	/// first element with an id when nothing is stored.
	/// </summary>
	void AutoScroll()
	{
		if (scroll.Count <= maxElementSize || elements == null || elements.Count == 0)
		{
			if (scroll.Count > 0)
				scroll.ScrollToItem(0, 0.3f);
			return;
		}

		int id;
		if (string.IsNullOrEmpty(storedItem))
		{
			id = elements.FindIndex(obj => !string.IsNullOrEmpty(obj.Id));
			if (id != -1)
			{
				// Clamping to [2, Count-3] leaves two items on each side of the snapped one. With
				// Count 8, index 0 becomes 2 and index 7 becomes 5. storedItem then takes the
				// clamped element's id.
				id = Mathf.Clamp(id, 2, scroll.Count - 3);
				storedItem = elements[id].Id;

				scroll.ScrollToItem(id, 0.3f);
			}
			return;
		}

		id = elements.FindIndex(obj => obj.Id == storedItem);
		if (id != -1)
		{
			id = Mathf.Clamp(id, 2, scroll.Count - 3);
			storedItem = elements[id].Id;

			scroll.ScrollToItem(id, 0.3f);
		}
	}

	bool[] itemsShow;
	List<IgDatabase.ShopItem> allGameItems;

	/// <summary>
	/// Two passes. The first marks which items show: available, viewed in the profile, and either
	/// buyable or in stock. The second writes those ids, in database order, into the resized
	/// element list.
	/// </summary>
	public void UpdateInfo()
	{
		if (!wasStarted)
			Start();

		int count = 0;
		for (int i = 0; i < allGameItems.Count; ++i)
		{
			itemsShow[i] = false;

			var it = allGameItems[i];
			if (!it.IsAvailable())
				continue;
			if (!IgPlayerProfile.i.IsViewShopItem(it.id, false))
				continue;

			if (!it.buy && IgPlayerProfile.i.GetAvailableShopItemCount(it.id) <= 0)
				continue;

			++count;
			itemsShow[i] = true;
		}

		UpdateListSize(count);

		count = 0;
		for (int i = 0; i < allGameItems.Count; ++i)
		{
			if (!itemsShow[i])
				continue;

			var it = allGameItems[i];

			// A changed slot gets SetInfo, which also refreshes its count. An unchanged slot only
			// refreshes its count.
			if (elements[count].Id != it.id)
			{
				elements[count].SetInfo(it.id);
				elements[count].container.gameObject.name = it.id;
			}
			else
				elements[count].UpdateCount();

			++count;
		}

		OnChangeActiveUnit();
		AutoScroll();
	}

	bool isItemsPanelsShown;

	float panelY;
	float panelNewY;

	/// <summary>
	/// panelScroll always sits at panelY*2, while panelElements sits at panelY*closeMultiplier. For
	/// example, OPENED to READY_TO_OPEN moves panelY from 0 to -50 with the multiplier at 1,
	/// leaving elements at -50 and scroll at -100. CLOSED raises the multiplier to 2, so both end
	/// at -100.
	/// </summary>
	public void StandartShowHide(PanelState setNewPanelState, bool immediate, bool byUser)
	{
		// The preference is recorded even when the target equals the current one.
		if (byUser)
			IgPlayerProfile.i.inventoryIsOpen = (setNewPanelState == PanelState.OPENED);

		if (setNewPanelState == newPanelState)
			return;
		newPanelState = setNewPanelState;

		if (newPanelState == PanelState.CLOSED)
		{
			DestroyItemArrow();

			panelNewY = panelClosedY;
			if (panelState == PanelState.OPENED)
			{
				closeMultiplier = 2;
				closeNewMultiplier = 2;
			}
			else if (panelState == PanelState.READY_TO_OPEN)
			{
				closeMultiplier = 1;
				closeNewMultiplier = 2;
			}

			// Immediate jumps panelY and marks the state reached at once. closeMultiplier still
			// eases over the following frames.
			if (immediate)
			{
				panelY = panelNewY;
				OnPanelAnimationComplete();
			}
		}
		else if (newPanelState == PanelState.READY_TO_OPEN)
		{
			DestroyItemArrow();

			panelNewY = panelClosedY;
			if (panelState == PanelState.CLOSED)
			{
				closeMultiplier = 2;
				closeNewMultiplier = 1;
			}
			else if (panelState == PanelState.OPENED)
			{
				closeMultiplier = 1;
				closeNewMultiplier = 1;
			}

			if (immediate)
			{
				panelY = panelNewY;
				OnPanelAnimationComplete();
			}
		}
		else if (newPanelState == PanelState.OPENED)
		{
			// Opening refreshes the list and shows the panels before the slide starts, and
			// rebuilds the guide arrow afterwards.
			UpdateInfo();

			isItemsPanelsShown = true;
			panelScroll.BringInImmediate();
			arrowsPanel.BringInImmediate();

			OnChangeActiveUnit();

			panelNewY = 0;
			if (panelState == PanelState.CLOSED)
			{
				closeMultiplier = 2;
				closeNewMultiplier = 2;
			}
			else if (panelState == PanelState.READY_TO_OPEN)
			{
				closeMultiplier = 1;
				closeNewMultiplier = 1;
			}

			if (immediate)
			{
				panelY = panelNewY;
				OnPanelAnimationComplete();
			}

			CreateItemArrow();
		}
	}

	public void ClickSelected()
	{
	}

	/// <summary>
	/// If hold-to-scroll is still flagged, this click only clears the flag instead of adding
	/// another step.
	/// </summary>
	public void Click(bool isLeft)
	{
		if (!coroutineScroll)
			ScroolToOne(isLeft);
		else
			coroutineScroll = false;
	}

	void ScroolToOne(bool isLeft)
	{
		ScrollToDelta(isLeft ? -1 : 1);
	}

	/// <summary>
	/// Steps from storedItem's index, or from the snapped index when storedItem is not in the list.
	/// The duration is 0.15 s for a single step, else min(0.5, 0.15*|delta|). For example, delta 3
	/// gives 0.45 s and delta 5 gives 0.5 s.
	/// </summary>
	void ScrollToDelta(int delta)
	{
		if (scroll.Count == 0 || scroll.Count <= maxElementSize)
			return;
		if (scroll.SnappedItem == null || scroll.AllInView)
			return;

		// Clears arrowItem as well, so the guide arrow is not recreated on the next open.
		HideItemArrow();

		int id = !string.IsNullOrEmpty(storedItem) ? elements.FindIndex(obj => obj.Id == storedItem) : -1;

		if (id == -1)
			id = scroll.SnappedItem.Index;

		id = Mathf.Clamp(id + delta, 2, scroll.Count - 3);
		storedItem = elements[id].Id;

		if (id != scroll.SnappedItem.Index)
		{
			scroll.ScrollToItem(id, (Mathf.Abs(delta) > 1 ? Mathf.Min(0.5f, Mathf.Abs(delta) * 0.15f) : 0.15f));
			IgGUIManager.i.PlaySoundClick(IgGUIManager.CLICKS.SLIDER1);
		}
	}

	/// <summary>
	/// After the hold delay, steps once, waits 0.15 s and until the scroll stops, and repeats while
	/// the flag stays set, input is not blocked and a pointer is down.
	/// </summary>
	IEnumerator CoroutineScroll(bool isLeft)
	{
		yield return new WaitForSeconds(timeToStartContinousScroll);

		coroutineScroll = true;

		while (coroutineScroll && UIManager.IsInstantiated && !UIManager.instance.blockInput && UIManager.instance.IsAnyPointerActive())
		{
			ScroolToOne(isLeft);
			yield return new WaitForSeconds(0.15f);
			while (scroll.IsScrolling)
				yield return null;
		}

		coroutineScroll = false;
	}

	/// <summary>
	/// Returns true whenever the item is in the list, even when no scroll is needed because
	/// everything is in view.
	/// </summary>
	public bool ScrollToItem(string itemId)
	{
		if (elements == null || elements.Count == 0 || string.IsNullOrEmpty(itemId))
			return false;

		int id = elements.FindIndex(obj => obj.Id == itemId);
		if (id == -1)
			return false;

		if (scroll.SnappedItem == null || scroll.AllInView)
			return true;

		int baseId = !string.IsNullOrEmpty(storedItem) ? elements.FindIndex(obj => obj.Id == storedItem) : -1;
		ScrollToDelta(id - (baseId != -1 ? baseId : scroll.SnappedItem.Index));

		return true;
	}

	public void ShowEffectOnItem(string itemId)
	{
		if (elements == null || elements.Count == 0 || string.IsNullOrEmpty(itemId))
			return;

		int id = elements.FindIndex(obj => obj.Id == itemId);
		if (id == -1)
			return;

		elements[id].PlayEffect();
	}

	/// <summary>
	/// Moves fromValue by speed toward toValue. Returns true only on the step that overshoots and
	/// snaps. It returns false when the values are already equal or the target is not yet reached,
	/// which is why UpdatePanelsAnimation also checks equality.
	/// </summary>
	bool LinearLerp(ref float fromValue, float toValue, float speed)
	{
		if (fromValue < toValue)
		{
			fromValue = fromValue + speed;
			if (fromValue > toValue)
			{
				fromValue = toValue;
				return true;
			}
		}
		else if (fromValue > toValue)
		{
			fromValue = fromValue - speed;
			if (fromValue < toValue)
			{
				fromValue = toValue;
				return true;
			}
		}

		return false;
	}

	void OnPanelAnimationComplete()
	{
		panelState = newPanelState;
	}

	float closeMultiplier = 1;

	float closeNewMultiplier = 1;

	void UpdatePanelsAnimation()
	{
		panelNewY = Mathf.Clamp(panelNewY, panelClosedY, 0);

		bool animComlete = false;

		// The multiplier changes at 4 per second and panelY at 200 units per second, so a 50-unit
		// slide takes 0.25 s. Because of the ||, panelY does not step on a frame where the
		// multiplier finishes.
		animComlete = LinearLerp(ref closeMultiplier, closeNewMultiplier, Time.deltaTime * 4);
		animComlete = animComlete || LinearLerp(ref panelY, panelNewY, Time.deltaTime * 200);

		if (animComlete)
			OnPanelAnimationComplete();

		Vector3 pos = Vector3.zero;

		pos = panelScroll.transform.localPosition;
		pos.y = panelY * 2;
		panelScroll.transform.localPosition = pos;

		pos = panelElements.transform.localPosition;
		pos.y = panelY * closeMultiplier;
		panelElements.transform.localPosition = pos;

		if (panelY == panelNewY && panelState != newPanelState)
			panelState = newPanelState;

		// The panels are dismissed only once neither the reached state nor the target state is
		// OPENED.
		if (isItemsPanelsShown && !IsVisiblePanelsState(panelState) && !IsVisiblePanelsState(newPanelState))
		{
			isItemsPanelsShown = false;
			panelScroll.DismissImmediate();
			arrowsPanel.DismissImmediate();
		}
	}
	static bool IsVisiblePanelsState(PanelState s) { return s == PanelState.OPENED; }

	bool wasBusy = false;

	/// <summary>
	/// Acts only when the busy flag changes. Entering busy grays every element; leaving busy
	/// re-evaluates each element for the current ally.
	/// </summary>
	void CheckBusy()
	{
		bool busy = IgUnitActionsUI.IsActionsBlocked();
		if (busy == wasBusy)
			return;
		wasBusy = busy;

		IgUnit unit = AllyUnit();
		for (int i = 0, count = elements.Count; i < count; ++i)
			if (wasBusy)
				elements[i].WaitBusy();
			else
				elements[i].UpdateForUnit(unit);
	}

	void LateUpdate()
	{
		// Element input helpers need a manual per-frame tick, given only to active buttons.
		for (int i = 0; i < elements.Count; ++i)
		{
			Element e = elements[i];
			if (Util.IsActiveSafe(e.button.gameObject))
				e.inputHelper.Update();
		}

		UpdatePanelsAnimation();

		CheckBusy();

		if (needUpdateActiveAlly && isItemsPanelsShown)
		{
			needUpdateActiveAlly = false;
			UpdateActiveAlly();
		}
	}

	/// <summary>
	/// Advice starts only when a previously stored ally was replaced by a different unit and no
	/// advice is already running.
	/// </summary>
	void UpdateActiveAlly()
	{
		IgUnit unit = AllyUnit();
		for (int i = 0, count = elements.Count; i < count; ++i)
			elements[i].UpdateForUnit(unit);
		OnChangeScrollPos();

		if (!advicing && storedAlly != null && storedAlly != unit)
			StartCoroutine(ItemAdvices(unit));
		storedAlly = unit;
	}

	/// <summary>
	/// Snaps each active button's y onto the curve through the scrollPosition anchors.
	/// </summary>
	void OnChangeScrollPos()
	{
		for (int i = 0; i < elements.Count; ++i)
		{
			Element e = elements[i];

			GameObject btn = e.button.gameObject;
			if (Util.IsActiveSafe(btn))
			{
				Vector3 pos = btn.transform.position;
				pos.y = GetYByX(pos.x);

				btn.transform.position = pos;
			}
		}
	}

	/// <summary>
	/// Piecewise linear interpolation over the anchors. Only segments whose x increases can match,
	/// and any x outside them gets the first anchor's y. For example, with anchors (0,10) and
	/// (100,30), x 25 gives t 0.25 and y 15.
	/// </summary>
	float GetYByX(float x)
	{
		if (scrollPosition == null)
			return 0;

		for (int i = 1; i < scrollPosition.Length; ++i)
		{
			Vector3 a = scrollPosition[i - 1].transform.position;
			Vector3 b = scrollPosition[i].transform.position;

			if (x > a.x && x <= b.x)
			{
				float length = (b.x - a.x);
				float lengthToX = (x - a.x);

				float t = lengthToX / length;

				return a.y + ((b.y - a.y) * t);
			}
		}

		return scrollPosition[0].transform.position.y;
	}
	
	string arrowItem;
	string arrowPrefabName;
	string arrowAnimationName;
	Vector3 arrowOffset;
	float arrowAngle;

	GameObject itemArrow;

	/// <summary>
	/// The parameters are kept so CreateItemArrow can rebuild the arrow on every open. Setting
	/// storedItem makes later auto-scrolling center on that item.
	/// </summary>
	public void ShowItemArrow(string itemName, string prefabName, string animationName, Vector3 offset, float angle)
	{
		arrowItem = itemName;
		arrowPrefabName = prefabName;
		arrowAnimationName = animationName;
		arrowOffset = offset;
		arrowAngle = angle;

		storedItem = itemName;

		CreateItemArrow();
	}

	public void HideItemArrow()
	{
		arrowItem = null;
		DestroyItemArrow();
	}

	void DestroyItemArrow()
	{
		IgUtils.SafeDestroy(ref itemArrow);
	}

	/// <summary>
	/// Does nothing unless arrowItem names an element in the list. The arrow is parented to that
	/// element's button, and any exception from playing its animation is swallowed.
	/// </summary>
	void CreateItemArrow()
	{
		DestroyItemArrow();

		IgUtils.SafeDestroy(ref itemArrow);
		if (arrowItem == null)
			return;

		int id = elements.FindIndex(obj => obj.Id == arrowItem);
		if (id < 0)
			return;

		itemArrow = IgUtils.InstantiatePrefab(arrowPrefabName, "GuideArrow");
		if (itemArrow == null)
			return;

		itemArrow.transform.parent = elements[id].button.transform;
		itemArrow.transform.localPosition = arrowOffset;
		itemArrow.transform.localEulerAngles = new Vector3(0, 0, arrowAngle);
		try
		{
			if (string.IsNullOrEmpty(arrowAnimationName))
				itemArrow.animation.Play();
			else
				itemArrow.animation.Play(arrowAnimationName);
		}
		catch (Exception)
		{ }
	}

	[ComponentsAllToGet]
	public class Element : IgPrefabClassConstructor
	{
		public Element() { }

		[ComponentNotToGet]
		public UIListItemContainer container;

		public IgGUIInputHelper button;

		UIPanel effect;

		IgAutoSetupIcon icon;
		IgAutoSetupIcon green;

		PackedSprite count_bg;
		SpriteText count;

		[GameObjectToGet]
		GameObject rank_placement = null;

		[ComponentNotToGet]
		IgUnitRankPrefab rank;

		GameObject go;

		[GameObjectToGet]
		GameObject selection;
		Vector3 selectionPosition;

		string _id = string.Empty;
		public string Id
		{
			get { return _id; }
		}

		public IgActionButtonInputHelper inputHelper;

		/// <summary>
		/// Starts at -1 so the first UpdateCount refreshes the view for any non-negative count.
		/// </summary>
		int _count = -1;

		bool gray;

		int _level;
		bool _grind;
		bool useOnDead;

		Action<string> toShopAction;
		public Action<string> onClick;

		/// <summary>
		/// Returns null as soon as any step fails, such as a missing rank component, container or
		/// selection object. A tap runs Click; a hold past timeToShowItemInfo runs ShowItemInfo.
		/// </summary>
		public UIListItemContainer Create(GameObject prefab, GameObject rankPrefab, float timeToHoldButtonBeforeAction, float timeToShowItemInfo, Action<string> shopAction)
		{
			go = Util.InstantiateGameObject(prefab);
			if (!Initialization(go))
				return null;

			count.Text = "0";

			GameObject rank = Radical.AddChild(rank_placement, rankPrefab.transform);
			if (rank == null)
				return null;

			rank.transform.localPosition = new Vector3(0, 0, -0.1f);

			this.rank = rank.GetComponent<IgUnitRankPrefab>();
			if (this.rank == null)
				return null;

			container = go.GetComponent<UIListItemContainer>();
			if (container == null)
				return null;
			container.ScanChildren();

			if (selection == null)
				return null;
			selectionPosition = selection.transform.localPosition;

			inputHelper = new IgActionButtonInputHelper();
			inputHelper.useMinimalTapPeriod = true;
			inputHelper.minimumTapPeriod = timeToHoldButtonBeforeAction;
			inputHelper.useOwnTimeToLongTap = true;
			inputHelper.ownTimeToLongTap = timeToShowItemInfo;
			inputHelper.isDoubleNotLongTap = false;
			inputHelper.tapAction = Click;
			inputHelper.longTapAction = ShowItemInfo;

			button.Control.AddInputDelegate(inputHelper.InputHandler);

			toShopAction = shopAction;

			return container;
		}

		/// <summary>
		/// Does nothing when the id is unchanged. Otherwise it reloads the icon and the level,
		/// grind and useOnDead data for the new id.
		/// </summary>
		public void SetInfo(string id)
		{
			if (id == _id)
				return;

			_id = id;
			icon.SetupIcon(id);

			IgDatabase.ShopItem item = IgDatabase.i.FindShopItemById(_id);
			_level = item.item_level;
			_grind = item.IsGrind();
			useOnDead = item.useOnDead;

			UpdateCount();
		}

		public void UpdateCount()
		{
			int id = IgPlayerProfile.i.GetShopItemCount(_id);
			if (id == _count)
				return;

			_count = id;
			SetCountView();
		}

		/// <summary>
		/// The background plays "off" when the count is 0 or less or the item is gray. The yellow
		/// tint applies only when the count is nonzero and the item is not gray.
		/// </summary>
		void SetCountView()
		{
			count.Text = _count.ToString();
			count_bg.PlayAnim((_count <= 0 || gray) ? "off" : "on");
			count_bg.SetColor(_count != 0 && !gray ? (Color)new Color32(255, 255, 76, 255) : Color.white);
		}

		/// <summary>
		/// The item is blocked with no unit, an uncontrollable unit, a dead unit unless the item
		/// works on the dead, a completely dead unit that a phoenix can't revive, a non-ally or an
		/// NPC.
		/// </summary>
		public bool BlockForUnit(IgUnit unit)
		{
			return unit == null ||
				   !unit.canPlayerControl ||
				   (unit.dead && !useOnDead) ||
				   (unit.completelyDead && !unit.canResurrectByPhoenix) ||
				   !IgDatabase.IsUnitAlly(unit.statId) ||
				   unit.nonPlayerCharacter;
		}

		public void UpdateForUnit(IgUnit unit)
		{
			// A failed item-level check also grays the item.
			gray = BlockForUnit(unit) || !unit.CheckItemLevel(_level);

			icon.grayRegim = gray;
			icon.SetupIcon(icon.icontag);

			green.grayRegim = gray;
			green.SetupIcon(green.icontag);

			rank.Hide();

			SetCountView();
		}

		/// <summary>
		/// Changes visuals only and leaves gray untouched, so the next UpdateForUnit restores the
		/// real state.
		/// </summary>
		public void WaitBusy()
		{
			if (!gray)
			{
				icon.grayRegim = true;
				icon.SetupIcon(icon.icontag);

				green.grayRegim = true;
				green.SetupIcon(green.icontag);

				count_bg.PlayAnim("off");
				count_bg.SetColor(Color.white);
			}
		}

		/// <summary>
		/// onClick fires before the count is checked. With stock, the item's use is validated and
		/// applied; with none, the shop opens.
		/// </summary>
		public void Click()
		{
			if (IgGUIManager.isInstantiated && IgGUIManager.i.IsScrollingList())
				return;
				
			if (IgUnitActionsUI.IsActionsBlocked())
				return;

			if (IgUnitInfoLong.isInstantiated && IgUnitInfoLong.i.IsShow)
				return;

			IgUnit unit = AllyUnit();
			if (BlockForUnit(unit))
				return;

			if (onClick != null)
				onClick(_id);
			if (_count > 0)
			{
				// Starts as NotEnoughLevel, so a failed level check shows that tooltip. A value of
				// 0 means usable.
				IgCombat.CantUseSkill cantUseSkill = IgCombat.CantUseSkill.NotEnoughLevel;
				IgSkill skill = null;
				IgGrindZone zone = null;

				if (unit.CheckItemLevel(_level))
				{
					if (!_grind)
					{
						skill = IgUnitParams.CreateItemSkill(_id, unit);
						if (skill != null && (!IgTutorialHacks.blockUnitItem || skill.isPhoenix))
							cantUseSkill = IgCombat.i.CanUseSkill(skill, unit, unit.coord);
						else
							cantUseSkill = IgCombat.CantUseSkill.Other ;
					}
					else
					{
						// Grind items skip skill creation; a grind zone at the unit's coord
						// decides whether they can be used.
						if (IgGrindZone.CanUseItem(Id, unit.coord, out zone))
							cantUseSkill = 0;
						else
							cantUseSkill = IgCombat.CantUseSkill.NoGrindZone;
					}
				}

				IgLocString cantUseReason = IgCombatUI.CantUseSkillTooltip(cantUseSkill, skill);
				if (cantUseReason != null)
					IgCombatUI.i.ShowUnitBalloon(unit, cantUseReason);
				else if (_grind && zone != null && cantUseSkill == 0)
				{
					zone.UseItem(Id, unit);
					UpdateCount();
				}
				else if (skill != null && !gray && cantUseSkill == 0)
				{
					IgCombat.i.TryUseItem(unit, skill, _id);
					if (skill.isPhoenix) IgCombatUI.i.HideDefeatBox();
					UpdateCount();
				}
			}
			else if (toShopAction != null)
				toShopAction(_id);
		}

		public void ShowItemInfo(bool show)
		{
			if (!IgGuideDialog.IsSkillInfoAvailable())
				return;

			if (!IgUnitInfoLong.isInstantiated)
				return;

			if (IgGame.isInstantiated && IgGame.i.isPaused)
				return;

			if (show)
			{
				IgUnit unit = AllyUnit();
				if (unit == null)
					return;

				IgSkill skill = IgUnitParams.CreateItemSkill(_id, unit);
				if (skill == null)
					return;

				IgUnitInfoLong.i.ShowBottomAnchored(button.transform.position + new Vector3(0, 80, 0), skill, false);
			}
			else
				IgUnitInfoLong.i.StandartHide();
		}

		public void PlayEffect()
		{
			if (gray)
				return;

			if (icon == null || !Util.IsActiveSafe(icon.gameObject))
				return;

			if (icon.renderer == null || !icon.renderer.enabled)
				return;

			// No effect is played when the icon sprite's clip rect is under 1 unit on either side.
			Rect cr = icon.sprite.ClipRect;
			if (Mathf.Abs(cr.width) < 1f || Mathf.Abs(cr.height) < 1f)
				return;

			if (effect != null)
				effect.BringIn();
		}

		/// <summary>
		/// Deselecting moves the selection object to y -1000 rather than disabling it.
		/// </summary>
		public void SetSelection(bool b)
		{
			if (b)
				selection.transform.localPosition = selectionPosition;
			else
				selection.transform.localPosition = new Vector3(selectionPosition.x, -1000, selectionPosition.z);
		}
	}

	private enum AdviceState
	{
		NONE,
		ARMOR,
		HEALTH,
		AP,
		CUSTOM
	}
	/// <summary>
	/// Per-unit record of up to two advice kinds already given this turn.
	/// </summary>
	class AdviceForUnit
	{
		public string statId;
		public AdviceState adv_1;
		public AdviceState adv_2;
	}

	AdviceForUnit[] lastAdvices;

	/// <summary>
	/// Priority order: health under 25% of max, then empty armor on a unit that has armor, then
	/// zero AP, then full health. For example, 20 of 100 health gives HEALTH.
	/// </summary>
	AdviceState CheckAdvice(IgUnit unit)
	{
		if (lastAdvices == null)
			lastAdvices = new AdviceForUnit[0];

		AdviceState state = AdviceState.NONE;
		if (unit.health < unit.maxHealth * 0.25f)
			state = AdviceState.HEALTH;
		else if (unit.actualArmor == 0 && unit.maxArmor > 0)
			state = AdviceState.ARMOR;
		else if (unit.ap == 0)
			state = AdviceState.AP;
		else if (unit.health >= unit.maxHealth)
			state = AdviceState.CUSTOM;

		if (state == AdviceState.NONE)
			return state;

		int id = Array.FindIndex(lastAdvices, obj => obj.statId == unit.statId);
		AdviceForUnit advice = (id == -1) ? new AdviceForUnit { statId = unit.statId } : lastAdvices[id];
		if (id == -1)
			IgUtils.ArrayAppend(ref lastAdvices, advice);

		// At most two distinct advices per unit, and a repeat of the first is suppressed. If adv_1
		// is HEALTH, HEALTH returns NONE, ARMOR fills adv_2, and anything after that returns NONE.
		if (advice.adv_1 != AdviceState.NONE && (advice.adv_2 != AdviceState.NONE || advice.adv_1 == state))
			return AdviceState.NONE;

		if (advice.adv_1 == AdviceState.NONE)
			advice.adv_1 = state;
		else
			advice.adv_2 = state;

		return state;
	}

	/// <summary>
	/// Runs only in combat, unpaused, below NORMAL difficulty, with the panel not closed and a live
	/// allied unit. It waits while the panel is ready-to-open, then gathers candidate skills of the
	/// advised kind.
	/// </summary>
	IEnumerator ItemAdvices(IgUnit unit)
	{
		if (panelState == PanelState.CLOSED)
			yield break;

		if (!IgGame.isInstantiated || IgGame.i.isPaused || IgGame.i.gameState != IgGameState.COMBAT)
			yield break;
		if (IgGame.i.missionParams == null || IgGame.i.missionParams.difficulty >= IgMissionDifficulty.NORMAL)
			yield break;

		if (unit == null || unit.dead || !IgDatabase.IsUnitAlly(unit.statId))
			yield break;

		AdviceState adviceState = CheckAdvice(unit);
		if (adviceState == AdviceState.NONE)
			yield break;
		advicing = true;

		while (panelState == PanelState.READY_TO_OPEN)
			yield return null;

		List<IgSkill> skills = new List<IgSkill>();

		switch (adviceState)
		{
			case AdviceState.ARMOR:
				foreach (var e in elements)
				{
					IgSkill skill = GetArmorSkill(e.Id, unit);
					if (skill != null)
						skills.Add(skill);
				}

				yield return null;

				// Armor candidates are sorted by pierce ascending, so the most negative pierce
				// comes first, with ties broken by price.
				if (skills.Count > 0)
					skills.Sort((x, y) =>
					{
						int res = x.pierce - y.pierce;
						if (res != 0) return res;
						return PriceComparer(x, y);
					});
				break;
			case AdviceState.HEALTH:
				foreach (var e in elements)
				{
					IgSkill skill = GetHealthSkill(e.Id, unit);
					if (skill != null)
						skills.Add(skill);
				}

				yield return null;

				// Health candidates are sorted by actualTargetDamage ascending, so the largest
				// heal, the most negative value, comes first.
				if (skills.Count > 0)
					skills.Sort((x, y) =>
					{
						int res = x.actualTargetDamage - y.actualTargetDamage;
						if (res != 0)
							return res;
						return PriceComparer(x, y);
					});
				break;
			case AdviceState.AP:
				foreach (var e in elements)
				{
					IgSkill skill = GetApRecoverySkill(e.Id, unit);
					if (skill != null)
						skills.Add(skill);
				}

				yield return null;

				// AP candidates are sorted by AP gained, largest first.
				if (skills.Count > 0)
					skills.Sort((x, y) =>
					{
						int res = x.ApChangeCurrent(unit) - y.ApChangeCurrent(unit);
						if (res != 0)
							return -res;
						return PriceComparer(x, y);
					});
				break;
			case AdviceState.CUSTOM:
				// csc counts past uses of items that are neither armor, health nor AP. Those items
				// are ranked by that count, and the first ranked item still in stock is suggested.
				int[] csc = new int[elements.Count];
				int[] cs = new int[elements.Count];

				bool addCustomAdvice = false;
				for (int i = 0; i < csc.Length; ++i)
				{
					cs[i] = i;

					var it = IgDatabase.i.FindShopItemById(elements[i].Id);
					if (it == null || !it.IsItem(true))
						continue;

					if (GetArmorSkill(it.id, unit) != null ||
						GetHealthSkill(it.id, unit) != null ||
						GetApRecoverySkill(it.id, unit) != null)
						continue;

					csc[i] = IgStats.i.GetSkillUsedCount(elements[i].Id, unit.statId);

					if (csc[i] > 0)
						addCustomAdvice = true;
				}

				yield return null;

				Array.Sort(cs, (x, y) => csc[y] - csc[x]);

				if (addCustomAdvice)
					for (int i = 0; i < cs.Length; ++i)
						if (IgPlayerProfile.i.GetAvailableShopItemCount(elements[cs[i]].Id) > 0)
						{
							skills.Add(IgUnitParams.CreateItemSkill(elements[cs[i]].Id, unit));
							break;
						}
				break;
		}

		if (skills.Count == 0)
		{
			advicing = false;
			yield break;
		}

		IgSkill adviceItem = FindAdviceItem(skills);
		if (adviceItem != null)
		{
			yield return StartCoroutine(ShowAdviceItem(adviceItem.id, true, false));
		}

		advicing = false;
	}

	/// <summary>
	/// Picks the first candidate in stock. Otherwise, if the last candidate's first pack price
	/// passes CheckCurrency, it picks the cheapest candidate; failing that, it returns null.
	/// </summary>
	IgSkill FindAdviceItem(List<IgSkill> skills)
	{
		for (int i = 0; i < skills.Count; ++i)
			if (IgPlayerProfile.i.GetAvailableShopItemCount(skills[i].id) > 0)
				return skills[i];

		IgDatabase.ShopItem it = IgDatabase.i.FindShopItemById(skills[skills.Count - 1].id);

		if (it == null || !IgCurrencyConverter.CheckCurrency(it.packs[0].price))
			return null;

		int id = IgUtils.ArrayMinIndex(skills, PriceComparer);
		if (id != -1)
			return skills[id];

		return skills[skills.Count - 1];
	}

	/// <summary>
	/// Compares only the first pack's price of each item.
	/// </summary>
	int PriceComparer(IgSkill x, IgSkill y)
	{
		IgDatabase.ShopItem xi = IgDatabase.i.FindShopItemById(x.id);
		IgDatabase.ShopItem yi = IgDatabase.i.FindShopItemById(y.id);

		return IgCurrencyConverter.Price.Compare(xi.packs[0].price, yi.packs[0].price);
	}

	/// <summary>
	/// Checks both the shop item's level and the skill's character level against the unit.
	/// </summary>
	bool CheckSkillAvailable(string id, IgUnit unit)
	{
		IgDatabase.ShopItem item = IgDatabase.i.FindShopItemById(id);
		if (item == null || !item.IsItem(false) || !item.IsAvailable())
			return false;

		if (!unit.CheckItemLevel(item.item_level))
			return false;

		IgDatabase.Skill skill = IgDatabase.i.FindSkill(id);
		if (skill == null)
			return false;

		if (!unit.CheckItemLevel(skill.item_character_level))
			return false;

		return true;
	}

	/// <summary>
	/// An armor candidate is an item skill with negative pierce.
	/// </summary>
	IgSkill GetArmorSkill(string id, IgUnit unit)
	{
		if (!CheckSkillAvailable(id, unit))
			return null;

		IgSkill skill = IgUnitParams.CreateItemSkill(id, unit);

		if (skill == null || skill.pierce >= 0)
			return null;

		return skill;
	}

	/// <summary>
	/// A health candidate is an item skill with negative actualTargetDamage.
	/// </summary>
	IgSkill GetHealthSkill(string id, IgUnit unit)
	{
		if (!CheckSkillAvailable(id, unit))
			return null;

		IgSkill skill = IgUnitParams.CreateItemSkill(id, unit);

		if (skill == null || skill.actualTargetDamage >= 0)
			return null;
		return skill;
	}

	/// <summary>
	/// An AP candidate is an item skill that raises the unit's current AP.
	/// </summary>
	IgSkill GetApRecoverySkill(string id, IgUnit unit)
	{
		if (!CheckSkillAvailable(id, unit))
			return null;

		IgSkill skill = IgUnitParams.CreateItemSkill(id, unit);

		if (skill == null || skill.ApChangeCurrent(unit) <= 0)
			return null;
		return skill;
	}

	void StopAllScriptCoroutines()
	{
		StopAllCoroutines();

		advicing = false;
		coroutineScroll = false;
	}

	/// <summary>
	/// When gen is true, all other coroutines stop first. After the scroll settles it waits 0.75 s,
	/// plays the item effect, then holds 1 s.
	/// </summary>
	public IEnumerator ShowAdviceItem(string id, bool effect, bool gen)
	{
		if (gen)
			StopAllCoroutines();

		if (ScrollToItem(id))
		{
			while (scroll.IsScrolling)
				yield return null;
			if (effect)
			{
				yield return new WaitForSeconds(0.75f);

				ShowEffectOnItem(id);

				yield return new WaitForSeconds(1f);
			}
			else
				yield return null;
		}
		else
			yield break;
	}
}
