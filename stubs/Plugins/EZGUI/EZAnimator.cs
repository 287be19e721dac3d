// Stand-in for EZAnimator (AnBSoft EZ GUI): the hidden object, made on demand and kept across level loads, whose Update runs every EZAnimation over game time (unscaled, so menus move while the game is paused).
using System.Collections.Generic;
using UnityEngine;

public class EZAnimator : MonoBehaviour
{
	static EZAnimator s_Instance;

	[System.NonSerialized] List<EZAnimation> animations = new List<EZAnimation>();

	public static EZAnimator instance
	{
		get
		{
			if(s_Instance == null)
			{
				GameObject go = new GameObject("EZAnimator");
				DontDestroyOnLoad(go);
				s_Instance = go.AddComponent<EZAnimator>();
			}
			return s_Instance;
		}
	}

	public static bool Exists()
	{
		return s_Instance != null;
	}

	public static int GetNumAnimations()
	{
		if(s_Instance == null)
			return 0;
		s_Instance.animations.RemoveAll(a => !a.Running);
		return s_Instance.animations.Count;
	}

	void Awake()
	{
		if(s_Instance == null)
			s_Instance = this;
	}

	void OnDestroy()
	{
		if(ReferenceEquals(s_Instance, this))
			s_Instance = null;
	}

	internal void AddAnimation(EZAnimation anim)
	{
		if(!animations.Contains(anim))
			animations.Add(anim);
	}

	void Update()
	{
		float dt = Time.unscaledDeltaTime;
		foreach(EZAnimation anim in animations.ToArray())
		{
			if(!anim.Step(dt))
				animations.Remove(anim);
		}
	}

	// Stops every animation of a subject (a GameObject, or a sprite or text on it), leaving it where it is
	public void Stop(object subject)
	{
		GameObject go = subject as GameObject;
		foreach(EZAnimation anim in animations.ToArray())
		{
			object animSubject = anim.GetSubject();
			Component component = animSubject as Component;
			if(ReferenceEquals(animSubject, subject) || (go != null && !ReferenceEquals(component, null) && component != null && component.gameObject == go))
			{
				anim.Stop();
				animations.Remove(anim);
			}
		}
	}
}
