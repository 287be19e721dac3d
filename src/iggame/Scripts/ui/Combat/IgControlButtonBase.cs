using UnityEngine;

// A button of the combat HUD with a state: it acts on a tap only in the Normal state. Several owners may switch
// it off at once (Disable/Enable with themselves as the key); it is Disabled while any of them holds it.
public abstract class IgControlButtonBase : MonoBehaviour
{
	public enum State
	{
		Normal,
		Disabled,
		Waiting,
		Confirmation
	}

	public IgGUIInputHelper button;

	readonly IgLocker disabled = new IgLocker();
	State state = State.Normal;
	protected bool wasStarted;

	public State CurrentState
	{
		get { return disabled.locked ? State.Disabled : state; }
	}

	protected State OwnState
	{
		get { return state; }
		set
		{
			state = value;
			UpdateButton();
		}
	}

	protected virtual void Start()
	{
		if (wasStarted)
			return;
		wasStarted = true;
		if (button != null)
			button.Clicked += Tap;
		UpdateButton();
	}

	public void Enable(object disabler)
	{
		if (disabled.Unlock(disabler))
			UpdateButton();
	}

	public void Disable(object disabler)
	{
		if (disabled.Lock(disabler))
			UpdateButton();
	}

	// A tap on the button, or its key
	public void Tap()
	{
		if (!wasStarted)
			Start();
		OnTap(CurrentState);
	}

	protected abstract void OnTap(State current);

	void UpdateButton()
	{
		if (button != null)
			button.block = CurrentState == State.Disabled || CurrentState == State.Waiting;
	}
}
