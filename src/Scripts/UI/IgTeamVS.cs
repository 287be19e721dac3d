/*
 * Fills team slots from an array of team data, pairing index i of the data with slot i up to the
 * shorter of the two arrays. Slots without data and null entries are left as they were. Each
 * filled slot's team and color buttons report the slot index through OnTeamButton and
 * OnColorButton, which callers assign.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using QuataNor.Multiplayer;
using UI4;

namespace QuataNor.UI {
	public class IgTeamVS : MonoBehaviour {

		[SerializeField]
		private TeamElement[] teamElements;

		public Action<int> OnTeamButton;
		public Action<int> OnColorButton;

		public void SetTeams(IgTeamData[] teams) {
			if(teamElements == null || teamElements.Length == 0)
				return;

			if(teams == null || teams.Length == 0)
				return;
			
			for(int i = 0; i < teams.Length && i < teamElements.Length; i++) {
				if(teamElements[i] == null || teams[i] == null)
					continue;
				teamElements[i].SetInfo(teams[i]);
				// Copies the loop index so each pair of click closures keeps its own slot number.
				int ii = i;
				teamElements[i].SetAction(() => {
					ClickTeamButton(ii);
				}, () => {
					ClickColorButton(ii);
				});
			}
		}

		private void ClickTeamButton(int ind) {
			if(OnTeamButton != null)
				OnTeamButton(ind);
		}

		private void ClickColorButton(int ind) {
			if(OnColorButton != null)
				OnColorButton(ind);
		}

		[Serializable]
		public class TeamElement {
			[SerializeField]
			private Text teamName;
			[SerializeField]
			private AutoSetupImage teamRace;
			[SerializeField]
			private IgClassesList teamClasses;
			[SerializeField]
			private Text teamExp;
			[SerializeField]
			private ButtonExtension teamButton;
			[SerializeField]
			private Image colorImage;
			[SerializeField]
			private ButtonExtension colorButton;

			/// <summary>
			/// Shows name, experience, the race computed from the team, its class list and its
			/// color. Each target is skipped when it is not assigned.
			/// </summary>
			public void SetInfo(IgTeamData data) {
				if(data == null)
					return;

				if(teamName != null)
					teamName.text = data.name;
				if(teamExp != null)
					teamExp.text = data.experience.ToString();
				if(teamRace != null)
					teamRace.SetRaceIcon(data.CalculateRace());
				if(teamClasses != null)
					teamClasses.SetTeam(data, true, false);
				if(colorImage != null)
					colorImage.color = data.color;
			}

			/// <summary>
			/// Assigns rather than adds the handlers, so calling SetTeams again replaces earlier
			/// click actions.
			/// </summary>
			public void SetAction(Action act, Action col) {
				if(teamButton != null)
					teamButton.Clicked = act;
				if(colorButton != null)
					colorButton.Clicked = col;
			}
		}
	}
}
