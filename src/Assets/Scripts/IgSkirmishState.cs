using UnityEngine;

public enum IgSkirmishState
{
	/// <summary>
	/// Lists skirmish states: none, game won and game defeated.
	/// </summary>
	None,
	GameWin,
	GameDefeat
}
