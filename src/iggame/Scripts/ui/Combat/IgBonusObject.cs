using UnityEngine;

// A bonus lying on the battlefield: it answers a tap with its animation and sound
public class IgBonusObject : MonoBehaviour
{
	public string tapAnimation = "tap";
	public AudioSource tapSound;

	public void OnTap()
	{
		Animation anim = GetComponent<Animation>();
		if (anim != null && anim.GetClip(tapAnimation) != null)
		{
			anim.Stop();
			anim.Play(tapAnimation);
		}
		if (tapSound != null && tapSound.clip != null)
			tapSound.Play();
	}
}
