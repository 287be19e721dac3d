using System;
using System.Collections;
using UnityEngine;
using Ai = LORROTEC.FendeTia.Ai;

[SaveGameCoroutineSerialize]
public class ELDEDEX_Mission_5 : IgMissionScript
{
	[DoNotSerialize] [SerializeField] protected IgSpawn desperadoSpawn;
	[Serialize] protected IgUnit desperado;

	[Serialize] bool dummiesDialog;
	[Serialize] bool dummiesDeadDialog;
	[Serialize] bool characterDieDialog;
	[Serialize] bool armorLossDialog;

	public override IEnumerator OnMissionInit()
	{
		yield return base.OnMissionInit();
		desperado = IgSingletonMonoBehaviour<IgCombat>.i.SpawnUnit(desperadoSpawn);
	}

	public override IEnumerator OnMissionStart()
	{
		IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);
		using (new IgMissionScript.Cutscene(true))
		{
			yield return Wait(1f);
			yield return DialogStart();
		}
		(IgSingletonMonoBehaviour<IgAi>.i.GetUnitAIByIgUnit(desperado) as Ai.Units.EldedexBossMachinegunAi).ActivateBoss();
		StartCombat();
	}

	public override IEnumerator OnTurnStart(int turn, IgTeam team)
	{
		if (team.isPlayerTeam && !dummiesDialog && AnyDummyAlive())
		{
			dummiesDialog = true;
			using (new IgMissionScript.Cutscene(true))
			{
				yield return DialogDummies();
			}
		}
		StartTurn();
	}

	public override void OnGameEvent(IgGameEvent.Death e)
	{
		base.OnGameEvent(e);
		if (e.victim == desperado)
		{
			Exec(SimpleVictoryFinal(DialogFinal()));
			return;
		}
		if (e.victim.dummyMode && !dummiesDeadDialog && !AnyDummyAlive())
		{
			dummiesDeadDialog = true;
			StartCutScene(DialogDummiesDead());
		}
		if (e.victim.originalTeam != null && e.victim.originalTeam.isPlayerTeam && !characterDieDialog)
		{
			characterDieDialog = true;
			StartCutScene(DialogCharacterDie());
		}
	}

	public void OnGameEvent(IgGameEvent.Damage e)
	{
		if (!armorLossDialog && desperado != null && e.target == desperado && desperado.alive && desperado.actualArmor == 0)
		{
			armorLossDialog = true;
			(IgSingletonMonoBehaviour<IgAi>.i.GetUnitAIByIgUnit(desperado) as Ai.Units.EldedexBossMachinegunAi).ActivateThrowMines();
			StartCutScene(DialogArmorLoss());
		}
	}

	static bool AnyDummyAlive()
	{
		return IgUnit.units != null && Array.Exists(IgUnit.units, u => u != null && u.alive && u.dummyMode);
	}

	protected virtual IEnumerator DialogStart()
	{
		yield return RandomSkipableDialog("eldedex5_dialog1");
	}

	protected virtual IEnumerator DialogDummies()
	{
		yield return RandomSkipableDialog("eldedex5_dialog2");
	}

	protected virtual IEnumerator DialogDummiesDead()
	{
		yield return RandomSkipableDialog("eldedex5_dialog3");
	}

	protected virtual IEnumerator DialogCharacterDie()
	{
		yield return RandomSkipableDialog("eldedex5_dialog4");
	}

	protected virtual IEnumerator DialogArmorLoss()
	{
		yield return RandomSkipableDialog("eldedex5_dialog5");
	}

	protected virtual IEnumerator DialogFinal()
	{
		yield return RandomSkipableDialog("eldedex5_dialog6");
	}
}
