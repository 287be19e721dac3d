// Stand-in for AutoSpriteBase (AnBSoft SpriteManager 2 / EZ GUI): a sprite whose named states (TextureAnims) become its animations; playing one sets its UVs.
using System;
using UnityEngine;

public abstract class AutoSpriteBase : SpriteBase
{
	[HideInInspector] public UVAnimation[] animations;
	public int defaultAnim;
	public bool playAnimOnStart;
	[SerializeField] protected int curAnimIndex;

	public abstract TextureAnim[] States { get; set; }

	protected override void Awake()
	{
		base.Awake();
		BuildAnimations();
	}

	protected void BuildAnimations()
	{
		if(animations != null && animations.Length > 0)
			return;
		TextureAnim[] states = States;
		int count = states == null ? 0 : states.Length;
		animations = new UVAnimation[count];
		for(int i = 0; i < count; i++)
			animations[i] = states[i] == null ? new UVAnimation(null, i, null) : states[i].ToUVAnimation(i);
	}

	public override void Start()
	{
		bool first = !m_started;
		base.Start();
		if(first && playAnimOnStart && animations != null && defaultAnim >= 0 && defaultAnim < animations.Length)
			PlayAnim(defaultAnim);
	}

	public int CurAnimIndex
	{
		get { return curAnimIndex; }
	}

	public override void PlayAnim(UVAnimation anim)
	{
		if(anim != null && anim.index >= 0)
			curAnimIndex = anim.index;
		base.PlayAnim(anim);
	}

	public void PlayAnim(int index)
	{
		BuildAnimations();
		if(animations == null || index < 0 || index >= animations.Length)
			return;
		curAnimIndex = index;
		base.PlayAnim(animations[index]);
	}

	public void PlayAnim(string name)
	{
		int index = GetStateIndex(name);
		if(index >= 0)
			PlayAnim(index);
	}

	// Shows a state at once, without running its animation
	public virtual void SetState(int index)
	{
		PlayAnim(index);
		animating = false;
	}

	public void SetState(string name)
	{
		int index = GetStateIndex(name);
		if(index >= 0)
			SetState(index);
	}

	public int GetStateIndex(string name)
	{
		BuildAnimations();
		if(animations == null)
			return -1;
		for(int i = 0; i < animations.Length; i++)
		{
			if(animations[i] != null && animations[i].name == name)
				return i;
		}
		return -1;
	}

	public override void Copy(SpriteRoot s)
	{
		base.Copy(s);
		AutoSpriteBase other = s as AutoSpriteBase;
		if(other == null)
			return;
		defaultAnim = other.defaultAnim;
		playAnimOnStart = other.playAnimOnStart;
		curAnimIndex = other.curAnimIndex;
		if(other.animations != null)
		{
			animations = new UVAnimation[other.animations.Length];
			for(int i = 0; i < animations.Length; i++)
				animations[i] = other.animations[i] == null ? null : other.animations[i].Clone();
		}
	}
}
