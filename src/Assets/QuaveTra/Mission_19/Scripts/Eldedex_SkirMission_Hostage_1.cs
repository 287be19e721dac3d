using System.Collections;

// The hostage skirmish of its scene: the base starts with the mission and spawns on the turns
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
}
