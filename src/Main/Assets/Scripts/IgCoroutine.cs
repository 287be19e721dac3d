/*
 * Runs nested enumerators by hand. Process advances the innermost one by one step. A yielded
 * IEnumerator is pushed and run first, and a finished enumerator is popped so its parent resumes
 * within the same call. Process returns true while work remains.
 */
using System.Collections;
using System.Collections.Generic;

public class IgCoroutine
{
	private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

	public IgCoroutine(IEnumerator entry)
	{
		stack.Push(entry);
	}

	public bool Process()
	{
		while(stack.Count > 0)
		{
			if(!stack.Peek().MoveNext())
			{
				stack.Pop();
				continue;
			}

			var result = stack.Peek().Current;
			if(result != null)
			{
				var enumerator = result as IEnumerator;
				if(enumerator != null)
				{
					stack.Push((IEnumerator) result);
				}
			}
			break;
		}

		return stack.Count > 0;
	}
}
