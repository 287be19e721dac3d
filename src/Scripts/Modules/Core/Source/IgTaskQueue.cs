/*
 * Runs tasks one at a time in insertion order. Each Update call advances only the head task: it
 * starts the task, executes it with the frame delta, or removes it once finished. A failed or
 * canceled head empties the whole queue. Callers can trim the tail with DropFrom or DropAfter, and
 * gizmo and render callbacks go only to the head.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class IgTaskQueue {
	private LinkedList<IgTask> tasks = new LinkedList<IgTask>();

	//--------------------------------------------------
	public IgTaskQueue() { }

	//--------------------------------------------------
	public int Count {
		get { return tasks.Count; }
	}

	//--------------------------------------------------
	public bool IsEmpty {
		get { return tasks.Count == 0; }
	}

	//--------------------------------------------------
	public IgTask CurrentTask {
		get { return (tasks.Count > 0) ? tasks.First.Value : null; }
	}

	//--------------------------------------------------
	public IEnumerator GetEnumerator() {
		return tasks.GetEnumerator();
	}

	//--------------------------------------------------
	public void AddTask(IgTask task) {
		// A task may be queued only once; Contains is a linear scan, so adding costs O(n).
		if (tasks.Contains(task)) {
			throw new InvalidOperationException("task already in queue");
		}
		tasks.AddLast(task);
	}

	//--------------------------------------------------
	public void Clear() {
		tasks.Clear();
	}

	//--------------------------------------------------
	public void ClearNonStarted() {
		// The head is kept only if it is already executing, so a running task is not cut off while
		// pending ones are discarded.
		var task = CurrentTask;
		if (task != null && task.state != IgTask.State.Executing) {
			task = null;
		}

		Clear();

		if (task != null) {
			AddTask(task);
		}
	}

	//--------------------------------------------------
	public void DropFrom(IgTask task) {
		if(!tasks.Contains(task)) {
			throw new InvalidOperationException();
		}

		bool done = false;
		while (!done) {
			// Removes from the tail back through the given task inclusive, e.g. A,B,C,D with
			// DropFrom(B) leaves A.
			if(tasks.Last.Value == task) {
				done = true;
			}
				
			tasks.RemoveLast();
		}
	}

	//--------------------------------------------------
	public void DropAfter(IgTask task) {
		if(!tasks.Contains(task)) {
			throw new InvalidOperationException();
		}

		while (true) {
			// Stops before removing the task, so DropAfter(B) on A,B,C,D leaves A,B.
			if(tasks.Last.Value == task) {
				break;
			}

			tasks.RemoveLast();
		}
	}

	//--------------------------------------------------
	public T FindByType<T>() where T : IgTask {
		foreach (var t in tasks) {
			if (t is T) {
				return t as T;
			}
		}
		return null;
	}

	//--------------------------------------------------
	public bool Update(float dt) {
		if (tasks.Count > 0) {
			var task = tasks.First.Value;
			// Returns true only when the head was removed or the queue cleared; starting and
			// executing each take a separate call, and a finished task is removed on a later call.
			switch (task.state) {
			case IgTask.State.Invalid:
				task.Start();
				break;

			case IgTask.State.Executing:
				task.Execute(dt);
				break;

			case IgTask.State.Finished:
				tasks.RemoveFirst();
				return true;

			case IgTask.State.Failed:
			case IgTask.State.Canceled:
				tasks.Clear();
				return true;
			}
		}

		return false;
	}

	//--------------------------------------------------
	public void OnDrawGizmos() {
		if (CurrentTask != null) {
			CurrentTask.OnDrawGizmos();
		}
	}

	//--------------------------------------------------
	public void OnRender() {
		if (CurrentTask != null) {
			CurrentTask.OnRender();
		}
	}
}
