/*
 * Runs a boss mission. After an intro over the container, play waits until no living AI unit of
 * squad "Alpha" remains. A cutscene then spawns the boss, opens the container, walks the boss out
 * through the door, locks the door behind it and activates the boss's assault AI. Boss events
 * (stage changes, damage, first attack) each start one cutscene, guarded by a wait flag that is
 * cleared before the cutscene starts so it never repeats. Victory needs both the opened container
 * and the last enemy's death. Dialog keys all pass through GetNovellDialog, and fields marked
 * Serialize carry progress across saved games.
 */
using System;
using System.Collections;
using Ai = LORROTEC.FendeTia.Ai;

[SaveGameCoroutineSerialize]
public class SAM_Mission_5 : IgMissionScript
{
    public override void OnGameEvent(IgGameEvent.Death e)
    {
        base.OnGameEvent(e);
        if (!IgGame.isInstantiated)
            return;
        // Victory is gated on containerDoorIsOpened. Killing every pirate before the boss has come
        // out takes the else branch instead, which starts the boss entrance once CheckPirates
        // finds no pirate left.
        if (containerDoorIsOpened && IsLastEnemyDied(e.victim, IgGame.i.GetPlayerTeam()))
            Exec(SimpleVictoryFinal(GetNovellDialog("dialog8"), "Somali_BOSS03"));
        else if (waitForKillPirates && !CheckPirates())
        {
            waitForKillPirates = false;
            StartCutScene(OnKillPirates());
        }
    }

    public void OnGameEvent(IgGameEvent.Damage e)
    {
        // Stage 3 can also start from damage: with maxHealth 200, a hit leaving health at 100 or
        // less qualifies, and so does armor reaching 0. It shares waitForStage3 with the stage-3
        // case below, so whichever comes first runs the cutscene and the other is ignored; this
        // path also shows the "Somali_BOSS02" art.
        if (waitForStage3 && e.target == boss && boss.alive && (boss.health <= boss.maxHealth / 2 || boss.actualArmor == 0))
        {
            waitForStage3 = false;
            StartCutScene(OnBossChangeState(true, GetNovellDialog("dialog7"), "Somali_BOSS02", true));
        }
    }

    public void OnGameEvent(IgGameEvent.SkillUse e)
    {
        // This handler and the Move handler below share waitForBossUseSkill, so the attack dialog
        // plays once, on the boss's first skill that is not of type Other or its first special
        // move, whichever comes first.
        if (waitForBossUseSkill && e.owner == boss && e.skill.type != IgSkill.Type.Other)
        {
            waitForBossUseSkill = false;
            StartCutScene(OnBossAttack());
        }
    }

    public void OnGameEvent(IgGameEvent.Move e)
    {
        if (waitForBossUseSkill && e.unit == boss && e.special)
        {
            waitForBossUseSkill = false;
            StartCutScene(OnBossAttack());
        }
    }

    public void OnGameEvent(IgGameEvent.BossChangeState e)
    {
        // Stages 1 and 2 only show dialog. Stage 3 also turns the boss toward a wall and plays its
        // transition animation, with no art.
        if (e.unit != boss || boss.dead)
            return;

        switch (e.stage)
        {
            case 1:
                if (waitForStage1)
                {
                    waitForStage1 = false;
                    StartCutScene(OnBossChangeState(false, GetNovellDialog("dialog5"), null, true));
                }
                break;
            case 2:
                if (waitForStage2)
                {
                    waitForStage2 = false;
                    StartCutScene(OnBossChangeState(false, GetNovellDialog("dialog6"), null, true));
                }
                break;
            case 3:
                if (waitForStage3)
                {
                    waitForStage3 = false;
                    StartCutScene(OnBossChangeState(true, GetNovellDialog("dialog7"), null, true));
                }
                break;
        }
    }

    IEnumerator OnKillPirates()
    {
        // Runs dialog2 and then the whole boss entrance inside one cutscene.
        using (new Cutscene(true))
        {
            yield return RandomSkipableDialog(GetNovellDialog("dialog2"));
            yield return OnBossAppearance();
        }
    }

	void OnOpenContaineDoor()
	{
		// Reached from the container's "open" animation event; applies AffectObjects to every cell
		// of the door zone.
		IgSingletonMonoBehaviour<IgCombat>.i.AffectObjects(null, containerDoorZone.cells, 0, true, null);
	}

    IEnumerator OnBossAppearance()
    {
        using (new Cutscene(true))
        {
            // The camera state is kept so the view can be put back after the entrance; the boss's
            // contour and flyouts stay hidden until then.
            var oldState = IgSingletonMonoBehaviour<IgCamera>.i.state;
            yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraLookAt(container.transform.position, 1f) &
                new IgCameraZoom(1f, 1f));
            boss = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(bossSpawn);
			boss.drawContour = false;
			boss.showFlyouts = false;
            // The two difficulty keys pick the boss upgrade for normal and hard; the first two
            // arguments are empty.
            UpgradeBoss(boss, string.Empty, string.Empty, "p_sam_boss_difficulty_normal", "p_sam_boss_difficulty_hard");
            yield return WaitUnitBusy(boss);

			// Animation events from the container clip play the hit effects for "fx1" to "fx3"
			// and, on "open", affect the door zone.
			IgAnimationEventHandler.Subscribe(container, ev =>
			{
				if (ev.stringParameter == "fx1")
				{
					IgAnimationEventHandler.PlayFX(container, "FX_Hit_1");
				}
				else if (ev.stringParameter == "fx2")
				{
					IgAnimationEventHandler.PlayFX(container, "FX_Hit_2");
				}
				else if (ev.stringParameter == "fx3")
				{
					IgAnimationEventHandler.PlayFX(container, "FX_Hit_3");
				}
				else if (ev.stringParameter == "open")
				{
					OnOpenContaineDoor();
				}
			});

			var open = container.animation[OpenContainerAnimation];
			// If the clip is missing, the container is hidden at once with no wait.
			if (open != null)
			{
				container.animation.CrossFade(OpenContainerAnimation, 0.5f);
                yield return new WaitForSeconds(open.length);
			}

			container.SetRenderableFalseRecursively();

			// The door is unlocked before Open, and the loop then polls each frame until isOpen
			// reports true.
			containerDoor.Unlock();
			containerDoor.Open();

			while (!containerDoor.isOpen)
				yield return null;
            
			// Set before the boss moves; from here on a Death event can end the mission.
			containerDoorIsOpened = true;

            // The boss walks to the first door-zone cell with a looping arms mixin. The script
            // waits for idle and then for the run clip to stop, so the mixin is removed only after
            // the walk has visibly ended.
            UnitWalk(boss, containerDoor.zone.cells[0]);
			boss.animator.PlayMixin("run_hands", "Chest_M", 1f, UnityEngine.WrapMode.Loop);

            while (!boss.isIdle) yield return null; 

            while (boss.body.animation.IsPlaying(IgUnitAnimator.a_run))
                yield return null;

            boss.animator.StopMixin("run_hands");

			// Closing and locking shuts the container again; the boss AI is then activated before
			// dialog3 plays.
			containerDoor.Close();
			containerDoor.Lock();

            (IgSingletonMonoBehaviour<IgAi>.i.GetUnitAIByIgUnit(boss) as Ai.Units.SamBossAssaultAi).Activate();
            yield return RandomSkipableDialogWithArt(GetNovellDialog("dialog3"), "Somali_BOSS01");

            yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraChangeState(oldState));
            boss.drawContour = true;
			boss.showFlyouts = true;

			// Clears phoenix resurrection for the player team once the entrance ends.
			IgSingletonMonoBehaviour<IgCombat>.i.ClearResurrectByPhoenix(IgGame.i.GetPlayerTeam());
        }
    }

	public void OnGameEvent(IgGameEvent.UnitInCell e)
	{
		// Reports the boss's cell to the assault AI only while the door is open, that is during
		// the walk out; the last argument is the negation of testMode.
		if (e.unit == boss && containerDoor.isOpen)
            Ai.Units.SamBossAssaultAi.BossInCell(e.newCell, boss, !testMode);
	}

    IEnumerator OnBossAttack()
    {
		// This coroutine is not wrapped in a Cutscene. It waits for all units to go idle and drops
		// the dialog if cutscenes are not allowed at that moment.
		yield return IgSingletonMonoBehaviour<IgGame>.i.WaitUnitsIdle();
		if (!canPlayCutScenes)
			yield break;

        yield return RandomSkipableDialog(GetNovellDialog("dialog4"));
    }

    IEnumerator OnBossChangeState(bool withAnimation, string dialog, string art, bool checkAlive)
    {
		// With checkAlive set, a boss that died before the coroutine ran gets no cutscene.
		if (checkAlive && boss.dead)
			yield break;

        using (new Cutscene(true))
        {
            var oldState = IgSingletonMonoBehaviour<IgCamera>.i.state;
			yield return IgSingletonMonoBehaviour<IgGame>.i.WaitUnitsIdle();
            yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraLookAt(boss, 1f) &
                new IgCameraZoom(0.8f, 1f));

            if (withAnimation)
            {
                float bestDirection;
                // If FindBestWall finds a direction, the boss faces a point 5 units along that yaw
                // and plays two special idles; otherwise it plays a single "transitional" idle in
                // place. Either way it waits to be idle first.
                if (Ai.Units.SamBossAssaultAi.FindBestWall(boss.coord, boss.angle, out bestDirection, false))
                {
                    boss.FaceTarget(boss.position + IgMath.YawToDirection(bestDirection) * 5f);

                    while (!boss.isIdle)
                        yield return null;

                    yield return Wait(boss.animator.PlaySpecialIdle("special_idle_1"));
                    yield return Wait(boss.animator.PlaySpecialIdle("special_idle_2"));
                }
                else
                {
                    while (!boss.isIdle)
                        yield return null;

                    yield return Wait(boss.animator.PlaySpecialIdle("transitional"));
                }
            }
            yield return RandomSkipableDialogWithArt(dialog, art);
            yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraChangeState(oldState));
        }
    }

    public override IEnumerator OnMissionStart()
    {
        IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);
        // testMode is cleared before the check. The test branch kills every living Alpha pirate,
        // skips dialogs, runs the boss entrance directly and marks the boss AI as in test mode.
        testMode = false;

        if (testMode)
        {
            skipAllDialogs = true;

            foreach (IgUnit u in IgUnit.units)
                if (u.originalTeam.isAITeam && u.alive && u.squad == PiratesSquad)
                    u.Kill(IgUnit.DieReason.Unknown, false);

            yield return OnBossAppearance();
            var baseAi = IgSingletonMonoBehaviour<IgAi>.i.GetUnitAIByIgUnit(boss) as Ai.Units.SamBossAssaultAi;
            baseAi.testMode = true;
        }
        else
        {
            using (new Cutscene(true))
            {
                yield return RandomSkipableDialog(GetNovellDialog("dialog1"));
                var oldState = IgSingletonMonoBehaviour<IgCamera>.i.state;
                yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraLookAt(container.transform.position, 1f) &
                    new IgCameraZoom(1f, 1f));
                yield return Wait(2f);
                // If pirates are still alive, the Death handler runs the entrance later; otherwise
                // it runs now, inside this cutscene, before the camera is restored.
                waitForKillPirates = CheckPirates();
                if (!waitForKillPirates)
                    yield return OnBossAppearance();
                yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraChangeState(oldState));
            }
        }
        // The task and combat start in both branches, after the intro.
        ShowTask(IgLocTag.TASK_SOMA4_KILL_ENEMIES);
        StartCombat();
    }

    public override IEnumerator OnMissionEnd()
    {
        // On victory only: a fade-out overlay, sound effects stopped, a 2 second pause, dialog9,
        // then a short pause.
        if (IgGame.i.gameState == IgGameState.VICTORY)
        {
            IgUtils.InstantiatePrefab("Prefabs/UI/MissionFadeOut", "fadeout", IgSingletonMonoBehaviour<IgCombatUI>.i.gameObject, false);
            IgAudioManager.i.StopSfxSounds();
            yield return Wait(2f);
            yield return RandomSkipableDialog(GetNovellDialog("dialog9"));
            yield return Wait(0.5f);
        }

        base.OnMissionEnd();
    }

    public override IEnumerator OnTurnStart(int turn, IgTeam team)
    {
        StartTurn();
        return null;
    }

    bool CheckPirates()
    {
        // Returns true at the first living unit whose original team is AI and whose squad is
        // "Alpha"; returns false when there is none, including an empty unit list.
        foreach (IgUnit unit in IgUnit.units)
            if (unit.originalTeam.isAITeam && unit.alive && unit.squad == PiratesSquad)
                return true;
        return false;
    }

    protected override void OnDeserialized()
    {
        // testMode is marked DoNotSerialize, so it is reset here.
        testMode = false;
        base.OnDeserialized();
        // A save made after the door opened restores the container to the last frame of its open
        // clip and hides it, as OnBossAppearance had left it.
        if (containerDoorIsOpened)
        {
            var open = container.animation[OpenContainerAnimation];
            if (open != null)
            {
                container.animation.Stop();
                container.animation.Play(OpenContainerAnimation);
                open.time = open.length;
            }
            container.SetRenderableFalseRecursively();
        }
    }

    protected virtual string GetNovellDialog(string part)
    {
        // For example "dialog3" becomes "soma5_dialog3"; a subclass can override the prefix.
        return "soma5_"+part;
    }

    [DoNotSerialize]
    private const string OpenContainerAnimation = "bosscontainer_die";
    [DoNotSerialize]
    private const string PiratesSquad = "Alpha";

	[UnityEngine.SerializeField, DoNotSerialize]
	IgSpawn bossSpawn;
    [Serialize]
    IgUnit boss;
	[Serialize]
	bool waitForKillPirates = false;
	[Serialize]
	bool containerDoorIsOpened = false;

	[DoNotSerialize]
	public UnityEngine.GameObject container;
    [DoNotSerialize]
    public IgDoor containerDoor;
	[DoNotSerialize]
	public IgZone containerDoorZone;

    [DoNotSerialize]
    public bool testMode = false;
    /// <summary>
    /// Each wait flag starts true and is cleared on first use, so its cutscene plays at most once
    /// per mission, including after loading, since the flags are serialized.
    /// </summary>
    [Serialize]
    bool waitForStage1 = true;
    [Serialize]
    bool waitForStage2 = true;
    [Serialize]
    bool waitForStage3 = true;
    [Serialize]
    bool waitForBossUseSkill = true;
}
