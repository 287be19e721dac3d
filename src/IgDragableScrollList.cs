/*
 * Abstract base for a scroll list whose rows are containers, each with one button per entry in
 * buttonPrefabs. ResizeList adds or removes rows to fit an item count, rounding up. It keeps all
 * buttons in one flat array indexed by row times row width plus slot, and hides the slots beyond
 * the count. Each button reports clicks and drops by its u_id. A click selects that button among
 * the visible ones. A drop casts the pointer ray against dropElementsColliders and passes the
 * first hit to DropButtonOnObject for subclasses. ButtonElement handles dragging: a drag near its
 * preferred direction lifts buttonDrag out of clipping and locks scrolling, and a release puts it
 * back. Start registers the scroll list with the GUI manager and is called first by ResizeList and
 * SetDragable.
 */
using System;
using UnityEngine;

public abstract class IgDragableScrollList<T> : MonoBehaviour where T : IgDragableScrollList<T>.ButtonElement, new()
{
	public UIScrollList scrollList;
	public GameObject containerPrefab;
	public GameObject[] buttonPrefabs;
	public GameObject[] dropElementsColliders;

	/// <summary>
	/// Set by OnClickButton to the button whose Tap ended up true.
	/// </summary>
	public T SelectedButton { get; protected set; }

	/// <summary>
	/// Flat array: the button in row r, slot s sits at r * buttonPrefabs.Length + s, and that index
	/// is also its u_id.
	/// </summary>
	protected T[] allButtons = new T[0];
	//-----------------------------------------
	private ContainerElement<T>[] allContainers = new ContainerElement<T>[0];
	protected bool wasStarted;
	//-----------------------------------------------
	protected void ResizeList(int itemsCount)
	{
		if (wasStarted == false)
			Start();
		//-------------
		int buttonCount = buttonPrefabs.Length;
		// Ceiling division. For example, 7 items with 3 prefabs give 2 + 1 = 3 rows, which is 9
		// slots.
		int newCount = itemsCount / buttonCount + (itemsCount % buttonCount > 0 ? 1 : 0);
		// The scroll list's own item count is taken as the number of existing rows.
		int oldCount = scrollList.Count;
		//--------------------------------------
		if (newCount > oldCount)
		{
			System.Array.Resize(ref allButtons, newCount * buttonCount);
			System.Array.Resize(ref allContainers, newCount);
			//---------------------
			for (int i = oldCount; i < newCount; ++i)
			{
				var container = new ContainerElement<T>(containerPrefab, buttonCount);
				container.CreateButtons(buttonPrefabs, scrollList);
				for (int j = 0; j < buttonCount; j++)
				{
					int id = buttonCount * i + j;
					allButtons[id] = container.buttons[j];
					allButtons[id].onClickAction = OnClickButton;
					allButtons[id].onDropAction = OnDropButton;
					allButtons[id].u_id = id;
				}
				//---------------------
				scrollList.AddItem(container.container);
				allContainers[i] = container;
			}
		}
		//-------------------------------------
		if (newCount < oldCount)
		{
			// Rows are removed from the end backwards, so the index passed to RemoveItem still
			// points to the right row.
			for (int i = oldCount - 1; i >= newCount; --i)
			{
				var container = allContainers[i];
				scrollList.RemoveItem(i, false);
				//-------------
				IgSingletonMonoBehaviour<IgGUIManager>.instance.DestroyGameObject(container.container.gameObject);
			}
			//--------------------
			System.Array.Resize(ref allButtons, newCount * buttonCount);
			System.Array.Resize(ref allContainers, newCount);
		}
		//----------------------------------------------------
		for (int i = 0; i < allButtons.Length; i++)
		{
			ref T b = ref allButtons[i];
			// Slots at or past the item count are hidden. In the 7-item, 3-prefab example, ids 7
			// and 8 are hidden.
			b.SetVisibility(i >= itemsCount);
		}
	}
	//-------------------------------------------
	protected virtual void SetDragable()
	{
		if (wasStarted == false)
			Start();
		//---------------------
		for (int i = 0; i < allButtons.Length; i++)
		{
			ref T b = ref allButtons[i];
			b.SetDragable(true);
		}
	}
	//-------------------------------------------
	public virtual void Start()
	{
		if (wasStarted == true)
			return;
		wasStarted = true;
		//--------------------
		IgSingletonMonoBehaviour<IgGUIManager>.instance.AddScroll(scrollList);
	}
	//-------------------------------------------
	protected virtual void OnClickButton(int id)
	{
		if (wasStarted == false || id < 0 || allButtons == null || id >= allButtons.Length)
			return;
		//-----------
		var b = allButtons[id];
		//----------------------
		if (b == null)
			return;
		// Clicking a button that is already tapped changes nothing. Otherwise every visible
		// button's Tap is set to whether it is the clicked one, and hidden buttons are left as
		// they are.
		if (b.button.Tap == false)
			for (int i = 0; i < allButtons.Length; ++i)
			{
				if (allButtons[i].IsHidden)
					continue;
				//--------------------
				allButtons[i].button.Tap = allButtons[i] == b;
				if (allButtons[i].button.Tap == true)
					SelectedButton = allButtons[i];
			}
	}
	//-------------------------------------------
	protected virtual void OnDropButton(int id, POINTER_INFO ptr)
	{
		if (wasStarted == false || id < 0 || allButtons == null || id >= allButtons.Length)
			return;
		//-----------
		if (dropElementsColliders == null || dropElementsColliders.Length == 0)
			return;
		//-----------
		var allButton = allButtons[id];
		//-----------
		for (int i = 0; i < dropElementsColliders.Length; ++i)
		{
			if (dropElementsColliders[i] == null)
				continue;
			// Only BoxColliders take part, and the first one the pointer ray hits receives the
			// drop.
			var col = dropElementsColliders[i].collider as BoxCollider;
			if (col == null)
				continue;
			if (col.Raycast(ptr.ray, out var hit, float.MaxValue))
			{
				DropButtonOnObject(allButton, dropElementsColliders[i]);
				return;
			}
		}
	}
	//------------------------------------------
	protected virtual void DropButtonOnObject(T button, GameObject dropping)
	{
		// The base version does nothing; subclasses override it to handle a drop.
		if (wasStarted == false)
			return;
	}
	//-------------------------------------------
	protected virtual void StopButtonsDragging()
	{
		if (wasStarted == false)
			return;
		for (int i = 0; i < allButtons.Length; i++)
		{
			ref T b = ref allButtons[i];
			// Puts every dragged button back into its slot at once.
			b.StopDraggingImmediate();
		}
	}
	//====================================================================
	[ComponentsAllToGet]
	public class ButtonElement : IgPrefabClassConstructor
	{
		[ComponentNotToGet]
		public GameObject gameObject;

		[ComponentNotToGet]
		public UIScrollList scrollList;

		[ComponentNotToGet]
		public UIListItemContainer container;

		public int index;
		public IgGUIInputHelper button;

		[ComponentCanNotToGet]
		public IgGUIInputHelper buttonDrag;
		/// <summary>
		/// Both callbacks receive u_id, not the slot index.
		/// </summary>
		public Action<int> onClickAction;
		public Action<int, POINTER_INFO> onDropAction;
		/// <summary>
		/// Stays -1 until ResizeList assigns the flat array position.
		/// </summary>
		public int u_id = -1;
		private bool isHidden;
		//----------------------------------------
		private bool isDragable;
		private bool isDragging;
		//----------------------------------------
		private Vector3 startDragPos;
		[ComponentNotToGet]
		private Transform dragParent;
		//----------------------------------------
		public void Initialize(GameObject prefab, UIScrollList _scrollList, UIListItemContainer _container, int _index)
		{
			// button and buttonDrag are used only after Initialization(gameObject) has run on the
			// new instance.
			gameObject = Util.InstantiateGameObject(prefab);
			scrollList = _scrollList;
			container = _container;
			index = _index;
			//-----------------------
			Initialization(gameObject);
			//----------------------------
			if (buttonDrag != null)
				buttonDrag.Control.AddInputDelegate(InputFunction);
			//------------------------------
			button.Clicked += () =>
			{
				// Clicks are ignored while the button is hidden or being dragged.
				if (isHidden || isDragging == true)
					return;
				CallClickAction();
			};
			//-----------------------
			if (buttonDrag != null)
				buttonDrag.overrideSelectionControl = button;
		}
		//--------------------------------
		public bool IsHidden => isHidden;
		//--------------------------------
		public virtual void SetVisibility(bool hide)
		{
			if (isHidden == hide)
				return;
			isHidden = hide;
			// Hiding blocks input on both the button and its drag helper.
			button.block = hide;
			if (buttonDrag != null)
				buttonDrag.block = hide;
		}
		//-------------------------------------
		public void SetDragable(bool drag)
		{
			if (isDragable == drag)
				return;
			//---------------
			isDragable = drag;
			if (buttonDrag != null)
				buttonDrag.overrideSelectionControl = !isDragable ? button : null;
		}
		//-------------------------------------
		public virtual void SetDragging(bool _isDragging)
		{
			if (_isDragging == isDragging)
				return;
			if (buttonDrag == null)
				return;
			//----------------------
			isDragging = _isDragging;
			//-----------------------
			buttonDrag.enableClick = !isDragging;
			//----------------------
			if (isDragging == false)
			{
				// Restoring: the helper is reparented to its old spot and clipped again, then the
				// list is unlocked, rescanned and re-clipped. The mouse wheel stays blocked only
				// when touch scrolling is off.
				buttonDrag.gameObject.transform.SetParentRadical(dragParent);
				buttonDrag.gameObject.transform.localPosition = startDragPos;
				IgSingletonMonoBehaviour<IgGUIManager>.instance.SetUnclip(buttonDrag.gameObject, false);
				scrollList.UnLockTouchScroll();
				scrollList.NeedReScan();
				scrollList.ClipItems();
				scrollList.blockWheel = scrollList.TouchScroll ? false : true;
			}
			else
			{
				// Lifting: the helper's place is saved, it moves toward the camera by DragOffset
				// and goes under the scroll list at the same world position. The list is then
				// locked and the helper is unclipped so it can draw outside the list.
				startDragPos = buttonDrag.gameObject.transform.localPosition;
				dragParent = buttonDrag.gameObject.transform.parent;
				//-----------------
				Vector3 localPosition = buttonDrag.gameObject.transform.position;
				localPosition.z -= buttonDrag.Control.DragOffset;
				buttonDrag.gameObject.transform.SetParentRadical(scrollList.gameObject);
				buttonDrag.gameObject.transform.position = localPosition;
				//-----------------
				scrollList.LockTouchScroll();
				scrollList.blockWheel = true;
				IgSingletonMonoBehaviour<IgGUIManager>.instance.SetUnclip(buttonDrag.gameObject, true);
			}
		}
		//-----------------------------------
		public virtual void StopDraggingImmediate()
		{
			if (isDragging == false)
				return;
			// Detarget is called so the UI manager stops sending the current pointer to the helper
			// before it is put back.
			if (UIManager.IsInstantiated && buttonDrag != null)
				UIManager.instance.Detarget(buttonDrag.gameObject);
			SetDragging(false);
		}
		//-------------------------------------------
		public virtual Vector2 DragableVector()
		{
			// The preferred drag direction; subclasses can override it.
			return Vector2.right;
		}

		public virtual float DragableDelta()
		{
			// Half-width of the accepted angle in degrees. CheckDragAngle doubles it, so by
			// default drags up to 60 degrees from the right are accepted.
			return 30;
		}

		private bool CheckDragAngle(POINTER_INFO ptr)
		{
			// World-space movement from where the press began to the current pointer.
			var delta = ptr.camera.ScreenToWorldPoint(ptr.devicePos) - ptr.camera.ScreenToWorldPoint(ptr.origPos);
			// Squared lengths are compared to avoid a square root. For example, a dragThreshold of
			// 5 needs a squared movement of at least 25.
			var magn = Vector2.Dot(delta, delta);
			if (Mathf.Approximately(magn, 0) || magn < scrollList.dragThreshold * scrollList.dragThreshold)
				return false;
			// Vector2.Angle is unsigned. With the defaults, a drag straight up (90) or to the left
			// (180) is rejected and scrolls the list instead.
			float a = Vector2.Angle(DragableVector(), (Vector2)delta);
			return a <= DragableDelta() * 2;
		}
		//--------------------------------------------------
		private void InputFunction(ref POINTER_INFO ptr)
		{
			if (isHidden == true)
				return;
			// Only pointers from a camera on the button's layer are handled.
			if (ptr.camera == null || ptr.camera.gameObject.layer != button.gameObject.layer)
				return;
			//----------
			if (isDragging == false && buttonDrag != null && IgSingletonMonoBehaviour<IgGUIManager>.instance.IsButtonClick(IgGUIManager.sinvokes, ref ptr, buttonDrag.Control, true))
			{
				CallClickAction();
				return;
			}
			if (isDragable == false)
				return;
			// Any release-type event ends a drag and reports a drop. The drop is reported even if
			// no drag was in progress, for example after a plain tap on a draggable button.
			if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF || ptr.evt == POINTER_INFO.INPUT_EVENT.TRIGGER_RELEASE)
			{
				SetDragging(false);
				if (onDropAction != null)
					onDropAction(u_id, ptr);
			}
			else if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
			{
				// Very small movements (squared delta below 0.1) are ignored.
				if (ptr.inputDelta.sqrMagnitude < 0.1f)
					return;
				if (isDragging == true)
				{
					if (buttonDrag == null)
						return;
					//------------------
					Vector3 newPos = ptr.camera.ScreenToWorldPoint(ptr.devicePos);
					newPos.z = buttonDrag.gameObject.transform.position.z;
					buttonDrag.gameObject.transform.position = newPos;
				}
				else
				{
					bool dontUseDrag;
					if (buttonDrag != null)
					{
						var sp = buttonDrag.Control as SpriteRoot;
						var rect = sp.ClipRect;
						// A drag cannot start when less than 30% of the sprite is visible in
						// either direction. For example, a sprite 100 high with a 25-high clip
						// rect gives 30 > 25, so the list scrolls instead.
						dontUseDrag = Mathf.Abs(sp.height) * 0.3f > Mathf.Abs(rect.height) || Mathf.Abs(sp.width) * 0.3f > Mathf.Abs(rect.width);
					}
					else
						dontUseDrag = false;
					if (!dontUseDrag && CheckDragAngle(ptr))
					{
						SetDragging(true);
						// Starting a drag also scrolls the list to this button's row.
						scrollList.ScrollToItem(container.Index, scrollList.positionEaseDuration);
					}
					else
						scrollList.ListDragged(ptr);
				}
			}
		}
		//-------------------------------
		private void CallClickAction()
		{
			if (onClickAction == null)
				return;
			onClickAction(u_id);
		}
	}
	//====================================================================
	private class ContainerElement<G> where G : ButtonElement, new()
	{
		public UIListItemContainer container;
		private GameObject[] placements;
		public G[] buttons;
		//------------------------------
		public ContainerElement(GameObject prefab, int count)
		{
			var go = Util.InstantiateGameObject(prefab);
			container = go.GetComponent<UIListItemContainer>();
			// Without a UIListItemContainer, buttons and placements stay null.
			if (container == null)
				return;
			//--------------------
			buttons = new G[count];
			placements = new GameObject[count];
			for (int i = 0; i < count; i++)
			{
				var tr = IgGUIManager.GetComponent<Transform>(go, "place_" + i);
				// Stops at the first missing slot, leaving it and the later entries null.
				if (tr == null)
					return;
				placements[i] = tr.gameObject;
			}
		}
		//---------------------------------	
		public void CreateButtons(GameObject[] prefabs, UIScrollList _scrollList)
		{
			// Each slot gets the prefab with the same index and sits at zero local position inside
			// its placement.
			for (int i = 0; i < placements.Length; ++i)
			{
				buttons[i] = new G();
				//----------------------
				ref G b = ref buttons[i];
				b.Initialize(prefabs[i], _scrollList, container, i);
				//---------------------
				buttons[i].gameObject.transform.SetParentRadical(placements[i].transform);
				buttons[i].gameObject.transform.localPosition = Vector3.zero;
			}
		}
	}
}
