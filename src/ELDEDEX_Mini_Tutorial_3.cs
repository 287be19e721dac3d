/*
 * Runs a mini tutorial with two player units and one enemy, all spawned at init. OnMissionStart
 * plays two stages inside a HUD cutscene, and the `skip` counter decides which stages skip their
 * scripted part. In Stage1, kaktus uses its secondaryA skill on the enemy while a pointer prefab
 * marks the skill button, and then the skill info and a dialog are shown. Stage2 turns the AI on,
 * shows the kill task and drops the tutorial hacks. A death event that removes the last enemy
 * completes the task and starts the victory sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[SaveGameCoroutineSerialize]
public class ELDEDEX_Mini_Tutorial_3 : IgTutorialScript
{
	/// <summary>
	/// Counts how many stages from the start to skip. It is decremented before each stage, and a
	/// stage skips when the value before decrementing is above zero. For example, skip = 1 skips
	/// Stage1 but not Stage2 and ends at -1, while skip = 2 skips both.
	/// </summary>
	public int skip;

	[DoNotSerialize]
	public IgSpawn spawnTeddy;

	[Serialize]
	private IgUnit teddy;

	[DoNotSerialize]
	public IgSpawn spawnKaktus;

	[Serialize]
	private IgUnit kaktus;

	[DoNotSerialize]
	public IgSpawn spawnEnemy1;

	[Serialize]
	private IgUnit enemy1;

	[DoNotSerialize]
	public Transform pointCenter;

	[Serialize]
	private IgTutorialHacks storeTutorialHacks = new IgTutorialHacks();

	/// <summary>
	/// Has no yield, so all spawning finishes within this call and null is returned in place of an
	/// enumerator.
	/// </summary>
	public override IEnumerator OnMissionInit()
	{
		MiniTutorialInit();
		teddy = IgMissionScript.SpawnTeamUnit(spawnTeddy);
		kaktus = IgMissionScript.SpawnTeamUnit(spawnKaktus);
		enemy1 = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(spawnEnemy1);
		return null;
	}

	public override IEnumerator OnMissionStart()
	{
		yield return MiniTutorialMissionStart();
		IgSingletonMonoBehaviour<IgGame>.i.SelectAlly(teddy, has_waypoints: true);
		using (new IgMissionScript.Cutscene(IgMissionScript.CutsceneMode.WithHUD))
		{
			int num = skip;
			bool skip2;
			skip = num - 1;
			yield return Stage1(skip2 = num > 0);
			num = skip;
			skip = num - 1;
			yield return Stage2(skip2 = num > 0);
		}
	}

	private IEnumerator Stage1(bool _skip)
	{
		// With the tutorial disabled, the stage returns before SetAll and before the skipped
		// branch's action point cut, so neither happens.
		if (!isTutorialEnabled)
		{
			yield break;
		}
		IgTutorialHacks.SetAll();
		if (!_skip)
		{
			yield return RandomSkipableDialog("eldedex_mini_tutorial_3_dialog1");
			IgSingletonMonoBehaviour<IgGame>.i.SelectAlly(kaktus, has_waypoints: true);
			IgSingletonMonoBehaviour<IgCombat>.i.SelectTargetEnemy(enemy1);
			IgSingletonMonoBehaviour<IgCombat>.i.TryUseSkill(kaktus.parms.secondaryA, enemy1);
			IgTutorialScript.IntantiatedPrefab pref = TutorialPrefab("Tutorial_08_1", IgTutorialScript.IntantiatedPrefab.Parent.RightUI, string.Empty, IgSingletonMonoBehaviour<IgCombatUI>.i.UnitActions.rightSkillButtons[1].transform.localPosition + new Vector3(-120f, 0f, -7f), 220f);
			yield return IgMissionScript.WaitUnitIdle(kaktus);
			// Polls once per frame until the enemy's displayed action points equal its actual ap.
			while (enemy1.visualActionPoints != enemy1.ap)
			{
				yield return null;
			}
			yield return IgMissionScript.Wait(0.5f);
			DestroyTutorialPrefab(pref);
			yield return IgTutorialScript.ShowSkillInfo(false, IgSkill.Type.SecondaryA);
			yield return TutorialDialog(IgMissionScript.cactusDlg, IgLocTag.GUI_TUTORIAL_TEXT_NEUTRALIZATION_1);
			// Refills kaktus to maxAp after the demonstration spent action points on the skill.
			kaktus.SetupActionPoints(kaktus.maxAp);
		}
		else
		{
			// Applies the skill's reduction without the demonstration, floored at zero. For
			// example, ap 70 becomes 20 and ap 30 becomes 0.
			enemy1.SetupActionPoints(Mathf.Max(enemy1.ap - 50, 0));
		}
	}

	private IEnumerator Stage2(bool _skip)
	{
		IgSingletonMonoBehaviour<IgAi>.i.enableAi = true;
		ShowTask(IgLocTag.GUI_TUTORIAL_TASK_KILL);
		IgTutorialHacks.ResetAll();
		IgTutorialHacks.blockBonusLoot = true;
		yield break;
	}

	public override void OnGameEvent(IgGameEvent.Death e)
	{
		SwitchBehaviourToAttack(e.victim);
		base.OnGameEvent(e);
		// isInstantiated is checked first so that IgGame.i is only read while the game singleton
		// exists.
		if (IgSingletonMonoBehaviour<IgGame>.isInstantiated && IgMissionScript.IsLastEnemyDied(e.victim, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()))
		{
			TaskComplete();
			Exec(MiniTutorialVictoryFinal("eldedex_mini_tutorial_3_dialog2", pointCenter));
		}
	}

	public override void DefeatMissionEnd()
	{
		Exec(MiniTutorialDefeatFinal());
	}

	public override void VictoryMissionEnd()
	{
		Exec(MiniTutorialVictoryFinal());
	}
}
