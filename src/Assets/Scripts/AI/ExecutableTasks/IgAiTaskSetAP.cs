/// <summary>
/// Passes the given value to ChangeActionPoints on start, then finishes on the first tick.
/// </summary>
public class IgAiTaskSetAP : IgAiTask
{
	private int ap;

	public IgAiTaskSetAP(IgUnit _unit, int _ap) : base(_unit)
	{
		this.ap = _ap;
	}

	public override void OnStart()
	{
		this.unit.ChangeActionPoints(this.ap);
	}

	public override void OnExecute(float dt)
	{
		base.ChangeState(IgTask.State.Finished);
	}
}
