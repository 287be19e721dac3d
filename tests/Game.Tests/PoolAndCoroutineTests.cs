using System.Collections;
using UnityEngine;
using Xunit;

public class PoolAndCoroutineTests : GameTest
{
	class Waiter : MonoBehaviour
	{
		public bool done;

		public IEnumerator WaitThenMark(float period)
		{
			yield return StartCoroutine(IgCoroutineHelper.Wait(period));
			done = true;
		}
	}

	[Fact]
	public void PoolTagsAnObjectWithItsPrefabOnce()
	{
		GameObject obj = new GameObject("Bullet");
		Assert.Null(IgObjectFromPool.PrefabName(obj));
		IgObjectFromPool.Add(obj, "Prefabs/Bullet");
		IgObjectFromPool.Add(obj, "Prefabs/Rocket");
		Assert.Equal("Prefabs/Rocket", IgObjectFromPool.PrefabName(obj));
		Assert.Single(obj.GetComponents<IgObjectFromPool>());
	}

	[Fact]
	public void CoroutineHelperWaitHoldsForItsPeriod()
	{
		Waiter waiter = new GameObject("Waiter").AddComponent<Waiter>();
		waiter.StartCoroutine(waiter.WaitThenMark(1f));
		EngineHost.RunFrames((int)(0.9f / EngineHost.frameTime));
		Assert.False(waiter.done);
		EngineHost.RunFrames((int)(0.2f / EngineHost.frameTime));
		Assert.True(waiter.done);
	}
}
