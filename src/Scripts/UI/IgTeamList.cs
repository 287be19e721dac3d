/*
 * Lays out a fixed grid of team slots inside its RectTransform and shows one IgTeamData in them.
 * Start instantiates rows*cols copies of the prefab once and wires each copy to OnClickButton and
 * OnCrossButton with its own index. Later enable and screen-resize events only reposition the
 * existing slots. SetTeam fills the slots from the team array, SelectTeamMember moves the
 * highlight, and slot clicks are forwarded to the OnSelectButton and OnRemoveButton delegates that
 * the owner sets.
 */
using System;
using QuataNor.Multiplayer;
using UI4;
using UnityEngine;
using UnityEngine.UI;

namespace QuataNor.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class IgTeamList : ScreenResizeUpdater
	{
		[SerializeField]
		private AutoSetupImage raceIcon = null;

		[Range(0, 10)]
		[SerializeField]
		private int rows = 4;

		[Range(0, 10)]
		[SerializeField]
		private int cols = 2;

		[SerializeField]
		private RectTransform teamElementPrefab = null;

		[SerializeField]
		private Vector2 element_editor_size = new Vector2(92, 92);

		[SerializeField]
		private Vector2 element_extra_spaces = new Vector2(40, 40);

		/// <summary>
		/// One instantiated slot. The owner assigns RTransform directly after calling
		/// Initialization with the slot's GameObject.
		/// </summary>
		[ComponentsAllToGet]
		private class TeamElement : IgPrefabClassConstructor
		{
			private ButtonExtension _button = null;
			private ButtonExtension _cross = null;
			[GameObjectToGet]
			private GameObject _empty = null;
			[GameObjectToGet]
			private GameObject _full = null;
			private Image _color = null;
			private AutoSetupImage _icon = null;
			private AutoSetupImage _clas = null;
			[GameObjectToGet]
			private GameObject _selector = null;

			[ComponentNotToGet]
			public RectTransform RTransform = null;

			private string id = string.Empty;
			public string Id { get { return id; } }

			public override bool Initialization(GameObject parent)
			{
				return base.Initialization(parent);
			}

			public void SetAction(Action act, Action rem)
			{
				if (_button != null) _button.Clicked = act;
				if (_cross != null) _cross.Clicked = rem;
			}

			/// <summary>
			/// An empty id shows the empty look and hides the remove cross. Otherwise the full look
			/// is shown, and color, icon and class icon come from the database stat; they are left
			/// as they were if the id is not found.
			/// </summary>
			public void SetInfo(string statId)
			{
				id = statId;

				if(string.IsNullOrEmpty(statId))
				{
					if (_empty != null) Util.SetActiveSafe(_empty, true);
					if (_full != null) Util.SetActiveSafe(_full, false);
					if (_cross != null) Util.SetActiveSafe(_cross.gameObject, false);
				}
				else
				{
					if (_empty != null) Util.SetActiveSafe(_empty, false);
					if (_full != null) Util.SetActiveSafe(_full, true);
					if (_cross != null) Util.SetActiveSafe(_cross.gameObject, true);

					IgDatabase.Stat stat = IgDatabase.i.GetStatById(statId);
					if (stat == null) return;

					if (_color != null && IgIconsManager.isInstantiated)
						_color.color = IgIconsManager.i.FindColor(stat.clas.ToString());

					if (_icon != null) _icon.SetupIcon(statId);
					if (_clas != null) _clas.SetClasIcon(stat.clas);
				}
			}

			public void Select(bool selected)
			{
				if (_selector != null) Util.SetActiveSafe(_selector, selected, false);
			}
		}

		public AutoSetupImage RaceIcon { get { return raceIcon; } }

		/// <summary>
		/// -1 means no slot is selected. Start sets it.
		/// </summary>
		public int Selected { get; private set; }

		private TeamElement[] elements = null;

		private bool wasStarted = false;

		private void Start()
		{
			if (wasStarted) return;
			wasStarted = true;

			Selected = -1;

			// Zero rows or columns, or no prefab, leaves no slots created.
			if (rows <= 0 || cols <= 0 || teamElementPrefab == null) return;

			elements = new TeamElement[rows * cols];

			UpdatePosition(true);
		}

		/// <summary>
		/// Spreads the slots evenly over the rect size minus both extra margins minus one element
		/// size, centered on the rect. For example, height 500, margin 40 and element 92 give 328,
		/// so 4 rows sit at +164, +54.7, -54.7 and -164 from the center. A single row or column
		/// sits at the center.
		/// </summary>
		private void UpdatePosition(bool onStart)
		{
			if (rows <= 0 || cols <= 0 || teamElementPrefab == null) return;

			if(!onStart)
			{
				// Repositioning waits until Start has created the slots.
				if (elements == null || elements.Length == 0) return;
			}

			RectTransform rt = (transform as RectTransform);

			float cell_height = rt.rect.height - 2 * element_extra_spaces.y - element_editor_size.y;
			float cell_width = rt.rect.width - 2 * element_extra_spaces.x - element_editor_size.x;
			for (int i = 0; i < cols; i++)
			{
				for (int j = 0; j < rows; j++)
				{
					float pos_y = (rows <= 1 ? 0.0f : cell_height / 2 - cell_height * j / (rows - 1.0f)) + (rt.rect.yMax + rt.rect.yMin) / 2;
					float pos_x = (cols <= 1 ? 0.0f : -cell_width / 2 + cell_width * i / (cols - 1.0f)) + (rt.rect.xMax + rt.rect.xMin) / 2;

					// Slots are numbered column by column: with 4 rows, slot 5 is column 1, row 1.
					int n = rows * i + j;

					if (onStart)
					{
						RectTransform rectTransform = Instantiate(teamElementPrefab) as RectTransform;
						rectTransform.SetParent(rt);
						rectTransform.localPosition = new Vector3(pos_x, pos_y, 0);
						rectTransform.localScale = Vector3.one;

						elements[n] = new TeamElement();
						elements[n].Initialization(rectTransform.gameObject);
						// n is declared inside the loop body, so each lambda captures its own slot
						// index.
						elements[n].SetAction(() => OnClickButton(n), () => OnCrossButton(n));
						elements[n].Select(false);
						elements[n].RTransform = rectTransform;
					}
					else
					{
						RectTransform rectTransform = elements[n].RTransform;
						if (rectTransform != null) rectTransform.localPosition = new Vector3(pos_x, pos_y, 0);
					}
				}
			}
		}

		private void OnEnable()
		{
			UpdatePosition(false);
		}

		protected override void OnScreenResize()
		{
			UpdatePosition(false);
		}

		public IgTeamData StoredData { get { return storedData; } }

		private IgTeamData storedData = null;

		public Action<int> OnSelectButton = null;

		public Action<int> OnRemoveButton = null;

		/// <summary>
		/// A null entry and any slot past the team array are shown empty. Team entries beyond the
		/// slot count are not shown.
		/// </summary>
		public void SetTeam(IgTeamData data)
		{
			if (!wasStarted) Start();

			if (data == null) return;

			storedData = data;

			for (int i = 0; i < elements.Length && i < storedData.team.Length; i++)
			{
				IgUnitDesc desc = storedData.team[i];
				elements[i].SetInfo(desc != null ? desc.statId : string.Empty);
			}
			for (int i = storedData.team.Length; i < elements.Length; i++)
				elements[i].SetInfo(string.Empty);
		}

		/// <summary>
		/// Highlights only the slot at ind, and only if its entry is non-null. Every other slot,
		/// including those past the team length, is cleared, so -1 clears all.
		/// </summary>
		public void SelectTeamMember(int ind)
		{
			Selected = ind;

			if (!wasStarted) Start();

			for (int i = 0; i < elements.Length && i < storedData.team.Length; i++)
			{
				IgUnitDesc desc = storedData.team[i];
				elements[i].Select(desc != null && i == ind);
			}
			for (int i = storedData.team.Length; i < elements.Length; i++)
				elements[i].Select(false);
		}

		/// <summary>
		/// With a null delegate, clicks are ignored.
		/// </summary>
		private void OnClickButton(int ind)
		{
			if (OnSelectButton != null) OnSelectButton(ind);
		}

		private void OnCrossButton(int ind)
		{
			if (OnRemoveButton != null) OnRemoveButton(ind);
		}
	}
}
