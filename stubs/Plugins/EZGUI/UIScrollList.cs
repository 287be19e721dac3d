// Stand-in for UIScrollList (AnBSoft EZ GUI, with the game's additions): holds its items in order (created from prefabs, added, inserted, found and removed), lays them along its axis, keeps a scroll position from 0 to 1 eased over game time, tells which items its viewable area clips (deactivating those wholly out of view), and is scrolled by a drag, the wheel or its slider; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIScrollList : MonoBehaviour, IUIObject
{
	public enum ORIENTATION
	{
		HORIZONTAL,
		VERTICAL
	}

	public enum DIRECTION
	{
		TtoB_LtoR,
		BtoT_RtoL
	}

	public delegate void ItemSnappedDelegate(IUIListObject item);

	public ORIENTATION orientation = ORIENTATION.VERTICAL;
	public DIRECTION direction = DIRECTION.TtoB_LtoR;
	public Vector2 viewableArea = new Vector2(100f, 100f);
	public float extraEndSpacing;
	public float positionEaseDuration = 0.5f;
	public float positionEaseDelay;
	public bool clipContents = true;
	public bool clipWhenMoving;
	public float dragThreshold = 8f;
	public float scrollWheelFactor = 100f;
	public bool blockWheel;
	public UISlider slider;
	public Camera renderCamera;
	[SerializeField] protected bool touchScroll = true;
	[SerializeField] protected bool useAutoRenderCamera = true;
	[SerializeField] protected bool m_controlIsEnabled = true;

	[NonSerialized] protected List<IUIListObject> items = new List<IUIListObject>();
	[NonSerialized] protected float scrollPos;
	[NonSerialized] protected float contentExtents;
	[NonSerialized] protected bool m_started;
	[NonSerialized] int touchScrollLocks;
	[NonSerialized] bool needReScan;
	[NonSerialized] bool easing;
	[NonSerialized] float easeFrom;
	[NonSerialized] float easeTo;
	[NonSerialized] float easeElapsed;
	[NonSerialized] float easeDuration;
	[NonSerialized] bool dragging;
	[NonSerialized] IUIListObject snappedItem;
	[NonSerialized] IUIListObject easeTarget;
	[NonSerialized] ItemSnappedDelegate itemSnappedDel;
	[NonSerialized] EZInputDelegate inputDelegate;
	[NonSerialized] IUIContainer container;

	public event Action scrollPosChanged;
	public event Action ChangeCount;
	public event Action<bool> changeTouchScroll;

	protected virtual void Awake()
	{
	}

	protected virtual void Start()
	{
		if(m_started)
			return;
		m_started = true;
		if(slider != null)
		{
			slider.scrolllist = this;
			slider.AddValueChangedDelegate(SliderMoved);
		}
		SetupCameraAndSizes();
		RepositionItems();
	}

	public int Count
	{
		get { return items.Count; }
	}

	public IUIListObject GetItem(int index)
	{
		if(index < 0 || index >= items.Count)
			return null;
		return items[index];
	}

	// Instantiates a prefab as a new item at the end (or at a position)
	public IUIListObject CreateItem(GameObject prefab)
	{
		return CreateItem(prefab, items.Count);
	}

	public IUIListObject CreateItem(GameObject prefab, int position)
	{
		if(prefab == null)
			return null;
		GameObject go = (GameObject)Instantiate(prefab);
		IUIListObject item = go.GetComponent<IUIListObject>();
		if(item == null)
		{
			Debug.LogError("The prefab \"" + prefab.name + "\" holds no IUIListObject to put in the list.");
			Destroy(go);
			return null;
		}
		InsertItem(item, position);
		return item;
	}

	public void AddItem(GameObject go)
	{
		if(go == null)
			return;
		IUIListObject item = go.GetComponent<IUIListObject>();
		if(item != null)
			AddItem(item);
	}

	public void AddItem(IUIListObject item)
	{
		InsertItem(item, items.Count);
	}

	public void InsertItem(GameObject go, int position)
	{
		if(go == null)
			return;
		IUIListObject item = go.GetComponent<IUIListObject>();
		if(item != null)
			InsertItem(item, position);
	}

	public void InsertItem(IUIListObject item, int position)
	{
		if(item == null)
			return;
		items.Remove(item);
		position = Mathf.Clamp(position, 0, items.Count);
		items.Insert(position, item);
		item.SetList(this);
		Transform t = item.transform;
		if(t != null && t.parent != transform)
			t.parent = transform;
		ReassignIndexes();
		RepositionItems();
		FireChangeCount();
	}

	public void RemoveItem(int index, bool destroy)
	{
		if(index < 0 || index >= items.Count)
			return;
		IUIListObject item = items[index];
		items.RemoveAt(index);
		Removed(item, destroy);
	}

	public void RemoveItem(IUIListObject item, bool destroy)
	{
		if(item == null || !items.Remove(item))
			return;
		Removed(item, destroy);
	}

	void Removed(IUIListObject item, bool destroy)
	{
		if(ReferenceEquals(snappedItem, item))
			snappedItem = null;
		if(EZGUIUtil.IsAlive(item))
		{
			item.SetList(null);
			if(destroy)
				Destroy(item.gameObject);
		}
		ReassignIndexes();
		RepositionItems();
		FireChangeCount();
	}

	public void ClearList(bool destroy)
	{
		IUIListObject[] old = items.ToArray();
		items.Clear();
		snappedItem = null;
		foreach(IUIListObject item in old)
		{
			if(!EZGUIUtil.IsAlive(item))
				continue;
			item.SetList(null);
			if(destroy)
				Destroy(item.gameObject);
		}
		SetScrollPosition(0f, false);
		RepositionItems();
		FireChangeCount();
	}

	void FireChangeCount()
	{
		if(ChangeCount != null)
			ChangeCount();
	}

	public void ReassignIndexes()
	{
		for(int i = 0; i < items.Count; i++)
		{
			if(EZGUIUtil.IsAlive(items[i]))
				items[i].Index = i;
		}
	}

	// Drops the items that were destroyed and takes the list in order again
	public void ReScan()
	{
		items.RemoveAll(item => !EZGUIUtil.IsAlive(item));
		foreach(IUIListObject item in items)
		{
			UIListItemContainer cont = item as UIListItemContainer;
			if(cont != null)
				cont.ScanChildren();
		}
		ReassignIndexes();
		RepositionItems();
		needReScan = false;
	}

	// The game's addition: a rescan on the next LateUpdate
	public void NeedReScan()
	{
		needReScan = true;
	}

	// Size of an item along the list's axis
	float Extent(IUIListObject item)
	{
		if(!EZGUIUtil.IsAlive(item))
			return 0f;
		UIListItemContainer cont = item as UIListItemContainer;
		if(cont != null)
			return orientation == ORIENTATION.VERTICAL ? cont.height : cont.width;
		SpriteRoot sprite = item as SpriteRoot;
		if(sprite != null)
			return orientation == ORIENTATION.VERTICAL ? sprite.height : sprite.width;
		return 0f;
	}

	float ViewExtent
	{
		get { return orientation == ORIENTATION.VERTICAL ? viewableArea.y : viewableArea.x; }
	}

	// Length of the laid-out items with their spacing
	public float ActualListSize
	{
		get { return contentExtents; }
	}

	float AmountOfPlay
	{
		get { return Mathf.Max(0f, contentExtents - ViewExtent); }
	}

	public bool AllInView
	{
		get { return contentExtents <= ViewExtent; }
	}

	// Start of each item along the axis, from the start of the content
	float[] Starts()
	{
		float[] starts = new float[items.Count];
		float at = 0f;
		for(int i = 0; i < items.Count; i++)
		{
			starts[i] = at;
			at += Extent(items[i]);
		}
		contentExtents = items.Count == 0 ? 0f : at + extraEndSpacing;
		return starts;
	}

	public void RepositionItems()
	{
		float[] starts = Starts();
		float offset = scrollPos * AmountOfPlay;
		float sign = direction == DIRECTION.TtoB_LtoR ? 1f : -1f;
		for(int i = 0; i < items.Count; i++)
		{
			IUIListObject item = items[i];
			if(!EZGUIUtil.IsAlive(item) || item.transform == null)
				continue;
			float center = starts[i] + Extent(item) * 0.5f - offset;
			Vector3 pos = item.transform.localPosition;
			if(orientation == ORIENTATION.VERTICAL)
				pos.y = sign * (viewableArea.y * 0.5f - center);
			else
				pos.x = sign * (center - viewableArea.x * 0.5f);
			item.transform.localPosition = pos;
		}
		ClipItems();
	}

	public void RepositionItemsImmediate()
	{
		RepositionItems();
	}

	// The game's addition: room kept after the last item
	public void SetupExtraEndSpacing(float spacing)
	{
		extraEndSpacing = spacing;
		RepositionItems();
	}

	// Tells each item how much of it the viewable area shows; when clipping, the items wholly out of view are deactivated
	public void ClipItems()
	{
		float[] starts = Starts();
		float offset = scrollPos * AmountOfPlay;
		float view = ViewExtent;
		for(int i = 0; i < items.Count; i++)
		{
			UIListItemContainer cont = items[i] as UIListItemContainer;
			if(cont == null || !EZGUIUtil.IsAlive(cont))
				continue;
			float extent = Extent(cont);
			float from = Mathf.Max(starts[i] - offset, 0f);
			float to = Mathf.Min(starts[i] - offset + extent, view);
			cont.SetVisibleExtent(clipContents ? Mathf.Max(0f, to - from) : extent);
			if(clipContents)
				cont.gameObject.SetActive(extent > 0f ? to > from : starts[i] - offset >= 0f && starts[i] - offset <= view);
		}
	}

	public void SetupCameraAndSizes()
	{
		if(renderCamera == null || useAutoRenderCamera)
			renderCamera = UIManager.FindCamera(gameObject, renderCamera != null ? renderCamera : Camera.main);
	}

	public void UpdateCamera()
	{
		SetupCameraAndSizes();
	}

	public bool UseAutoRenderCamera
	{
		get { return useAutoRenderCamera; }
		set { useAutoRenderCamera = value; }
	}

	// Scroll position: 0 at the start of the list, 1 at its end
	public float ScrollPosition
	{
		get { return scrollPos; }
		set { ScrollListTo(value); }
	}

	public void ScrollListTo(float pos)
	{
		easing = false;
		SetScrollPosition(pos, true);
		Snapped();
	}

	void SetScrollPosition(float pos, bool moveSlider)
	{
		float clamped = Mathf.Clamp01(pos);
		bool changed = !Mathf.Approximately(clamped, scrollPos);
		scrollPos = clamped;
		RepositionItems();
		if(moveSlider && slider != null && !Mathf.Approximately(slider.Value, scrollPos))
			slider.Value = scrollPos;
		if(changed && scrollPosChanged != null)
			scrollPosChanged();
	}

	// Eases the list so that an item comes to the middle of the viewable area (as far as the list goes)
	public void ScrollToItem(int index, float scrollTime)
	{
		IUIListObject item = GetItem(index);
		if(item != null)
			ScrollToItem(item, scrollTime);
	}

	public void ScrollToItem(IUIListObject item)
	{
		ScrollToItem(item, 0f);
	}

	public void ScrollToItem(IUIListObject item, float scrollTime)
	{
		int index = items.IndexOf(item);
		if(index < 0)
			return;
		float[] starts = Starts();
		float play = AmountOfPlay;
		float target = 0f;
		if(play > 0f)
			target = Mathf.Clamp01((starts[index] + Extent(item) * 0.5f - ViewExtent * 0.5f) / play);
		if(scrollTime <= 0f)
		{
			easing = false;
			SetScrollPosition(target, true);
			Snapped(item);
			return;
		}
		easeTarget = item;
		easeFrom = scrollPos;
		easeTo = target;
		easeElapsed = 0f;
		easeDuration = scrollTime;
		easing = true;
	}

	// A drag of the player scrolls it, and so does a scroll the code eases it through
	public bool IsScrolling
	{
		get { return easing || dragging; }
	}

	// The item nearest the middle of the viewable area
	public IUIListObject SnappedItem
	{
		get
		{
			if(snappedItem == null || !EZGUIUtil.IsAlive(snappedItem))
				snappedItem = NearestToMiddle();
			return snappedItem;
		}
	}

	IUIListObject NearestToMiddle()
	{
		float[] starts = Starts();
		float middle = scrollPos * AmountOfPlay + ViewExtent * 0.5f;
		IUIListObject best = null;
		float bestDistance = float.MaxValue;
		for(int i = 0; i < items.Count; i++)
		{
			float distance = Mathf.Abs(starts[i] + Extent(items[i]) * 0.5f - middle);
			if(distance < bestDistance)
			{
				bestDistance = distance;
				best = items[i];
			}
		}
		return best;
	}

	void Snapped()
	{
		Snapped(NearestToMiddle());
	}

	// The item scrolled to (or the one nearest the middle) is the snapped one, and the snapped delegates hear of it
	void Snapped(IUIListObject item)
	{
		snappedItem = item;
		if(itemSnappedDel != null && snappedItem != null)
			itemSnappedDel(snappedItem);
	}

	public void AddItemSnappedDelegate(ItemSnappedDelegate del)
	{
		itemSnappedDel += del;
	}

	// Touch scrolling: on when set and not locked
	public bool TouchScroll
	{
		get { return touchScroll && touchScrollLocks == 0; }
		set
		{
			bool before = TouchScroll;
			touchScroll = value;
			if(before != TouchScroll && changeTouchScroll != null)
				changeTouchScroll(TouchScroll);
		}
	}

	public void LockTouchScroll()
	{
		bool before = TouchScroll;
		touchScrollLocks++;
		if(before != TouchScroll && changeTouchScroll != null)
			changeTouchScroll(TouchScroll);
	}

	public void UnLockTouchScroll()
	{
		bool before = TouchScroll;
		touchScrollLocks = Mathf.Max(0, touchScrollLocks - 1);
		if(before != TouchScroll && changeTouchScroll != null)
			changeTouchScroll(TouchScroll);
	}

	// The game's addition: a drag of the pointer over the list scrolls it
	public void ListDragged(POINTER_INFO ptr)
	{
		if(!TouchScroll || AllInView)
			return;
		float delta = orientation == ORIENTATION.VERTICAL ? ptr.inputDelta.y : -ptr.inputDelta.x;
		if(direction == DIRECTION.BtoT_RtoL)
			delta = -delta;
		easing = false;
		dragging = true;
		SetScrollPosition(scrollPos + delta / AmountOfPlay, true);
	}

	public void ScrollWheel(float amount)
	{
		if(blockWheel || AllInView)
			return;
		easing = false;
		SetScrollPosition(scrollPos - amount * scrollWheelFactor / AmountOfPlay, true);
		Snapped();
	}

	void SliderMoved(IUIObject obj)
	{
		if(slider == null || Mathf.Approximately(slider.Value, scrollPos))
			return;
		easing = false;
		SetScrollPosition(slider.Value, false);
	}

	void Update()
	{
		if(!easing)
			return;
		easeElapsed += Time.unscaledDeltaTime;
		if(easeElapsed >= easeDuration)
		{
			easing = false;
			SetScrollPosition(easeTo, true);
			IUIListObject target = easeTarget;
			easeTarget = null;
			if(target != null && items.Contains(target))
				Snapped(target);
			else
				Snapped();
			return;
		}
		float t = EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.ExponentialOut)(easeElapsed, 0f, 1f, easeDuration);
		SetScrollPosition(easeFrom + (easeTo - easeFrom) * t, true);
	}

	public virtual void LateUpdate()
	{
		if(!m_started)
			Start();
		if(needReScan)
			ReScan();
	}

	// IUIObject: input over the list or its items drags it and reaches its input delegates
	public bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public IUIContainer Container
	{
		get
		{
			if(container == null)
				container = EZGUIUtil.FindContainer(transform);
			return container;
		}
		set { container = value; }
	}

	public bool IsDraggable
	{
		get { return false; }
		set { }
	}

	public float DragOffset
	{
		get { return 0f; }
		set { }
	}

	public bool DropHandled
	{
		get { return false; }
		set { }
	}

	public void OnInput(ref POINTER_INFO ptr)
	{
		if(!m_controlIsEnabled)
			return;
		if(inputDelegate != null)
			inputDelegate(ref ptr);
		switch(ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.DRAG:
			ListDragged(ptr);
			break;
		case POINTER_INFO.INPUT_EVENT.TAP:
		case POINTER_INFO.INPUT_EVENT.RELEASE:
		case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			if(dragging)
			{
				dragging = false;
				Snapped();
			}
			break;
		}
		if(!Mathf.Approximately(ptr.inputDelta.z, 0f))
			ScrollWheel(ptr.inputDelta.z);
	}

	public void OnInput(POINTER_INFO ptr)
	{
		OnInput(ref ptr);
	}

	public void SetInputDelegate(EZInputDelegate del)
	{
		inputDelegate = del;
	}

	public void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate += del;
	}
}
