// Stand-in for UIStateToggleBtn (AnBSoft EZ GUI, with the game's additions): a button cycling through named states; a press reaches its input delegates in the state the player pressed, then moves it to the next state (unless changeStateOnInvoke is off, or a delegate has set its state in answer: the game's lists set their toggles' states themselves) and fires its method-to-invoke and value-changed delegates. As in EZ GUI, where a toggle is no UIButton, it has no control state of a button: it stays NORMAL whatever a press or the code sets; only enabling it counts.
using UnityEngine;

public class UIStateToggleBtn : UIButton
{
	public int defaultState;
	public bool changeStateOnInvoke = true;
	[SerializeField] protected int curStateIndex;
	[System.NonSerialized] bool stateSetOnInput;

	public UIStateToggleBtn()
	{
		states = new TextureAnim[] { new TextureAnim("untap"), new TextureAnim("tap") };
	}

	// A new toggle starts in its default state, shown at Start
	protected override void Awake()
	{
		base.Awake();
		curStateIndex = defaultState;
	}

	public override void Start()
	{
		bool first = !m_started;
		base.Start();
		if(first)
			SetToggleState(curStateIndex);
	}

	public int StateNum
	{
		get { return curStateIndex; }
	}

	public string StateName
	{
		get { return GetStateLabel(curStateIndex); }
	}

	public string GetStateLabel(int index)
	{
		if(states == null || index < 0 || index >= states.Length || states[index] == null)
			return null;
		return states[index].name;
	}

	public void SetToggleState(int index)
	{
		if(states == null || states.Length == 0)
			return;
		curStateIndex = Mathf.Clamp(index, 0, states.Length - 1);
		stateSetOnInput = true;
		SetState(curStateIndex);
	}

	public void SetToggleState(string name)
	{
		int index = GetStateIndex(name);
		if(index >= 0)
			SetToggleState(index);
	}

	public int ToggleState()
	{
		if(states != null && states.Length > 0)
			SetToggleState((curStateIndex + 1) % states.Length);
		return curStateIndex;
	}

	// No control state of a button (see above): the toggle's look and state stay as they are
	public override void SetControlState(CONTROL_STATE s)
	{
	}

	public override bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	// The game's additions: run or stop the current state's animation
	public void PlayToggleAnimation()
	{
		PlayAnim(curStateIndex);
	}

	public void StopToggleAnimation()
	{
		StopAnim();
	}

	public override void OnInput(ref POINTER_INFO ptr)
	{
		stateSetOnInput = false;
		base.OnInput(ref ptr);
	}

	protected override void Invoked()
	{
		if(changeStateOnInvoke && !stateSetOnInput)
			ToggleState();
		base.Invoked();
	}
}
