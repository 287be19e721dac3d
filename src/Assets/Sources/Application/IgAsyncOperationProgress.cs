using UnityEngine;

public class IgAsyncOperationProgress : IgProgress
{
	readonly AsyncOperation operation;

	public IgAsyncOperationProgress(AsyncOperation operation)
	{
		this.operation = operation;
	}

	public float progress
	{
		get { return operation.progress; }
	}

	public bool isDone
	{
		get { return operation.isDone; }
	}
}
