using UnityEngine;
using Xunit;

public class ResourcesTests : GameTest
{
	[Fact]
	public void WithoutBundlesResourcesLoadFromTheResourcesFolder()
	{
		IgApp.i.InitResources();
		EngineHost.RunFrames(10);
		Assert.True(IgResources.i.isReady);

		TextAsset data = IgResources.i.Load("Data/Localization/ENGLISH") as TextAsset;
		Assert.NotNull(data);
		Assert.NotEmpty(data.text);
		AudioClip clip = IgResources.i.Load("Sounds/Music/menu", typeof(AudioClip)) as AudioClip;
		Assert.NotNull(clip);
		Assert.Same(clip, IgResources.i.Load("Sounds/Music/menu", typeof(AudioClip)));

		// an unloaded asset is read anew the next time
		IgResources.i.Unload(clip);
		Assert.NotSame(clip, IgResources.i.Load("Sounds/Music/menu", typeof(AudioClip)));
		IgResources.i.Unload(null);

		Assert.Null(IgResources.i.Load("Data/NoSuchFile"));
		Assert.Null(IgResources.i.Instantiate("Prefabs/NoSuchPrefab"));
		Assert.Null(IgResources.i.Instantiate("Prefabs/NoSuchPrefab", Vector3.one, Quaternion.identity));
	}

	[Fact]
	public void SingletonWithoutItsPrefabIsMadeBare()
	{
		// IgGUISelection is made from "Prefabs/UI/IgGUISelection", which is art here
		IgGUISelection selection = IgGUISelection.i;
		Assert.NotNull(selection);
		Assert.Equal("IgGUISelection", selection.gameObject.name);
	}

	[Fact]
	public void FinishedEffectGoesBackToThePoolOrIsDestroyed()
	{
		MonoBehaviour owner = new GameObject("Unit").AddComponent<IgPreload.FakeBehaviour>();
		GameObject effect = new GameObject("Effect");
		effect.AddComponent<ParticleSystem>().Play();
		GameObject looping = new GameObject("Looping effect");
		ParticleSystem loop = looping.AddComponent<ParticleSystem>();
		loop.loop = true;
		loop.Play();

		owner.StartCoroutine(IgParticleUtils.DestroyWhenParticlesAndAnimationsEnds(effect, false, true));
		owner.StartCoroutine(IgParticleUtils.DestroyWhenParticlesAndAnimationsEnds(looping, false, true));
		EngineHost.RunFrames((int)(8f / EngineHost.frameTime));
		Assert.False(effect == null);

		// the effect did not come from the pool: it is destroyed, not kept
		EngineHost.RunFrames((int)(4f / EngineHost.frameTime));
		Assert.True(effect == null);
		Assert.False(looping == null);
	}
}
