/*
 * Drives a team-editing screen by binding one IgTeamData to a slot list (IgTeamList), a catalog of
 * unit stats (IgTeamMemberSelector) and a detail panel (IgTeamMemberInfo). SetTeam has to run
 * before slot clicks do anything, because it gives OnSelectButton and OnRemoveUnit to the list and
 * OnSelectStat to the catalog. Clicking an empty slot starts a coroutine that checks pack access,
 * the heavy-unit limit and the price, may ask through Message, and then writes a new unit into the
 * slot. Removing a unit may also ask first. After either change, the list, race icon and
 * experience text are refreshed from storedTeam.
 */
using System;
using System.Collections;
using QuataNor.Multiplayer;
using UI4;
using UnityEngine;
using UnityEngine.UI;

namespace QuataNor.UI
{
	public class IgTeamCreater : MonoBehaviour
	{
		/// <summary>
		/// Nothing in this class assigns these three directly. Start passes this object to
		/// IgPrefabClassConstructor.Initialization, and later code checks them for null before use.
		/// </summary>
		[ComponentJustGet]
		[ComponentToGet]
		private IgTeamMemberSelector teamMembers = null;

		[ComponentJustGet]
		[ComponentToGet]
		private IgTeamList teamList = null;

		[ComponentJustGet]
		[ComponentToGet]
		private IgTeamMemberInfo memberInfo = null;

		/// <summary>
		/// When null, the hiring checks still block but show no warning, and the confirmations are
		/// skipped, so purchases and removals go ahead directly.
		/// </summary>
		public UIMessage Message { get; set; }

		/// <summary>
		/// The team being edited. Slot and name changes are written straight into this object.
		/// </summary>
		private IgTeamData storedTeam = null;

		/// <summary>
		/// Lets public methods called before Unity's Start run initialization early without
		/// repeating it.
		/// </summary>
		private bool wasStarted = false;

		private void Start()
		{
			if (wasStarted) return;
			wasStarted = true;

			IgPrefabClassConstructor.Initialization(this, gameObject);
		}

		public void SetTeam(IgTeamData team)
		{
			if (!wasStarted) Start();
			if (team == null) return;

			// needRestore is true only for a first team or a different uuid. Only then are list
			// contents, race and the default selection rebuilt, while the catalog callback, name
			// text and detail panel refresh on every call.
			bool needRestore = (storedTeam == null) || (storedTeam.uuid != team.uuid);
			storedTeam = team;

			if (needRestore && teamList != null)
			{
				// Skips reloading a list that already shows this uuid, which also leaves its
				// callbacks and selection untouched.
				if (teamList.StoredData == null || teamList.StoredData.uuid != storedTeam.uuid)
				{
					teamList.SetTeam(storedTeam);
					teamList.OnSelectButton = OnSelectButton;
					teamList.OnRemoveButton = OnRemoveUnit;
					AutoSetupImage raceIcon = teamList.RaceIcon;
					if (raceIcon != null) raceIcon.SetRaceIcon(storedTeam.CalculateRace());
					// Restores the highlight and detail panel for a slot the list still has
					// selected.
					if (teamList.Selected != -1) SelectTeamMember(teamList.Selected);
				}
			}

			if (teamMembers != null)
			{
				teamMembers.OnSelectStat = OnSelectStat;
				if (needRestore) teamMembers.SetRace(storedTeam.CalculateRace());
				UIInputFieldExtension input = teamMembers.TeamName;
				if (input != null && storedTeam != null)
				{
					input.text = storedTeam.name;
					// Writes the edited name back to storedTeam when editing ends. OnDisable
					// removes these listeners.
					input.onEndEdit.AddListener(s => { if (storedTeam != null) storedTeam.name = s; });
				}
				if (needRestore)
				{
					// With no selected slot and no selected catalog stat, SelectTeamMember(-1)
					// falls through to selecting catalog stat 0.
					if (teamList == null || teamList.Selected == -1)
					{
						if (string.IsNullOrEmpty(teamMembers.SelectedStat))
							SelectTeamMember(-1);
					}
				}
			}

			if (memberInfo != null)
			{
				Text exp = memberInfo.Experience;
				if (exp != null) exp.text = storedTeam.experience.ToString();

				// The detail panel shows, in order of priority: an occupied selected slot, then
				// the catalog's selected stat, then catalog entry 0.
				if (teamList != null && teamList.Selected != -1 &&
					team.team[teamList.Selected] != null && !string.IsNullOrEmpty(team.team[teamList.Selected].statId))
					OnSelectButton(teamList.Selected);
				else if (teamMembers != null && !string.IsNullOrEmpty(teamMembers.SelectedStat))
					OnSelectStat(teamMembers.SelectedStat);
				else teamMembers.SelectStat(0);
			}
		}

		private void OnDisable()
		{
			if (teamMembers == null) return;
			UIInputFieldExtension input = teamMembers.TeamName;
			if (input != null) input.onEndEdit.RemoveAllListeners();
		}

		/// <summary>
		/// Browsing the catalog drops the slot highlight and shows a description created from the
		/// stat id alone.
		/// </summary>
		private void OnSelectStat(string statId)
		{
			if (teamList != null) teamList.SelectTeamMember(-1);

			if (memberInfo != null)
				memberInfo.SetInfo(IgPlayerProfile.CreateUnitDesc(statId));
		}

		/// <summary>
		/// Out-of-range indexes are ignored. An empty slot (null or no statId) starts the hire
		/// coroutine for the catalog's current stat, and an occupied slot is selected.
		/// </summary>
		private void OnSelectButton(int ind)
		{
			if (storedTeam == null) return;
			if (ind < 0 || storedTeam.team == null || ind >= storedTeam.team.Length) return;

			if (storedTeam.team[ind] == null || string.IsNullOrEmpty(storedTeam.team[ind].statId))
			{
				RadicalRoutine.CreateAndRunSimple(OnSelectButtonImpl(ind));
			}
			else
			{
				SelectTeamMember(ind);
			}
		}

		/// <summary>
		/// Any index out of range, including -1, and any empty slot fall back to catalog stat 0. An
		/// occupied slot is highlighted and shown in the detail panel, and the catalog selection is
		/// cleared with SelectStat(-1, false).
		/// </summary>
		private void SelectTeamMember(int ind)
		{
			if (storedTeam == null) return;

			if (ind < 0 || storedTeam.team == null || ind >= storedTeam.team.Length)
			{
				if (teamMembers != null) teamMembers.SelectStat(0);
				return;
			}

			if (storedTeam.team[ind] != null && !string.IsNullOrEmpty(storedTeam.team[ind].statId))
			{
				if (teamList != null)
				{
					teamList.SelectTeamMember(ind);
					if (memberInfo != null) memberInfo.SetInfo(storedTeam.team[ind]);
				}
				if (teamMembers != null) teamMembers.SelectStat(-1, false);
			}
			else
			{
				if (teamMembers != null) teamMembers.SelectStat(0);
			}
		}

		/// <summary>
		/// Hires the catalog's selected stat into slot ind. The checks run in order, and any
		/// failure ends the coroutine with the team unchanged: the race's mission pack must be
		/// available, the heavy-unit limit must allow it, and a positive price must be affordable,
		/// confirmed and spent.
		/// </summary>
		private IEnumerator OnSelectButtonImpl(int ind)
		{
			if (teamMembers == null) yield break;
			string statId = teamMembers.SelectedStat;
			if (string.IsNullOrEmpty(statId)) yield break;
			var stat = IgDatabase.i.GetStatById(statId);
			if (stat == null) yield break;

			if (!IgPlayerProfile.i.IsMissionPackAvailable(stat.race))
			{
				if (Message != null)
				{
					var tag = IgLocTag.GUI_WARN_UNIT_PACK;
					IgDatabase.MissionPack p = IgDatabase.i.GetMissionPackByIdentificator(stat.race);
					string text = IgLocalization.i.GetString(tag);
					// The pack name is formatted in only when the pack is found; otherwise the
					// plain localized text is shown.
					if (p != null) text = string.Format(text, IgLocalization.i.GetString(p.GetNameTag()));
					yield return Message.ShowMessage(text);
				}
				yield break;
			}

			// Rank 3 and above counts as heavy. For example, a rank-4 stat is refused when
			// CanHireNewUnit(4, 2) returns false, and the warning is formatted with 2.
			const int heavyUnit = 3, maxHeavyUnits = 2;
			if (stat.rank >= heavyUnit && !storedTeam.CanHireNewUnit(stat.rank, maxHeavyUnits))
			{
				if (Message != null)
				{
					var tag = IgLocTag.GUI_WARN_UNIT_LIM;
					string text = IgLocalization.i.GetString(tag);
					text = string.Format(text, maxHeavyUnits);
					yield return Message.ShowMessage(text);
				}
				yield break;
			}

			IgCurrencyConverter.Price p2 = IgCurrencyConverter.GetUnitBuyPrice(statId);
			// A price of 0 or less skips the currency check, the confirmation and the spending, so
			// the unit is added free.
			if (p2.price > 0)
			{
				if (!IgCurrencyConverter.CheckCurrency(p2))
				{
					if (Message != null)
					{
						var tag = IgLocTag.GUI_WARN_UNIT_NM;
						yield return Message.ShowMessage(IgLocalization.i.GetString(tag));
					}
					yield break;
				}

				// Starts true so the purchase proceeds without Message. With Message, the second
				// callback sets it false.
				bool hire = true;
				if (Message != null)
				{
					var tag = p2.curr == IgCurrency.Money ? IgLocTag.GUI_WARN_UNIT_CH : IgLocTag.GUI_WARN_UNIT_RH;
					string text = IgLocalization.i.GetString(tag);
					text = string.Format(text, p2.price);
					yield return Message.ShowMessage(text, () => hire = true, () => hire = false);
				}

				if (!hire) yield break;

				// If spending fails, the slot stays empty.
				if (!IgCurrencyConverter.SpentCurrency(p2, IgReasonForSpending.PurchaseUnit)) yield break;
			}

			storedTeam.team[ind] = IgPlayerProfile.CreateUnitDesc(stat);

			if (teamList != null)
			{
				teamList.SetTeam(storedTeam);
				AutoSetupImage raceIcon = teamList.RaceIcon;
				if (raceIcon != null) raceIcon.SetRaceIcon(storedTeam.CalculateRace());
			}

			if (memberInfo != null)
			{
				memberInfo.SetInfo(storedTeam.team[ind]);
				Text exp = memberInfo.Experience;
				if (exp != null) exp.text = storedTeam.experience.ToString();
			}

			SelectTeamMember(ind);
		}

		/// <summary>
		/// Only occupied in-range slots are removed. The work runs as a coroutine so a confirmation
		/// can be awaited.
		/// </summary>
		private void OnRemoveUnit(int ind)
		{
			if (storedTeam == null) return;
			if (ind < 0 || storedTeam.team == null || ind >= storedTeam.team.Length) return;
			if (storedTeam.team[ind] == null || string.IsNullOrEmpty(storedTeam.team[ind].statId)) return;

			RadicalRoutine.CreateAndRunSimple(OnRemoveUnitImpl(ind));
		}

		private IEnumerator OnRemoveUnitImpl(int ind)
		{
			// Asks only when something is lost: experience above 0 or a positive buy price. The
			// applicable warning lines are stacked above the main question. With neither, or
			// without Message, the slot is cleared at once.
			if (Message != null)
			{
				var mainTag = IgLocTag.GUI_WARN_UNIT_REM;
				string text = String.Empty;

				if (storedTeam.team[ind].exp > 0)
				{
					var tag = IgLocTag.GUI_WARN_UNIT_EXP;
					text = IgLocalization.i.GetString(tag) + "\n";
				}

				IgCurrencyConverter.Price p = IgCurrencyConverter.GetUnitBuyPrice(storedTeam.team[ind].statId);
				if (p.price > 0)
				{
					var tag = p.curr == IgCurrency.Money ? IgLocTag.GUI_WARN_UNIT_CR : IgLocTag.GUI_WARN_UNIT_RR;
					text += string.Format(IgLocalization.i.GetString(tag), p.price) + "\n";
				}

				if (!String.IsNullOrEmpty(text))
				{
					text += IgLocalization.i.GetString(mainTag);

					bool rem = false;
					yield return Message.ShowMessage(text, () => rem = true, () => rem = false);
					if (!rem) yield break;
				}
			}

			// A null entry marks the slot empty for the list and for OnSelectButton.
			storedTeam.team[ind] = null;

			if (teamList != null)
			{
				teamList.SetTeam(storedTeam);
				AutoSetupImage raceIcon = teamList.RaceIcon;
				if (raceIcon != null) raceIcon.SetRaceIcon(storedTeam.CalculateRace());
			}

			if (teamMembers != null)
			{
				// Resets the catalog selection to entry 0 once the slot is gone.
				teamMembers.SelectStat(0);
			}

			if (memberInfo != null)
			{
				Text exp = memberInfo.Experience;
				if (exp != null) exp.text = storedTeam.experience.ToString();
			}
		}
	}
}
