/*
 * Runs a scripted boss fight against the unit spawned as moro. Serialized flags such as
 * flameTurrets1Activated record which phases have started; trigger, damage and death events set
 * them, and OnDeserialized uses them to rebuild the scene after a load. Each AI turn can fire a
 * nova, age rocket drop objects, fire a rocket volley and fire the machinegun. Each player turn
 * flips the attack side, switches the burning flamethrower, retargets the machinegun and picks new
 * rocket targets. rocketsTargets holds graph node indices, with -1 as an empty slot. Its length is
 * the rocket count, which also sets how long dropped rocket parts last.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

[SaveGameCoroutineSerializeAttribute()]
public class KNDR_Mission_5 : IgMissionScript
{
	[Serialize] IgUnit moro;
	/// <summary>
	/// Starts with one empty slot. IncreaseRockets appends slots, SelectRocketTargets fills -1
	/// slots, and RocketsAttack resets every slot to -1 after firing.
	/// </summary>
	[Serialize] int[] rocketsTargets = { -1 };
	/// <summary>
	/// Filled by ActivateFlameTurrets. When any of these units dies before the flamethrowers are
	/// on, the flamethrowers start early, and OnDeserialized restores their pose or death FX.
	/// </summary>
	[Serialize] List<IgUnit> turretUnits = new List<IgUnit>();

	[DoNotSerialize] [SerializeField] IgSpawn moroSpawn;

	[DoNotSerialize] public IgCellTrigger trigger1;
	[DoNotSerialize] public IgCellTrigger triggerA;
	[DoNotSerialize] public IgCellTrigger trigger2;

	/// <summary>
	/// Each Activated flag makes its phase one-shot, because events check it before starting the
	/// phase. Because it is serialized, the scene can be rebuilt after a load.
	/// </summary>
	[Serialize] bool flameTurrets1Activated;
	[DoNotSerialize] public FlameTurret flameTurret1Left;
	[DoNotSerialize] public FlameTurret flameTurret1Right;

	[Serialize] bool flameTurrets2Activated;
	[DoNotSerialize] public FlameTurret flameTurret2Left;
	[DoNotSerialize] public FlameTurret flameTurret2Right;

	[Serialize] bool flameThrowersActivated;
	[DoNotSerialize] public FlameThrower flameThrowerLeft;
	[DoNotSerialize] public FlameThrower flameThrowerRight;

	[Serialize] bool machinegunActivated;
	[DoNotSerialize] public IgZone[] machinegunZoneLeft;
	[DoNotSerialize] public GameObject machinegunLocatorLeft;
	[DoNotSerialize] public IgZone[] machinegunZoneRight;
	[DoNotSerialize] public GameObject machinegunLocatorRight;
	[DoNotSerialize] public AnimationCurve introZoom;

	[Serialize] bool barrierActivated;
	[DoNotSerialize] public IgDoor barrier;
	[DoNotSerialize] public IgZone barrierZone;
	[DoNotSerialize] public IgCellTrigger barrierTrigger;

	[Serialize] bool rocketsActivated;
	[DoNotSerialize] public IgZone rocketsZone;

	/// <summary>
	/// One-shot milestones. Once rockets are active, each adds exactly one rocket slot the first
	/// time it happens in OnMoroDamage.
	/// </summary>
	[Serialize] bool moroFirstBlood = false;
	[Serialize] bool moroLossArmor = false;
	[DoNotSerialize] public IgZone moroNovaZone;
	[DoNotSerialize] readonly IgNovaAttack nova = new IgNovaAttack();
	[Serialize] bool novaActivated;
	/// <summary>
	/// Cycles 1, 2, 0 on AI turns once the nova is active. The nova fires on the non-zero values,
	/// so it fires on two of every three AI turns.
	/// </summary>
	[Serialize] int novaTurnCounter;

	enum AttackSide
	{
		Left,
		Right,
	}

	/// <summary>
	/// Flipped at the start of every non-AI turn. The flamethrower side is derived as its opposite,
	/// so the machinegun and the burning flamethrower are always on different sides.
	/// </summary>
	[Serialize] AttackSide machinegunAttackSide = AttackSide.Left;

	/// <summary>
	/// Example: machinegunAttackSide Left gives flamethrowerAttackSide Right, so activeFlameThrower
	/// is flameThrowerRight and inactiveFlameThrower is flameThrowerLeft.
	/// </summary>
	[DoNotSerialize] AttackSide flamethrowerAttackSide { get { return machinegunAttackSide == AttackSide.Left ? AttackSide.Right : AttackSide.Left; } }
	[DoNotSerialize] FlameThrower activeFlameThrower { get { return flamethrowerAttackSide == AttackSide.Right ? flameThrowerRight : flameThrowerLeft; } }
	[DoNotSerialize] FlameThrower inactiveFlameThrower { get { return flamethrowerAttackSide == AttackSide.Right ? flameThrowerLeft : flameThrowerRight; } }

	/// <summary>
	/// Where checked, true skips the camera moves, special idles and dialogs. It is not serialized.
	/// </summary>
	[DoNotSerialize] bool fastMode = false;

	/// <summary>
	/// Cleared at every turn start. It limits the nova return fire in OnMoroDamage to once per
	/// turn.
	/// </summary>
	[Serialize] bool wasReturnFire;

	/// <summary>
	/// Return fire is used in every game mode except Tactics.
	/// </summary>
	bool NeedReturnFire()
	{
		return IgGameMode.gameMode != IgGameMode.Mode.Tactics;
	}

	public override IEnumerator OnMissionInit()
	{
		yield return base.OnMissionInit();

		// Every later step, including events and OnDeserialized, reads moro from this serialized
		// field.
		moro = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(moroSpawn);

		if (moro != null && moro.animator != null)
		{
			moro.animator.disableSpecialIdle += this;
		}
	}

	public override IEnumerator OnMissionStart()
	{
		IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);

		using (new IgMissionScript.Cutscene(false))
		{
			yield return Wait(0.1f);

            // Starts the "in" clip, lets two frames pass, then samples and stops it. This freezes
            // moro in that pose while the camera approaches; the full clip plays later.
            moro.body.animation.Play("in");
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            moro.body.animation.Sample();
            moro.body.animation.Stop();

            // Saved so the camera can return to the player's view after the intro zoom.
            IgCamera.State camState = IgCamera.i.state;

			if (!fastMode)
			{
				// Zooms to the value of the curve's first key, so the later
				// IgCameraZoomFn(introZoom) starts from the same zoom without a jump.
				yield return IgCamera.i.AddThread
				(
						new IgCameraLookAt(moro, 1)
						& new IgCameraZoom(introZoom[0].value, 1)
				);
				yield return Wait(0.5f);
			}

			yield return PlayAnimation(moro.body, "in");
			// Not awaited, so idle starts looping while the cutscene continues.
			PlayAnimation(moro.body, "idle");

			if (!fastMode)
			{
				yield return IgCamera.i.AddThread(new IgCameraZoomFn(introZoom));
				yield return IgCamera.i.AddThread(new IgCameraChangeState(camState));
			}

			if (!fastMode)
			{
				Phrase[] phrases;
                // When CheckRandomDialogRegim holds, the lines come from the set named
                // kndr5_dialog1; otherwise the five fixed phrases are used.
                if (CheckRandomDialogRegim())
                {
                    phrases = RandomDialogPhrases("kndr5_dialog1");
                }
                else
                {
                    phrases = new Phrase[]
                    {
                        new Phrase(teddyDlg, IgLocTag.DLG_KNDR_MISSION_5_A_TEDDY),
                        new Phrase(cactusDlg, IgLocTag.DLG_KNDR_MISSION_5_A_CACTUS),
				        new Phrase(sunnyDlg, IgLocTag.DLG_KNDR_MISSION_5_A_SUNNY),
				        new Phrase(bucketDlg, IgLocTag.DLG_KNDR_MISSION_5_A_BUCKET),
                        new Phrase(roseDlg, IgLocTag.DLG_KNDR_MISSION_5_A_ROSE),
                    };
                }
				yield return SkipableDialogWithArt("Moro1", phrases);
			}

			IgMissionScript.UpgradeBoss(moro, string.Empty, string.Empty, "p_kor_boss_difficulty_normal", "p_kor_boss_difficulty_hard");

			// Waits for moro to stop being busy before showing the task. The task names the
			// ShowMoro coroutine, which points the camera at moro.
			yield return WaitUnitBusy(moro);
			ShowTask(IgLocTag.TASK_KNDR_MISSION_5_01, "ShowMoro");
		}

		// Runs after the Cutscene using block has closed.
		StartCombat();
	}

	IEnumerator ShowMoro()
	{
		yield return LookAtTarget(moro);
	}

	public override IEnumerator OnTurnStart(int turn, IgTeam team)
	{
		// Moro's turn logic finishes completely before StartTurn hands control on.
		yield return OnMoroTurnStart(turn, team);
		StartTurn();
	}

	protected IEnumerator OnMoroTurnStart(int turn, IgTeam team)
	{
		wasReturnFire = false;

		if (team.isAITeam)
		{
			if (novaActivated && IgGame.i.gameState == IgGameState.COMBAT)
			{
				// Trace from 0: the first AI turn gives 1 and fires, the second gives 2 and fires,
				// the third gives 0 and skips.
				novaTurnCounter = (novaTurnCounter + 1) % 3;
				if (novaTurnCounter != 0)
					yield return Exec(NovaAttack());
			}

			// Ages existing rocket parts before this turn's volley. Parts that RocketsAttack drops
			// below keep their full turn count until the next AI turn.
			ProcessRocketParts();

			if (rocketsActivated && IgGame.i.gameState == IgGameState.COMBAT)
			{
				yield return Exec(RocketsAttack());
			}

			if (machinegunActivated && IgGame.i.gameState == IgGameState.COMBAT)
			{
				yield return Exec(MachinegunAttack());
			}
		}
		else
		{
			// Flipping here also flips the flamethrower side. SwitchFlameThrower then moves the
			// fire to the new side, and SetupMachinegunZone aims the next AI-turn burst at the
			// other side.
			if (machinegunAttackSide == AttackSide.Left)
				machinegunAttackSide = AttackSide.Right;
			else
				machinegunAttackSide = AttackSide.Left;

			if (flameThrowersActivated && IgGame.i.gameState == IgGameState.COMBAT)
			{
				yield return Exec(SwitchFlameThrower());
			}

			if (machinegunActivated)
			{
				SetupMachinegunZone();
			}

			// Picks targets for the empty slots and highlights them, then restores the zoom. The
			// highlighted cells are hit on the next AI turn.
			if (rocketsActivated && IgGame.i.gameState == IgGameState.COMBAT)
			{
				using (new Cutscene())
				{
					SelectRocketTargets();
					var origZoom = IgCamera.i.state.zoom;
					yield return Exec(ShowRocketTargets(0));
					yield return IgCamera.i.AddThread(new IgCameraZoom(origZoom));
				}
			}
		}
	}

	/// <summary>
	/// Any turret unit's death starts the flamethrowers if they are not yet on. Any player death
	/// runs the dialog and defeat check, and moro's death runs Final.
	/// </summary>
	public override void OnGameEvent(IgGameEvent.Death e)
	{
		if (turretUnits.Contains(e.victim) && !flameThrowersActivated)
			Exec(ActivateFlameThrowers());

		if (e.victim.originalTeam.isPlayerTeam)	Exec(OnPlayerUnitDie());

		if (e.victim == moro) Exec(Final());
	}

	/// <summary>
	/// Each trigger starts its phase only once, guarded by its flag. The entering unit's path is
	/// interrupted so it stops at the trigger while the cutscene plays.
	/// </summary>
	public void OnGameEvent(IgGameEvent.Trigger e)
	{
		if (e.enter)
		{
			if (e.trigger == trigger1 && !flameTurrets1Activated)
			{
				e.unit.InterruptFollowPath();
				Exec(ActivateFlameTurrets1());
			}
			if (e.trigger == triggerA && !flameTurrets2Activated)
			{
				e.unit.InterruptFollowPath();
				Exec(ActivateFlameTurrets2());
			}
			if (e.trigger == trigger2 && !flameThrowersActivated)
			{
				e.unit.InterruptFollowPath();
				Exec(ActivateFlameThrowers());
			}
			if (e.trigger == barrierTrigger && !barrierActivated)
			{
				e.unit.InterruptFollowPath();
				Exec(ActivateBarrierCutscene());
			}
		}
	}

	public void OnGameEvent(IgGameEvent.UnitInCell e)
	{
		// Damage is applied on each entry into a cell of the burning flamethrower's zone, not only
		// at the mass burn.
		if (flameThrowersActivated && activeFlameThrower.zone.Check(e.newCell))
		{
			DoFlameThrowerDamage(e.unit);
		}
	}

	public void OnGameEvent(IgGameEvent.Damage e)
	{
		// Every player hit on a living moro goes to OnMoroDamage, which may add rockets, close the
		// barrier or return fire.
		if (moro.alive && e.target == moro && e.attacker != null && e.attacker.team.isPlayerTeam)
		{
			Exec(OnMoroDamage(e.attacker));
		}

		// The nova switches on permanently on the first player hit with nonzero e.hp, if moro
		// still has armor or the attacker is within Manhattan distance 3 of moro's nearest zone
		// cell. Example: armor 0 and distance 4 leaves it off.
		if (moro.alive && !novaActivated && e.target == moro && e.attacker != null && e.attacker.team.isPlayerTeam && e.hp != 0)
		{
			if (moro.actualArmor > 0 || moro.unitZone.NearestManhattan(e.attacker.coord).ManhattanDistance(e.attacker.coord) <= 3)
				novaActivated = true;
		}
	}

	IEnumerator OnMoroDamage(IgUnit attacker)
	{
		if (moro.dead)
			yield break;

		// The barrier closes when moro is hit from inside barrierZone, once only.
		var activateBarrier = barrierZone.Check(attacker.coord) && !barrierActivated;
		var increaseRockets = 0;
		bool pr = false;

		// A hit that both draws first blood and strips the last armor gives increaseRockets 2. pr
		// is set only for the armor loss and selects the extra dialog in IncreaseRockets.
		if (rocketsActivated)
		{
			if (!moroFirstBlood)
			{
				moroFirstBlood = true;
				++increaseRockets;
			}

			if (moro.actualArmor == 0 && !moroLossArmor)
			{
				moroLossArmor = true;
				++increaseRockets;
				pr = true;
			}
		}


		if (activateBarrier || (increaseRockets > 0))
		{
			using (new Cutscene())
			{
				var state = IgCamera.i.state;

				if (increaseRockets > 0)
					yield return Exec(IncreaseRockets(increaseRockets, pr));

				if (activateBarrier)
					yield return Exec(ActivateBarrier());

				yield return IgCamera.i.AddThread(new IgCameraChangeState(state));
			}
		}

		// At most one return-fire nova per turn, and only when the attacker stands inside
		// moroNovaZone.
		if (NeedReturnFire() &&  !wasReturnFire && moroNovaZone.Check(attacker.coord))
		{
			wasReturnFire = true;
			using (new Cutscene())
				yield return Exec(NovaAttack());
		}
	}

	/// <summary>
	/// The first turret pair also switches rockets on. Targets are chosen and shown right away, so
	/// the first volley can come on the next AI turn.
	/// </summary>
	IEnumerator ActivateFlameTurrets1()
	{
		using (new Cutscene())
		{
			flameTurrets1Activated = true;

			rocketsActivated = true;

			var state = IgCamera.i.state;
			yield return Exec(ActivateFlameTurrets(new FlameTurret[] { flameTurret1Left, flameTurret1Right }));

			if (!fastMode)
			{
				yield return IgCamera.i.AddThread
				(
							  new IgCameraLookAt(moro, 1)
							& new IgCameraZoom(0.6f, 1)
				);

                if (CheckRandomDialogRegim())
                {
                    yield return RandomSkipableDialog("kndr5_dialog2");
                }
                else
                {
                    yield return SkipableDialog(new Phrase(moroDlg, IgLocTag.DLG_KNDR_MISSION_5_B_MORO));
                }
				yield return Wait(moro.animator.PlaySpecialIdle(1));
			}

			SelectRocketTargets();
			yield return Exec(ShowRocketTargets(0));

			yield return IgCamera.i.AddThread(new IgCameraChangeState(state));
		}
	}

	/// <summary>
	/// The second turret pair switches the machinegun on. The zone is set here so the first AI-turn
	/// burst has a target before any player turn has run SetupMachinegunZone.
	/// </summary>
	IEnumerator ActivateFlameTurrets2()
	{
		using (new Cutscene())
		{
			flameTurrets2Activated = true;
			machinegunActivated = true;
			SetupMachinegunZone();

			var state = IgCamera.i.state;
			yield return Exec(ActivateFlameTurrets(new FlameTurret[] { flameTurret2Left, flameTurret2Right }));

			yield return IgCamera.i.AddThread
			(
							  new IgCameraLookAt(moro, 1)
							& new IgCameraZoom(0.6f, 1)
			);
			yield return Wait(moro.animator.PlaySpecialIdle(0));

			yield return IgCamera.i.AddThread(new IgCameraChangeState(state));
		}
	}

	/// <summary>
	/// Centers the camera between the hatches, spawns one unit per turret, and removes its hatch.
	/// Only the last spawned unit's "in" animation is awaited; with an empty array nothing is
	/// awaited.
	/// </summary>
	IEnumerator ActivateFlameTurrets(FlameTurret[] turrets)
	{
		yield return IgCamera.i.AddThread
		(
				  new IgCameraLookAt(IgUtils.Middle((from x in turrets select x.hatch).ToArray()), 1)
				& new IgCameraZoom(0.4f, 1)
		);

		WaitForAnimation wa = null;

		foreach (var t in turrets)
		{
			var unit = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(t.spawn);
			wa = PlayAnimation(unit.body, "in");

			turretUnits.Add(unit);

			DestroyObject(t.hatch);
		}

		if (wa != null)
			yield return wa;
	}

	/// <summary>
	/// The flag is set first, so a turret death or trigger during the cutscene cannot start this
	/// again. The inactive thrower deploys first, so the camera ends on the active one, which
	/// starts burning.
	/// </summary>
	IEnumerator ActivateFlameThrowers()
	{
		using (new Cutscene())
		{
			flameThrowersActivated = true;

			yield return WaitForIdle();
			var state = IgCamera.i.state;
			// Camera threads are stopped here, and user control is restored only at the end of the
			// cutscene.
			IgCamera.i.StopThreads();

			foreach (var t in new FlameThrower[] { inactiveFlameThrower, activeFlameThrower })
			{
				yield return IgCamera.i.AddThread
				(
						  new IgCameraLookAt(t.model, 1)
						& new IgCameraZoom(0.4f, 1)
				);
				yield return PlayAnimation(t.model, "in");
			}

			FlameThrowerFire(activeFlameThrower, true);
			DoFlameThrowerMassDamage(activeFlameThrower);

			yield return Wait(1);

			yield return SkipableDialog(new Phrase(moroDlg, IgLocTag.DLG_KNDR_MISSION_5_C_MORO));

			yield return IgCamera.i.AddThread(new IgCameraChangeState(state, 1));
			IgCamera.i.StopThreads().AddThread(new IgCameraUserControl());
		}
	}

	/// <summary>
	/// Runs after the side flip, so activeFlameThrower is already the newly chosen side. The old
	/// one is shut off, then the new one fires and burns its whole zone.
	/// </summary>
	IEnumerator SwitchFlameThrower()
	{
		var ftToOn = activeFlameThrower;
		var ftToOff = inactiveFlameThrower;

		yield return IgCamera.i.AddThread
		(
				  new IgCameraLookAt(ftToOff.model, 0.5f)
				& new IgCameraZoom(0.4f, 1)
		);
		FlameThrowerFire(ftToOff, false);
		yield return Wait(0.5f);

		yield return IgCamera.i.AddThread(new IgCameraLookAt(ftToOn.model, 0.5f));
		FlameThrowerFire(ftToOn, true);
		DoFlameThrowerMassDamage(ftToOn);

		yield return Wait(1);
	}

	/// <summary>
	/// When turning on, particle systems are stopped then played so they restart. Lights are
	/// searched including inactive objects so hidden ones are found. When turning off, only active
	/// lights are searched.
	/// </summary>
	void FlameThrowerFire(FlameThrower ft, bool on)
	{
		if (on)
		{
			ft.model.animation.Play("primary");
			foreach (var ps in ft.model.GetComponentsInChildren<ParticleSystem>())
			{
				ps.Stop();
				ps.Play();
			}
			foreach (var l in ft.model.GetComponentsInChildren<IgPlatformDependentLight>(true))
			{
				Util.SetActiveSafe(l.gameObject, true);
				if (l.gameObject.animation)
					l.gameObject.animation.Play();
			}
		}
		else
		{
			ft.model.animation.Stop();
			foreach (var ps in ft.model.GetComponentsInChildren<ParticleSystem>())
			{
				ps.Stop();
			}
			foreach (var l in ft.model.GetComponentsInChildren<IgPlatformDependentLight>())
			{
				if (l.gameObject.animation)
					l.gameObject.animation.Stop();
				Util.SetActiveSafe(l.gameObject, false);
			}
		}
	}

	/// <summary>
	/// For each zone cell, damages the unit standing there and detonates any rocket part. Every
	/// cell's node index is collected, so nodes is completely filled before the burned area is
	/// highlighted.
	/// </summary>
	void DoFlameThrowerMassDamage(FlameThrower ft)
	{
		var cells = ft.zone.cells;

		var nodes = new int[cells.Length];
		var n = 0;

		foreach (var c in cells)
		{
			var u = IgUnit.FindAliveByCoord(c);
			if (u != null)
				DoFlameThrowerDamage(u);

			DamageRocketPartAtCell(c);

			nodes[n++] = IgGame.i.graph.FindNodeIndexAt(c);
		}
		
		IgSceneUI.i.ShowAffectedBySkill(nodes, IgGame.instance.graph);
	}

	/// <summary>
	/// Flame damage is moro's secondaryB skill used on the target. Dead or null targets are
	/// ignored.
	/// </summary>
	void DoFlameThrowerDamage(IgUnit target)
	{
		if (target != null && target.alive)
		{
			target.InterruptFollowPath();
			IgCombat.i.UseSkill(moro.parms.secondaryB, target, false);
		}
	}

	/// <summary>
	/// Index 0 is the zone used before the barrier closes and 1 the one used after. Example: side
	/// Right with the barrier closed uses machinegunZoneRight[1].
	/// </summary>
	void SetupMachinegunZone()
	{
		var zones = machinegunAttackSide == AttackSide.Left ? machinegunZoneLeft : machinegunZoneRight;
		var zone = zones[barrierActivated ? 1 : 0];
		moro.SetSkillCustomZone(moro.parms.primary, zone);
	}

	/// <summary>
	/// Fires the primary skill at the first cell of the custom zone set by SetupMachinegunZone. The
	/// camera then waits the length of the "idle_to_aim_left" or "idle_to_aim_right" clip plus one
	/// second before moving to that side's locator.
	/// </summary>
	IEnumerator MachinegunAttack()
	{
		var origZoom = IgCamera.i.state.zoom;

		yield return IgCamera.i.AddThread
		(
				  new IgCameraLookAt(moro, 1)
				& new IgCameraZoom(0.6f, 1)
		);

		var side = machinegunAttackSide == AttackSide.Left ? "left" : "right";
		var locator = machinegunAttackSide == AttackSide.Left ? machinegunLocatorLeft : machinegunLocatorRight;

		yield return PlayAnimation(moro.body, "special");

		var zone = moro.GetSkillCustomZone(moro.parms.primary);
		IgCombat.i.UseSkill(moro.parms.primary, zone.cells[0]);

		yield return IgCamera.i.AddThread
		(
				  new IgCameraWait(moro.body.animation["idle_to_aim_" + side].length + 1)
				& new IgCameraLookAt(locator, 1)
				& new IgCameraZoom(0.1f, 1)
		);

		yield return IgMissionScript.WaitUnitIdle(moro);

		yield return Wait(1.5f);

		yield return IgCamera.i.AddThread(new IgCameraZoom(origZoom));
	}

	/// <summary>
	/// node is a graph node index. player means a living player unit stands on it. near means it
	/// lies within one cell, diagonals included, of an already chosen target.
	/// </summary>
	struct RocketCell { public int node; public bool player; public bool near; }
	
	/// <summary>
	/// Candidates are the 3x3 cells around each living player unit that lie in rocketsZone, have a
	/// graph node and are not already targets; duplicates are merged. The array is sized nine per
	/// unit and trimmed to the count found.
	/// </summary>
	void SelectRocketTargets()
	{
		var graph = IgGame.i.graph;
		var cells = new RocketCell[alivePlayerUnits.Length * 9];
		var cn = 0;
		foreach (var u in alivePlayerUnits)
		{
			for (var x = -1; x <= 1; ++x)
			for (var y = -1; y <= 1; ++y)
			{
				var c = u.coord + new IgCoord(x, y);
				if (!rocketsZone.Check(c))
					continue;
				var node = graph.FindNodeIndexAt(c);
				if (node == -1)
					continue;
				if (Array.IndexOf(rocketsTargets, node) != -1)
					continue;

				var idx = Array.FindIndex(cells, 0, cn, cell => cell.node == node);
				if (idx == -1)
				{
					idx = cn;
					cells[cn].node = node;
					cells[cn].player = false;
					cells[cn].near = false;
					++cn;
				}

				if (y == 0 && x == 0)
					cells[idx].player = true;
			}
		}
		Array.Resize(ref cells, cn);

		if (cells.Length == 0)
			return;

		foreach (var n in rocketsTargets)
		{
			if (n >= 0)
				UpdateNearTarget(IgGame.i.graph[n].coord, cells);
		}

		for (var i = 0; i < rocketsTargets.Length && cells.Length > 0; ++i)
		{
			if (rocketsTargets[i] != -1)
				continue;

			// Prefers cells that are not near a target, or that hold a player. Example: one player
			// alone with no other targets gives nine candidates; the center has weight 3 and the
			// others 2, so the center is picked with chance 3/19.
			var near = IgUtils.ArraySlice(cells, x => !x.near || x.player);
			if (near == null || near.Length == 0)
				near = cells; // all non-near cells are busy, so select near cell

			var idx = IgMath.RandomItem(near, x => !x.player ? 2 : 3);
			if (idx < 0)
				continue;

			var n = near[idx].node;
			rocketsTargets[i] = n;

			// The chosen cell is removed and its neighbours are marked near, so later slots in the
			// same pass tend to spread out.
			IgUtils.ArrayRemoveIf(ref cells, x => x.node == n);

			UpdateNearTarget(IgGame.i.graph[n].coord, cells);
		}
	}

	/// <summary>
	/// When a player unit stands on the target, nothing is marked, so cells around a target that
	/// sits on a player are not avoided.
	/// </summary>
	void UpdateNearTarget(IgCoord target, RocketCell[] cells)
	{
		foreach (var u in alivePlayerUnits)
		{
			if (u.coord == target)
				return;
		}

		for (var i = 0; i < cells.Length; ++i)
		{
			var c = IgGame.i.graph[cells[i].node].coord - target;
			if (Mathf.Abs(c.col) > 1 || Mathf.Abs(c.row) > 1)
				continue;
			cells[i].near = true;
		}
	}

	/// <summary>
	/// Collects every set target, but moves the camera only for slots at or after startFrom. Each
	/// step highlights all targets so far, so the highlights appear one by one.
	/// </summary>
	IEnumerator ShowRocketTargets(int startFrom)
	{
		var targetsToShow = new int[0];

		for (var i = 0; i < rocketsTargets.Length; ++i)
		{
			var c = rocketsTargets[i];
			if (c == -1)
				continue;
			IgUtils.ArrayAppend(ref targetsToShow, c);
			if (i < startFrom)
				continue;
			var pt = IgGame.i.graph[c].position;
			yield return IgCamera.i.AddThread
			(
					  new IgCameraLookAt(pt, 0.5f)
					& new IgCameraZoom(0.9f, 0.5f)
			);
			IgGame.i.SetBossAttackCells(targetsToShow);
			yield return Wait(1);
		}
	}

	/// <summary>
	/// New slots are appended as -1, so SelectRocketTargets fills only them. The highlight is
	/// cleared during moro's reaction, then every target is shown again from the first.
	/// </summary>
	IEnumerator IncreaseRockets(int inc, bool pr)
	{
		for (var i = 0; i < inc; ++i)
			IgUtils.ArrayAppend(ref rocketsTargets, -1);
		SelectRocketTargets();

		yield return IgCamera.i.AddThread
		(
				  new IgCameraLookAt(moro, 1)
				& new IgCameraZoom(0.6f, 1)
		);

		IgGame.i.SetBossAttackCells(null);

		if (!fastMode)
		{
			if (pr)
			{
                if (CheckRandomDialogRegim())
                {
                    yield return RandomSkipableDialog("kndr5_dialog3");
                }
                else
                {
                    yield return SkipableDialog(new Phrase(moroDlg, IgLocTag.DLG_KNDR_MISSION_5_D_MORO));
                }
			}

			yield return Wait(moro.animator.PlaySpecialIdle(1));
		}

		yield return Exec(ShowRocketTargets(0));
	}

	/// <summary>
	/// Rocket parts are planned only on target cells that are empty of units and drop objects
	/// before the shot. All slots are reset to -1 before the skill fires, so the next player turn
	/// picks fresh targets.
	/// </summary>
	IEnumerator RocketsAttack()
	{
		var targets = new IgCoord[0];
		var rocketParts = new IgCoord[0];
		var points = new object[0];

		for (var i = 0; i < rocketsTargets.Length; ++i)
		{
			if (rocketsTargets[i] != -1)
			{
				var node = IgGame.i.graph[rocketsTargets[i]];
				IgUtils.ArrayAppend(ref targets, node.coord);
				IgUtils.ArrayAppend<object>(ref points, node.position);
				if (IgGame.i.FindUnitInCell(node.coord) == null && IgCombat.i.FindDropObjectAt(node.coord) == null)
					IgUtils.ArrayAppend(ref rocketParts, node.coord);
			}
		}
		IgUtils.ArrayFill(ref rocketsTargets, -1);

		if (targets.Length > 0)
		{
			var origZoom = IgCamera.i.state.zoom;

			yield return IgCamera.i.AddThread
			(
					  new IgCameraLookAt(moro, 1)
					& new IgCameraZoom(0.6f, 1)
			);

			IgCombat.i.UseSkill(moro.parms.secondaryA, targets);
			yield return Wait(0.5f);

			// Not awaited, so the zoom-out runs during the wait.
			IgCamera.i.AddThread(new IgCameraZoom(0, 0.5f));
			yield return Wait(1.5f);

			yield return IgCamera.i.AddThread
			(
					  new IgCameraLookAt(IgUtils.MiddleArray(points), 0.5f)
					& new IgCameraZoom(0.4f, 0.5f)
			);

			yield return Wait(0.5f);

			yield return WaitUnitIdle(moro);

			// Parts are dropped only after moro is idle. AddRocketParts rechecks each cell,
			// because the volley may have changed what stands on them.
			AddRocketParts(rocketParts);

			IgGame.i.SetBossAttackCells(null);

			yield return Wait(1.5f);

			yield return IgCamera.i.AddThread(new IgCameraZoom(origZoom));
		}
	}

	/// <summary>
	/// Each pass decrements the turns of moro's rocket parts. The HashSet keeps a part from being
	/// decremented twice when a landing restarts the scan. Example: A with 2 turns and B with 1: A
	/// goes to 1 and its FX updates, B goes to 0 and lands, the scan restarts, and A is skipped, so
	/// the loop ends.
	/// </summary>
	void ProcessRocketParts()
	{
		var decremented = new HashSet<IgCombat.DropObject>();
		for (;;)
		{
			var objs = IgCombat.i.GetDropObjects();
			if (objs == null)
				break;

			var wasLandingPart = false;
			foreach (var o in objs)
			{
				if (o.skill != moro.parms.secondaryA)
					continue;
				// Parts with 0 turns are never counted down.
				if (o.turns == 0)
					continue;
				if (!decremented.Add(o))
					continue;
				--o.turns;
				if (o.turns == 0)
				{
					IgCombat.i.ProcessDropObjectOnCells(o, o.coords, 0);
					o.processed = true;
					IgCombat.i.RemoveDropObject(o);
					wasLandingPart = true;
					break;	// after ProcessDropObject, the collection can be changed, so we need to start iteration again
				}
				AddRocketPartFX(o);
			}
			if (!wasLandingPart) // all landing parts are processed
				break;
		}
	}

	/// <summary>
	/// Fire on a cell detonates a live rocket part there immediately, the same way a countdown
	/// reaching zero would.
	/// </summary>
	void DamageRocketPartAtCell(IgCoord c)
	{
		var objs = IgCombat.i.GetDropObjects();
		if (objs == null)
			return;

		foreach (var o in objs)
		{
			if (!o.OccupyCell(c))
				continue;
			if (o.skill != moro.parms.secondaryA)
				continue;

			if (o.turns == 0)
				continue;

			IgCombat.i.ProcessDropObjectOnCells(o, o.coords, 0);
			o.processed = true;
			IgCombat.i.RemoveDropObject(o);
		}
	}

	/// <summary>
	/// Lifetime depends on the slot count: 0 or 1 slots give 3 turns, 2 give 2, and 3 or more give
	/// 1. Cells holding a unit, another drop object or the burning flamethrower zone are skipped.
	/// </summary>
	void AddRocketParts(IgCoord[] targets)
	{
		if (targets == null)
			return;

		var turn = 0;

		switch (rocketsTargets.Length)
		{
		case 0:
		case 1:
			turn = 3;
			break;
		case 2:
			turn = 2;
			break;
		case 3:
		default:
			turn = 1;
			break;
		}

		foreach (var c in targets)
		{
			if (IgGame.i.FindUnitInCell(c) != null)
				continue;

			if (IgCombat.i.FindDropObjectAt(c) != null)
				continue;

			if (flameThrowersActivated && activeFlameThrower.zone.Check(c))
				continue;

			var obj = IgCombat.i.AddDropObject(moro.parms.secondaryA, c);
			if (obj == null)
				continue;

			obj.turns = turn;
			AddRocketPartFX(obj);
		}
	}

	/// <summary>
	/// The FX shows the remaining turns: 0 or less gets CreateFX with null, 1 gets the single-count
	/// effect, and 2 or more get the other effect with the number written into its SpriteText, for
	/// example "3".
	/// </summary>
	static void AddRocketPartFX(IgCombat.DropObject obj)
	{
		if (obj == null)
			return;

		if (obj.turns <= 0)
		{
			obj.CreateFX(null, Vector3.zero);
		}
		else if (obj.turns == 1)
		{
			obj.CreateFX("FX_Moro_RocketCounter1", Vector3.zero);
		}
		else
		{
			obj.CreateFX("FX_Moro_RocketCounter2", Vector3.zero);

			if (obj.fx != null)
			{
				var st = Util.GetComponentInChildrenSafe<SpriteText>(obj.fx);
				if (st != null)
					st.text = obj.turns.ToString();
			}
		}
	}

	/// <summary>
	/// Wraps ActivateBarrier in its own cutscene and camera restore for the trigger path.
	/// OnMoroDamage calls ActivateBarrier inside a cutscene it already holds.
	/// </summary>
	IEnumerator ActivateBarrierCutscene()
	{
		using (new Cutscene())
		{
			var state = IgCamera.i.state;

			yield return Exec(ActivateBarrier());

			yield return IgCamera.i.AddThread(new IgCameraChangeState(state));
		}
	}

	/// <summary>
	/// The flag is set first, so later SetupMachinegunZone calls pick the index 1 zones. The door
	/// is closed between an unlock and a lock, leaving it closed and locked.
	/// </summary>
	IEnumerator ActivateBarrier()
	{
		barrierActivated = true;

		yield return IgCamera.i.AddThread
		(
				  new IgCameraLookAt(barrier, 1)
				& new IgCameraZoom(0.4f, 1)
		);

		barrier.Unlock();
		barrier.Close();
		barrier.Lock();

		yield return new WaitForAnimation(barrier.gameObject, "close");

		yield return Wait(1);
	}

	/// <summary>
	/// Set while the death dialog plays, so deaths that come meanwhile skip the dialog but still
	/// run the defeat check below.
	/// </summary>
	bool onPlayerUnitDie;

	IEnumerator OnPlayerUnitDie()
	{
		if (!onPlayerUnitDie)
		{
			onPlayerUnitDie = true;
			using (new Cutscene())
			{
				yield return WaitForIdle();
				if (!fastMode)
				{
					if (CheckRandomDialogRegim())
                    {
                        yield return RandomSkipableDialog("kndr5_dialog5");
                    }
                    else
                    {
                        yield return SkipableDialog(new Phrase(moroDlg, IgLocTag.DLG_KNDR_MISSION_5_F_MORO));
                    }
				}
			}
			onPlayerUnitDie = false;
		}

		// Reports defeat once the player team has no living allies.
		if (!IgGame.isInstantiated || AllAlliesIsDead(IgGame.i.GetPlayerTeam()))
			OnLastPlayerUnitDie(IgGame.i.GetPlayerTeam());
	}

	/// <summary>
	/// Victory stops combat first; if that does not succeed, the rest is skipped. In random dialog
	/// mode the first line plays alone, then the remaining lines play with the art.
	/// </summary>
	IEnumerator Final()
	{
		using (new Cutscene())
		{
			yield return StopCombat(IgGameState.VICTORY);

			if (!successStopCombat)
				yield break;

			IgApp.Vibrate();

			IgGame.i.SetBossAttackCells(null);
			TaskComplete();

			yield return IgCamera.i.AddThread
			(
					new IgCameraLookAt(moro, 1) & new IgCameraZoom(0.6f, 1),
					new IgCameraZoom(0.9f, 3)
			);
			Phrase[] phrases;

            if (CheckRandomDialogRegim())
            {
                phrases = RandomDialogPhrases("kndr5_dialog4");
                yield return SkipableDialog(new Phrase[] { phrases[0] });
                yield return WaitForIdle();
                IgUtils.ArrayRemoveAt(ref phrases, 0);
            }
            else
            {
                yield return SkipableDialog(new Phrase(moroDlg, IgLocTag.DLG_KNDR_MISSION_5_E_MORO));
                yield return WaitForIdle();

                phrases = new Phrase[]
                {
                    new Phrase(radioDlg, IgLocTag.DLG_KNDR_MISSION_5_E_RADIOCHARACTER),
                    new Phrase(cactusDlg, IgLocTag.DLG_KNDR_MISSION_5_E_CACTUS),
                    new Phrase(sunnyDlg, IgLocTag.DLG_KNDR_MISSION_5_E_SUNNY),
                    new Phrase(bucketDlg, IgLocTag.DLG_KNDR_MISSION_5_E_BUCKET),
                    new Phrase(roseDlg, IgLocTag.DLG_KNDR_MISSION_5_E_ROSE),
                    new Phrase(teddyDlg, IgLocTag.DLG_KNDR_MISSION_5_E_TEDDY),
                };
            }
			yield return SkipableDialogWithArt("Moro2", phrases);
		}

		StopMission();
	}

	/// <summary>
	/// Only a victory plays the fade-out and the closing dialog sets; every outcome then reaches
	/// the base handler.
	/// </summary>
	public override IEnumerator OnMissionEnd()
	{
		if (IgGame.i.gameState == IgGameState.VICTORY)
		{

            IgUtils.InstantiatePrefab("Prefabs/UI/MissionFadeOut", "fadeout", IgCombatUI.i.gameObject);
            IgAudioManager.i.StopSfxSounds();

            if (CheckRandomDialogRegim())
            {
                yield return Wait(2);
                yield return RandomSkipableDialog("kndr5_dialog6");
                yield return Wait(2);
                yield return RandomSkipableDialog("kndr5_dialog7");
            }
            else
            {
                yield return Wait(2);
                yield return SkipableDialog
                (
                    new Phrase(moroDlg, IgLocTag.DLG_KNDR_MISSION_5_G_MORO1),
                    new Phrase(cactusDlg, IgLocTag.DLG_KNDR_MISSION_5_G_CACTUS),
                    new Phrase(moroDlg, IgLocTag.DLG_KNDR_MISSION_5_G_MORO2),
                    new Phrase(roseDlg, IgLocTag.DLG_KNDR_MISSION_5_G_ROSE),
                    new Phrase(moroDlg, IgLocTag.DLG_KNDR_MISSION_5_G_MORO3),
                    new Phrase(bucketDlg, IgLocTag.DLG_KNDR_MISSION_5_G_BUCKET)
                );

                yield return Wait(2);
                yield return SkipableDialog
                (
                    new Phrase(moroDlg, IgLocTag.DLG_KNDR_MISSION_5_H_MORO1),
                    new Phrase(teddyDlg, IgLocTag.DLG_KNDR_MISSION_5_H_TEDDY),
                    new Phrase(moroDlg, IgLocTag.DLG_KNDR_MISSION_5_H_MORO2),
                    new Phrase(sunnyDlg, IgLocTag.DLG_KNDR_MISSION_5_H_SUNNY),
                    new Phrase(cactusDlg, IgLocTag.DLG_KNDR_MISSION_5_H_CACTUS),
                    new Phrase(moroDlg, IgLocTag.DLG_KNDR_MISSION_5_H_MORO3)
                );

                yield return Wait(2);
                yield return SkipableDialog
                (
                    new Phrase(roseDlg, IgLocTag.DLG_KNDR_MISSION_5_I_ROSE),
                    new Phrase(moroDlg, IgLocTag.DLG_KNDR_MISSION_5_I_MORO1),
                    new Phrase(teddyDlg, IgLocTag.DLG_KNDR_MISSION_5_I_TEDDY),
                    new Phrase(moroDlg, IgLocTag.DLG_KNDR_MISSION_5_I_MORO2),
                    new Phrase(cactusDlg, IgLocTag.DLG_KNDR_MISSION_5_I_CACTUS),
                    new Phrase(moroDlg, IgLocTag.DLG_KNDR_MISSION_5_I_MORO3)
                );
            }

            yield return Wait(0.5f);
		}

		base.OnMissionEnd();
	}


	/// <summary>
	/// Picks targets from the nearest cells between moro's zone and the nova zone, and returns the
	/// shared nova routine's coroutine for the caller to run.
	/// </summary>
	IEnumerator NovaAttack()
	{
		IgCoord[] targets, units;
		IgZone.FindNearests(moro.unitZone, moroNovaZone, out units, out targets);
		return nova.NovaAttack(this, moroNovaZone, moro, targets);
	}

	/// <summary>
	/// Rebuilds visuals that are not serialized: removes hatches of activated turret pairs, snaps
	/// turret units to the end of "in" or replays their death FX, deploys the flamethrowers with
	/// the active one burning, and recreates the rocket countdown FX.
	/// </summary>
	protected override void OnDeserialized()
	{
		if (flameTurrets1Activated)
		{
			DestroyObject(flameTurret1Left.hatch);
			DestroyObject(flameTurret1Right.hatch);
		}
		if (flameTurrets2Activated)
		{
			DestroyObject(flameTurret2Left.hatch);
			DestroyObject(flameTurret2Right.hatch);
		}
		foreach (var u in turretUnits)
		{
			if (!u.dead)
				IgUtils.SetEndOfAnimation(u.body, "in");
			else
				u.resources.PlayParticlesImpl("FX_Die");
		}
		if (flameThrowersActivated)
		{
			foreach (var t in new FlameThrower[] { flameThrowerLeft, flameThrowerRight })
			{
				IgUtils.SetEndOfAnimation(t.model, "in");
			}
			FlameThrowerFire(activeFlameThrower, true);
		}
		var objs = IgCombat.i.GetDropObjects();
		if (objs != null)
		{
			foreach (var o in objs)
			{
				if (o.skill != moro.parms.secondaryA)
					continue;

				AddRocketPartFX(o);
			}
		}

		base.OnDeserialized();
	}


	/// <summary>
	/// Turret data set in the inspector. hatch is looked up from hatchRef on every access.
	/// </summary>
	[System.Serializable]
	[DoNotSerialize]
	public class FlameTurret
	{
		public IgSpawn spawn;
		public string hatchRef;

		public GameObject hatch { get { return IgGameObjectReference.Find(hatchRef); } }
	}

	/// <summary>
	/// Flamethrower data set in the inspector. model is looked up from modelRef on every access,
	/// and zone holds the cells it burns.
	/// </summary>
	[System.Serializable]
	[DoNotSerialize]
	public class FlameThrower
	{
		public string modelRef;
		public IgZone zone;

		public GameObject model { get { return IgGameObjectReference.Find(modelRef); } }
	}
}
