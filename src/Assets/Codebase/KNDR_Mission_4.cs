using System.Collections;

[SaveGameCoroutineSerialize]
public class KNDR_Mission_4 : IgSpecialMissioncript
{
	public override IEnumerator OnMissionStart()
	{
		using (new IgMissionScript.Cutscene(true))
		{
			yield return Wait(1f);
			yield return Dialog1();
		}
		StartCombat();
	}

	public override void OnGameEvent(IgGameEvent.Death e)
	{
		base.OnGameEvent(e);
		if (IgSingletonMonoBehaviour<IgGame>.isInstantiated && IsLastEnemyDied(e.victim, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam()))
		{
			Exec(Final());
		}
	}

	IEnumerator Final()
	{
		using (new IgMissionScript.Cutscene(true))
		{
			yield return StopCombat(IgGameState.VICTORY);
			if (!successStopCombat)
			{
				yield break;
			}
			TaskComplete();
			yield return WaitForIdle();
			yield return Wait(1f);
			foreach (var u in alivePlayerUnits)
			{
				u.StopAiming();
			}
			yield return Dialog2();
		}
		StopMission();
	}

	protected virtual IEnumerator Dialog1()
	{
		yield return RandomSkipableDialog("kndr4_dialog1");
	}

	protected virtual IEnumerator Dialog2()
	{
		yield return RandomSkipableDialog("kndr4_dialog2");
	}
}
