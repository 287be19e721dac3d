/// <summary>
/// Makes an attacked unit answer once: it uses the return-fire skill combat finds for the attacker
/// and unit, or else fires a ReturnFire game event, and finishes on its first tick. A null attacker
/// does nothing.
/// </summary>
public class IgAiTaskReturnFire : IgAiTask
{
	public readonly IgUnit attacker;

	public IgAiTaskReturnFire(IgUnit _unit, IgUnit _attacker) : base(_unit)
	{
		this.attacker = _attacker;
	}

	public override void OnStart()
	{
		if (this.attacker == null)
		{
			return;
		}
		IgSkill igSkill = IgSingletonMonoBehaviour<IgCombat>.i.FindReturnFireSkill(this.attacker, this.unit);
		if (igSkill != null)
		{
			IgSingletonMonoBehaviour<IgCombat>.instance.UseSkill(igSkill, this.unit, true);
		}
		else
		{
			IgGameEvent.ReturnFire returnFire = new IgGameEvent.ReturnFire();
			returnFire.unit = this.attacker;
			returnFire.target = this.unit;
			IgGameEventDispatcher.Fire(returnFire);
		}
	}

	public override void OnExecute(float dt)
	{
		base.ChangeState(IgTask.State.Finished);
	}
}
