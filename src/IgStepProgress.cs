// A progress of a fixed number of steps, advanced by its owner
public class IgStepProgress : IgProgress
{
	readonly int steps;
	int step = 0;

	public IgStepProgress(int steps)
	{
		this.steps = steps;
	}

	public void SetStep(int step)
	{
		this.step = step;
	}

	public float progress
	{
		// Zero or negative steps report full progress; for example, step 3 of 4 gives 0.75.
		get { return steps <= 0 ? 1f : UnityEngine.Mathf.Clamp01((float)step / steps); }
	}

	public bool isDone
	{
		get { return step >= steps; }
	}
}
