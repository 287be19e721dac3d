// Синхронные корутины
public class IgRunningCoroutine
{
	/// <summary>
	/// True from Lock() until the returned LockState is disposed, so a using block around the work
	/// marks it as running.
	/// </summary>
	protected bool running = false;

	public IgRunningCoroutine()
	{
	}
	
	public LockState Lock()
	{
		return new LockState(this);
	}

	public CoroutineReturn Wait()
	{
		// Returns a CoroutineReturn that reports finished once no lock is held; writes to finished
		// are ignored.
		return new WaitState(this);
	}
	
	// *** INNER CLASSES ***
	public class LockState : System.IDisposable
	{
		IgRunningCoroutine state;
		
		public LockState(IgRunningCoroutine state)
		{
			this.state = state;
			state.running = true;
		}
		
		public void Dispose()
		{
			state.running = false;
		}
	}
	
	class WaitState : CoroutineReturn
	{
		IgRunningCoroutine state;
		
		public WaitState(IgRunningCoroutine state)
		{
			this.state = state;
		}
		
		public override bool finished 
		{
			get { return !state.running; }
			set {  }
		}
	}
	
	// *** OPERATORS ***
	public static implicit operator bool (IgRunningCoroutine v)
	{
		// Converts to true while a lock is held.
		return v.running;
	}
}
