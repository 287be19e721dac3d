using System.Collections;

// The hostage skirmish of its scene: the base starts with the mission and spawns on the turns; in the second stage
// a soldier of the player beside the hostage frees him and the skirmish is won
[SaveGameCoroutineSerialize]
public class Eldedex_SkirMission_Hostage_1 : IgHostageSkirMission
{
	public override IEnumerator OnMissionInit()
	{
		InitMission();
		yield break;
	}

	public override IEnumerator OnTurnStart(int turn, IgTeam team)
	{
		DoTurn(turn, team);
		StartTurn();
		yield break;
	}

	protected override void SwitchStage2()
	{
		CheckHostageRescue();
	}

	public void OnGameEvent(IgGameEvent.Move e)
	{
		CheckHostageRescue();
	}

	/// <summary>
	/// Acts only in stage 2, while the mission is unfinished and the hostage lives. It runs on
	/// every move and also on the switch to stage 2, so a soldier already beside the hostage at
	/// that moment frees him.
	/// </summary>
	void CheckHostageRescue()
	{
		if (stage != 2 || spawnList.IsMissionFinished() || hostageUnit.dead)
			return;
		foreach (IgCoord cell in hostageUnit.coord.GetNeigboursCross())
		{
			IgUnit unit = IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(cell);
			if (unit != null && unit.team.isPlayerTeam)
			{
				SkirmishHostageRescue(hostageUnit);
				// Finishing the spawn list first makes the guard above stop any later move from
				// rescuing again.
				spawnList.FinishMission();
				ChallengeTaskComplete();
				VictoryMissionEnd();
				return;
			}
		}
	}
}
