// Stand-in for UIButton (AnBSoft EZ GUI): holds its control state and, when pressed (the whenToInvoke event reaching OnInput), fires its input and value-changed delegates and its method-to-invoke; draws nothing.
using UnityEngine;

public class UIButton : AutoSpriteControlBase
{
	public enum CONTROL_STATE
	{
		NORMAL,
		OVER,
		ACTIVE,
		DISABLED
	}

	public TextureAnim[] states = new TextureAnim[]
	{
		new TextureAnim("Normal"),
		new TextureAnim("Over"),
		new TextureAnim("Active"),
		new TextureAnim("Disabled")
	};

	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
	public float delay;
	[SerializeField] protected CONTROL_STATE m_ctrlState = CONTROL_STATE.NORMAL;

	public override TextureAnim[] States
	{
		get { return states; }
		set { states = value; }
	}

	public CONTROL_STATE controlState
	{
		get { return m_ctrlState; }
	}

	public override bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set
		{
			m_controlIsEnabled = value;
			SetControlState(value ? CONTROL_STATE.NORMAL : CONTROL_STATE.DISABLED);
		}
	}

	public virtual void SetControlState(CONTROL_STATE s)
	{
		m_ctrlState = s;
		m_controlIsEnabled = s != CONTROL_STATE.DISABLED;
		if(animations != null && (int)s < animations.Length)
			SetState((int)s);
	}

	public override void OnInput(ref POINTER_INFO ptr)
	{
		if(!m_controlIsEnabled || IsHidden())
		{
			base.OnInput(ref ptr);
			return;
		}
		base.OnInput(ref ptr);
		if(!m_controlIsEnabled)
			return;
		switch(ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.PRESS:
		case POINTER_INFO.INPUT_EVENT.DRAG:
		case POINTER_INFO.INPUT_EVENT.PRESS_HOLD:
			SetControlState(CONTROL_STATE.ACTIVE);
			break;
		case POINTER_INFO.INPUT_EVENT.MOVE:
			if(m_ctrlState == CONTROL_STATE.NORMAL)
				SetControlState(CONTROL_STATE.OVER);
			break;
		case POINTER_INFO.INPUT_EVENT.TAP:
		case POINTER_INFO.INPUT_EVENT.RELEASE:
		case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
		case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
			SetControlState(CONTROL_STATE.NORMAL);
			break;
		}
		if(ptr.evt == whenToInvoke)
			Invoked();
	}

	// What a press does once it counts: the method-to-invoke by name (after delay), then the value-changed delegates
	protected virtual void Invoked()
	{
		if(scriptWithMethodToInvoke != null && !string.IsNullOrEmpty(methodToInvoke))
			scriptWithMethodToInvoke.Invoke(methodToInvoke, delay);
		FireValueChanged();
	}
}
