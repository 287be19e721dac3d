/*
 * Moves the camera from its state at start to a given end state over a duration. OnStart records
 * the start state and falls back to camera.motion.time when no duration was given. Unless a
 * subclass preset affected, it also flags each of target, zoom, pitch and yaw that differs from
 * the end state. Each OnExecute advances time, eases each flagged value through its own motion
 * curve, and finishes when the time factor reaches 1.
 */
using UnityEngine;

public class IgCameraChangeState : IgCameraTask {
	// what exactly parameter is affected by movement
	protected enum Param {
		TARGET = 1 << 0,
		ZOOM = 1 << 1,
		PITCH = 1 << 2,
		YAW = 1 << 3,
	}

	protected IgCamera.State endState;
	protected Param affected;
	// animation duration
	protected float duration = -1;
	private IgCamera.State bgnState;
	private float time = 0;
	
	public IgCameraChangeState() {}
	
	public IgCameraChangeState(IgCamera.State state) {
		endState = state;
	}

	public IgCameraChangeState(IgCamera.State state, float duration) {
		endState = state;
		this.duration = duration;
	}

	public override void OnStart() {
		bgnState = camera.state;
		if (duration < 0) duration = camera.motion.time;
		
		if (affected == 0) {
			// A squared length above 1e-4 means the targets are more than 0.01 apart.
			if ((bgnState.target - endState.target).sqrMagnitude > 1e-4f) {
				affected |= Param.TARGET;
			}
			if (!IgMath.CompareFloats(bgnState.zoom, endState.zoom, 1e-3f)) {
				affected |= Param.ZOOM;
			}
			if (!IgMath.CompareFloats(bgnState.pitch, endState.pitch, 1e-3f)) {
				affected |= Param.PITCH;
			}
			if (!IgMath.CompareFloats(bgnState.yaw, endState.yaw, 1e-3f)) {
				affected |= Param.YAW;
			}
		}
	}

	public override void OnExecute(float dt) {
		time += dt;
		float t = TimeFactor(time, duration);
		if ((affected & Param.TARGET) != 0) camera.state.target = Vector3.Lerp(bgnState.target, endState.target, camera.motion.moveFn.Evaluate(t));
		if ((affected & Param.ZOOM) != 0) camera.state.zoom = Mathf.Lerp(bgnState.zoom, endState.zoom, camera.motion.zoomFn.Evaluate(t));
		if ((affected & Param.PITCH) != 0) camera.state.pitch = Mathf.Lerp(bgnState.pitch, endState.pitch, camera.motion.pitchFn.Evaluate(t));
		if ((affected & Param.YAW) != 0) camera.state.yaw = Mathf.Lerp(bgnState.yaw, endState.yaw, camera.motion.yawFn.Evaluate(t));
		if (t >= 1) Finish();
	}
}
