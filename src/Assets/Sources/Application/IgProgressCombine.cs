using System;

// Runs the parts one after another: each part is created when the previous one is done.
// A part that creates nothing (null) counts as done.
public class IgProgressCombine : IgProgress
{
	readonly Func<IgProgress>[] parts;
	int index = -1;
	IgProgress current = null;

	public IgProgressCombine(params Func<IgProgress>[] parts)
	{
		this.parts = parts ?? new Func<IgProgress>[0];
		Advance();
	}

	void Advance()
	{
		while (index < parts.Length && (current == null || current.isDone))
		{
			index++;
			current = index < parts.Length && parts[index] != null ? parts[index]() : null;
		}
	}

	public float progress
	{
		get
		{
			Advance();
			if (index >= parts.Length)
				return 1f;
			return (index + current.progress) / parts.Length;
		}
	}

	public bool isDone
	{
		get
		{
			Advance();
			return index >= parts.Length;
		}
	}
}
