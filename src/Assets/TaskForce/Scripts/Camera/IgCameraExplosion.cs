/*
 * Shakes the camera for the length of the amplitude modulation curve. OnStart builds three random
 * curves, one per camera axis, and optionally vibrates the device. Each OnExecute adds their
 * values at the elapsed time to the camera shift, turned into world space by the camera's matrix,
 * and finishes once the curve length has passed.
 */
using System;
using UnityEngine;

public class IgCameraExplosion : IgCameraTask {
	[Serializable] public class Desc {
		public AnimationCurve ampModulation = AnimationCurve.EaseInOut(0, 1, 1, 0);
		public float ampScaleMin = 0.1f;
		public float ampScaleMax = 0.15f;
		public float freqMin  = 10;
		public float freqMax  = 20;
		public bool vibration = true;
	}

	public Desc desc;

	private AnimationCurve xCurve;
	private AnimationCurve yCurve;
	private AnimationCurve zCurve;
	private float duration;
	private float time;

	public IgCameraExplosion(Desc desc) {
		this.desc = desc;
	}

	// all gM curves work with time in seconds
	public override void OnStart() {
		duration = desc.ampModulation.keys[desc.ampModulation.length - 1].time;

		xCurve = GenerateCurve(duration);
		yCurve = GenerateCurve(duration);
		zCurve = GenerateCurve(duration);
		time = 0;
		if (desc.vibration) IgApp.Vibrate();
	}

	public override void OnExecute(float dt) {
		time += dt;
		camera.state.shift += (Vector3)(camera.camera.transform.localToWorldMatrix *
			(Vector3.left * xCurve.Evaluate(time) + Vector3.up * yCurve.Evaluate(time) +
				Vector3.forward * zCurve.Evaluate(time)));
		if (time >= duration) {
			Finish();
		}
	}
	
	private AnimationCurve GenerateCurve(float duration) {
		// Frequencies become periods: with freqMin 10 and freqMax 20, keys fall 0.05 to 0.1 s
		// apart, alternate in sign and are scaled by the modulation curve at that fraction of the
		// duration.
		float fqMin = 1f / desc.freqMax;
		float fqMax = 1f / desc.freqMin;
		AnimationCurve curve = new AnimationCurve();
		curve.AddKey(0, 0);
		float time = 0;
		float mdl = UnityEngine.Random.value > 0.5f ? -1 : 1;
		while (time + fqMax < duration) {
			time += UnityEngine.Random.Range(fqMin, fqMax);
			float ampMdl = desc.ampModulation.Evaluate(time/duration);
			float ampVal = UnityEngine.Random.Range(desc.ampScaleMin, desc.ampScaleMax) * ampMdl;
			curve.AddKey(time, ampVal * mdl);
			mdl = -mdl;
		}
		curve.AddKey(duration, 0);
		for (int i = 0; i < curve.length; ++i) {
			curve.SmoothTangents(i, 0.5f);
		}
		return curve;
	}
}
