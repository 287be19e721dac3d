/// <summary>
/// State machine for a task. It is created Invalid, Start moves it to Executing once, Execute
/// passes frame time to OnExecute only while Executing, and Finish or Cancel end it only from
/// Executing; any other call is ignored. ChangeState calls OnNewState while the old state is still
/// readable, then the matching OnStart, OnFinish or OnCancel. Failed has no public entry and no
/// callback beyond OnNewState.
/// </summary>
public class IgTask
{
	public enum State
	{
		Invalid,
		Executing,
		Finished,
		Failed,
		Canceled
	}
	State _state;
	
	public IgTask()
	{
		_state = State.Invalid;
	}
	
	public State state
	{
		get { return _state; }
	}
	
	public void Start()
	{
		if(_state != State.Invalid) return;
		ChangeState(State.Executing);
	}
	
	public void Execute(float dt)
	{
		if(_state != State.Executing) return;
		OnExecute(dt);
	}
	
	public void Finish()
	{
		if(_state != State.Executing) return;
		ChangeState(State.Finished);
	}

	public void Cancel()
	{
		if(_state != State.Executing) return;
		ChangeState(State.Canceled);
	}
	
	protected void ChangeState(State newState)
	{
		// Setting the current state again does nothing, so the callbacks never fire twice for one
		// state.
		if(newState == _state) return;
		
		OnNewState(newState);
		_state = newState;
		
		switch(newState)
		{
			case State.Executing : OnStart(); break;
			case State.Finished : OnFinish(); break;
			case State.Canceled : OnCancel(); break;
		}
	}
	
	public virtual void OnStart()
	{
	}

	public virtual void OnExecute(float dt)
	{
	}
	
	public virtual void OnFinish()
	{
	}
	
	public virtual void OnCancel()
	{
	}

	public virtual void OnNewState(State newState)
	{
	}
	
	public virtual void OnDrawGizmos()
	{
	}
	
	public virtual void OnRender()
	{
	}
}
