using System.Collections;

[SaveGameCoroutineSerialize]
public class KNDR_Mission_2 : IgSpecialMissioncript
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
			Exec(SimpleVictoryFinal(null));
		}
	}

	protected virtual IEnumerator Dialog1()
	{
		yield return RandomSkipableDialog("kndr2_dialog1");
	}

	protected virtual IEnumerator Dialog2()
	{
		yield return RandomSkipableDialog("kndr2_dialog2");
	}

	protected virtual IEnumerator Dialog3()
	{
		yield return RandomSkipableDialog("kndr2_dialog3");
	}

	protected virtual IEnumerator Dialog4()
	{
		yield return RandomSkipableDialog("kndr2_dialog4");
	}

	protected virtual IEnumerator Dialog5()
	{
		yield return RandomSkipableDialog("kndr2_dialog5");
	}

	protected virtual IEnumerator Dialog6()
	{
		yield return RandomSkipableDialog("kndr2_dialog6");
	}

	protected virtual IEnumerator Dialog7()
	{
		yield return RandomSkipableDialog("kndr2_dialog7");
	}

	protected virtual IEnumerator Dialog8()
	{
		yield return RandomSkipableDialog("kndr2_dialog8");
	}

	protected virtual IEnumerator Dialog9()
	{
		yield return RandomSkipableDialog("kndr2_dialog9");
	}

	protected virtual IEnumerator Dialog10()
	{
		yield return RandomSkipableDialog("kndr2_dialog10");
	}
}
