using System.Collections.Generic;

using UnityEngine;

// Звуки модели по событиям анимации: PlayAudioSource / StopAudioSource.
// Событие называет объект модели со звуком (stringParameter); intParameter != 0 - звуки и его потомков
public class IgAudioSourceControl : MonoBehaviour
{
	// animation event: PlayAudioSource
	public void PlayAudioSource(AnimationEvent animEvent)
	{
		PlayAudioSourceImpl(transform, animEvent.animationState, animEvent.stringParameter, animEvent.intParameter, false);
	}

	// animation event: StopAudioSource
	public void StopAudioSource(AnimationEvent animEvent)
	{
		StopAudioSourceImpl(transform, animEvent.animationState, animEvent.stringParameter, animEvent.intParameter);
	}

	public static void PlayAudioSource(Transform root, string name, bool loop)
	{
		PlayAudioSourceImpl(root, null, name, 0, loop);
	}

	// loop - зациклить звук; иначе звук играет так, как настроен
	public static void PlayAudioSourceImpl(Transform root, AnimationState state, string name, int intParameter, bool loop)
	{
		foreach(AudioSource source in FindAudioSources(root, name, intParameter != 0))
		{
			if(loop)
				source.loop = true;
			source.Play();
		}
	}

	public static void StopAudioSourceImpl(Transform root, AnimationState state, string name, int intParameter)
	{
		foreach(AudioSource source in FindAudioSources(root, name, intParameter != 0))
			source.Stop();
	}

	static AudioSource[] FindAudioSources(Transform root, string name, bool recursive)
	{
		if(root == null) return new AudioSource[0];

		Transform t = string.IsNullOrEmpty(name) ? root : IgUtils.FindTransform(name, root);
		if(t == null) return new AudioSource[0];

		if(recursive)
			return t.GetComponentsInChildren<AudioSource>(true);

		AudioSource source = t.GetComponent<AudioSource>();
		return source != null ? new AudioSource[] { source } : new AudioSource[0];
	}
}
