/// <summary>
/// Step of a unit's task queue: the unit that performs it.
/// </summary>
public class IgAiTask : IgTask
{
	public readonly IgUnit unit;

	public IgAiTask(IgUnit unit)
	{
		this.unit = unit;
	}
}
