// Stand-in for ControlBase (AnBSoft EZ GUI, with the game's additions): the base of controls that are not sprites; holds its enabled state, its input, value-changed and drag-drop delegates, and passes input on to its container.
using System;
using UnityEngine;

public abstract class ControlBase : MonoBehaviour, IUIObject
{
	[SerializeField] protected bool m_controlIsEnabled = true;
	public bool isDraggable;
	public float dragOffset;
	[SerializeField] protected SpriteText m_spriteText;
	[SerializeField] protected string m_text;

	[NonSerialized] protected EZInputDelegate inputDelegate;
	[NonSerialized] protected EZValueChangedDelegate changeDelegate;
	[NonSerialized] internal EZDragState drag = new EZDragState();
	[NonSerialized] protected IUIContainer container;
	[NonSerialized] bool useDefaultCancelDragAnim = true;

	public abstract string[] States { get; }

	public abstract EZTransitionList GetTransitions(int index);

	public abstract EZTransitionList[] Transitions { get; set; }

	public virtual void OnDestroy()
	{
		if(UIManager.IsInstantiated)
			UIManager.instance.Detarget(this);
	}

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

	// Input delegates run first, then a drag is followed, then the container hears of it; a disabled control only passes it on
	public virtual void OnInput(ref POINTER_INFO ptr)
	{
		EZGUIUtil.ControlInput(this, m_controlIsEnabled, inputDelegate, drag, ref ptr);
	}

	public virtual void OnInput(POINTER_INFO ptr)
	{
		OnInput(ref ptr);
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
}
