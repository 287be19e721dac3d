// Stand-in for WaitForAnimation (whydoidoit's Unity Serializer): a CoroutineReturn that is finished once an object's animation (a named one, or any) has stopped playing.
using UnityEngine;

public class WaitForAnimation : CoroutineReturn
{
	readonly GameObject go;
	readonly string name;

	public WaitForAnimation(GameObject go)
		: this(go, null)
	{
	}

	public WaitForAnimation(GameObject go, string name)
	{
		this.go = go;
		this.name = name;
	}

	public override bool finished
	{
		get
		{
			if(go == null)
				return true;
			Animation animation = go.animation;
			if(animation == null)
				return true;
			return string.IsNullOrEmpty(name) ? !animation.isPlaying : !animation.IsPlaying(name);
		}
		set
		{
		}
	}
}
