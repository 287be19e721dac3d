/*
 * Turns a unit in place toward a target yaw, rotating at most rotationSpeed × dt per tick and
 * snapping once within 0.05 of the target; turbo mode snaps at once. With switchToRun, dt is
 * scaled by run speed, the run animation starts only when a real turn remains, and idle returns on
 * finish only if path following was canceled.
 */
using UnityEngine;

public class IgAiTaskFaceTo : IgAiTask
{
	private float initAngle;

	private float targetAngle;

	private bool switchToRun;

	public IgAiTaskFaceTo(IgUnit u, float t) : this(u, t, false)
	{
	}

	public IgAiTaskFaceTo(IgUnit u, float t, bool r) : base(u)
	{
		this.initAngle = IgMath.AngleNormalize(u.angle);
		this.switchToRun = r;
		this.Init(t);
	}

	public void Init(float targetAngle)
	{
		this.targetAngle = IgMath.AngleNormalize(targetAngle);
	}

	public override void OnStart()
	{
		if (this.switchToRun)
		{
			float val = IgMath.AngleDiff(this.unit.angle, this.targetAngle);
			if (Mathf.Abs(val) < 0.05f)
			{
				return;
			}
			this.unit.animator.SwitchToRun();
		}
	}

	public override void OnFinish()
	{
		if (this.switchToRun && this.unit.followPathCanceled)
		{
			this.unit.animator.SwitchToIdle();
		}
	}

	public override void OnExecute(float dt)
	{
		base.OnExecute(dt);
		// Stationary units finish without turning.
		if (this.unit.isStationary)
		{
			this.Finish();
			return;
		}
		if (this.switchToRun)
		{
			dt *= IgSingletonClassic<IgGameOptions>.instance.runSpeed;
		}
		if (this.unit.turboMode)
		{
			this.unit.angle = this.targetAngle;
			base.ChangeState(IgTask.State.Finished);
		}
		else
		{
			float val = IgMath.AngleDiff(this.unit.angle, this.targetAngle);
			if (Mathf.Abs(val) < 0.05f)
			{
				this.unit.angle = this.targetAngle;
				base.ChangeState(IgTask.State.Finished);
			}
			else
			{
				// The step is capped by the remaining difference, so there is no overshoot. For
				// example, a difference of 1.0 with speed 3 and dt 0.1 turns 0.3; a difference of
				// 0.2 turns exactly 0.2.
				this.unit.angle += Mathf.Sign(val) * Mathf.Min(Mathf.Abs(val), this.unit.parms.rotationSpeed * dt);
			}
		}
	}

	public override void OnDrawGizmos()
	{
		IgDebugDraw.Line(this.unit.position, this.unit.position + IgMath.YawToDirection(this.unit.angle), Color.yellow);
		IgDebugDraw.Line(this.unit.position, this.unit.position + IgMath.YawToDirection(this.initAngle), Color.blue);
		IgDebugDraw.Line(this.unit.position, this.unit.position + IgMath.YawToDirection(this.targetAngle), Color.white);
	}
}
