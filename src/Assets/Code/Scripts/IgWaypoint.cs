/*
 * A cell trigger whose visuals are switched on with an "activate" animation and switched off after
 * "deactivate" clips finish. animState is saved, and after a load the activation animation is
 * replayed on the freshly deactivated objects.
 */
using UnityEngine;

[SaveGameSerialize]
public class IgWaypoint : IgCellTrigger
{
	[Serialize]
	bool animState;

	public IgCoord Coord
	{
		get { return IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(transform.position); }
	}
	
	protected override void Awake()
	{
		// Set before base.Awake so the trigger starts inactive.
		_active = false;
		base.Awake();
		IgUtilsExtensions.SetActiveRecursivelySafe(this, false);
		if(LevelSerializer.IsDeserializing)
			LevelSerializer.Deserialized += InitAfterDeserialize;
	}
	
	protected override void OnActivate()
	{
		ActivationAnim();
	}
	
	public void ActivationAnim()
	{
		if(animState)
			return;
		// Cancels any pending delayed switch-off, so a quick re-activation is not hidden
		// afterwards.
		CancelInvoke("DelayedSetActiveRecursively");
		IgUtilsExtensions.SetActiveRecursivelySafe(this, true);
		foreach(Animation a in GetComponentsInChildren<Animation>(true))
		{
			if(a["activate"] != null)
			{
				a.Play("activate");
			}
			else
			{
				a.Play();
			}
		}
		animState = true;
	}
	
	protected override void OnDeactivate()
	{
		if(!animState)
			return;
		float time = 0;
		foreach(Animation a in GetComponentsInChildren<Animation>(true))
		{
			AnimationClip clip = a.GetClip("deactivate");
			if(clip != null)
			{
				// Waits for the longest "deactivate" clip. With none, the delay is zero.
				IgMath.UpdateMax(ref time, clip.length);
				a.Play(clip.name);
			}
		}
		CancelInvoke("DelayedSetActiveRecursively");
		Invoke("DelayedSetActiveRecursively", time);
		animState = false;
	}
	
	void DelayedSetActiveRecursively()
	{
		IgUtilsExtensions.SetActiveRecursivelySafe(this, false);
	}
	
	void InitAfterDeserialize()
	{
		LevelSerializer.Deserialized -= InitAfterDeserialize;
		if(animState)
		{
			// Awake deactivated the objects, so the saved true flag is cleared to let
			// ActivationAnim run again.
			animState = false;
			ActivationAnim();
		}
	}
}
