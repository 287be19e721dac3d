/*
 * Activates a camera animator when the active ally becomes a player-team unit, listening through
 * IgCombat's ChangeActiveAllyEvent. Enabled instances register in the static instances array, so
 * StopAll and PlayAll can deactivate or re-evaluate every one of them. OnDestroy unsubscribes only
 * if IgCombat still exists.
 */
using UnityEngine;

public class IgSeaAnimatorChecker : MonoBehaviour {
    public IgCameraAnimator animator;
	public static IgSeaAnimatorChecker[] instances;

    public static readonly string skillId = "p_cure_for_seasick";

	void Start()
	{
	    IgCombat.instance.ChangeActiveAllyEvent += ChangeActiveAllyEvent;
	}

	void ChangeActiveAllyEvent()
	{
	    ChangeForUnit(IgCombat.instance.activeAlly);
	}
	
	void OnDestroy()
	{
        if (IgCombat.isInstantiated) {
	        IgCombat.instance.ChangeActiveAllyEvent -= ChangeActiveAllyEvent;
        }
	    IgUtils.ArrayRemove(ref instances, this);
	}

	void ChangeForUnit(IgUnit unit)
	{
		// A missing or non-player unit leaves the animator in its current state rather than
		// stopping it.
		if(unit == null || !unit.team.isPlayerTeam) return;
		
		Play();
	}
	
	void OnEnable()
	{
		IgUtils.ArrayAppendUnique(ref instances, this);
	}

	void OnDisable()
	{
		IgUtils.ArrayRemove(ref instances, this);
	}

	public void Stop()
	{
		animator.Deactivate();
	}

	public void Play()
	{
		animator.Activate();
	}

	public static void StopAll()
	{
		if(instances == null || instances.Length == 0) return;
		
		for(int i = 0; i < instances.Length; i++)
			instances[i].Stop();
	}

	public static void PlayAll()
	{
		if(instances == null || instances.Length == 0) return;
		
		for(int i = 0; i < instances.Length; i++)
			instances[i].ChangeForUnit(IgCombat.instance.activeAlly);
	}
}
