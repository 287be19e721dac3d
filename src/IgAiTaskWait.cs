/*
 * A task that finishes once game time passes a deadline set in OnStart, equal to the start time
 * plus the given number of seconds. In turbo mode it finishes on the first OnExecute.
 */
using UnityEngine;

public class IgAiTaskWait : IgAiTask
{
	#region Fields (2) 

	private float endTime;
	private float waitTime;

	#endregion Fields 

	#region Constructors (1) 

	public IgAiTaskWait(IgUnit unit, float seconds)
		: base(unit)
	{
		this.endTime = 0;
		this.waitTime = seconds;
	}

	#endregion Constructors 

	#region Methods (2) 

	// Public Methods (2) 

	public override void OnStart ()
	{
		if (!this.unit.turboMode)
			this.endTime = IgSingletonMonoBehaviourAuto<IgApp>.i .gameTime + this.waitTime;
	}
	
	public override void OnExecute (float dt)
	{
		base.OnExecute (dt);
		if (this.unit.turboMode)
		{
			ChangeState(State.Finished);
			return;
		}
		// The comparison is strict: with a start time of 10 and 2 seconds, the task ends on the
		// first call after time 12. If turbo mode was on at start and is off by the time OnExecute
		// runs, endTime is still 0 and the task ends at once.
		if (IgSingletonMonoBehaviourAuto<IgApp>.i.gameTime > this.endTime)
			ChangeState (State.Finished);
	}

    #endregion Methods 

}
