/*
 * A grind zone is a map area whose reward is unlocked by using one of its key items inside it.
 * Start loads the zone's database entry, subscribes to game events and registers the instance in a
 * static array. Player-ally moves or deaths in the zone, turn starts and deserialization set
 * needUpdateIndication, and LateUpdate then runs UpdateIndicationCoroutine to show a star
 * indicator and possibly advise a key item. CanUseItem finds a registered zone that accepts an
 * item at a cell. UseItem on that zone spends the item, records the use, grants a random reward
 * and plays a paused cutscene showing it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


[RequireComponent (typeof(StoreInformation))]
[SaveGameSerialize]
public class IgGrindZone : MonoBehaviour
{
	[DoNotSerialize]
	public IgZone zone;
	[DoNotSerialize]
	public GameObject uiPrefab;
	[DoNotSerialize]
	public GameObject itemPrefab;

	/// <summary>
	/// Database entry for grindZoneId, looked up in Start. LateUpdate does nothing while it is
	/// null.
	/// </summary>
	[DoNotSerialize]
	private IgDatabase.GrindZone grindCopy;

	[DoNotSerialize]
	private bool wasStarted = false;

	[DoNotSerialize]
	public GameObject locator;

	[CastToUtilExtentions(typeof(IgGUIInputHelperAbstract))]
	[CastToUtilExtentions(typeof(IgAutoSetupIconAbstract<SpriteRoot>))]
	[CastToUtilExtentions(typeof(UIPanel))]
	[CastToUtilExtentions(typeof(SpriteText))]
	[CompToInit(typeof(IgScript))]
	[CompToInit(typeof(UIAnchor))]
	[ComponentsAllToGet]
	public class GrindIndicator : IgPrefabClassConstructor
	{
		public IgGUIInputHelper button;
		public IgAutoSetupIcon icon;
		public UIPanel panel;
		public GameObject obj;
		public SpriteText text;
		[CallAdd]
		public GameObject locator;

		public void onLateUpdate()
		{
			if (locator == null || !Util.IsActiveSafe(button.gameObject))
				return;

			var _cm = IgCamera.getCamera;
			if (_cm == null)
				return;

			var _vp = _cm.WorldToViewportPoint(locator.transform.position);
			var _up = IgSingletonMonoBehaviour<IgCombatUI>.i.ViewportToUISpace(_vp, obj.transform.localPosition.z);
			obj.transform.localPosition = _up;
		}

		public void Create (GameObject parent, GameObject prefab)
		{
			obj = Radical.AddChild (parent, prefab.transform);
			Initialization(obj);

			button.onLateUpdate += onLateUpdate;
		}
	}

	/// <summary>
	/// Starts empty and is changed only by ResizeIndication. The coroutine asks for exactly one
	/// entry.
	/// </summary>
	[DoNotSerialize]
	private GrindIndicator[] indicators = new GrindIndicator[0];

	[DoNotSerialize]
	public string grindZoneId = string.Empty;
	[DoNotSerialize]
	public string unicId = string.Empty;
	/// <summary>
	/// Degrees between neighbouring indicators when several are fanned out.
	/// </summary>
	[DoNotSerialize]
	private float rotateDelta = 40f;

	/// <summary>
	/// The only field here marked for saving. It becomes true once the reward is taken, or when the
	/// profile shows that a use_once zone was already used.
	/// </summary>
	[Serialize]
	private bool wasActivated = false; // grind was activated

	[DoNotSerialize]
	private bool needUpdateIndication = false;
	[DoNotSerialize]
	private bool processUpdate = false;
	[DoNotSerialize]
	private bool hidden = false;

	/// <summary>
	/// Zones that finished Start with a database entry. CanUseItem searches it, and OnDestroy
	/// removes the zone from it.
	/// </summary>
	[DoNotSerialize]
	private static IgGrindZone[] instances;

	#region MonoBehaviour methods
	private void Start ()
	{
		if (wasStarted)
			return;
		wasStarted = true;

		StoreInformation.CheckSerializationEnabled(this);

		if (uiPrefab == null)
			return;

		// With no entry the zone neither subscribes to events nor registers, so CanUseItem never
		// finds it.
		this.grindCopy = IgSingletonClassic<IgDatabase>.i.GetGrindZoneById(grindZoneId);
		if (grindCopy == null)
			return;

		IgGameEventDispatcher.AddHandler(OnGameEvent);
		needUpdateIndication = true;

		IgUtils.ArrayAppendUnique(ref instances, this);
	}

	private void OnDestroy()
	{
		IgUtils.ArrayRemove<IgGrindZone>(ref instances, this);
		IgGameEventDispatcher.RmHandler(OnGameEvent);
	}

	private IEnumerator UpdateIndicationCoroutine()
	{
		needUpdateIndication = false;

		// This hide branch dismisses without waiting for the transitions and never sets
		// processUpdate.
		if (CheckNeedHide())
		{
			if (indicators != null && indicators.Length > 0)
			{
				for (int i = 0; i < indicators.Length; i ++)
				{
					indicators[i].panel.Dismiss();
				}
			}
			
			hidden = true;
			yield break;
		}

		hidden = false;
		processUpdate = true;

		int count = 1;

		// Refreshes wasActivated from the profile before the icon is chosen.
		CheckActivation();

		IgUnit[] units = null;
		// Player units in the zone are looked up only while the reward is still available. At the
		// end they decide whether a key item is advised.
		if (!wasActivated)
		{
			units = zone.FindUnitsInZone (IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam(), true);
		}

		// Existing indicators are dismissed and awaited only when their count differs from the
		// wanted count. An empty array skips this step.
		bool need_dismiss = indicators != null && (indicators.Length != count) && (indicators.Length > 0);
		if (need_dismiss)
		{
			for (int u = 0; u < indicators.Length; u ++)
			{
				indicators[u].panel.Dismiss();
			}
			
			bool was_dismised = true;
			
			while (was_dismised)
			{
				was_dismised = false;
				for (int u = 0; u < indicators.Length; u ++)
				{
					if (indicators[u].panel.IsTransitioning)
					{
						was_dismised = true;
						break;
					}
				}
				
				yield return null;
			}
		}

		ResizeIndication (count);

		indicators[0].icon.SetupIcon (wasActivated ? "STAR_OFF" : "STAR_ON");
		indicators[0].button.Clicked = () =>
		                               {
			ProcessTap (grindZoneId);
		};

		// True when any of the zone's key items appears in the items panel. A "?" is shown when
		// none does.
		bool have_keyitem = false;
		if (IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated && IgSingletonMonoBehaviour<IgCombatUI>.i.ItemsPanel != null)
		{
			var itempanel = IgSingletonMonoBehaviour<IgCombatUI>.i.ItemsPanel;
			if (itempanel.elements != null) {
				var key_items = grindCopy.key_items;
				for (int i = 0; i < key_items.Length; i++) {
					var key_item = key_items [i];
					have_keyitem = itempanel.elements.FindIndex (obj => obj.Id == key_item) != -1;
					if (have_keyitem)
						break;
				}
			}
		}
		indicators[0].text.Text = have_keyitem ? string.Empty : "?";

		for (int i = 0; i < indicators.Length; i ++)
		{
			indicators[i].panel.BringIn();
		}

		bool is_transiotional = true;

		while (is_transiotional)
		{
			is_transiotional = false;
			for (int i = 0; i < indicators.Length; i ++)
			{
				if (indicators[i].panel.IsTransitioning)
				{
					is_transiotional = true;
					break;
				}
			}
			
			yield return null;
		}

		// With player units in an unactivated zone and the items panel not open, the first key
		// item the panel holds is advised after 0.15 s and once scrolling stops.
		if (units != null && units.Length > 0) {
			var itemspanel = IgSingletonMonoBehaviour<IgCombatUI>.i.ItemsPanel;
			if (itemspanel != null && itemspanel.elements != null && itemspanel.elements.Count > 0 && itemspanel.GetCurrentShowState() != IgItemGamePlay.PanelState.OPENED) {
				int ind = -1;
				for (int i = 0; i < grindCopy.key_items.Length; i++) {
					var item = itemspanel.elements.FindIndex (obj => obj.Id == grindCopy.key_items [i]);
					if (item != -1) {
						ind = i;
						break;
					}
				}

				if (ind != -1) {
					yield return new WaitForSeconds (.15f);
					while (itemspanel.scroll.IsScrolling)
						yield return null;

					yield return StartCoroutine (itemspanel.ShowAdviceItem (grindCopy.key_items [ind], true, false));
				}
			}
		}

		processUpdate = false;
	}

	/// <summary>
	/// Removes surplus indicators from the end, or creates the missing ones dismissed at once so
	/// BringIn can animate them, then fans all of them out around angle zero.
	/// </summary>
	private void ResizeIndication (int size)
	{
		int prev = indicators.Length;

		if (prev > size)
		{
			for (int i = prev - 1; i >= size; i --)
			{
				// Destroys through the GUI manager when it exists, and immediately otherwise.
				if (IgSingletonMonoBehaviour<IgGUIManager>.isInstantiated)
					IgSingletonMonoBehaviour<IgGUIManager>.i.DestroyGameObject(indicators[i].obj);
				else
					Util.DestroyImmediateSafe(indicators[i].obj);
				indicators[i] = null;
			}
			System.Array.Resize(ref indicators, size);
		}

		if (prev < size)
		{
			System.Array.Resize(ref indicators, size);
			for (int i = prev; i < size; i ++)
			{
				indicators[i] = new GrindIndicator();
				indicators[i].Create(this.gameObject, uiPrefab);
				indicators[i].locator = locator;
				indicators[i].panel.DismissImmediate();
			}
		}

		for (int i = 0; i < size; i ++)
		{
			// Example: with size 3 and rotateDelta 40 the angles are -40, 0 and 40. With size 1
			// the angle is 0.
			float angle = - (rotateDelta * (size - 1)) / 2f + i * rotateDelta;
			indicators[i].panel.transform.localEulerAngles = new Vector3 (0f, 0f, angle);
		}
	}

	/// <summary>
	/// Never clears wasActivated. For a zone without use_once the profile count never sets it.
	/// </summary>
	private void CheckActivation ()
	{
		if (wasActivated)
			return;

		if (!IgSingletonMonoBehaviour<IgGame>.isInstantiated || IgSingletonMonoBehaviour<IgGame>.i.missionParams == null || IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission == null)
			return;

		var mission_id = IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.ident;
		var difficulty = IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty;
		var used = IgSingletonClassic<IgPlayerProfile>.i.GetGrindZoneUsed(mission_id, difficulty, unicId);
		if (grindCopy.use_once && used >= 1)
			wasActivated = true;
	}

	/// <summary>
	/// Hides when either singleton is missing, the game is paused, the current turn team is not
	/// player controlled, the combat UI is missing or unit info is open.
	/// </summary>
	private bool CheckNeedHide()
	{
		if (!IgSingletonMonoBehaviour<IgGame>.isInstantiated || !IgSingletonMonoBehaviour<IgCombat>.isInstantiated)
			return true;
	
		if (IgSingletonMonoBehaviour<IgGame>.i.isPaused || !IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerControlled)
			return true;

		if (!IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated || IgSingletonMonoBehaviour<IgCombatUI>.i.IsUnitInfoOpen())
			return true;

		return false;
	}
	
	/// <summary>
	/// Ignores taps while hidden, while a refresh is pending or running, while any panel is
	/// transitioning, or after activation.
	/// </summary>
	private void ProcessTap(string id)
	{
		if (hidden || CheckNeedHide())
			return;
		
		if (indicators == null || indicators.Length == 0)
			return;

		if (processUpdate || needUpdateIndication)
			return;
		
		for (int i = 0; i < indicators.Length; i ++)
			if (indicators[i].panel.IsTransitioning)
				return;
		
		if (wasActivated)
			return;
		
		if (id == grindZoneId)
		{
			return;
		}
	}

	private void LateUpdate ()
	{
		if (LevelSerializer.IsDeserializing)
			return;
		
		// The database entry, zone and locator must all be set before any refresh runs.
		if (this.gameObject == null || grindCopy == null || zone == null || locator == null)
			return;
		
		if (!processUpdate)
		{
			if (needUpdateIndication || (hidden != CheckNeedHide()))
			{
				StartCoroutine(UpdateIndicationCoroutine());
			}
		}
	}

	public void OnGameEvent(IgGameEventDispatcher.GameEvent e)
	{
		// Ensures grindCopy is loaded before the zone checks below.
		if (!wasStarted)
		{
			Start();
		}
		
		IgGameEvent.UnitInCell unit_in_cell_ev = e as IgGameEvent.UnitInCell;
		if (unit_in_cell_ev != null)
		{
			if (IgDatabase.IsUnitAlly(unit_in_cell_ev.unit.statId) && unit_in_cell_ev.unit.originalTeam.isPlayerTeam)
			{
				// A move counts when either the new or the previous cell lies in the zone, so both
				// entering and leaving refresh the indicator.
				if (zone.Check(unit_in_cell_ev.newCell) || zone.Check(unit_in_cell_ev.prevCell))
				{
					needUpdateIndication = true;
					return;
				}
			}
		}
		
		IgGameEvent.StartTurn turn_start_ev = e as IgGameEvent.StartTurn;
		if (turn_start_ev != null)
		{
			needUpdateIndication = true;
	
			return;
		}
		
		IgGameEvent.Death death_ev = e as IgGameEvent.Death;
		if (death_ev != null)
		{
			// A death counts only for a player ally standing in the zone.
			if (IgDatabase.IsUnitAlly(death_ev.victim.statId) && death_ev.victim.originalTeam.isPlayerTeam && zone.Check(death_ev.victim.coord))
			{
				needUpdateIndication = true;
				
				return;
			}
		}
	}
	
	private void OnDeserialized()
	{
		if (!wasStarted)
		{
			Start();
		}
		
		// Loaded state can change wasActivated, so a refresh is always forced after
		// deserialization.
		needUpdateIndication = true;
	}
	#endregion

	#region API
	/// <summary>
	/// Returns the first registered zone that accepts the item at coord. The item must be an
	/// available shop item that is both an item and a grind item. The zone must be unactivated,
	/// list the item among its key items and contain coord. gz is null whenever the result is
	/// false.
	/// </summary>
	public static bool CanUseItem (string item, IgCoord coord, out IgGrindZone gz)
	{
		gz = null;

		if (string.IsNullOrEmpty (item) || !coord.isValid)
			return false;

		if (instances == null || instances.Length == 0)
			return false;

		var si = IgSingletonClassic<IgDatabase>.i.FindShopItemById(item);
		if (si == null || !si.IsAvailable() || !si.IsItem() || !si.IsGrind ())
			return false;

		for (int i = 0; i < instances.Length; i ++) {
			IgGrindZone _gz = instances [i];

			if (_gz == null || _gz.grindCopy == null || _gz.zone == null)
				continue;

			// Refreshes activation from the profile so a zone that was already used is skipped.
			_gz.CheckActivation();
			if (_gz.wasActivated)
				continue;

			if (_gz.grindCopy.key_items == null || System.Array.FindIndex (_gz.grindCopy.key_items, obj => obj == item) == -1)
				continue;
			
			if (!_gz.zone.Check (coord))
				continue;
			
			gz = _gz;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Does nothing if the zone is activated, the item is not one of its key items, or no mission
	/// is loaded. Otherwise it spends one of the item, records the use for this mission, difficulty
	/// and unicId, marks the zone activated and adds a random reward to the profile before the
	/// cutscene shows it.
	/// </summary>
	public void UseItem (string item, IgUnit unit)
	{
		CheckActivation ();
		if (wasActivated || grindCopy == null || grindCopy.key_items == null)
			return;
		
		if (System.Array.FindIndex (grindCopy.key_items, obj => obj == item) == -1)
			return;

		if (!IgSingletonMonoBehaviour<IgGame>.isInstantiated || IgSingletonMonoBehaviour<IgGame>.i.missionParams == null || IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission == null)
			return;

		IgSingletonClassic<IgPlayerProfile>.i.SpentShopItem (item, 1);
		IgSingletonClassic<IgPlayerProfile>.i.SetGrindZoneUsed (IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.ident, IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty, unicId);

		wasActivated = true;

		var randomitem = grindCopy.GetRandomItem ();
		IgCurrencyConverter.Price price = null;
		string additem = string.Empty;
		// The price and additem values produced here are what the cutscene displays.
		IgChestStorage.AddChestItemToProfile (randomitem, (IgDatabase.Loot)null, out price, out additem);

		StartCoroutine (UseItemCoroutine(unit, price, additem));

		needUpdateIndication = true;
	}

	/// <summary>
	/// Pauses the game keyed on this object for the whole cutscene and releases the pause at the
	/// end. The unit faces the locator, waits until it is no longer busy and for its use animation,
	/// then one effect is shown in turn for each granted element: the added item, then coins or
	/// gems when the price is above 0.
	/// </summary>
	private IEnumerator UseItemCoroutine(IgUnit unit, IgCurrencyConverter.Price p, string additem)
	{
		//custom cutscene
		IgSingletonMonoBehaviour<IgGame>.i.pause += this;
		using (new IgMissionScript.Cutscene(true))
		{
			unit.FaceTarget(locator.transform.position);
			while (unit.IsBusy())
				yield return null;

			yield return new WaitForSeconds(unit.animator.PlayUse());

			string[] elements = null;
			if (!string.IsNullOrEmpty(additem))
				IgUtils.ArrayAppend(ref elements, additem);
			if (p.price > 0)
			{
				// Gems use the currency icon tag. Other currencies use a coin tag chosen by
				// amount.
				string coins_tag = p.curr != IgCurrency.Gems ? IgChestStorage.GetCoinsTag(p.price) : IgCurrencyConverter.IconTagByPrice(p.curr);
				IgUtils.ArrayAppend(ref elements, coins_tag);
			}

			yield return null;

			for (int i = 0; elements != null && i < elements.Length; i++)
			{
				//spawn effect
				var effectgo = Util.InstantiateGameObject(itemPrefab);
				effectgo.transform.position = locator.transform.position;
				effectgo.name = "grind effect";

				//setup panel
				var effect = IgGUIManager.GetComponent<UIPanel>(effectgo, "effect");
				//setup icon
				var icon = IgGUIManager.GetComponent<IgAutoSetupIcon>(effectgo, "icon");
				icon.SetupIcon(elements[i]);

				// The effect is hidden for a frame, dismissed instantly and made visible again, so
				// BringIn starts from the dismissed state.
				effectgo.SetRenderableRecursively(false);
				yield return null;
				effect.DismissImmediate();
				yield return null;
				effectgo.SetRenderableRecursively(true);
				effect.BringIn();

				while (effect.IsTransitioning)
					yield return null;

				yield return null;

				//destroy
				IgSingletonMonoBehaviour<IgGUIManager>.i.DestroyGameObject(effectgo);

				yield return null;

				// For the added item the balloon reads TLP_SOMETHING only if the shop item exists
				// and is available, and TLP_NOTHING otherwise. A coins element always shows
				// TLP_SOMETHING.
				if (elements[i] == additem)
				{
					var _itm = IgSingletonClassic<IgDatabase>.i.FindShopItemById(elements[i]);
					if (_itm != null && _itm.IsAvailable())
						IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitBalloon(unit, new IgLocString(IgLocTag.TLP_SOMETHING));
					else
						IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitBalloon(unit, new IgLocString(IgLocTag.TLP_NOTHING));
				}
				else
					IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitBalloon(unit, new IgLocString(IgLocTag.TLP_SOMETHING));
				yield return new WaitForSeconds(1.0f);
			}
		}

		// Refreshes the items panel so it reflects the spent key item.
		if (IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated && IgSingletonMonoBehaviour<IgCombatUI>.i.ItemsPanel != null)
			IgSingletonMonoBehaviour<IgCombatUI>.i.ItemsPanel.UpdateInfo();

		IgSingletonMonoBehaviour<IgGame>.i.pause -= this;
	}
	#endregion
}
