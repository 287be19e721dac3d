// Stand-in for UIListItemContainer (AnBSoft EZ GUI, with the game's additions): a list item holding other controls; knows its list and index, takes in its children, passes their input to the list, and tells how much of it the list shows (ClipRect).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIListItemContainer : ControlBase, IUIContainer, IUIListObject
{
	public float width;
	public float height;

	[NonSerialized] UIScrollList list;
	[NonSerialized] int index = -1;
	[NonSerialized] float visibleExtent = -1f;
	[NonSerialized] List<GameObject> subjects = new List<GameObject>();
	[NonSerialized] bool scanned;

	public override string[] States
	{
		get { return new string[0]; }
	}

	public override EZTransitionList GetTransitions(int index)
	{
		return null;
	}

	public override EZTransitionList[] Transitions
	{
		get { return new EZTransitionList[0]; }
		set { }
	}

	protected virtual void Start()
	{
		if(!scanned)
			ScanChildren();
	}

	public int Index
	{
		get { return index; }
		set { index = value; }
	}

	public bool IsContainer()
	{
		return true;
	}

	public UIScrollList GetScrollList()
	{
		return list;
	}

	public void SetList(UIScrollList l)
	{
		list = l;
		if(!scanned)
			ScanChildren();
		if(l == null)
			visibleExtent = -1f;
	}

	// Takes in the controls and sprites under the item; its size, when not set, is that of the sprites
	public void ScanChildren()
	{
		scanned = true;
		subjects.RemoveAll(go => go == null);
		float xMin = float.MaxValue;
		float xMax = float.MinValue;
		float yMin = float.MaxValue;
		float yMax = float.MinValue;
		foreach(Transform t in GetComponentsInChildren<Transform>(true))
		{
			if(t == transform)
				continue;
			if(t.GetComponent<IUIObject>() != null)
				AddChild(t.gameObject);
			SpriteRoot sprite = t.GetComponent<SpriteRoot>();
			if(sprite != null)
			{
				AddSubject(t.gameObject);
				Vector3 tl = t.localPosition + sprite.TopLeft;
				Vector3 br = t.localPosition + sprite.BottomRight;
				xMin = Mathf.Min(xMin, tl.x);
				xMax = Mathf.Max(xMax, br.x);
				yMin = Mathf.Min(yMin, br.y);
				yMax = Mathf.Max(yMax, tl.y);
			}
		}
		if(width <= 0f && height <= 0f && xMax > xMin)
		{
			width = xMax - xMin;
			height = yMax - yMin;
		}
	}

	public void AddChild(GameObject go)
	{
		if(go == null)
			return;
		AddSubject(go);
		EZGUIUtil.HoldControls(this, go, true);
	}

	public void RemoveChild(GameObject go)
	{
		RemoveSubject(go);
		if(go != null)
			EZGUIUtil.HoldControls(this, go, false);
	}

	public void AddSubject(GameObject go)
	{
		if(go != null && !subjects.Contains(go))
			subjects.Add(go);
	}

	public void RemoveSubject(GameObject go)
	{
		subjects.Remove(go);
	}

	// Set by the list: how much of the item, along the list's axis, its viewable area shows
	internal void SetVisibleExtent(float extent)
	{
		visibleExtent = extent;
	}

	// The game's addition: the part of the item its list shows, in local space (all of it when in no list)
	public Rect ClipRect
	{
		get
		{
			float w = width;
			float h = height;
			if(list != null && visibleExtent >= 0f)
			{
				if(list.orientation == UIScrollList.ORIENTATION.VERTICAL)
					h = Mathf.Min(h, visibleExtent);
				else
					w = Mathf.Min(w, visibleExtent);
			}
			return new Rect(-w * 0.5f, -h * 0.5f, w, h);
		}
	}

	// Input of the item and its controls reaches the item's delegates, then its list
	public override void OnInput(ref POINTER_INFO ptr)
	{
		if(list == null)
		{
			base.OnInput(ref ptr);
			return;
		}
		if(m_controlIsEnabled && inputDelegate != null)
			inputDelegate(ref ptr);
		if(list != null)
			list.OnInput(ptr);
	}
}
