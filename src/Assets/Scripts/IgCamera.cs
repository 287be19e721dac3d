/*
 * Drives a Unity camera from a list of threads built from camera tasks, which run every LateUpdate
 * and write into one shared State (target, zoom, yaw, pitch, zoom limit). After the threads run,
 * ProcessCamera pulls the target back toward the convex bounds with a spring, eases the zoom limit
 * toward a value derived from the heightmap, then clamps the state and applies it to the camera.
 * Three weak-reference slots mark special threads: exclusive, all-time and tap. When the ordinary
 * threads are idle, clones of the idle tasks start as a new thread. Objects near the camera are
 * faded out with a material swap and restored once they leave.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent (typeof(Camera))]
public class IgCamera : IgSingletonMonoBehaviour <IgCamera>
{

	/// <summary>
	/// Stiffness of the pull back inside bounds; the pull grows with the distance outside relative
	/// to common.overBounds.
	/// </summary>
	const float overBoundSpring = 100.0f;
	const float overBoundDamper = 10.0f;

	/// <summary>
	/// Every live thread, run in insertion order; ProcessThread removes a thread once it reports
	/// Finished.
	/// </summary>
	LinkedList<IgCameraThread> threads = new LinkedList<IgCameraThread> ();

	/// <summary>
	/// Each slot reads as empty once its thread is collected or cleared; ProcessCamera also clears
	/// a slot whose thread reports finished.
	/// </summary>
	WeakReference allTimeThread = new WeakReference (null);
	/// <summary>
	/// Templates only: they are never run themselves, only cloned by UpdateIdleThread.
	/// </summary>
	List<IgCameraTask> idleTasks = new List<IgCameraTask> ();
	WeakReference exclusiveThread = new WeakReference (null);
	WeakReference tapThread = new WeakReference (null);


	#region parameters
	[Serializable]
	public class CommonParams
	{
		public float userZoom = 0.6f;
		public float farDistance = 40.0f;
		public float farFOV = 20.0f;
		public float farPitch = 60.0f;
		public float nearDistance = 10.0f;
		public float nearFOV = 30.0f;
		public float nearPitch = 30.0f;
		public float yaw = 150.0f;
		public float yawLimit = 30.0f;
		public float overBounds = 3.0f;
		public float heightPrediction = 5.0f;
		public float minHeight = 5.0f;
		public float zoomLimitSpeed = 0.5f;
		public float fadeDistance = 5.0f;
		public float fadeTime = 1.0f;
	}
	public CommonParams common = new CommonParams ();

	[Serializable]
	public class MotionParams
	{
		public float time = 0.5f; // in seconds
		public AnimationCurve moveFn = AnimationCurve.EaseInOut (0f, 0f, 1f, 1f);
		public AnimationCurve zoomFn = AnimationCurve.EaseInOut (0f, 0f, 1f, 1f);
		public AnimationCurve pitchFn = AnimationCurve.EaseInOut (0f, 0f, 1f, 1f);
		public AnimationCurve yawFn = AnimationCurve.EaseInOut (0f, 0f, 1f, 1f);
	}
	public MotionParams motion = new MotionParams ();

	[Serializable]
	public class FocusParams
	{
		public float marginLeft = 150.0f;
		public float marginRight = 150.0f;
		public float marginTop = 100.0f;
		public float marginBottom = 100.0f;
		/// <summary>
		/// Margins are authored for a 2048x1536 screen and scaled per axis, so on a 1024x768 camera
		/// marginLeft 150 becomes 75 px. The asserts require at least a quarter of the width and
		/// height to remain inside.
		/// </summary>
		public Rect area {
			get {
				float sw = IgCamera.getCamera.pixelWidth / 2048.0f;
				float sh = IgCamera.getCamera.pixelHeight / 1536.0f;

				float left = marginLeft * sw;
				float bottom = marginBottom * sh;
				float right = IgCamera.getCamera.pixelWidth - marginRight * sw;
				float top = IgCamera.getCamera.pixelHeight - marginTop * sh;

				IgUtils.Assert (right - left >= IgCamera.getCamera.pixelWidth * 0.25f);
				IgUtils.Assert (top - bottom >= IgCamera.getCamera.pixelHeight * 0.25f);

				return Rect.MinMaxRect (left, bottom, right, top);
			}
		}
	}
	public FocusParams focus = new FocusParams ();
	
	[Serializable]
	public class UserControlParams
	{
		public float moveSpeed = 0.3f;
		public float keyMoveSpeed = 10;
		public float zoomSpeed = 10;
		public float keyRotateSpeed = 100;
		public float panMaxSpeedFactor = 100.0f;
		public float speedMoveDecelerate = 30.0f;
		public float speedMovePeriod = 0.5f;
		public float screenBorder = 4.0f;
		public float screenBorderSpeed = 10.0f;
	}
	public UserControlParams userControl = new UserControlParams ();
	
	public Shader fadeShader;
	
	public bool debugDraw = false;
	bool drawGUI = false;
	
	/// <summary>
	/// Cleared at the start of every ProcessCamera before the threads run, so it is true only if a
	/// thread set it this frame; while true, the bounds spring is skipped.
	/// </summary>
	public bool dragMode = false;
	public bool userRotation = false;
	/// <summary>
	/// When set, ProcessCamera pins the target here every frame and skips the bounds handling.
	/// </summary>
	public Vector3? constantTarget = null;
	#endregion
	
	#region state
	[SaveGameSerialize]
	public struct State
	{
		public Vector3 target;
		public float zoom;
		public float yaw;
		public float pitch;
		public float zoomLimit;

		/// <summary>
		/// Reset to zero at the start of every ProcessCamera.
		/// </summary>
		public Vector3 shift;
	}
	[HideInInspector]
	public State state;
	#endregion
	
	#region bounds
	[HideInInspector]
	public IgConvexPolygon bounds = null;
	public bool outsideBounds { get; private set; }
	#endregion

	#region heightmap
	[HideInInspector]
	public IgHeightMap heightMap = null;
	[HideInInspector]
	AnimationCurve heightToZoom;
	#endregion
	
	#region threads
	public IgCameraThread AddThread (params IgCameraTask[] tasks)
	{
		return AddThreadImpl (tasks);
	}
	
	/// <summary>
	/// Stops any previous all-time thread first, so at most one is tracked; it survives StopThreads
	/// and is ignored by IsIdle.
	/// </summary>
	public IgCameraThread AddAllTimeThread (IgCameraTask task)
	{
		RemoveAllTimeThread ();
		IgCameraThread th = AddThread (new IgCameraTask[] {
			task
		});
		allTimeThread = new WeakReference (th);
		return th;
	}
	
	public void RemoveAllTimeThread ()
	{
		if (false == allTimeThread.IsAlive) {
			return;
		}

		(allTimeThread.Target as IgCameraThread).Stop ();
		allTimeThread = new WeakReference (null);
	}

	/// <summary>
	/// Tasks added here are only templates for UpdateIdleThread.
	/// </summary>
	public void AddIdleTask (params IgCameraTask[] tasks)
	{
		foreach (var task in tasks) {
			idleTasks.Add (task);
		}
	}


	public bool RemoveIdleThread (IgCameraTask ts)
	{
		return idleTasks.Remove (ts);
	}

	/// <summary>
	/// Stops the previous exclusive thread. While the new one is unfinished, ProcessCamera runs
	/// only it plus the all-time and tap threads; other threads wait in the list without being
	/// stopped.
	/// </summary>
	public IgCameraThread AddExclusiveThread (params IgCameraTask[] tasks)
	{
		if (exclusiveThread.IsAlive) {
			(exclusiveThread.Target as IgCameraThread).Stop ();
		}
		IgCameraThread th = AddThreadImpl (tasks);
		exclusiveThread = new WeakReference (th);
		return th;
	}

	/// <summary>
	/// Replaces any running tap thread; like the all-time thread it is spared by StopThreads and
	/// ignored by IsIdle.
	/// </summary>
	public IgCameraThread AddTapThread (params IgCameraTask[] tasks)
	{
		if( tapThread.IsAlive ){
			(tapThread.Target as IgCameraThread).Stop ();
		}
		IgCameraThread th = AddThreadImpl (tasks);
		tapThread = new WeakReference (th);
		return th;
	}
	public void StopTapThread()
	{
		if( tapThread.IsAlive == false ){
			return;
		}
		(tapThread.Target as IgCameraThread).Stop();
		tapThread = new WeakReference(null);
	}

	/// <summary>
	/// The thread is not started here; ProcessThread starts it the first frame it sees it in the
	/// Invalid state.
	/// </summary>
	IgCameraThread AddThreadImpl (IgCameraTask[] tasks)
	{
		var th = new IgCameraThread ();
		foreach (var task in tasks) {
			th.Add (task);
		}
		th.SetCamera (this);
		threads.AddLast (th);
		return th;
	}
	
	/// <summary>
	/// Stops every thread except the all-time and tap threads, including the exclusive one; returns
	/// this for chaining.
	/// </summary>
	public IgCamera StopThreads ()
	{
		foreach (var th in threads) {
			if (allTimeThread.IsAlive && (IgCameraThread)allTimeThread.Target == th) {
				continue;
			}
			if (tapThread.IsAlive && (IgCameraThread)tapThread.Target == th) {
				continue;
			}
			th.Stop ();
		}
		return this;
	}
	
	/// <summary>
	/// Replaces the current camera script: ordinary and exclusive threads are stopped, and the
	/// tasks run as one new thread.
	/// </summary>
	public static IgCameraThread Script (params IgCameraTask[] tasks)
	{
		instance.StopThreads ();
		return instance.AddThread (tasks);
	}

	/// <summary>
	/// True when each thread is idle or is the all-time or tap thread, and also true when there are
	/// no threads.
	/// </summary>
	public bool IsIdle ()
	{
		foreach (var th in threads) {
			if (th.IsIdle ()) {
				continue;
			}
			if (allTimeThread.IsAlive && (IgCameraThread)allTimeThread.Target == th) {
				continue;
			}
			if( tapThread.IsAlive && (IgCameraThread)tapThread.Target == th ){
				continue;
			}
			return false;
		}
		return true;
	}
	#endregion
	
	public void SetBounds (IgConvexPolygon bounds)
	{
		this.bounds = bounds;
	}
	
	public void SetHeightMap (IgHeightMap hghMap)
	{
		this.heightMap = hghMap;
	}
	
	/// <summary>
	/// Blends target, pitch, yaw and zoom only; zoomLimit and shift keep their current values.
	/// </summary>
	void LerpState (State s1, State s2, float t)
	{
		state.target = Vector3.Lerp (s1.target, s2.target, t);
		state.pitch = Mathf.Lerp (s1.pitch, s2.pitch, t);
		state.yaw = Mathf.Lerp (s1.yaw, s2.yaw, t);
		state.zoom = Mathf.Lerp (s1.zoom, s2.zoom, t);
	}

	struct FadeObject
	{
		public GameObject obj;
		public float time;
		/// <summary>
		/// Last frame on which the object was requested; a request this frame makes time grow,
		/// otherwise it shrinks.
		/// </summary>
		public int frame;
		public Material oldMaterial;
		public Material replacedMaterial;
		public bool permanentFade;
	}
	/// <summary>
	/// Fixed pool of slots; once all are taken, newly requested objects are not faded.
	/// </summary>
	FadeObject[] fadeObjects = new FadeObject[128];
	
	int fadeLayer;
	
	public override bool Awake ()
	{
		if(base.Awake()==false){
			return false;
		}

		// ExecuteInEditMode also runs Awake in the editor, so input handlers are hooked only while
		// playing.
		fadeLayer = LayerMask.NameToLayer ("fade");

		IgCameraUtils.CalcHeightToZoom (common, out heightToZoom);
		ResetState ();
		UpdateCamera ();
		
		outsideBounds = false;

		if (Application.isPlaying) {
			IgInput.instance.onTouchStart += OnPanStart;
			IgInput.instance.onTouchMove += OnPanMove;
			IgInput.instance.onTouchEnd += OnPanEnd;
			IgInput.instance.onScroll += OnScroll;
		}
		return true;
	}
	
	public override void OnDestroy ()
	{
		if (IgOnGUI.isInstantiated) {
			IgOnGUI.i.Del (DrawGUI);
		}
		base.OnDestroy ();
	}
	
	public void ResetState ()
	{
		state = IgCameraUtils.DefaultState (common);
	}
	
	/// <summary>
	/// The idle thread is added before ProcessCamera so it starts this same frame; fading and the
	/// audio listener then use the camera pose just computed, and afterProcess is raised last.
	/// </summary>
	void LateUpdate ()
	{
		if (idleTasks.Count > 0 && IsIdle ()) {
			UpdateIdleThread ();
		}
		float dt = Time.deltaTime;
		ProcessCamera (dt, false);
		FadeNearObjects ();
		
		if (drawGUI != debugDraw) {
			IgOnGUI.i.Switch (ref drawGUI, DrawGUI);
		}
		
		IgApp.i.SetupListener (this.camera.transform.position, this.camera.transform.rotation);

		if(null!=afterProcess){
			afterProcess();
		}
	}

	/// <summary>
	/// Cloning keeps the templates untouched by the running copies, so they can be cloned again
	/// later.
	/// </summary>
	void UpdateIdleThread ()
	{

		// clone targets
		var ts = new List<IgCameraTask> ();
		for (int i = 0; i < idleTasks.Count; i++) {
			ts.Add (idleTasks[i].Clone ());
		}

		// add thread
		AddThread (ts.ToArray ());
	}
	
	/// <summary>
	/// Separate ifs rather than else-ifs let a thread start, execute and be removed in the same
	/// frame.
	/// </summary>
	void ProcessThread (IgCameraThread th, float dt)
	{
		if (th.state == IgCameraTask.State.Invalid) {
			th.Start ();
		}
		if (th.state == IgCameraTask.State.Executing) {
			th.Execute (dt);
		}
		if (th.state == IgCameraTask.State.Finished) {
			threads.Remove (th);
		}
	}
	
	/// <summary>
	/// When toFinal is true, a target outside bounds is put straight onto the boundary and the zoom
	/// limit jumps to its target value instead of easing.
	/// </summary>
	public void ProcessCamera (float dt, bool toFinal)
	{
		state.shift = Vector3.zero;
		dragMode = false;

		// exclusive thread
		IgCameraThread exclusiveTh = null;
		if (exclusiveThread.IsAlive) {
			exclusiveTh = (IgCameraThread)exclusiveThread.Target;
			if (exclusiveTh.finished) {
				exclusiveThread = new WeakReference (null);
				exclusiveTh = null;
			}
		}


		// all-time(kind of background) thread
		IgCameraThread allTimeTh = null;
		if (allTimeThread.IsAlive) {
			allTimeTh = (IgCameraThread)allTimeThread.Target;
			if (allTimeTh.finished) {
				allTimeThread = new WeakReference (null);
				allTimeTh = null;
			}
		}

		// tap thread
		IgCameraThread tapTh = null;
		if( tapThread.IsAlive ){
			tapTh = (IgCameraThread)tapThread.Target;
			if( tapTh.finished ){
				tapThread = new WeakReference(null);
				tapTh = null;
			}
		}

		var it = threads.First;
		while (it != null) {
			var th = it.Value;
			// Advancing before ProcessThread keeps the walk valid when th is removed from the
			// list.
			it = it.Next;
			// Without an exclusive thread every thread runs; with one, only it plus the all-time
			// and tap threads run.
			if ( (null==exclusiveTh /* no exclusive thread */ || exclusiveTh == th) 
				|| (null!=allTimeTh && allTimeTh == th)
				|| (null!=tapTh && tapTh == th)) 
			{
				ProcessThread(th, dt);
			}
		}


		// bound
		var pt = IgUtils.To2D (state.target);
		Vector2 nearestBoundsPoint = Vector2.zero;

		if (false == constantTarget.HasValue) {
			// Damping scales the speed by max(1 - dt*|speed|, 0), so faster motion is braked
			// harder: at |speed| 10 and dt 0.05 the speed halves.
			overBoundSpeed *= Mathf.Max(1.0f - dt * overBoundSpeed.magnitude, 0.0f);
			outsideBounds = (null != bounds) && bounds.IsPointOutside(pt, out nearestBoundsPoint);
			if (outsideBounds) {
				var dir = pt - nearestBoundsPoint;
				var otDist = dir.magnitude;
				dir.Normalize();

				bool needWork = false;
				if (toFinal) {
					otDist = 0.0f;
					needWork = true;
				}
				else if (dt > 0.0f && common.overBounds > 0.0f && false == dragMode) {
					overBoundSpeed -= dir * (otDist / common.overBounds * dt * overBoundSpring);
					otDist += Vector2.Dot(overBoundSpeed, dir) * dt;
					needWork = true;
				}
				else if (otDist > common.overBounds) {
					otDist = common.overBounds;
					needWork = true;
				}
				if (needWork) {
					// Keeps the target between the boundary and overBounds outside it.
					otDist = Mathf.Clamp(otDist, 0.0f, common.overBounds);
					state.target = IgUtils.To3D (nearestBoundsPoint + dir * otDist);
				}
			}
		}
		else {
			state.target = constantTarget.Value;
			outsideBounds = false;
			overBoundSpeed = Vector2.zero;
		}

		// zoom limit by heightmap
		var minHeight = IgCameraUtils.CalcMinHeight (common, state, heightMap);
		var zoomLimit = heightToZoom.Evaluate (minHeight);

		if (false == toFinal) {
			var m = zoomLimit - state.zoomLimit;
			// Moves toward the new limit by at most zoomLimitSpeed per second without overshoot:
			// at speed 0.5, dt 0.1 and a gap of 0.2 the step is 0.05.
			state.zoomLimit += Mathf.Min (common.zoomLimitSpeed * dt, Mathf.Abs (m)) * Mathf.Sign (m);
		}
		else {
			state.zoomLimit = zoomLimit;
		}

		UpdateCamera ();
	}

	/// <summary>
	/// Moves an outside point to the nearest boundary point in 2D but keeps its original height.
	/// </summary>
	public Vector3 ClampInBounds (Vector3 pt)
	{
		Vector2 nbPt;
		if (bounds != null && bounds.IsPointOutside (IgUtils.To2D (pt), out nbPt)) {
			pt = IgUtils.To3D (nbPt, pt.y);
		}
		return pt;
	}
	
	public void UpdateCamera ()
	{
		IgCameraUtils.ClampState (ref state);
		IgCameraUtils.SetupCamera (this.camera, common, state);
	}
	
	/// <summary>
	/// Tracked objects only get their frame refreshed. New ones take a free slot, and their shared
	/// material is replaced by a clone using fadeShader. Children are visited even when go has no
	/// renderer.
	/// </summary>
	public void AddObjectToFade (GameObject go, bool permanentFade)
	{
		if (go.renderer != null) {
			int frame = Time.frameCount;
			int index = Array.FindIndex (fadeObjects, f => (f.obj == go));
			if (index != -1) {
				fadeObjects [index].frame = frame;
				fadeObjects [index].permanentFade = permanentFade;
			} else {
				// choose new one
				index = Array.FindIndex (fadeObjects, f => (f.obj == null));
				if (index != -1) {
					fadeObjects [index].obj = go;
					fadeObjects [index].oldMaterial = go.renderer.sharedMaterial;
					fadeObjects [index].time = 0.0f;
					fadeObjects [index].frame = frame;
					fadeObjects [index].replacedMaterial = UnityEngine.Object.Instantiate (go.renderer.sharedMaterial)as Material;
					fadeObjects [index].replacedMaterial.shader = fadeShader;
					fadeObjects [index].permanentFade = permanentFade;
					go.renderer.sharedMaterial = fadeObjects [index].replacedMaterial;
				}
			}
		}

		// for children (old Unity have no recursive search option)
		for (int i = 0, count = Util.ChildCount(go.transform); i < count; ++i) {
			AddObjectToFade(go.transform.GetChild(i).gameObject, permanentFade);
		}
	}

	/// <summary>
	/// Each slot moves between three stages: 0 untracked, 1 fading, 2 fully faded and hidden.
	/// Changes between stages flip renderer.enabled or give back the material and free the slot.
	/// </summary>
	void FadeNearObjects ()
	{
		var cameraPos = this.camera.transform.position;
		int frame = Time.frameCount;
		float dt = Time.deltaTime;
		
		// Objects inside fadeDistance are requested when on the fade layer, or through a matching
		// fade register, whose chosen object is used.
		var colls = Physics.OverlapSphere (cameraPos, common.fadeDistance);
		var objs = IgCameraFadeRegister.fadeRegisters;
		foreach (var c in colls) {
			if (c.gameObject.layer == fadeLayer) {
				AddObjectToFade (c.gameObject, false);
			} else if (objs != null && objs.Length > 0) {
				int index = Array.FindIndex (objs, x => (x.gameObject == c.gameObject));
				if (index != -1) {
					AddObjectToFade (objs [index].GetGameObject(), false);
				}
			}
		}
		
		var tmpColor = Color.white;
		for (int i = 0; i < fadeObjects.Length; i++) {
			var o = fadeObjects [i];
			if (o.obj == null) {
				continue;
			}
			
			int oldStateFade = 1;
			if (o.time == 0.0f) {
				oldStateFade = 0;
			} else if (o.time >= common.fadeTime) {
				oldStateFade = 2;
			}
			
			// Permanent fades keep growing even when no longer requested, so they stay hidden.
			if (o.frame == frame || o.permanentFade) {
				o.time += dt;
			} else {
				o.time -= dt;
			}
			o.time = Mathf.Clamp (o.time, 0.0f, common.fadeTime);
			
			int newStateFade = 1;
			if (o.time == 0.0f) {
				newStateFade = 0;
			} else if (o.time >= common.fadeTime) {
				newStateFade = 2;
			}
			
			if (oldStateFade == 2 && newStateFade != 2) {
				o.obj.renderer.enabled = true;
			}
			// Going back to zero puts the old material back, frees the clone and empties the slot
			// for reuse.
			if (oldStateFade != 0 && newStateFade == 0) {
				Util.DestroyImmediateSafe (o.replacedMaterial);
				o.replacedMaterial = null;
				o.obj.renderer.sharedMaterial = o.oldMaterial;
				o.obj = null;
			}

			if (oldStateFade != 2 && newStateFade == 2) {
				o.obj.renderer.enabled = false;
			}

			if (newStateFade == 1) {
				// Alpha falls linearly: with fadeTime 1 and time 0.25, the alpha is 0.75.
				tmpColor.a = 1.0f - o.time / common.fadeTime;
				o.replacedMaterial.color = tmpColor;
			}
			
			// FadeObject is a struct, so the modified copy must be written back into the array.
			fadeObjects [i] = o;
		}
	}

	/// <summary>
	/// Input events are passed to every thread, whichever is exclusive.
	/// </summary>
	public void OnScroll (float amount)
	{
		foreach (var th in threads) {
			th.OnZoom (amount);
		}
	}

	public void OnPanStart (Vector2 point)
	{
		foreach (var th in threads) {
			th.OnPanStart (point);
		}
	}

	public void OnPanMove (Vector2 point)
	{
		foreach (var th in threads) {
			th.OnPanMove (point);
		}
	}

	public void OnPanEnd (Vector2 point)
	{
		foreach (var th in threads) {
			th.OnPanEnd (point);
		}
	}

	void DrawGUI ()
	{
	}
	
	/// <summary>
	/// Falls back to Camera.main before the singleton exists; FocusParams.area reads the camera
	/// through this.
	/// </summary>
	public static Camera getCamera {
		get {
			if (!isInstantiated) {
				return Camera.main;
			} else {
				return i.camera;
			}
		}
	}
	
	/// <summary>
	/// Carries the bounds spring velocity between frames; reset whenever constantTarget pins the
	/// target.
	/// </summary>
	Vector2 overBoundSpeed = Vector2.zero;
	
	/// <summary>
	/// Raised at the end of every LateUpdate, after the camera and the fading have been updated.
	/// </summary>
	public event Action afterProcess;
}
