// Stand-in for AutoSpriteControlBase (AnBSoft EZ GUI, with the game's additions): the base of sprite controls (buttons, toggles, sliders, bars, text fields); holds its enabled state, text and delegates, carries a box collider the size of its sprite from its start, follows drags and passes input on to its container.
using System;
using UnityEngine;

public abstract class AutoSpriteControlBase : AutoSpriteBase, IUIObject
{
	[SerializeField] protected bool m_controlIsEnabled = true;
	public bool isDraggable;
	public float dragOffset;
	public bool detargetOnDisable;
	[SerializeField] protected SpriteText m_spriteText;
	[SerializeField] protected string m_text;

	[NonSerialized] protected EZInputDelegate inputDelegate;
	[NonSerialized] protected EZValueChangedDelegate changeDelegate;
	[NonSerialized] internal EZDragState drag = new EZDragState();
	[NonSerialized] protected IUIContainer container;
	[NonSerialized] bool useDefaultCancelDragAnim = true;
	[NonSerialized] bool notDetargetOnLockInput;

	public virtual bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public virtual IUIContainer Container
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
		get { return isDraggable; }
		set { isDraggable = value; }
	}

	public float DragOffset
	{
		get { return dragOffset; }
		set { dragOffset = value; }
	}

	public bool DropHandled
	{
		get { return drag.dropHandled; }
		set { drag.dropHandled = value; }
	}

	public bool UseDefaultCancelDragAnim
	{
		get { return useDefaultCancelDragAnim; }
		set { useDefaultCancelDragAnim = value; }
	}

	// The game's addition: keep this control pressed when UIManager locks input
	public void NotDetargetOnLockInputImpl(bool keep)
	{
		notDetargetOnLockInput = keep;
	}

	public bool NotDetargetOnLockInput
	{
		get { return notDetargetOnLockInput; }
	}

	public SpriteText spriteText
	{
		get
		{
			if(m_spriteText == null)
				m_spriteText = GetComponentInChildren<SpriteText>(true);
			return m_spriteText;
		}
		set { m_spriteText = value; }
	}

	public virtual string Text
	{
		get { return spriteText != null ? spriteText.Text : m_text; }
		set
		{
			m_text = value;
			if(spriteText != null)
				spriteText.Text = value;
		}
	}

	public string text
	{
		get { return Text; }
		set { Text = value; }
	}

	public virtual void OnDestroy()
	{
		if(UIManager.IsInstantiated)
			UIManager.instance.Detarget(this);
	}

	protected virtual void OnDisable()
	{
		if(detargetOnDisable && UIManager.IsInstantiated)
			UIManager.instance.Detarget(this);
	}

	// Input delegates run first, then a drag is followed, then the container hears of it; a disabled or hidden control only passes it on
	public virtual void OnInput(ref POINTER_INFO ptr)
	{
		EZGUIUtil.ControlInput(this, m_controlIsEnabled && !IsHidden(), inputDelegate, drag, ref ptr);
	}

	public virtual void OnInput(POINTER_INFO ptr)
	{
		OnInput(ref ptr);
	}

	// A control without a collider gets its box at its start, as EZ GUI gives it one
	public override void Start()
	{
		base.Start();
		if(collider == null)
			AddCollider();
	}

	public void AddCollider()
	{
		EZGUIUtil.AddCollider(this);
	}

	public void SetInputDelegate(EZInputDelegate del)
	{
		inputDelegate = del;
	}

	public void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegate += del;
	}

	public void AddValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate += del;
	}

	public void RemoveValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate -= del;
	}

	protected void FireValueChanged()
	{
		if(changeDelegate != null)
			changeDelegate(this);
	}

	public void SetDragDropDelegate(EZDragDropDelegate del)
	{
		drag.dragDropDelegate = del;
	}

	public void AddDragDropDelegate(EZDragDropDelegate del)
	{
		drag.dragDropDelegate += del;
	}

	public void SetDragDropInternalDelegate(EZDragDropDelegate del)
	{
		drag.dragDropInternalDelegate = del;
	}

	public void CancelDrag()
	{
		drag.Cancel(this);
	}

	public override void Copy(SpriteRoot s)
	{
		base.Copy(s);
		AutoSpriteControlBase other = s as AutoSpriteControlBase;
		if(other == null)
			return;
		m_controlIsEnabled = other.m_controlIsEnabled;
		isDraggable = other.isDraggable;
		dragOffset = other.dragOffset;
		m_text = other.m_text;
	}
}
