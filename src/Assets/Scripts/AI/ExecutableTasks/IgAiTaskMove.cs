/*
 * Moves a unit in a straight line from its position at OnStart to a fixed destination. After a 0.1
 * s run spin-up it advances moveSpeed × dt per tick, with dt scaled by run speed, and snaps to the
 * destination once past the line's length. Turbo mode places the unit there at once, and idle
 * returns on finish or cancel.
 */
using UnityEngine;

public class IgAiTaskMove : IgAiTask
{
	private float offset;

	private Vector3 startPoint;

	private Vector3 destinationPoint;

	private float startRunDelay = -1f;

	public IgAiTaskMove(IgUnit unit, Vector3 destination) : base(unit)
	{
		this.destinationPoint = destination;
	}

	public override void OnExecute(float dt)
	{
		base.OnExecute(dt);
		dt *= IgSingletonClassic<IgGameOptions>.instance.runSpeed;
		if (this.unit.turboMode)
		{
			this.unit.SetupPosition(this.destinationPoint);
			base.ChangeState(IgTask.State.Finished);
		}
		else
		{
			if (this.startRunDelay < 0f)
			{
				this.unit.animator.SwitchToRun();
				this.startRunDelay = 0.1f;
			}
			if (this.startRunDelay > 0f)
			{
				this.startRunDelay -= dt;
				if (this.startRunDelay > 0f)
				{
					return;
				}
				this.startRunDelay = 0f;
			}
			// offset is the distance travelled from startPoint; the unit is placed along the line
			// rather than moved incrementally.
			this.offset += this.unit.moveSpeed * dt;
			Vector3 vector = this.destinationPoint - this.startPoint;
			if (this.offset > vector.magnitude)
			{
				this.unit.SetupPosition(this.destinationPoint);
				base.ChangeState(IgTask.State.Finished);
			}
			else
			{
				Vector3 point = this.startPoint + vector.normalized * this.offset;
				this.unit.SetupPosition(point);
			}
		}
	}

	public override void OnStart()
	{
		this.startPoint = this.unit.position;
		this.offset = 0f;
	}

	public override void OnFinish()
	{
		this.unit.animator.SwitchToIdle();
	}

	public override void OnCancel()
	{
		this.unit.animator.SwitchToIdle();
	}
}
