/*
 * A console model that is switched on or off, either by activating and deactivating its objects or
 * by playing start and stop animations. After the start animation ends, an idle animation follows.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("IG/Terminal Console")]
public class IgTerminalConsole : MonoBehaviour
{
	public enum Mode
	{
		Activable,
		Animable
	}
	
	[SerializeField] Mode mode;
	
	[SerializeField] string stopAnimation;
	[SerializeField] string startAnimation;
	[SerializeField] string idleAnimation;
	
	/// <summary>
	/// Null until the first Switch call, so that first call always applies. Later calls with the
	/// same value are ignored.
	/// </summary>
	bool? activated;

	public void Switch(bool on)
	{
		if(activated.HasValue && activated == on)
			return;
		activated = on;
		switch(mode)
		{
		case Mode.Activable:
			Util.SetActiveRecursivelySafe(gameObject, on);
			break;
		case Mode.Animable:
			Animation a = GetComponentInChildren<Animation>();
			if(a != null)
			{
				string animName = on ? startAnimation : stopAnimation;
				if(!string.IsNullOrEmpty(animName))
				{
					a.Play(animName);
					if(on)
						StartCoroutine("SwitchToIdle");
					else
						StopCoroutine("SwitchToIdle");
				}
			}
			break;
		}
	}
	
	IEnumerator SwitchToIdle()
	{
		Animation anim = GetComponentInChildren<Animation>();
		// Polls each frame until the start animation stops, then plays the idle animation if one
		// is named.
		while(!string.IsNullOrEmpty(startAnimation) && anim != null && anim.IsPlaying(startAnimation))
			yield return null;
		if(!string.IsNullOrEmpty(idleAnimation) && anim != null)
			anim.Play(idleAnimation);
	}
}
