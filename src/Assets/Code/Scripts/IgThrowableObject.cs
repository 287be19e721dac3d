/*
 * Base for projectiles that fly from a prefab's pose to the centre of a task's target cell. Create
 * makes a copy, calls OnStart and Throw, then moves the task on to its next cell. Update moves the
 * object along its path each frame and calls OnFire once when the flight time is reached and
 * OnFinish once when the finish time is reached.
 */
using UnityEngine;

public abstract class IgThrowableObject : MonoBehaviour
{
	public delegate void Action();
	
	protected IgAiTaskDoDamage task;
	
	public AnimationCurve trajectory = AnimationCurve.EaseInOut(0, 1, 1, 0);
	public float speed = 1;
	public bool playSoundOnThrow = true;
	public Vector3 rotationSpeed;
	public bool useStartRotation = true;
	public bool stopSoundOnFire;
	
	Quaternion startRot = Quaternion.identity;
	
	public virtual void OnFire()
	{
		if(stopSoundOnFire)
		{
			foreach(AudioSource a in GetComponentsInChildren<AudioSource>(true))
			{
				a.Stop();
			}
		}
	}
	
	public virtual void OnStart()
	{
		// Each axis gets a random whole-number angle in 0–359, scaled by rotationSpeed. A zero
		// axis gets no spin.
		startRot = Quaternion.Euler(Vector3.Scale(rotationSpeed, new Vector3(Random.Range(0, 360), Random.Range(0, 360), Random.Range(0, 360))));
		if(useStartRotation)
			startRot *= gameObject.transform.rotation;
	}

	public static IgThrowableObject Create(IgThrowableObject prefab, IgAiTaskDoDamage task)
	{
		IgCoord targetCell = task.targetCell;
		// An invalid target cell gives null and leaves the task's target cell as it was.
		if(!targetCell.isValid)
			return null;
		GameObject go_ = Util.InstantiateGameObject(prefab.gameObject);
		go_.transform.position = prefab.gameObject.transform.position;
		go_.transform.rotation = prefab.gameObject.transform.rotation;
		IgThrowableObject bomb = go_.GetComponent<IgThrowableObject>();
		bomb.task = task;
		bomb.OnStart();
		bomb.Throw(IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(targetCell));
		task.AdvanceTargetCell();
		
		return bomb;
	}
	
	/// <summary>
	/// -1 means not yet thrown or already finished, and Update then does nothing.
	/// </summary>
	float time = -1;
	protected float timeToFire;
	float timeToFinish;
	
	Vector3 bgn;
	Vector3 end;
	
	void Throw(Vector3 trg)
	{
		bgn = transform.position;
		end = trg;
		// Flight time is distance divided by speed. For example, 6 units at speed 2 take 3 s. A
		// speed of zero or less makes it 0, so OnFire and OnFinish both run on the first frame.
		timeToFire = !(speed > 0) ? 0 : (end - bgn).magnitude / speed;
		timeToFinish = timeToFire;
		time = 0;
		IgUtilsExtensions.SetRenderableRecursively(gameObject, true);
		if(IgSingletonMonoBehaviour<IgGame>.instance != null)
			IgSingletonMonoBehaviour<IgGame>.instance.grid.AlignPoint(ref end);
		foreach(ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
		{
			ps.Play();
		}
		if(playSoundOnThrow)
		{
			foreach(AudioSource a in GetComponentsInChildren<AudioSource>(true))
			{
				a.Play();
			}
		}
	}
	
	protected virtual void Update()
	{
		if(time >= 0 && time < timeToFire)
		{
			float nt = time + Time.deltaTime;
			float alpha = nt / timeToFire;
			transform.rotation = Quaternion.Euler(rotationSpeed * alpha) * startRot;
		}
		if(time >= 0)
		{
			float nt = time + Time.deltaTime;
			
			if(time < timeToFire)
			{
				float alpha = nt / timeToFire;
				Vector3 v = Vector3.Lerp(bgn, end, alpha);
				// Height comes from the curve and not from the lerp. The default curve goes from 1
				// to 0, so the object starts at bgn.y and lands at end.y.
				v.y = (bgn.y - end.y) * trajectory.Evaluate(alpha) + end.y;
				transform.position = v;
			}
			if(time <= timeToFire && nt > timeToFire)
			{
				OnFire();
			}
			if(time <= timeToFinish && nt > timeToFinish)
			{
				OnFinish();
				// Setting time back to -1 stops all further updates after OnFinish.
				nt = -1;
			}
			
			time = nt;
		}
	}
	
	protected void SetTimeToFinish(float time)
	{
		// Moves the finish to the given number of seconds after the fire time.
		timeToFinish = timeToFire + time;
	}
	
	public abstract void OnFinish();
}
