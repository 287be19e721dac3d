using UnityEngine;
using Xunit;

public class ResourcesTests : GameTest
{
	/// <summary>
	/// Only a host to run the coroutines on.
	/// </summary>
	class Unit : MonoBehaviour
	{
	}

	[Fact]
	public void WithoutBundlesResourcesLoadFromTheResourcesFolder()
	{
		IgApp.i.InitResources();
		// Ten frames let the resources finish starting before isReady is read.
		EngineHost.RunFrames(10);
		Assert.True(IgResources.i.isReady);

		TextAsset data = IgResources.i.Load("Data/Localization/ENGLISH") as TextAsset;
		Assert.NotNull(data);
		Assert.NotEmpty(data.text);
		AudioClip clip = IgResources.i.Load("Sounds/Music/menu", typeof(AudioClip)) as AudioClip;
		Assert.NotNull(clip);
		IgResources.i.Unload(clip);
		// Unloading null is tolerated.
		IgResources.i.Unload(null);
		// An unloaded clip can be loaded again.
		Assert.NotNull(IgResources.i.Load("Sounds/Music/menu", typeof(AudioClip)));

		// A missing path gives null rather than throwing.
		Assert.Null(IgResources.i.Load("Data/NoSuchFile"));
		Assert.Null(IgResources.i.Instantiate("Prefabs/NoSuchPrefab"));
		Assert.Null(IgResources.i.Instantiate("Prefabs/NoSuchPrefab", Vector3.one, Quaternion.identity));
	}

	[Fact]
	public void SingletonWithoutItsPrefabIsMadeBare()
	{
		// IgGUISelection is made from the prefab "Prefabs/UI/IgGUISelection", which is not shipped
		IgGUISelection selection = IgGUISelection.i;
		Assert.NotNull(selection);
		Assert.Equal("IgGUISelection", selection.gameObject.name);
	}

	[Fact]
	public void FinishedEffectNotFromThePoolIsDestroyedWhenReturned()
	{
		Unit owner = new GameObject("Unit").AddComponent<Unit>();
		GameObject effect = new GameObject("Effect");
		effect.AddComponent<ParticleSystem>().Play();
		GameObject looping = new GameObject("Looping effect");
		ParticleSystem loop = looping.AddComponent<ParticleSystem>();
		loop.loop = true;
		loop.Play();

		owner.StartCoroutine(IgParticleUtils.DestroyWhenParticlesAndAnimationsEnds(effect, false, true));
		owner.StartCoroutine(IgParticleUtils.DestroyWhenParticlesAndAnimationsEnds(looping, false, true));
		// The frame count covers eight seconds, after which the plain effect still exists.
		EngineHost.RunFrames((int)(8f / EngineHost.frameTime));
		Assert.False(effect == null);

		// the effect did not come from the pool: it is destroyed, not kept; a looping one is left playing
		EngineHost.RunFrames((int)(4f / EngineHost.frameTime));
		Assert.True(effect == null);
		Assert.False(looping == null);
	}
}
