using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Shows a strip of character icons in a scroll list. An icon can be tapped, or dragged out of the
/// list onto a slot, and can fly from a slot back into the list.
/// </summary>
public class IgTeamIconList : MonoBehaviour
{
	/// <summary>
	/// The order of the members sets the order of the icons in the team list, because
	/// Enum.GetValues returns them sorted by value. A member's name is also its string id for the
	/// profile, the database and the icon lookups, so renaming a member changes that id.
	/// </summary>
	public enum Characters
	{
		CHA_Grenade_1,
		CHA_Assault_1,
		CHA_Scout_1,
		CHA_Sniper_1,
		CHA_Machinegun_1,
		CHA_Scout_2,
		CHA_Machinegun_2,
		CHA_Sniper_2,
	}

	public GameObject prefabScroolComponent;

	public UIPanel parentPanel;
	public UIPanel rotatePanel;
	public IgPlacement plc;
	public UIScrollList scrollList;
	[HideInInspector]
	public TeamIconButton[] teamIconButtons;

	public GameObject leftArrows;
	public GameObject rightArrows;
	private bool wasStarted = false;

	public int MaxElements = 7;
	public int ElementWidth = 140;

	public delegate void IconDropDelegate(string id, Vector3 pos, bool current, int index);
	public delegate void IconDragDelegate(Vector3 origPos);
	public delegate void IconClickDelegate(string id, int index);

	private IconDropDelegate dropDelegate;
	private IconDragDelegate dragDelegate;
	private IconClickDelegate clickDelegate;

	[NonSerialized]
	[HideInInspector]
	public bool fixedTeamMode = false;

	/// <summary>
	/// Counts the icons being dragged right now. It goes up when a drag starts and down when the
	/// icon goes back into the list. While it is above zero, list scrolling and the arrows are
	/// turned off.
	/// </summary>
	private int dragcol = 0;

	private bool arrowsEnabled;
	private bool arrowsEnabledCheck = true;

	public bool ArrowsEnabled
	{
		get
		{
			return arrowsEnabled;
		}
		set
		{
			// The check flag is forced to true so that UpdateArrows runs once and applies the new
			// value. It is then left equal to the value, so while the arrows are off, later
			// scroll-position events do nothing and both arrows stay hidden.
			arrowsEnabled = value;
			arrowsEnabledCheck = true;
			UpdateArrows();
			arrowsEnabledCheck = value;
		}
	}

#region TeamIconButtons
	/// <summary>
	/// Класс для управления иконкой игрока в списке.
	/// </summary>
	[Serializable]
	public class TeamIconButton
	{
		/// <summary>
		/// Ид иконки в код-базе.
		/// </summary>
		public Characters id;
		/// <summary>
		/// Строковый идентификатор иконки.
		/// </summary>
		[HideInInspector]
		public String stringId;
		/// <summary>
		/// Позиция иконки в списке иконок.
		/// </summary>
		[HideInInspector]
		public Int32 index = 0;
		/// <summary>
		/// Спрайт с фоном иконки и цветной рамкой.
		/// </summary>
		private SimpleSprite icon;
		/// <summary>
		/// Спрайт белой подсветки, отображающий цвет прикрепленный к ней юнита.
		/// </summary>
		[HideInInspector]
		public SimpleSprite border_white;
		/// <summary>
		/// Кнопка-переключатель иконки.
		/// </summary>
		[HideInInspector]
		public UIStateToggleBtn border;
		/// <summary>
		/// Панель с иконкой. Используется для анимации.
		/// </summary>
		private UIPanel iconPanel;
		/// <summary>
		/// Делегат для попадания иконки в один из слотов.
		/// </summary>
		private IconDropDelegate drop;
		/// <summary>
		/// Делегат для перемещения иконки по экрану.
		/// </summary>
		private IconDragDelegate drag;
		/// <summary>
		/// Делегат для нажатия иконки в списке обычных иконок.
		/// </summary>
		private IconClickDelegate click;
		/// <summary>
		/// Спраайт с режимом доступности иконки.
		/// </summary>
		private PackedSprite modificator;
		/// <summary>
		/// Текст режима доступности иконки.
		/// </summary>
		private SpriteText modtext;
		/// <summary>
		/// Текст количества миссий, необходимых для открытия данной иконки.
		/// </summary>
		private SpriteText modtextBig;
		/// <summary>
		/// Позиция текста режима доступности.
		/// </summary>
		private Vector3 modtextBigPosition;
		/// <summary>
		/// Задний план спрайта, отображающий статус иконки, когда она вновь заменена.
		/// </summary>
		private SimpleSprite back;
		/// <summary>
		/// Спрайт с возможностью закрпления спрайта к слоту.
		/// </summary>
		private PackedSprite isdr_sprite;
		private float w, h;
		/// <summary>
		/// Список иконок, в котором находится данная иконка.
		/// </summary>
		private UIScrollList list;
		/// <summary>
		/// Делегат, вызываемый при начале перемещения иконки по экрану. Используется для того, чтобы закрыть скролящийся список, так как он мажет перекрывать иконку.
		/// </summary>
		private Action<Boolean> listChangeState;
		/// <summary>
		/// Спрайты, отрисовка которых может выдавать иконку за пределы списка иконок.
		/// </summary>
		private SpriteRoot[] clippingSR;
		/// <summary>
		/// Тексты, отображение которых может выдавать иконку за пределы списка иконок.
		/// </summary>
		private SpriteText[] clippingST;
		private UIListItemContainer container;
		/// <summary>
		/// Анимируется ли иконка.
		/// </summary>
		public Boolean animated{ get; private set;}
		/// <summary>
		/// Иконка вылетает на место.
		/// </summary>
		private Boolean isFlying = false;
		/// <summary>
		/// Присутствует ли иконка в одном из слотов бойцов.
		/// </summary>
		private Boolean _istap = false;
		public Boolean IsTap
		{
			get { return this._istap;}
			set { this._istap = value; UpdateSelection();}
		}
		private void UpdateSelection()
		{
			if(this.back != null && this.back.gameObject != null)
			{
				if(this._istap && !this.isFlying)
				{
					// The back is only resized, never hidden. Full size (w, h) marks the icon as
					// placed; size 0 hides it. TemporaryActivate keeps the object active while the
					// resize runs.
					using(new TemporaryActivate(this.back.gameObject))
					{
						this.back.SetSize(this.w, this.h);
					}
				}
				else
				{
					using(new TemporaryActivate(this.back.gameObject))
					{
						this.back.SetSize(0f, 0f);
					}
				}
			}
		}
		/// <summary>
		/// Иконка перетаскивается пользователем.
		/// </summary>
		private Boolean dragging = false;
		/// <summary>
		/// Может ли быть иконка перетаскиваема пользователем.
		/// </summary>
		private Boolean dragenable = false;
		/// <summary>
		/// Деффолтная позиция иконки в списке, откуда она будет собираться для перетаскивания и куда она вернется в случае, если перенос в слот уничтожен.
		/// </summary>
		private Vector3 defPos;
		/// <summary>
		/// Деффолтная позиция по оси z иконки перетаскивания. Нужно для того, чтобы корректно рассчитать положение иконки под пальцем.
		/// </summary>
		private Single defZ;
		/// <summary>
		/// Показывает, что иконка была нажата. (вариант, когда не нужно перетаскивание иконки)
		/// </summary>
		private Boolean wasPressed = false;
		/// <summary>
		/// Получить модификатор иконки.
		/// </summary>
		public PackedSprite GetModificator()
		{
			return this.modificator;
		}
		public void SetDropDelegate(IconDropDelegate d)
		{
			this.drop = d;
		}
		public void SetDragDelegate(IconDragDelegate d)
		{
			this.drag = d;
		}
		public void SetClickDelegate(IconClickDelegate d)
		{
			this.click = d;
		}

		private Single is_h;
		private Single is_w;

		public void Initial(GameObject obj, int ix, UIScrollList _list, Action<Boolean> lcs, Boolean fixedTeamMode)
		{
			this.index = ix;
			this.list = _list;
			this.listChangeState = lcs;
			this.stringId = this.id.ToString();

			this.InitializeComponents(obj);

			this.border.AddInputDelegate(this.ClickFunction);
			this.border.AddInputDelegate(this.DragInputFunction);
			this.border.NotDetargetOnLockInputImpl(true);

			this.SetModificator(fixedTeamMode);

			this.IsTap = false;
			this.SetIsDrSprite(false);
		}

		private void InitializeComponents(GameObject obj)
		{
			this.border = IgGUIManager.GetComponent<UIStateToggleBtn>(obj);
			this.border.name = this.id.ToString();
			this.modificator = IgGUIManager.GetComponent<PackedSprite>(obj, "modificator");
			this.modtext = IgGUIManager.GetComponent<SpriteText>(obj, "modtext");
			this.modtextBig = IgGUIManager.GetComponent<SpriteText>(obj, "modtextBig");
			this.modtextBigPosition = this.modtextBig.transform.localPosition;

			SimpleSprite[] sprites = obj.GetComponentsInChildren<SimpleSprite>(true);
			foreach (SimpleSprite spr in sprites)
			{
				// The prefab must have children named "back" and "icon", because both are used
				// right below without a null check.
				switch (spr.name)
				{
					case "back":
						this.back = spr;
						break;
					case "icon":
						this.icon = spr;
						break;
					case "border_white":
						this.border_white = spr;
						break;
				}
			}

			this.isdr_sprite = IgGUIManager.GetComponent<PackedSprite>(obj, "is_draggable");
			// The full sizes are read before SetIsDrSprite(false) and IsTap = false shrink the
			// sprites to zero, so that they can be shown again later at their real size.
			this.is_w = this.isdr_sprite.width;
			this.is_h = this.isdr_sprite.height;

			this.w = this.back.width;
			this.h = this.back.height;

			this.icon.SetColor(IgSingletonMonoBehaviour<IgIconsManager>.instance.FindColor(IgSingletonClassic<IgDatabase>.instance.GetStatById(this.stringId).clas.ToString()));

			// The first UIPanel found under the item is treated as the icon's animation panel.
			this.iconPanel = obj.GetComponentsInChildren<UIPanel>(true)[0];

			this.clippingSR = obj.GetComponentsInChildren<SpriteRoot>(true);
			this.clippingST = obj.GetComponentsInChildren<SpriteText>(true);

			this.container = IgGUIManager.GetComponent<UIListItemContainer>(obj);
		}
		
		private String storedNId = string.Empty;
		public void SetModificator(Boolean fixedTeamMode)
		{
			var info = IgSingletonClassic<IgPlayerProfile>.instance.GetUnitInfo(this.id.ToString());
			if (info == null) return;

			String nid = this.id.ToString().ToUpper() + "_FULL";
			// The icon sprite is set up only the first time, or when the id changes. Later
			// refreshes change only the modifier.
			if (String.IsNullOrEmpty(this.storedNId) || nid != this.storedNId)
			{
				this.storedNId = nid;
				IgIconDesc iconDesc = IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon(nid, false);
				IgIconsTools.SetupIcon(this.icon, iconDesc);
			}
		
			Int32 number = IgSingletonClassic<IgPlayerProfile>.i.NumberMissionsToUnblockUnit(this.id.ToString());
			// Zero missions left means the unit is unlocked: "buy" if it is not yet hired, "none"
			// if it is. A negative count is shown as "?".
			if (number == 0)
			{
				if (!info.isbuy)
				{
					this.modificator.SetState("buy");
					this.SetModificatorMode(IgLocTag.GUI_HIRE, String.Empty);
				}
				else
				{
					this.SetModificatorMode(IgLocalizationTag.empty, String.Empty);
					this.modificator.SetState("none");
				}
			}
			else
			{
				this.modificator.SetState("block");
				String unums = number <= 0 ? "?" : number.ToString();
				if (fixedTeamMode || info.isbuy)
				{
					this.SetModificatorMode(IgLocalizationTag.empty, unums);
				}
				else
				{
					this.SetModificatorMode(IgLocTag.GUI_HIRE, unums );
				}
			}
		}
		
		private void SetModificatorMode([LocalizationTag("TeamIconModifier")] IgLocalizationTag strid, String big)
		{
			this.modtext.Text = (!strid.IsEmpty()) ? IgSingletonClassic<IgLocalization>.instance.GetString(strid) : String.Empty;
			this.modtextBig.Text = big;
			// When the small caption is shown, the big text is moved up by 22 units so the two do
			// not overlap.
			this.modtextBig.transform.localPosition = this.modtextBigPosition + new Vector3(0f, (!strid.IsEmpty()) ? 22f : 0f, 0f);
		}

		/// <summary>
		/// Отрисовка иконки в списке иконок бойцов. (для прокачки и магазина лучше создавать другую функцию инициализации)
		/// </summary>
		public void Initial(GameObject obj, IgUnit unit, int ix, UIScrollList _list, Action<Boolean> lcs)
		{
			this.index = ix;
			this.list = _list;
			this.listChangeState = lcs;
			this.stringId = unit.statId;

			this.InitializeComponents(obj);

			IgIconDesc iconDesc = IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon(this.stringId.ToUpper() + "_FULL", false);
			// Dead player units get a grayscale icon. Units from the other team get a horizontally
			// flipped icon. Icons built this way get only a click handler and no drag handler.
			if (unit.originalTeam.isPlayerTeam)
			{
				if (unit.dead)
				{
					IgIconsTools.SetupGrayscaleIcon(this.icon, iconDesc);
				}
				else
				{
					IgIconsTools.SetupIcon(this.icon, iconDesc);
				}
			}
			else
			{
				IgIconsTools.SetupIconHFlip(this.icon, iconDesc);
			}

			this.border.AddInputDelegate(this.ClickFunction);

			this.SetModificatorMode(IgLocalizationTag.empty, String.Empty);
			this.IsTap = false;
			this.SetIsDrSprite(false);
		}
		private Boolean DragPress = true;
		/// <summary>
		/// Функция для перетаскивания иконки.
		/// </summary>
		private void DragInputFunction(ref POINTER_INFO ptr)
		{
			if (!this.dragenable) return;
			switch (ptr.evt)
			{
				case POINTER_INFO.INPUT_EVENT.TAP:
				case POINTER_INFO.INPUT_EVENT.RELEASE:
				case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
				case POINTER_INFO.INPUT_EVENT.PRESS_UP:
					if(this.dragging)
					{
						this.RevertToBasePosition();	
						if(this.drop != null)	this.drop(this.stringId, ptr.devicePos, false, this.index);
					}
					break;
				case POINTER_INFO.INPUT_EVENT.DRAG:
					if (this.dragging)
					{
						Vector3 pos = this.border.RenderCamera.ScreenToWorldPoint(ptr.devicePos);
						// The z is taken from the world z saved when the drag started, minus
						// dragOffset, so the icon is drawn in front of the list and the slots
						// while it follows the pointer.
						pos.z = this.defZ - this.border.dragOffset;
						this.border.gameObject.transform.position = pos;
						if(this.drag != null)
							this.drag(ptr.devicePos);
					}
					else if (IgSingletonMonoBehaviour<IgGUIManager>.instance.IsDown(ptr.inputDelta, 0.6f))
					{
						this.SetIgnoreClipping(true);
						this.dragging = true;
						if(this.listChangeState != null)
							this.listChangeState(true);
						// defPos is saved in the container's local space before the icon is
						// unparented. defZ is saved in world space after it is unparented.
						// RevertToBasePosition depends on both.
						this.defPos = this.border.gameObject.transform.localPosition;
						this.border.gameObject.transform.parent = null;
						this.defZ = this.border.gameObject.transform.position.z;

						this.list.ScrollToItem(this.index, this.list.positionEaseDuration);					
					}
					else if (this.list.TouchScroll)
					{
						this.list.ListDragged(ptr);
					}
					break;
			}
		}
		/// <summary>
		/// Функция для возвращения иконки в список.
		/// </summary>
		public void RevertToBasePosition()
		{
			// The early return keeps the counter balanced. A second revert, or a revert on an icon
			// that is not being dragged, does not call listChangeState(false) again.
			if (!this.dragging) return;
			
			// The icon must be parented back to the container before defPos is applied, because
			// defPos is a local position inside the container.
			this.border.gameObject.transform.parent = this.container.transform;
			this.border.gameObject.transform.localPosition = this.defPos;
			this.dragging = false;
			if(this.listChangeState != null)
				this.listChangeState(false);
			
			this.SetIgnoreClipping(false);

			UIManager.instance.Detarget(this.border);
		}
		/// <summary>
		/// Функция нажатия на иконку.
		/// </summary>
		/// <param name="ptr"></param>
		private void ClickFunction(ref POINTER_INFO ptr)
		{
			if (this.dragging) return;
			// When the icon cannot be dragged but DragPress is set, a drag that passes the IsDown
			// threshold counts as a click. Any other drag scrolls the list.
			if (this.DragPress && !this.dragenable && ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
			{
				if (IgSingletonMonoBehaviour<IgGUIManager>.instance.IsDown(ptr.inputDelta, 0.6f) && this.click != null && !IgSingletonMonoBehaviour<IgGUIManager>.instance.IsScrollingList())
				{
					this.border.PlayToggleAnimation();
					this.click(this.stringId, this.index);						
				}
				else
					this.list.ListDragged(ptr);
				return;
			}
			switch(ptr.evt)
			{
				case POINTER_INFO.INPUT_EVENT.PRESS: 
					this.wasPressed = true;
					break;
				case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
					this.wasPressed = false;
					break;
				// A TAP counts only after a PRESS that was not cancelled by MOVE_OFF. A RELEASE
				// always counts.
				case POINTER_INFO.INPUT_EVENT.TAP:
					if(this.wasPressed)
						this.ProcessTap();
					break;
				case POINTER_INFO.INPUT_EVENT.RELEASE:
					this.ProcessTap();
					break;
			}
		}

		private void ProcessTap()
		{
			this.wasPressed = false;
			// Taps are ignored while any list is scrolling, so that a scroll gesture does not also
			// select an icon.
			if (this.click != null && !IgSingletonMonoBehaviour<IgGUIManager>.instance.IsScrollingList())
			{
				this.border.PlayToggleAnimation();
				this.click(this.stringId, this.index);
			}
		}
		/// <summary>
		/// Функция для анимации иконки.
		/// </summary>
		public void ShowAnimation()
		{
			this.animated = true;
			this.iconPanel.onBroughtIn += () =>
			{
				this.animated = false;
			};
			this.iconPanel.BringIn();
		}
		/// <summary>
		/// Функция для анимированного перемещения иконки в слот бойца.
		/// </summary>
		/// <param name="end"></param>
		/// <param name="onEndFly"></param>
		public void ShowFlyTo(Vector3 end, Action onEndFly)
		{
			Vector3 beg = this.iconPanel.gameObject.transform.localPosition;

			Vector3 worldpos = this.border.gameObject.transform.position;
			this.border.gameObject.transform.parent = null;
			this.border.gameObject.transform.position = worldpos;

			Util.SetActiveRecursivelySafe(this.border.gameObject, true);
			this.border.gameObject.SetRenderableRecursively(true);

			this.iconPanel.AllActionsToNull();

			// The first anim param of the DismissForward transition is used as the flight. Its
			// target is the slot position pulled forward by dragOffset, it has no delay, and it
			// lasts 0.7 s.
			AnimParams ap = this.iconPanel.GetTransition(UIPanelManager.SHOW_MODE.DismissForward).animParams[0];
			// isFlying hides the back highlight during the flight. UpdateSelection runs again when
			// the flight ends.
			this.isFlying = true;
			UpdateSelection();
			ap.vec = end + new Vector3(0, 0, -this.border.dragOffset);
			ap.delay = 0;
			ap.duration = 0.7f;

			this.SetIgnoreClipping(true);
			Action act = () =>
			{
				// When the flight ends, the icon is parented back, the panel's local position is
				// restored to where the flight began, and the icon plays its bring-in animation.
				this.border.gameObject.transform.parent = this.container.transform;
				this.iconPanel.gameObject.transform.localPosition = beg;
				this.SetIgnoreClipping(false);
				this.ShowAnimation();
				this.isFlying = false;
				UpdateSelection();
				if (onEndFly != null)
					onEndFly();
			};

			this.iconPanel.onDismissed += act;
			this.iconPanel.Dismiss();
		}
		/// <summary>
		/// Функция для отображения спрайта цельности иконки в слоте.
		/// </summary>
		/// <param name="state"></param>
		public void SetIsDrSprite(Boolean state)
		{
			if (state)
				this.isdr_sprite.SetSize(is_w, is_h);
			else
				this.isdr_sprite.SetSize(0, 0);
			// Assigning Clipped its own value runs the property setter again after the size
			// change.
			isdr_sprite.Clipped = isdr_sprite.Clipped;
		}
		/// <summary>
		/// Функция для установки возможности перетаскивания иконки.
		/// </summary>
		/// <param name="state"></param>
		public void SetDraggable(Boolean state, Boolean dragPress)
		{
			this.DragPress = dragPress;
			this.dragenable = state;
			if (!this.dragenable)
			{
				this.RevertToBasePosition();
			}
		}
		/// <summary>
		/// Функция для управления отрисовкой иконки во время перетаскивания в ткстовых и графических спрайтах.
		/// </summary>
		/// <param name="clip"></param>
		private void SetIgnoreClipping(Boolean clip)
		{
			for(int i = 0; i < this.clippingSR.Length; ++i)
			{
				// ignoreClipping is cleared first so that Unclip or CalcSize take effect. It is
				// then set to the requested state.
				this.clippingSR[i].ignoreClipping = false;
				if (clip)
					this.clippingSR[i].Unclip();
				else
					this.clippingSR[i].CalcSize();

				this.clippingSR[i].ignoreClipping = clip;

			}

			for (int i = 0; i < this.clippingST.Length; ++i)
			{
				this.clippingST[i].ignoreClipping = false;
				if (clip)
					this.clippingST[i].Unclip();
				else
					this.clippingST[i].CalcSize();

				this.clippingST[i].ignoreClipping = clip;

			}
		}
	}
#endregion

	private void OnDisable()
	{
		// Pulls back any dragged icon, so that none stays unparented while the component is
		// disabled.
		if (this.wasStarted)
			this.RevertAllDragIconsToBasePosition();
	}

	public void SetListState(IgUnit[] units)
	{
		// Start runs first, because Start builds the team list. Running it afterwards would
		// replace this unit list.
		if (!this.wasStarted)
		{
			this.Start();
		}

		using (new TemporaryActivate(this.scrollList.gameObject))
		{
			Boolean cia = this.scrollList.AllInView;
			this.scrollList.ClearList(true);
			var count = units.Length;
			// No drop, drag or click delegate is given to these icons.
			this.teamIconButtons = new TeamIconButton[count];

			this.SetListSize(count);

			for(int i = 0; i < count; ++i)
			{
				GameObject obj = Radical.AddChild(this.gameObject, this.prefabScroolComponent.transform);
				TeamIconButton temp = new TeamIconButton();
				temp.Initial(obj, units[i], i, this.scrollList, this.CheckIconsDrag);
				this.teamIconButtons[i] = temp;
				this.scrollList.AddItem(obj);
			}

			this.scrollList.UpdateCamera();
			this.SetDraggable(false, false);
		}
		// The list was just rebuilt, so no icon is being dragged and the counter starts again at
		// zero.
		dragcol = 0;
	}

	public void SetListTeamUnits()
	{
		Characters[] enumVals = Enum.GetValues(typeof(Characters)) as Characters[];
		// Characters the player profile reports as unavailable are left out of the list.
		IgUtils.ArrayRemoveIf(ref enumVals, obj => !IgSingletonClassic<IgPlayerProfile>.i.IsCharacterAvailable(obj.ToString()));

		using (new TemporaryActivate(this.scrollList.gameObject))
		{
			Boolean cia = this.scrollList.AllInView;
			this.scrollList.ClearList(true);
			var count = enumVals.Length;
			this.teamIconButtons = new TeamIconButton[count];

			for (int i = 0; i < count; ++i)
			{
				TeamIconButton temp = new TeamIconButton();
				temp.id = enumVals[i];

				GameObject obj = Radical.AddChild(this.gameObject, this.prefabScroolComponent.transform);
				temp.Initial(obj, i, this.scrollList, this.CheckIconsDrag, fixedTeamMode);
				this.teamIconButtons[i] = temp;
				
				// The delegates stored on the component are passed to every new icon, so they
				// survive a rebuild of the list.
				temp.SetDropDelegate(this.dropDelegate);
				temp.SetDragDelegate(this.dragDelegate);
				temp.SetClickDelegate(this.clickDelegate);
				this.scrollList.AddItem(obj);
			}

			this.scrollList.UpdateCamera();

			this.SetListSize(count);
		}
		dragcol = 0;
	}

	private void SetListSize(Int32 num)
	{
		// If every icon fits, the list is sized to the icons and neither clips nor scrolls. For
		// example, 5 icons at 140 give a width of 700. If they do not fit, the view is MaxElements
		// icons wide (7 × 140 = 980) and clips and scrolls by touch.
		if (num <= this.MaxElements)
		{
			this.scrollList.clipContents = false;
			this.scrollList.clipWhenMoving = false;
			this.scrollList.viewableArea = new Vector2(num * this.ElementWidth, this.scrollList.viewableArea.y);
			this.scrollList.TouchScroll = false;

			this.ArrowsEnabled = false;
		}
		else
		{
			this.scrollList.clipContents = true;
			this.scrollList.clipWhenMoving = true;
			this.scrollList.viewableArea = new Vector2(this.MaxElements * this.ElementWidth, this.scrollList.viewableArea.y);
			this.scrollList.TouchScroll = true;

			this.ArrowsEnabled = true;
		}
		this.scrollList.SetupCameraAndSizes();
	}

	public void Restart()
	{
		if (!this.wasStarted)
		{
			this.Start();
		}
		else
		{
			// Clearing the flag makes Start run in full and rebuild the list.
			this.wasStarted = false;
			this.Start();
		}
	}
	/// <summary>
	/// Старт компонента. Нужен для того, чтобы функции компонента можно было вызывать до начала игры.
	/// </summary>
	public void Start()
	{
		if (this.wasStarted) return;
		if (!IgSingletonMonoBehaviour<IgIconsManager>.isInstantiated)
		{
			return;
		}
		this.wasStarted = true;
		this.dragcol = 0;
		IgSingletonMonoBehaviour<IgGUIManager>.instance.AddScroll(this.scrollList);
		this.SetListTeamUnits();

		this.scrollList.scrollPosChanged += this.UpdateArrows;

		plc.UpdateAlign();
		this.rotatePanel.CheckActive = false;
	}
	/// <summary>
	/// Установка делегата для попадания иконки в слот.
	/// </summary>
	/// <param name="del"></param>
	public void SetIconDropDelegate(IconDropDelegate del)
	{
		if (!this.wasStarted) Start();
		this.dropDelegate = del;
		for (int i = 0; i < this.teamIconButtons.Length; ++i)
		{
			this.teamIconButtons[i].SetDropDelegate(del);
		}
	}

	public void SetIconDragDelegate(IconDragDelegate del)
	{
		if (!this.wasStarted) Start();
		this.dragDelegate = del;
		for (int i = 0; i < this.teamIconButtons.Length; ++i)
		{
			this.teamIconButtons[i].SetDragDelegate(del);
		}
	}

	public void SetIconClickDelegate(IconClickDelegate del)
	{
		if (!this.wasStarted) Start();
		this.clickDelegate = del;
		for (int i = 0; i < this.teamIconButtons.Length; ++i)
		{
			this.teamIconButtons[i].SetClickDelegate(del);
		}
	}
	/// <summary>
	/// Проигрывание анимации.
	/// </summary>
	/// <param name="id"></param>
	public void ShowBackIconAnimation(String id)
	{
		if (!this.wasStarted) Start();
		for (int i = 0; i < this.teamIconButtons.Length; ++i)
		{
			if (this.teamIconButtons[i].stringId == id)
			{
				this.teamIconButtons[i].ShowAnimation();
				break;
			}
		}
	}
	/// <summary>
	/// Перемещение иконки в слот бойца.
	/// </summary>
	/// <param name="id"></param>
	/// <param name="end"></param>
	/// <param name="onEndFly"></param>
	public void FlyIconTo(String id, Vector3 end, Action onEndFly)
	{
		if (!this.wasStarted) Start();
		for (int i = 0; i < this.teamIconButtons.Length; ++i)
		{
			if (this.teamIconButtons[i].stringId == id)
			{
				this.teamIconButtons[i].ShowFlyTo(end, onEndFly);
				break;
			}
		}
	}
	/// <summary>
	/// Установка режима попадания иконки по её строковому ид.
	/// </summary>
	/// <param name="id"></param>
	public void SetTapIcon(String id)
	{
		if (!this.wasStarted) Start();
		Int32 ind = -1;
		for (int i = 0; i < this.teamIconButtons.Length; ++i)
		{
			if (this.teamIconButtons[i].stringId == id)
			{
				ind = i;
				this.teamIconButtons[i].IsTap = true;
			}
			else
			{
				this.teamIconButtons[i].IsTap = false;
			}
		}
		// Scrolling to the icon happens only when the list holds more icons than fit. If the
		// parent panel is still coming in and the rotate panel is not moving, the scroll waits
		// until the parent panel has been brought in.
		if (ind >= 0 && ind < this.scrollList.Count)
		{
			if (this.MaxElements < this.scrollList.Count)
			{
				Util.SetActiveSafe(this.scrollList.gameObject, true, synchronize: true);
				if (this.parentPanel != null && this.parentPanel.IsTransitioning && !this.rotatePanel.IsTransitioning)
				{
					// The index is copied into a local so that the deferred handler scrolls to the
					// index found here.
					Int32 i = ind;
					this.parentPanel.onBroughtIn += () =>
					{
						this.scrollList.ScrollToItem(i, 0.5f);
					};
				}
				else
				{
					this.scrollList.ScrollToItem(ind, 0.5f);
				}
			}
		}
	}
	/// <summary>
	/// Установка режима попадания иконки по её индексу в списке иконок.
	/// </summary>
	/// <param name="index"></param>
	public void SetTapIcon(Int32 index)
	{
		if (!this.wasStarted) Start();
		for (int i = 0; i < this.teamIconButtons.Length; ++i)
		{
			this.teamIconButtons[i].IsTap = i == index;
		}
		if (index >= 0 && index < this.scrollList.Count)
		{
			if (this.MaxElements < this.scrollList.Count)
			{
				Util.SetActiveSafe(this.scrollList.gameObject, true, synchronize: true);
				// Unlike the string overload, this one defers the scroll only when the parent
				// panel's last transition was a forward bring-in.
				if (this.parentPanel != null && this.parentPanel.IsTransitioning && this.parentPanel.PrevTranzitionType == UIPanelManager.SHOW_MODE.BringInForward && !this.rotatePanel.IsTransitioning)
				{
					Int32 i = index;
					this.parentPanel.onBroughtIn += () =>
					{
						this.scrollList.ScrollToItem(i, 0.5f);
					};
				}
				else
				{
					this.scrollList.ScrollToItem(index, 0.5f);
				}
			}
		}
	}
	/// <summary>
	/// Установка возможности для перетаскивания иконки.
	/// </summary>
	/// <param name="state"></param>
	public void SetDraggable(Boolean state, Boolean dp)
	{
		if (!this.wasStarted) Start();
		for (int i = 0; i < this.teamIconButtons.Length; ++i)
		{
			this.teamIconButtons[i].SetDraggable(state, dp);
		}
	}
	/// <summary>
	/// Открыть иконки со сменой спрайта из списка строковых ид.
	/// </summary>
	/// <param name="ids"></param>
	public void SetTriangles(List<String> ids)
	{
		if (!this.wasStarted) Start();
		for (int i = 0; i < this.teamIconButtons.Length; ++i)
		{
			this.teamIconButtons[i].SetIsDrSprite(ids.Contains(this.teamIconButtons[i].stringId));
		}
	}
	/// <summary>
	/// Установка возможности перетаскивания иконок, ид которых не входит в список строковых ид.
	/// </summary>
	/// <param name="ids"></param>
	/// <param name="drp"></param>
	public void SetDraggableFalse(List<String> ids, Boolean drp)
	{
		if (!this.wasStarted) Start();
		for (int i = 0; i < this.teamIconButtons.Length; ++i)
		{
			// Icons whose id is in the list can no longer be dragged and show the is-draggable
			// sprite. Any other icon can be dragged only if the player has bought that unit.
			if (ids.Contains(this.teamIconButtons[i].stringId))
			{
				this.teamIconButtons[i].SetDraggable(false, drp);
				this.teamIconButtons[i].SetIsDrSprite(true);
			}
			else
			{
				if(!IgSingletonClassic<IgPlayerProfile>.instance.UnitWasBuy(this.teamIconButtons[i].stringId))
				{
					this.teamIconButtons[i].SetDraggable(false, drp);					
				}
				else
				{
					this.teamIconButtons[i].SetDraggable(true, drp);
				}
				this.teamIconButtons[i].SetIsDrSprite(false);
			}
		}
	}
	/// <summary>
	/// Функция для возвращения всех перетаскиваемых иконок в исходное положение.
	/// </summary>
	public void RevertAllDragIconsToBasePosition()
	{
		if (!this.wasStarted) Start();
		for (int i = 0; i < this.teamIconButtons.Length; ++i)
		{
			this.teamIconButtons[i].RevertToBasePosition();
		}
	}
	/// <summary>
	/// Обновление режимов доступности иконок.
	/// </summary>
	public void UpdateModificator()
	{
		if (!this.wasStarted) Start();
		for (Int32 i = 0; i < this.teamIconButtons.Length; ++i)
		{
			this.teamIconButtons[i].SetModificator(this.fixedTeamMode);
		}
	}
	/// <summary>
	/// Получить список спрайтов задников иконок (для блокировки пользовательского ввода во время манипуляций с иконками ).
	/// </summary>
	public List<SpriteRoot> GetIconsSR()
	{
		if (!this.wasStarted) Start();
		List<SpriteRoot> tmp = new List<SpriteRoot>();
		for (int i = 0; i < this.teamIconButtons.Length; ++i)
		{
			tmp.Add(this.teamIconButtons[i].border);
		}
		return tmp;
	}

	[LocalizationTag]
	IEnumerator LocalizationTags()
	{
		SpriteText modtext = IgGUIManager.GetComponent<SpriteText>(this.prefabScroolComponent, "modtext");
		// Registers modtext under the "TeamIconModifier" tag, the same tag that SetModificatorMode
		// accepts.
		yield return new IgLocalizationFieldInfo("TeamIconModifier", modtext);
	}

	/// <summary>
	/// Если иконка анимируется, то у списка иконок должна быть заанимирована видимость.
	/// </summary>
	private void LateUpdate()
	{
		if(this.teamIconButtons!= null)
		{
			if (this.teamIconButtons.Any(x=>x.animated))
				{
				this.scrollList.ClipItems();
				}
		}
	}

	private void CheckIconsDrag(bool dragged)
	{
		if (dragged)
			dragcol++;
		else
			dragcol--;
		if (this.teamIconButtons == null || this.teamIconButtons.Length == 0)
		{
			return;
		}
		if (dragcol > 0)
		{
			//мы начали двигать мышкой, запретим ему двигать список
			scrollList.TouchScroll = false;
			ArrowsEnabled = false;
		}
		else
		{
			//прекратили двигать
			//Если не все помещаются разрешим список двигать
			scrollList.TouchScroll = this.MaxElements < this.teamIconButtons.Length;
			ArrowsEnabled = true;
		}	
	}	
	
	void UpdateArrows()
	{
		if (!this.arrowsEnabledCheck)
			return;

		if (!arrowsEnabled)
		{
			IgGUIManager.SetEnableEZGUI(leftArrows, false);
			IgGUIManager.SetEnableEZGUI(rightArrows, false);
			return;
		}
		
		// Both arrows are hidden when all icons are in view. Otherwise the left arrow appears once
		// the scroll position is above 0.15, and the right arrow while it is below 0.85.
		IgGUIManager.SetEnableEZGUI(leftArrows, !this.scrollList.AllInView && this.scrollList.ScrollPosition > 0.15f);
		IgGUIManager.SetEnableEZGUI(rightArrows, !this.scrollList.AllInView && this.scrollList.ScrollPosition < 0.85f);
	}
}
