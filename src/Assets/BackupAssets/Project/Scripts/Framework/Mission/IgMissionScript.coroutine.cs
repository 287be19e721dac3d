/*
 * Starts coroutines for the mission script, either by method name or from an enumerator, only
 * while its game object is active. Each new routine starts with the script's current pause flag.
 * When the object is inactive nothing runs and null is returned.
 */
using System.Collections;

using UnityEngine;

public abstract partial class IgMissionScript : MonoBehaviour {
	public RadicalRoutine Exec(string method, params object[] parms) {
		if(gameObject.IsActiveSafe()) {
			var r = RadicalRoutine.Create(this, method, parms);
			r.paused = pause;
			r.Run();
			return r;
		}
		return null;
	}
	
	public RadicalRoutine Exec(IEnumerator coroutine) {
		if(gameObject.IsActiveSafe()) {
			var r = RadicalRoutine.Create(coroutine);
			r.trackedObject = this;
			r.paused = pause;
			r.Run();
			return r;
		}
		return null;
	}
}
