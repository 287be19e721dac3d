/*
 * Camera tasks are state machines that go from Invalid to Executing to Finished, run virtual hooks
 * on each change, and do per-frame work only while executing. IgCameraThread queues tasks and runs
 * them one at a time: it starts the front task, executes it, drops it once finished, and finishes
 * itself when the queue empties. The & and | operators join tasks into IgCameraCombine groups. A
 * thread passes input, gizmo and render events only to its front task.
 */
using System.Collections.Generic;
using UnityEngine;
using Serialization;
using Object = System.Object;

public class IgCameraTask : CoroutineReturn
{
    public enum State
    {
        Invalid = 0,
        Executing,
        Finished,
    }

    IgCamera _camera;
    State _state;

    public IgCameraTask()
    {
        _state = State.Invalid;
    }

    public State state
    {
        get { return _state; }
        protected set { _state = value; }
    }

    public IgCamera camera
    {
        get { return _camera; }
        protected set { _camera = value; }
    }

    /// <summary>
    /// Any assignment, true or false, calls Finish; reading reports only whether the state is
    /// Finished.
    /// </summary>
    public override bool finished
    {
        get { return _state == State.Finished; }
        set { Finish(); }
    }

    public virtual IgCameraTask Clone()
    {
        var clone = new IgCameraTask();
        clone.state = state;
        clone.camera = camera;
        return clone;
    }

    public virtual void SetCamera(IgCamera c)
    {
        _camera = c;
    }

    /// <summary>
    /// Only a task that has never started moves to Executing and runs OnStart; calling this again,
    /// or after Finish, does nothing.
    /// </summary>
    public void Start()
    {
        if (_state == State.Invalid)
            ChangeState(State.Executing);
    }

    /// <summary>
    /// Returns true when the state changed during this call, for example when OnExecute calls
    /// Finish. It does nothing for a task not yet started or already finished.
    /// </summary>
    public bool Execute(float dt)
    {
        var oldState = state;
        if (_state == State.Executing)
            OnExecute(dt);
        return oldState != state;
    }

    /// <summary>
    /// A task still Invalid goes straight to Finished, so OnFinish runs without OnStart ever having
    /// run; a finished task ignores the call.
    /// </summary>
    public void Finish()
    {
        if (_state == State.Executing || _state == State.Invalid)
            ChangeState(State.Finished);
    }

    /// <summary>
    /// OnNewState runs before _state is updated, so overrides can still read the old state; OnStart
    /// or OnFinish run afterwards and see the new one. Setting the current state again runs no
    /// hook.
    /// </summary>
    protected void ChangeState(State newState)
    {
        if (newState != _state)
        {
            OnNewState(newState);
            _state = newState;
            switch (newState)
            {
                case State.Executing:
                    OnStart();
                    break;

                case State.Finished:
                    OnFinish();
                    break;
            }
        }
    }

    public virtual bool IsIdle()
    {
        return false;
    }

    public virtual void OnStart()
    {
    }

    public virtual void OnExecute(float dt)
    {
    }

    public virtual void OnFinish()
    {
    }

    public virtual void OnCancel()
    {
    }

    public virtual void OnNewState(State newState)
    {
    }

    public virtual void OnDrawGizmos()
    {
    }

    public virtual void OnRender()
    {
    }

    public virtual void OnZoom(float amount)
    {
    }

    public virtual void OnPanStart(Vector2 point)
    {
    }

    public virtual void OnPanMove(Vector2 point)
    {
    }

    public virtual void OnPanEnd(Vector2 point)
    {
    }
    
    /// <summary>
    /// Returns progress clamped to 0..1: time 0.5 of duration 2 gives 0.25, time 3 gives 1, and a
    /// zero or negative duration gives 1 at once.
    /// </summary>
    protected static float TimeFactor(float time, float duration)
    {
        return duration > 0 ? Mathf.Clamp01(time / duration) : 1.0f;
    }

    /// <summary>
    /// Chains flatten: in a &amp; b &amp; c the first &amp; builds a FINISH_ALL combine of a and b,
    /// and the second adds c to that same combine instead of nesting it. A left operand that is
    /// already such a combine is changed in place.
    /// </summary>
    public static IgCameraCombine operator &(IgCameraTask x, IgCameraTask y)
    {
        if (x is IgCameraCombine && (x as IgCameraCombine).finishCondition == IgCameraCombine.FinishCondition.FINISH_ALL)
            return (x as IgCameraCombine).Add(y);
        var c = new IgCameraCombine(IgCameraCombine.FinishCondition.FINISH_ALL);
        return c.Add(x).Add(y);
    }

    /// <summary>
    /// Same flattening as &amp;, for FINISH_ANY combines.
    /// </summary>
    public static IgCameraCombine operator |(IgCameraTask x, IgCameraTask y)
    {
        if (x is IgCameraCombine && (x as IgCameraCombine).finishCondition == IgCameraCombine.FinishCondition.FINISH_ANY)
            return (x as IgCameraCombine).Add(y);
        var c = new IgCameraCombine(IgCameraCombine.FinishCondition.FINISH_ANY);
        return c.Add(x).Add(y);
    }
}

[SubTypeSerializer(typeof(IgCameraTask))]
public class SerializeIgCameraTask : SerializerExtensionBase<IgCameraTask>
{
    public override IEnumerable<Object> Save(IgCameraTask target)
    {
        yield break;
    }

    /// <summary>
    /// Saving writes no data, and every load gives a plain task that is already Finished, so a
    /// thread holding it drops it on its next step without running anything.
    /// </summary>
    public override Object Load(Object[] data, Object instance)
    {
        var result = new IgCameraTask();
        result.Finish();
        return result;
    }
}

/// <summary>
/// Whether the thread is idle, when it finishes and which task receives input all depend on its
/// queued tasks.
/// </summary>
public class IgCameraThread : IgCameraTask {

    LinkedList<IgCameraTask> tasks = new LinkedList<IgCameraTask>();

    public IgCameraThread()
    {
    }

    public IgCameraThread(params IgCameraTask[] tasks)
    {
        foreach(var t in tasks)
            Add(t);
    }

	public int Count
	{
		get { return tasks.Count; }
	}

    public bool IsEmpty
    {
        get { return tasks.Count == 0; }
    }
	
	public IgCameraTask CurrentTask
	{
		get { return tasks.Count > 0 ? tasks.First.Value : null; }
	}
    
	public System.Collections.IEnumerator GetEnumerator()
	{
		return tasks.GetEnumerator();
	}

	/// <summary>
	/// A null task is ignored, and adding the same instance twice throws. The thread's current
	/// camera is given to the task, and SetCamera later updates every queued task.
	/// </summary>
	public IgCameraThread Add(IgCameraTask task)
	{
		if (task == null)
			return this;
		
		if (tasks.Contains(task))
			throw new System.InvalidOperationException("task already in queue");
        
        tasks.AddLast(task);
        task.SetCamera(camera);
        return this;
	}

    public IgCameraThread AddThread(IgCameraTask tasks)
    {
        return camera.AddThread(tasks);
    }

    /// <summary>
    /// Finishes the running task and finishes and removes everything queued behind it. The running
    /// task stays at the front until the next OnExecute removes it.
    /// </summary>
    public void Stop()
    {
        if (!IsEmpty)
        {
            CurrentTask.Finish();
            DropAfter(CurrentTask);
        }
    }

    /// <summary>
    /// Removes tasks from the end back to the given task and keeps that task: with A, B, C and task
    /// A, C and then B are finished and removed. Throws if the task is not queued.
    /// </summary>
    void DropAfter(IgCameraTask task)
    {
        if (!tasks.Contains(task))
            throw new System.InvalidOperationException();

        while (tasks.Last.Value != task)
        {
            tasks.Last.Value.Finish();
            tasks.RemoveLast();
        }
    }

    public T FindByType<T>() where T : IgTask
    {
        foreach (var t in tasks)
            if (t is T)
                return t as T;
        return null;
    }
    
    public override bool IsIdle()
    {
        foreach (var t in tasks)
            if (!t.IsIdle())
                return false;

        return true;
    }

    public override void SetCamera(IgCamera c)
    {
        base.SetCamera(c);
        foreach (var t in tasks)
            t.SetCamera(c);
    }

    /// <summary>
    /// Only the front task advances on each call. When it finishes it is removed, and the next task
    /// starts on the following call, not this one. The thread finishes only when a removal empties
    /// the queue, so a thread executed with no tasks keeps executing.
    /// </summary>
    public override void OnExecute(float dt)
    {
        if (tasks.Count > 0)
        {
            var task = tasks.First.Value;
            if (task.state == State.Invalid)
                task.Start();
            if (task.state == State.Executing)
                task.Execute(dt);
            if (task.state == State.Finished)
            {
                tasks.RemoveFirst();
                if (IsEmpty)
                    Finish();
            }
        }
    }

    /// <summary>
    /// Input goes only to the running task; queued tasks receive none of it.
    /// </summary>
    public override void OnZoom(float amount)
    {
        if (!IsEmpty)
            CurrentTask.OnZoom(amount);
    }
    
    public override void OnPanStart(Vector2 point)
    {
        if (!IsEmpty)
            CurrentTask.OnPanStart(point);
    }

    public override void OnPanMove(Vector2 point)
    {
        if (!IsEmpty)
            CurrentTask.OnPanMove(point);
    }

    public override void OnPanEnd(Vector2 point)
    {
        if (!IsEmpty)
            CurrentTask.OnPanEnd(point);
    }

    public override void OnDrawGizmos()
    {
        if (!IsEmpty)
            CurrentTask.OnDrawGizmos();
    }

    public override void OnRender()
    {
        if (!IsEmpty)
            CurrentTask.OnRender();
    }
}
