using UnityEngine;

// Maps the progress of another operation onto the part [from, to] of the whole
public class IgProgressRange : IgProgress
{
	readonly IgProgress source;
	readonly float from;
	readonly float to;

	public IgProgressRange(IgProgress source, float from, float to)
	{
		this.source = source;
		this.from = from;
		this.to = to;
	}

	public float progress
	{
		get { return Mathf.Lerp(from, to, source.progress); }
	}

	public bool isDone
	{
		get { return source.isDone; }
	}
}
