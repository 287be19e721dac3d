/*
 * Drives the camera from this component's legacy Animation, which animates the public fields.
 * Activate plays the animation, snapshots the fields with Remember and registers an Agent task
 * with IgCamera, either as the all-time thread or as a normal thread. Each LateUpdate scales the
 * fields by the fade factor t and sets change flags for values that moved away from the snapshot.
 * The Agent then writes only the flagged camera values, while shift and localShift are always
 * added. Deactivate starts a fade: t falls by real time each frame, and once it reaches zero
 * DeactivateImpl stops the thread and the animation.
 */
using System;
using UnityEngine;

public class IgCameraAnimator : MonoBehaviour {
	[Flags] enum Changes {
		TARGET = 1 << 0,
		ZOOM = 1 << 2,
		YAW = 1 << 3,
		PITCH = 1 << 4,
		SCREEN_SHIFT = 1 << 5,
	}

	public Vector3 target;
	public float zoom;
	public float yaw;
	public float pitch;
	public Vector3 shift;
	public Vector3 localShift;
	public Vector2 scrnShift;
	public bool allTimeMode;
	public bool autoActivate;
	
	// change registration
	private Vector3 _target;
	private float _zoom;
	private float _yaw;
	private float _pitch;
	private Vector2 _scrnShift;

	/// <summary>
	/// Fade factor, 1 while active and falling to 0 during deactivation; LateUpdate and the Agent
	/// both multiply values by it.
	/// </summary>
	[HideInInspector]
	public float t = 1;

	private Changes changes;
	private IgCameraThread thread;
	private bool activated = false;
	private bool needDeactivate = false;

	public void Activate() {
		// A call made while fading out passes this guard and restarts: t goes back to 1 and a new
		// thread is registered.
		if (activated && !needDeactivate) return;
		activated = true;
		needDeactivate = false;
		t = 1;
		animation.Stop();
		animation.Play();
		Remember();
		if (allTimeMode) {
			thread = IgCamera.instance.AddAllTimeThread(new Agent(this));
		} else {
			thread = IgCamera.instance.AddThread(new IgCameraTask[] { new Agent(this) });
		}
	}

	public void Deactivate() {
		if (!activated) return;
		needDeactivate = true;
		t = 1;
	}

	void DeactivateImpl() {
		if (thread != null) thread.Stop();
		if (allTimeMode) IgCamera.instance.RemoveAllTimeThread();
		thread = null;
		activated = false;
		needDeactivate = false;
		t = 1;
		animation.Stop();
		Remember();
	}
	
	void Awake() {
		shift = Vector3.zero;
		localShift = Vector3.zero;
	}

	void Start() {
		if (autoActivate) Activate();
	}
	
	void Update () {
		if (!activated) return;

		if (animation.isPlaying) {
			if (thread == null) {
				Activate();
			}
		} else if (thread != null && !needDeactivate) {
			Deactivate();
		}
	}

	void LateUpdate() {
		if (!activated) return;
		
		// A t clamped to 0 in the previous frame ends here, so deactivation completes one frame
		// after the fade bottoms out.
		if (Mathf.Approximately(t, 0)) {
			DeactivateImpl();
			return;
		}
		
		if (needDeactivate) {
			 t -= IgUtils.RealTimeStep();
		}
		if (t < 0) {
			t = 0;
		}
		if (animation.isPlaying) {
			target *= t;
			zoom *= t;
			pitch *= t;
			yaw *= t;

			changes = 0;
			if (!IgMath.CompareVectors(target, _target, 1e-3f)) changes |= Changes.TARGET;
			if (!IgMath.CompareFloats(zoom, _zoom, 1e-3f)) changes |= Changes.ZOOM;
			if (!IgMath.CompareFloats(pitch, _pitch, 1e-3f)) changes |= Changes.PITCH;
			if (!IgMath.CompareFloats(yaw, _yaw, 1e-3f)) changes |= Changes.YAW;
			// Screen shift uses a looser 0.1 tolerance and is not scaled by t.
			if (!IgMath.CompareVectors(scrnShift, _scrnShift, 1e-1f)) changes |= Changes.SCREEN_SHIFT;
		}
	}

	private void Remember() {
		_target = target;
		_zoom = zoom;
		_pitch = pitch;
		_yaw = yaw;
		_scrnShift = scrnShift;
	}

	private class Agent : IgCameraTask {
		private IgCameraAnimator host;
		private Vector3 targetAtStart;
		public Agent(IgCameraAnimator host) {
			this.host = host;
		}

		public override void OnExecute(float dt) {
			float t = host.t;
			if ((host.changes & Changes.TARGET) != 0) camera.state.target = host.target * t;
			if ((host.changes & Changes.ZOOM) != 0) camera.state.zoom = host.zoom * t;
			if ((host.changes & Changes.YAW) != 0) camera.state.yaw = host.yaw * t;
			if ((host.changes & Changes.PITCH) != 0) camera.state.pitch = host.pitch * t;
			if ((host.changes & Changes.SCREEN_SHIFT) != 0) {
				// Offsets the camera target by the ground distance between the point under the
				// shifted screen center and the target recorded in OnStart.
				Vector2 scrnPt = camera.camera.pixelRect.center + host.scrnShift;
				camera.state.target += IgCameraUtils.ScrnWorldMatch(camera.camera, scrnPt, targetAtStart);
			}

			camera.state.shift += host.shift * t;
			if (host.localShift != Vector3.zero) {
				camera.state.shift += camera.camera.transform.TransformDirection(host.localShift * t);
			}
		}
		
		public override void OnStart() {
			targetAtStart = camera.state.target;
		}
		
		public override IgCameraTask Clone() {
			return new Agent(host);
		}
	}
}
