using System.Linq;
using UnityEngine;
using Xunit;

public class UnitVisualsTests : GameTest
{
	// The clips of a character's body (art, a second long each here); idle, run and aim loop
	static readonly string[] clips = { "idle", "run", "aim_left", "aim_right", "idle_to_aim_left", "idle_to_aim_right", "aim_to_idle_left", "aim_to_idle_right", "primary", "hit_single", "die", "use", "special_idle_1", "special_idle_2" };

	static void GiveClips(Animation animation, params string[] names)
	{
		foreach(string clip in names)
		{
			// Each clip is added empty, keyed by its own name.
			animation.AddClip(new AnimationClip { name = clip }, clip);
			// The prefixes "aim_l" and "aim_r" match only aim_left and aim_right. The
			// idle_to_aim_* and aim_to_idle_* clips start otherwise and play once.
			if(clip == "idle" || clip == "run" || clip.StartsWith("aim_l") || clip.StartsWith("aim_r"))
				animation[clip].wrapMode = WrapMode.Loop;
		}
	}

	static string[] Playing(IgUnitAnimator animator)
	{
		// The enabled states are the ones playing, so comparing whole arrays demands exactly these
		// clips and no others.
		return animator.animation.Cast<AnimationState>().Where(a => a.enabled).Select(a => a.name).ToArray();
	}

	// Runs frames until the animator plays the clip (or two seconds of game time are gone)
	static void RunUntilPlaying(IgUnitAnimator animator, string clip)
	{
		// 60 frames are two seconds at this host's 30 frames per second.
		for(int frame = 0; frame < 60 && !animator.animation.IsPlaying(clip); ++frame)
			EngineHost.RunFrame();
	}

	// A soldier spawned with the body, weapon and animator of its ammunition: it stands idle, runs while it walks,
	// aims and shoots at a bandit, lowers its weapon, and dies more slowly than an enemy
	[Fact]
	public void SpawnedUnitIsDressedAndItsAnimatorFollowsItsActions()
	{
		// The clips go onto the loaded prefabs before anything spawns, so that the spawned bodies
		// carry them.
		GiveClips(((GameObject)Resources.Load("Prefabs/Characters/CHA_Assault_Body")).GetComponent<Animation>(), clips);
		GiveClips(((GameObject)Resources.Load("Prefabs/Characters/ENM_Bandit_Body")).GetComponent<Animation>(), clips);
		// One row of seven cells: the soldier stands at (0,0) and the bandit at (0,6).
		BattleScene level = new BattleScene(new[] { "......." });
		level.combat.OnStart("", 0);
		IgUnit unit = level.Spawn("CHA_Assault_1", level.game.GetPlayerTeam(), 0, 0);
		IgUnit bandit = level.Spawn("ENM_BanditHood", level.game.GetAITeam(), 0, 6);

		Assert.Same(unit.transform, unit.body.transform.parent);
		Assert.Equal("body", unit.body.name);
		Assert.Same(unit.body, unit.resources.bodyResources);
		Assert.Same(unit.animator, unit.body.GetComponent<IgUnitAnimator>());
		CapsuleCollider collider = unit.body.GetComponent<CapsuleCollider>();
		// A height of 2 with its centre at y 1 spans from the feet to 2 above them. The logic
		// bounds centre therefore sits 1 above the unit's position.
		Assert.Equal(2f, collider.height);
		Assert.Equal(new Vector3(0, 1, 0), collider.center);
		Assert.Equal(unit.position + new Vector3(0, 1, 0), unit.LogicBounds().center);
		Assert.NotNull(unit.body.GetComponent<AudioSource>());

		EngineHost.RunFrames(1);
		Assert.Equal(IgUnitAnimator.State.Idle, unit.animator.state);
		Assert.Equal(new[] { "idle" }, Playing(unit.animator));

		IgCombat.PathDetails path = new IgCombat.PathDetails();
		Assert.True(level.combat.BuildPath(unit, new IgCoord(0, 1), path));
		level.combat.TryFollowPath(unit, path);
		// Five frames into the walk the run is playing; 30 more frames finish the one-cell step.
		EngineHost.RunFrames(5);
		Assert.Equal(IgUnitAnimator.State.Run, unit.animator.state);
		Assert.Equal(new[] { "run" }, Playing(unit.animator));
		EngineHost.RunFrames(30);
		Assert.Equal(new IgCoord(0, 1), unit.coord);
		Assert.Equal(IgUnitAnimator.State.Idle, unit.animator.state);
		Assert.Equal(new[] { "idle" }, Playing(unit.animator));

		// the bandit stands ahead, out of its pistol's range (no return fire): the soldier raises its weapon to the
		// left, shoots, and keeps aiming
		Assert.True(level.combat.TryUseSkill(unit.parms.primary, bandit));
		EngineHost.RunFrames(1);
		Assert.Equal(IgUnitAnimator.State.IdleAim, unit.animator.state);
		Assert.Equal(IgUnitAnimator.AimSide.Left, unit.animator.aimSide);
		Assert.Equal(new[] { "idle_to_aim_left" }, Playing(unit.animator));
		RunUntilPlaying(unit.animator, "primary");
		Assert.Equal(new[] { "primary" }, Playing(unit.animator));
		RunUntilPlaying(unit.animator, "aim_left");
		EngineHost.RunFrames(30);
		Assert.Equal(new[] { "aim_left" }, Playing(unit.animator));
		Assert.Equal(3, bandit.health);

		unit.StopAiming();
		EngineHost.RunFrames(1);
		Assert.Equal(IgUnitAnimator.State.Idle, unit.animator.state);
		Assert.Equal(new[] { "aim_to_idle_left" }, Playing(unit.animator));
		RunUntilPlaying(unit.animator, "idle");
		Assert.Equal(new[] { "idle" }, Playing(unit.animator));

		// Both die on the same frame so their death clips can be compared. At speed 0.5 the
		// soldier's one-second clip lasts 60 frames and the bandit's lasts 30. At frame 46 only
		// the soldier is still dying, and by frame 76 neither is.
		unit.Kill(IgUnit.DieReason.Unknown);
		bandit.Kill(IgUnit.DieReason.Unknown);
		EngineHost.RunFrames(1);
		Assert.Equal(IgUnitAnimator.State.Dead, unit.animator.state);
		Assert.Equal(new[] { "die" }, Playing(unit.animator));
		Assert.Equal(0.5f, unit.body.animation["die"].speed);
		Assert.Equal(1f, bandit.body.animation["die"].speed);
		EngineHost.RunFrames(45);
		Assert.False(bandit.animator.IsPlayingDead());
		Assert.True(unit.animator.IsPlayingDead());
		EngineHost.RunFrames(30);
		Assert.False(unit.animator.IsPlayingDead());
		// Once the unit is dead its collider is off.
		Assert.False(collider.enabled);
	}

	// A body with its animator, as IgUnitResources builds one, with the clips given
	static IgUnitAnimator Body(params string[] names)
	{
		IgApp.SkipDefaultStart();
		GameObject body = new GameObject("body");
		GiveClips(body.AddComponent<Animation>(), names);
		IgUnitAnimator animator = body.AddComponent<IgUnitAnimator>();
		// The animator is switched to idle before the first frame runs.
		animator.SwitchToIdle();
		EngineHost.RunFrames(1);
		return animator;
	}

	// A hit plays its clip and goes back to the idle, but not on the dead; an attack without its clip takes the
	// skill's own clip or the use clip, and is no attack without any; a shot while aiming goes back to the aim
	[Fact]
	public void HitsAndAttacksPlayTheirClipsAndGoBack()
	{
		IgUnitAnimator animator = Body(clips);
		animator.PlayHit(false);
		EngineHost.RunFrames(1);
		Assert.Equal(new[] { "hit_single" }, Playing(animator));
		RunUntilPlaying(animator, "idle");
		Assert.Equal(new[] { "idle" }, Playing(animator));

		// Attack returns 1 when a clip is found and 0 when none is.
		Assert.Equal(1f, animator.Attack(IgSkill.Type.Primary, "p_assault_rifle"));
		Assert.Equal(new[] { "primary" }, Playing(animator));
		RunUntilPlaying(animator, "idle");
		Assert.Equal(IgUnitAnimator.State.Idle, animator.state);

		// This body has no "primary" clip. A clip named after the skill is taken first, and "use"
		// is the fallback, as for s_knife.
		IgUnitAnimator bare = Body("idle", "use", "s_grenade");
		Assert.Equal(1f, bare.Attack(IgSkill.Type.SecondaryA, "s_grenade"));
		Assert.Equal(new[] { "s_grenade" }, Playing(bare));
		RunUntilPlaying(bare, "idle");
		Assert.Equal(1f, bare.Attack(IgSkill.Type.SecondaryA, "s_knife"));
		Assert.Equal(new[] { "use" }, Playing(bare));
		RunUntilPlaying(bare, "idle");
		Assert.Equal(0f, Body("idle").Attack(IgSkill.Type.Primary, "p_assault_rifle"));

		// aimed to the right (the target on its right hand), the shot ends in the aim again
		Assert.Equal(1.2f, animator.Aim(0.5f, false), 3);
		RunUntilPlaying(animator, "aim_right");
		Assert.Equal(IgUnitAnimator.AimSide.Right, animator.aimSide);
		animator.Attack(IgSkill.Type.Primary, "p_assault_rifle");
		RunUntilPlaying(animator, "aim_right");
		Assert.Equal(new[] { "aim_right" }, Playing(animator));

		animator.PlayDead(false);
		EngineHost.RunFrames(1);
		// A hit on the dead leaves the die clip playing.
		animator.PlayHit(true);
		Assert.Equal(new[] { "die" }, Playing(animator));
	}

	// Standing idle a while (8 to 15 seconds) the unit plays one of its special idles and goes back to the idle;
	// not while they are disabled
	[Fact]
	public void SpecialIdlesComeAfterAWhileUnlessDisabled()
	{
		IgUnitAnimator animator = Body(clips);
		int special = 0;
		// 30 * 20 frames are 20 s. The special idle is expected between 8 s and 15 s, with a
		// little slack past 15.
		for(int frame = 0; frame < 30 * 20; ++frame)
		{
			EngineHost.RunFrame();
			if(animator.IsPlayingSpecialIdle())
			{
				++special;
				Assert.InRange(Time.time, 8f, 15.1f);
				// The loop breaks on the first special idle, so the count can only be 1.
				break;
			}
		}
		Assert.Equal(1, special);
		RunUntilPlaying(animator, "idle");
		Assert.Equal(new[] { "idle" }, Playing(animator));

		IgUnitAnimator calm = Body(clips);
		calm.DisableSpecialIdles();
		// For the disabled animator, every frame of the full 20 s is checked.
		for(int frame = 0; frame < 30 * 20; ++frame)
		{
			EngineHost.RunFrame();
			Assert.False(calm.IsPlayingSpecialIdle());
		}
	}

	// The FX of a model's animation events: particles played for the event's time, hidden once they are over; an
	// object shown for a while; the barrels of a minigun spinning up while it fires and slowing down after
	[Fact]
	public void FxPlayForTheirTimeAndStop()
	{
		IgApp.SkipDefaultStart();
		GameObject model = new GameObject("Turret");
		GameObject flame = new GameObject("FX_Flame");
		flame.transform.parent = model.transform;
		ParticleSystem particles = flame.AddComponent<ParticleSystem>();
		// This component hides the idle flame by the first frame, as the assert below shows.
		flame.AddComponent<IgDisableInactiveParticles>();
		GameObject light = new GameObject("Light");
		light.transform.parent = model.transform;
		EngineHost.RunFrames(1);
		Assert.False(flame.activeSelf);
		// The light starts hidden so that ActivateObject has something to show.
		light.SetActive(false);

		IgTurretEventHandler events = model.AddComponent<IgTurretEventHandler>();
		// The particles run for their floatParameter of 2 s: still playing at 45 frames, stopped
		// by 65. The light's 1 s shows it at 15 frames and hides it by 45.
		events.PlayParticles(new AnimationEvent { stringParameter = "FX_Flame", intParameter = 1, floatParameter = 2 });
		events.ActivateObject(new AnimationEvent { stringParameter = "Light", floatParameter = 1 });
		EngineHost.RunFrames(15);
		Assert.True(flame.activeSelf);
		Assert.True(particles.isPlaying);
		Assert.True(light.activeSelf);
		EngineHost.RunFrames(30);
		Assert.False(light.activeSelf);
		Assert.True(particles.isPlaying);
		EngineHost.RunFrames(20);
		Assert.False(particles.isPlaying);
		Assert.False(flame.activeSelf);

		GameObject gun = new GameObject("WPN_Minigun");
		IgSannyGunRotation rotation = gun.AddComponent<IgSannyGunRotation>();
		rotation.barrels = new GameObject("barrels").transform;
		rotation.barrels.parent = gun.transform;
		// The angle turned over one frame, divided by that frame's time, gives a speed in degrees
		// per second.
		System.Func<float> spin = () =>
		{
			float before = rotation.barrels.localEulerAngles.z;
			EngineHost.RunFrame();
			return IgMath.AngleDiff(before, rotation.barrels.localEulerAngles.z) / Time.deltaTime;
		};
		Assert.Equal(rotation.speedMin, spin(), 1);
		rotation.ChangeSpeed(true);
		EngineHost.RunFrames(30);
		Assert.Equal(rotation.speedMax, spin(), 1);
		rotation.ChangeSpeed(false);
		EngineHost.RunFrames(30);
		// Thirty frames after the slow-down the speed lies strictly between min and max, which
		// shows the slow-down is gradual. Four more seconds bring it back to min.
		Assert.InRange(spin(), rotation.speedMin + 1, rotation.speedMax - 1);
		EngineHost.RunFrames(30 * 4);
		Assert.Equal(rotation.speedMin, spin(), 1);
	}
}
