/*
 * Sinks a dead unit's body one unit of depth over 0.7 seconds once its death animation has
 * stopped. Any loot goes to the gravedigger, and at the end the body is hidden and the task
 * finishes.
 */
using UnityEngine;

public class IgAiTaskBury : IgAiTask
{
    public const float fullTime = 0.7f;
    private const float fullDepth = 1;

    private float time;
    private Vector3 startPosition;
    private IgUnit gravedigger;

    public IgAiTaskBury(IgUnit unit, IgUnit gravedigger)
        : base(unit)
    {
        this.gravedigger = gravedigger;
        time = 0;
    }

    public override void OnStart()
    {
        startPosition = unit.resources.bodyResources.transform.position;
    }

    public override void OnExecute(float dt)
    {
		base.OnExecute(dt);

		// Time does not advance while the death animation plays.
		if (unit.animator.IsPlayingDead()) return;

        if (unit.loot != null)
            unit.PickupLoot(gravedigger);

        time += dt;
        float scale = time / fullTime;

        Vector3 position = startPosition;
        position.y -= fullDepth * Mathf.Min(scale, 1);
        unit.resources.bodyResources.transform.position = position;

		if (scale >= 1.0f) {

			scale = 1.0f;

			unit.BuryFinished();
			unit.animator.StopAllAnimations();

			IgUtils.SetRenderableRecursively(unit.resources.bodyResources, false);
			
			ChangeState(State.Finished);
		}
    }

    public override void OnCancel()
    {
        base.OnCancel();
        // Cancelling runs a step longer than fullTime, which finishes the burial at once unless
        // the death animation is still playing.
        OnExecute(1.7f);
    }
}
