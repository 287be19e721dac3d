// Stand-in for UnityEngine.Coroutine (Unity engine): a running coroutine, stepped by the engine once a frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingOn;
		internal float resumeTime;
		internal bool done;
		internal int lastStepFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.routine = routine;
			this.methodName = methodName;
			stack.Push(routine);
		}

		// Runs the coroutine until its next wait
		internal void Step()
		{
			waitingOn = null;
			while(!done)
			{
				if(stack.Count == 0)
				{
					done = true;
					return;
				}
				IEnumerator top = stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch(Exception e)
				{
					Debug.LogException(e);
					done = true;
					return;
				}
				if(!moved)
				{
					stack.Pop();
					continue;
				}
				object current = top.Current;
				if(current is IEnumerator && !(current is CustomYieldInstruction))
				{
					stack.Push((IEnumerator)current);
					continue;
				}
				waitingOn = current;
				WaitForSeconds seconds = current as WaitForSeconds;
				if(seconds != null)
					resumeTime = Time.time + seconds.seconds;
				return;
			}
		}

		// Whether the wait is over at the given point of the frame
		internal bool IsReady(bool endOfFrame)
		{
			object wait = waitingOn;
			if(wait is WaitForEndOfFrame)
				return endOfFrame;
			if(endOfFrame)
				return false;
			if(wait is WaitForSeconds)
				return Time.time >= resumeTime;
			Coroutine other = wait as Coroutine;
			if(other != null)
				return other.done;
			CustomYieldInstruction custom = wait as CustomYieldInstruction;
			if(custom != null)
				return !custom.keepWaiting;
			AsyncOperation operation = wait as AsyncOperation;
			if(operation != null)
				return operation.isDone;
			return true;
		}
	}
}
