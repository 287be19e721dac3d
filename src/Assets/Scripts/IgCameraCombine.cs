/*
 * Runs several camera tasks in parallel as one task, forwarding start, finish, input, state, gizmo
 * and render calls to each child in insertion order. Each OnExecute steps every child once. Under
 * FINISH_ALL it finishes when no child is Invalid or Executing, and under FINISH_ANY as soon as
 * one child is neither. Finishing calls Finish on every child, including ones still running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IgCameraCombine : IgCameraTask
{
	LinkedList<IgCameraTask> tasks = new LinkedList<IgCameraTask>();
	
	public enum FinishCondition { FINISH_ANY, FINISH_ALL };
	/// <summary>
	/// Readonly, so only the constructors can choose it; the default is FINISH_ALL.
	/// </summary>
	public readonly FinishCondition finishCondition = FinishCondition.FINISH_ALL;
	
	public IgCameraCombine() { finishCondition = FinishCondition.FINISH_ALL; }
	public IgCameraCombine(FinishCondition fc) { finishCondition = fc; }
	
	public IEnumerator GetEnumerator() { return tasks.GetEnumerator(); }
	/// <summary>
	/// Returns this so calls can be chained.
	/// </summary>
	public IgCameraCombine Add(IgCameraTask t) { tasks.AddLast(t); return this; }
	
	public override bool IsIdle() {
		foreach(var t in tasks) {
			if(false == t.IsIdle()) return false;
		}
		return true;
	}
	
	public override void SetCamera(IgCamera c) { foreach(var t in tasks) t.SetCamera(c); }
	public override void OnStart() { foreach(var t in tasks) t.Start(); }
	/// <summary>
	/// With no children, FINISH_ALL finishes on the first step and FINISH_ANY never does.
	/// </summary>
	public override void OnExecute(float dt) {
		bool bFinish = true;
		
		switch(finishCondition) {
		case FinishCondition.FINISH_ALL : 
			bFinish = true;
			foreach(var t in tasks) {
				t.Execute(dt);
				if(t.state == State.Invalid || t.state == State.Executing) bFinish = false;
			}
			break;
		case FinishCondition.FINISH_ANY :
			bFinish = false;
			foreach(var t in tasks) {
				t.Execute(dt);
				if(t.state != State.Invalid && t.state != State.Executing) bFinish = true;
			}
			break;
		}
		
		if(bFinish) Finish();
	}
	public override void OnFinish() { foreach(var t in tasks) t.Finish(); }
	public override void OnZoom(float amount) { foreach(var t in tasks) t.OnZoom(amount); }
	public override void OnPanStart(Vector2 point) { foreach(var t in tasks) t.OnPanStart(point); }
	public override void OnPanMove(Vector2 point) { foreach(var t in tasks) t.OnPanMove(point); }
	public override void OnPanEnd(Vector2 point) { foreach(var t in tasks) t.OnPanEnd(point); }
	public override void OnNewState(State newState) { foreach(var t in tasks) t.OnNewState(newState); }
	public override void OnDrawGizmos() { foreach(var t in tasks) t.OnDrawGizmos(); }
	public override void OnRender() { foreach(var t in tasks) t.OnRender(); }
}
