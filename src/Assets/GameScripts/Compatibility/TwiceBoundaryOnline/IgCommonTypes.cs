using UnityEngine;

public enum IgCurrency
{
	Money,
	Gems,
}

public enum IgGameState
{
	AWAKE,
	INIT,
	COMBAT,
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
}

public enum TypeSound
{
	Menu,
	Mission,
	Boss,
	KndrEgg,
}
