/*
 * Shared enums and small interfaces used across the game: currencies, game states, difficulty,
 * spending reasons, compass sides and sound sets.
 */
using UnityEngine;

public enum IgCurrency
{
	None = -1,
	Money,
	Gems,
	/// <summary>
	/// Coins has the same value as Money (0), so the two names are interchangeable in comparisons.
	/// </summary>
	Coins = Money,
}

public enum IgGameState
{
	AWAKE,
	INIT,
	COMBAT,
	EXPLORING,
	VICTORY,
	DEFEAT,
	SURRENDER,
	RESTART,
}

public interface IgListItemContainer
{
	UIListItemContainer container { get; }
}

[SaveGameSerialize]
public interface IgLoot
{
	void Pickup(Vector3 position, IgUnit gravedigger);
}

public enum IgMissionDifficulty
{
	/// <summary>
	/// CASUAL is -1, which keeps EASY at 0.
	/// </summary>
	CASUAL = -1,
	EASY,
	NORMAL,
	HARD,
}

public interface IgModTagged
{
	IgModTag ModTag();
}

public enum IgReasonForSpending
{
	None,
	UpgradeUnit,
	UncapUnit,
	PurchaseItem,
	PurchaseAmmunition,
	PurchaseUnit,
	TransferItem,
	OpenChest,
	RessurectUnit,
	BuyMissionPack,
	UnlockMissionPack,
	Exchange,
	ConvertItems,
	BuyEnergy,
	ChallengesChange,
	BuyMission,
	ShowWalkthrough,
}

public enum IgSide
{
	North,
	East,
	South,
	West,
	/// <summary>
	/// End follows West and First equals North, so a loop from First up to End covers the four
	/// sides.
	/// </summary>
	End,
	First = North,
}

public enum TypeSound
{
	Menu,
	Mission,
	Boss,
	KndrEgg,
}
