using UnityEngine;

public class IgWWWProgress : IgProgress
{
	readonly WWW www;

	public IgWWWProgress(WWW www)
	{
		this.www = www;
	}

	public float progress
	{
		get { return www.progress; }
	}

	public bool isDone
	{
		get { return www.isDone; }
	}
}
