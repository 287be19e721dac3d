using System;

using UnityEngine;

// Передает события анимации объекта подписчикам.
// События клипов вызывают OnAnimationEvent; смысл события - в его параметрах
public class IgAnimationEventHandler : MonoBehaviour
{
	event Action<AnimationEvent> handlers;

	public static void Subscribe(GameObject obj, Action<AnimationEvent> handler)
	{
		if(obj == null) return;
		IgAnimationEventHandler h = obj.GetComponentIfExist<IgAnimationEventHandler>();
		if(h == null)
			h = obj.AddComponent<IgAnimationEventHandler>();
		h.handlers += handler;
	}

	// Запускает частицы эффекта - потомка объекта с именем fxName
	public static void PlayFX(GameObject obj, string fxName)
	{
		GameObject fx = obj.FindChild(fxName);
		if(fx == null) return;
		Util.SetActiveRecursivelySafe(fx, true);
		foreach(ParticleSystem ps in fx.GetComponentsInChildren<ParticleSystem>(true))
			ps.Play();
	}

	// animation event
	public void OnAnimationEvent(AnimationEvent animEvent)
	{
		if(handlers != null)
			handlers(animEvent);
	}
}
