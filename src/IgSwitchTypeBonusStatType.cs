using UnityEngine;

/// <summary>
/// A switch on the mission map that gives a unit a bonus to the stat of its type.
/// What the bonus does is up to the mission (it hears IgGameEvent.Switch); the switch names the stat type.
/// </summary>
[RequireComponent(typeof(IgCellTrigger))]
[RequireComponent(typeof(StoreInformation))]
[SaveGameSerialize]
public class IgSwitchTypeBonusStatType : IgSwitch
{
	[SerializeField, DoNotSerialize]
	string bonusStatType;

	/// <summary>
	/// Does the mission map have a switch that gives the bonus to this stat type?
	/// </summary>
	public static bool BonusStatUsedByMission(string statType)
	{
		foreach (IgSwitchTypeBonusStatType s in Object.FindObjectsOfType<IgSwitchTypeBonusStatType>())
		{
			if (s.bonusStatType == statType)
				return true;
		}
		return false;
	}
}
