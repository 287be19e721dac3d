/*
 * Runs a mission built around a container drop. Entering the switch trigger turns the camera to
 * the switch, and throwing the switch drops the container in a cutscene that kills every living
 * unit in its zone. If enemies die that way, the rest of the AI team is set to hunt around the
 * switch. Victory is checked on each death and skill use and needs canFinish, no enemies left and
 * the team alive; a fully dead team loses at the start of a turn. A closed container door marks
 * that the drop has happened, which OnDeserialized uses to restore the landed pose.
 */
using System;
using System.Collections;
using Ai = LORROTEC.FendeTia.Ai;

[SaveGameCoroutineSerialize]
public class SOMA_Mission_G10 : IgMissionScript
{
	public override IEnumerator OnMissionInit()
	{
        IgMissionScript.SpawnTeamUnit(spawnSunny);
		IgSingletonMonoBehaviour<IgGame>.i.selectedAllyUnit = IgMissionScript.SpawnTeamUnit(spawnValery);
		return null;
	}

	public override void OnGameEvent(IgGameEvent.Death e)
	{
		base.OnGameEvent(e);
		CheckFinal();
	}

	public void OnGameEvent(IgGameEvent.Trigger e)
	{
		if (e.enter && e.trigger == containerSwitch.trigger)
			IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraLookAt(containerSwitch));
	}

    public void OnGameEvent(IgGameEvent.Switch e)
    {
		if (e.swtch == containerSwitch)
		{
			// Hiding the switch and deactivating its trigger keep the drop from starting again.
			containerSwitch.Hide(false);
			containerSwitch.trigger.Deactivate();
			Exec(FallingContainerScene());
		}
    }

	System.Collections.IEnumerator FallingContainerScene()
	{
		using (new IgMissionScript.Cutscene(true))
		{
			var oldState = IgSingletonMonoBehaviour<IgCamera>.i.state;
			yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraLookAt(container.transform.position, 1f) &
				new IgCameraZoom(0f, 1f));
			// Decided before the fall from any living unit of either team inside the zone, and
			// saved so that a reload picks the same clip.
			killedAnyoneByContainer = HaveVictims();
			var animName = (killedAnyoneByContainer) ? fallName : fallNoBloodName;

			var fall = container.animation[animName];
			// endTime stays at the current time when the clip is missing, so the waits below end
			// at once.
			float endTime = UnityEngine.Time.time;
			if (fall != null)
			{
				container.animation.CrossFade(animName, 0.5f);
				endTime = UnityEngine.Time.time + fall.length;
			}

			bool boom = false;
            IgAnimationEventHandler.Subscribe(container, new Action<UnityEngine.AnimationEvent>(ev =>
            {
                if (ev.stringParameter == "kill")
                    boom = true;
                else if (ev.stringParameter == "effect")
                    containerFallEffect.transform.particleSystem.Play(true);
            }));

			// Continues at the clip's "kill" event, or at clip end if that event never fires.
			while (!boom && UnityEngine.Time.time < endTime)
				yield return null;

			IgTutorialHacks.blockHints = true;
			// The shadow zone added at mission start is removed once the container lands.
			IgSingletonMonoBehaviour<IgGame>.i.shadowmap.RemoveZone(containerShadowZone);

			// Loot in the container cells is raised by containerHeight (2.8) so it sits on top of
			// the container.
			foreach (IgCoord coord in containerZone.cells)
				IgSingletonMonoBehaviour<IgGame>.i.SetLootOffset(coord, containerHeight);

			var killedEnemies = KillByContainer();

			// AffectObjects on the zone runs once right after the kills and again after all units
			// go idle.
			IgSingletonMonoBehaviour<IgCombat>.i.AffectObjects(null, containerZone.cells, 0, true, null);
			yield return IgMissionScript.WaitForIdle();
			IgSingletonMonoBehaviour<IgCombat>.i.AffectObjects(null, containerZone.cells, 0, true, null);

			IgTutorialHacks.blockHints = false;
            if (killedEnemies)
                SetHunterMode();

			// The closed and locked door is the saved marker that the drop has happened.
			containerDoor.Close();
			containerDoor.Lock();

			// Waits out the rest of the clip and the particle effect before destroying the effect;
			// dialog2 plays only if an enemy was crushed.
			while (UnityEngine.Time.time < endTime)
				yield return null;
			while (containerFallEffect.transform.particleSystem.IsAlive(true))
				yield return null;

            IgUtils.SafeDestroy(ref containerFallEffect);

            if (killedEnemies)
                 yield return RandomSkipableDialog("soma_g10_dialog2");
            
            yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraChangeState(oldState));
		}
	}

	bool HaveVictims()
	{
		// Returns true at the first living unit found inside containerZone.
		foreach (IgUnit unit in IgUnit.units)
			if (unit.alive && containerZone.Check(unit.coord))
				return true;
		return false;
	}

	bool KillByContainer()
	{
		var killedEnemies = false;

		// Every unit in the zone gets a blood spot and its body buried, living or not. Only living
		// units get the splash, die with reason Container and play a die sound. Returns true only
		// when a killed unit's current team is AI.
		foreach (IgUnit unit in IgUnit.units)
		{
			if (containerZone.Check(unit.coord))
			{
				if (unit.alive)
				{
                    IgUtils.PlayGeometricEffect(unit, "Prefabs/FX/Hit/CHA_Blood_Splash_03_FX", "Hit_Container",
                        unit.position + new UnityEngine.Vector3(0f, 1f, 0f), UnityEngine.Vector3.zero, 2f);
					
                    unit.Kill(IgUnit.DieReason.Container, true);
					unit.resources.PlayDieSound();
					if (unit.team.isAITeam)
						killedEnemies = true;
				}
				unit.CreateBloodSpot(false);
                unit.BuryDeadBody(null, true, true);
			}
		}

		return killedEnemies;
	}

	void SetHunterMode()
	{
		// Skips dead units, units not on an AI team, and units with no AI or no perception. The
		// rest are escalated to ReadyToFight, get a suspicious point at the switch with 3 passed,
		// and keep their current position as their return point.
		foreach (IgUnit unit in IgUnit.units)
		{
			if (!unit.alive || !unit.team.isAITeam)
				continue;

			var ai = IgSingletonMonoBehaviour<IgAi>.i.GetUnitAIByIgUnit(unit);
			if (ai == null)
				continue;

			var perception = ai.Perception;
			if (perception == null)
				continue;

            perception.EscalateState(Ai.Units.PerceptionState.ReadyToFight);
			perception.AddSuspiciousPoint(containerSwitch.transform.position, 3);
			perception.SetReturnPoint(unit.position);
		}
	}

	[DoNotSerialize]
	object containerShadowZone;

	[DoNotSerialize]
    static readonly string fallName = "SEA_Falling_Container_fall";
	[DoNotSerialize]
    static readonly string fallNoBloodName = "SEA_Falling_Container_fall_noblood";
	[DoNotSerialize]
	const float containerHeight = 2.8f;

	public override IEnumerator OnMissionStart()
	{
		IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);
		// Shadow zone over the container cells, with 0.8 passed; the handle is kept for removal
		// after the drop and is not saved.
		containerShadowZone = IgSingletonMonoBehaviour<IgGame>.i.shadowmap.AddZone(containerZone.cells, 0.8f);

		using (new IgMissionScript.Cutscene(true))
		{
			yield return RandomSkipableDialog("soma_g10_dialog1");
			yield return IgMissionScript.LookAtTarget(container.transform.position);
		}

		ShowTask(IgLocTag.TASK_SOMA10_KILL_SURVIVE);
        // canFinish is set only after the intro, so CheckFinal cannot end the mission earlier. It
        // is cleared when victory starts, so victory runs once.
        canFinish = true;
		StartCombat();
	}

	protected override void OnDeserialized()
	{
		base.OnDeserialized();

		IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);
		// After loading a save taken after the drop, the container jumps to the last frame of the
		// clip that was chosen and the fall effect is destroyed.
		if (containerDoor.isClosed)
		{
            var animName = (killedAnyoneByContainer) ? fallName : fallNoBloodName;
            UnityEngine.AnimationState fall = container.animation[animName];
			if (fall != null)
			{
				container.animation.Stop();
				container.animation.Play(animName);
				fall.time = fall.length;
			}

            IgUtils.SafeDestroy(ref containerFallEffect);
		}
	}

	void CheckFinal()
	{
		if (!IgGame.isInstantiated)
			return;

		var team = IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam();
		if (canFinish && AllEnemiesIsDead(team) && IsTeamAlive())
		{
            canFinish = false;
			Exec(SimpleVictoryFinal("soma_g10_dialog3", null));
		}
	}

	public void OnGameEvent(IgGameEvent.SkillUse e)
	{
		CheckFinal();
	}

	public void OnGameEvent(IgGameEvent.StartTurn e)
	{
		// Defeat is checked at each turn start rather than on each death.
		if (IsCompletelyDead())
			DefeatMissionEnd();
	}
    
    [DoNotSerialize]
    public IgSpawn spawnSunny;
    [DoNotSerialize]
    public IgSpawn spawnValery;
    [DoNotSerialize]
    public IgSwitch containerSwitch;
    [DoNotSerialize]
    public UnityEngine.GameObject container;
    [DoNotSerialize]
    public UnityEngine.GameObject containerFallEffect;
	[DoNotSerialize]
	public IgZone containerZone;
	[DoNotSerialize]
	public IgDoor containerDoor;

	[Serialize]
	bool killedAnyoneByContainer = false;

    [Serialize]
    bool canFinish = false;
}
