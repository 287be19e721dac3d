/*
 * Lets the player pick one unit type for a team, based on a race selector and a class tab
 * selector. Start subscribes to both selectors. A race change goes through SetRace, which stores
 * the race and calls UpdateUnitList. UpdateUnitList runs UpdateUnitListImpl, wrapped in
 * listPanel's fade-out/fade-in routine when a panel is assigned. UpdateUnitListImpl asks
 * IgMultiplayerHelper for the unit ids, reuses or instantiates one UnitButton per id, and
 * reapplies the previous selection through SelectStat. SelectStat marks the chosen button and
 * reports its id through OnSelectStat.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UI4;
using QuataNor.Multiplayer;
using System.Linq;

namespace QuataNor.UI {
	public class IgTeamMemberSelector : MonoBehaviour {
		[SerializeField]
		private ScroolList unit_list;
		[SerializeField]
		private GameObject team_element_prefab;
		[SerializeField]
		private UIButtonSelector tabs;
		[SerializeField]
		private UIButtonSelector races;
		[SerializeField]
		private UICanvasPanel listPanel;
		[SerializeField]
		private UIInputFieldExtension teamName;
		public UIInputFieldExtension TeamName {
			get {
				return teamName;
			}
		}

		private UnitButton[] unit_buttons;
		private int selected_button = 0;
		public Action<string> OnSelectStat;
		/// <summary>
		/// Returns the Id of the first button whose Tapped flag is set. It returns an empty string
		/// when there are no buttons or none is tapped, for example after SelectStat(-1).
		/// </summary>
		public string SelectedStat {
			get {
				if(unit_buttons == null || unit_buttons.Length == 0)
					return string.Empty;
				for(int i = 0; i < unit_buttons.Length; i++)
					if(unit_buttons[i].Tapped)
						return unit_buttons[i].Id;
				return string.Empty;
			}
		}

		public Action<IgDatabase.MissionPack.Ident> OnSelectRace;
		/// <summary>
		/// Last race applied by SetRace. UpdateUnitRace compares it with the selector's current
		/// race, so a rebuild happens only on a real change.
		/// </summary>
		private IgDatabase.MissionPack.Ident selectedRace;
		/// <summary>
		/// Reads the selected button id from the race selector and parses it into the enum. The out
		/// value from TryParseEnum is returned whether or not parsing succeeded.
		/// </summary>
		public IgDatabase.MissionPack.Ident SelectedRace {
			get {
				if(races == null)
					return IgDatabase.MissionPack.Ident.NONE;
				string id = races.GetSelected();
				IgDatabase.MissionPack.Ident selected = IgDatabase.MissionPack.Ident.NONE;
				IgUtils.TryParseEnum<IgDatabase.MissionPack.Ident>(id, out selected);
				return selected;
			}
		}

		private RadicalRoutine routine;
		/// <summary>
		/// Becomes true once UpdateUnitListImpl gets past its null checks. SetRace and SelectStat
		/// use it to force the first build.
		/// </summary>
		private bool listCreated = false;

		private void Start() {
			if(tabs != null)
				tabs.OnChangeSelection += UpdateUnitList;
			if(races != null)
				races.OnChangeSelection += UpdateUnitRace;
		}

		/// <summary>
		/// Stops the panel's coroutines, releases this component's input lock and shows the panel
		/// at once, then cancels any pending rebuild. Without this, a rebuild interrupted mid-fade
		/// could leave the panel hidden or input locked.
		/// </summary>
		private void OnDisable() {
			if(listPanel != null) {
				listPanel.StopUpdate(this);
				listPanel.BringInImmediate();
			}
			if(routine != null) {
				routine.Cancel();
				routine = null;
			}
		}

		private void UpdateUnitRace() {
			IgDatabase.MissionPack.Ident newRace = SelectedRace;
			if(selectedRace != newRace)
				SetRace(newRace);
		}

		/// <summary>
		/// Cancels any rebuild still in progress, so only the latest race/class selection gets
		/// applied.
		/// </summary>
		private void UpdateUnitList() {
			if(routine != null) {
				routine.Cancel();
				routine = null;
			}
			if(listPanel == null) {
				UpdateUnitListImpl();
				return;
			}
			// UpdateAction waits for running transitions, fades the panel out, runs the rebuild,
			// and fades it back in, with input locked for this component meanwhile.
			routine = RadicalRoutine.Create(listPanel.UpdateAction(() => UpdateUnitListImpl(), this));
			routine.dontSerialize = true;
			routine.Run();
		}

		/// <summary>
		/// An id the race selector does not contain falls back to ELDEDEX. selectedRace is assigned
		/// before SetSelected. So the OnChangeSelection callback into UpdateUnitRace sees no
		/// difference and does not call SetRace again.
		/// </summary>
		public void SetRace(IgDatabase.MissionPack.Ident race) {
			if(!races.ContainsId(race.ToString()))
				race = IgDatabase.MissionPack.Ident.ELDEDEX;
			if(race != selectedRace || !listCreated) {
				selectedRace = race;
				races.SetSelected(selectedRace.ToString());
				UpdateUnitList();
			}
		}

		private void UpdateUnitListImpl() {
			if(team_element_prefab == null || tabs == null)
				return;
			// An early return above leaves listCreated false, so the next SelectStat or SetRace
			// tries to build again.
			listCreated = true;
			IgUnit.Class clas = IgUnit.Class.Everyman;
			IgUtils.TryParseEnum<IgUnit.Class>(tabs.GetSelected(), out clas);
			string[] stats = IgMultiplayerHelper.PossibleUnitsForRace(selectedRace, clas, 3);
			int stat_count = stats != null ? stats.Length : 0;

			// Shrinking case: with 5 elements and 3 stats, buttons 3 and 4 are dropped, and the
			// list gets RemoveElements(3, 4).
			if(stat_count < unit_list.Count) {
				if(unit_buttons != null)
					for(int i = stat_count; i < unit_buttons.Length; i++)
						unit_buttons[i] = null;
				unit_list.RemoveElements(stat_count, unit_list.Count - 1);
			}

			// Array.Resize keeps existing buttons up to stat_count. When the array grows, the new
			// slots are null and get filled by the loop below.
			if(unit_buttons == null)
				unit_buttons = new UnitButton[stat_count];
			else
				Array.Resize<UnitButton>(ref unit_buttons, stat_count);

			List<RectTransform> newElements = new List<RectTransform>();
			for(int i = 0; i < stat_count; i++) {
				if(unit_buttons[i] == null) {
					GameObject element_obj = GameObject.Instantiate(team_element_prefab) as GameObject;
					UnitButton tt = new UnitButton();
					tt.Initialization(element_obj);
					unit_buttons[i] = tt;
					newElements.Add(element_obj.transform as RectTransform);
				}
				unit_buttons[i].SetInfo(stats[i]);
				// Copies i into a local so each click closure captures its own index rather than
				// the shared loop variable.
				int index = i;
				unit_buttons[i].SetOnClick(() => {
					SelectStat(index);
				});
			}
			// Only newly instantiated elements are added. Reused ones are already in the list.
			unit_list.AddElements(newElements);
			unit_list.OrderElements();
			// Reapplies the previous index to the new list. It is clamped if the list got shorter,
			// and -1 keeps nothing selected. This call also raises OnSelectStat.
			SelectStat(selected_button);
		}

		/// <summary>
		/// Builds the list first if it was never built. An index of -1 clears the selection. Other
		/// indexes are clamped, e.g. 7 with 4 buttons selects 3. Passing evt false suppresses
		/// OnSelectStat. The final loop leaves only the selected button tapped.
		/// </summary>
		public void SelectStat(int ind, bool evt = true) {
			if(!listCreated)
				UpdateUnitListImpl();

			if(unit_buttons == null || unit_buttons.Length == 0) {
				selected_button = -1;
				return;
			}
			if(ind == -1)
				selected_button = -1;
			else {
				selected_button = Mathf.Clamp(ind, 0, unit_buttons.Length - 1);
				unit_list.ScroolTo(selected_button);
				if(OnSelectStat != null)
					if(evt)
						OnSelectStat(unit_buttons[selected_button].Id);
			}

			for(int i = 0; i < unit_buttons.Length; i++)
				unit_buttons[i].Tap(i == selected_button);
		}

		[ComponentsAllToGet]
		private class UnitButton : IgPrefabClassConstructor {
			public UnityEngine.UI.Image _color;
			public AutoSetupImage _icon;
			public AutoSetupImage _rank;
			public ButtonExtension _button;
			public AutoSetupImage _price_icon;
			public AutoSetupImage _lock;
			public Text _price;

			private string id = string.Empty;
			public string Id {
				get {
					return id;
				}
			}

			public override bool Initialization(GameObject parent) {
				return base.Initialization(parent);
			}

			/// <summary>
			/// Stores the id before the lookup, so Id is set even when the stat is unknown. In that
			/// case the visuals keep their previous state. The lock icon shows "CAP" when the
			/// stat's race pack is not available to the player. A zero price clears both the price
			/// icon and the text.
			/// </summary>
			public void SetInfo(string statId) {
				id = statId;
				IgDatabase.Stat stat = IgDatabase.i.GetStatById(statId);
				if(stat == null)
					return;
				if(_color != null && (IgIconsManager.isInstantiated))
					_color.color = IgIconsManager.i.FindColor(stat.clas.ToString());
				if(_icon != null)
					_icon.SetupIcon(statId);
				if(_rank != null)
					_rank.SetRankIcon(stat.rank);
				if(_lock != null)
					if(IgPlayerProfile.i.IsMissionPackAvailable(stat.race))
						_lock.SetupEmptyIcon();
					else
						_lock.SetupIcon("CAP");


				IgCurrencyConverter.Price prc = IgCurrencyConverter.GetUnitBuyPrice(statId);
				if(_price_icon != null) {
					if(prc.price == 0)
						_price_icon.SetupEmptyIcon();
					else
						_price_icon.SetupIcon(IgCurrencyConverter.IconTagByPrice(prc.curr));
				}
				if(_price != null) {
					if(prc.price == 0)
						_price.text = string.Empty;
					else
						_price.text = prc.price.ToString();
				}
			}

			/// <summary>
			/// Keeps the Tapped flag in step with the button's look, since SelectedStat reads
			/// Tapped.
			/// </summary>
			public void Tap(bool t) {
				if(_button != null)
					_button.Tap = t;
				Tapped = t;
			}

			public bool Tapped { get; private set; }

			public void SetOnClick(Action cl) {
				if(_button != null)
					_button.Clicked = cl;
			}
		}
	}
}
