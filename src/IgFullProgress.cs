// A progress that is complete from the start
public class IgFullProgress : IgProgress
{
	/// <summary>
	/// Returned where nothing needs waiting, so callers see the progress as done at once.
	/// </summary>
	public float progress
	{
		get { return 1f; }
	}

	public bool isDone
	{
		get { return true; }
	}
}
