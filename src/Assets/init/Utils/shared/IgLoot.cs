/*
 * Describes loot that a unit picks up at a world position. IgLootCommon spawns the loot's prefab
 * and shows a money flyout; IgLootMoney and IgLootChest differ from it only in how they are built.
 * IgLootBonus either places its skill as a drop object on the grid cell or uses the skill at once.
 * SerializeLootAsString saves a loot descriptor as its id and resolves that id through the
 * database again on load.
 */
using UnityEngine;


#region IgLootCommon


[SaveGameSerialize]
public abstract class IgLootCommon : IgLoot
{
	[Serialize] public int money = 0;
	/// <summary>
	/// Saved as its id string and looked up again on load, so it resolves to whatever the database
	/// holds under that id at that time.
	/// </summary>
	[Serialize] [Serialization.Specialist(typeof(SerializeLootAsString))] private IgDatabase.Loot desc;

	protected IgLootCommon(IgDatabase.Loot desc, int money)
	{
		this.money = money;
		this.desc = desc;
	}

	protected IgLootCommon()
	{
	}

	public void Pickup(Vector3 position, IgUnit gravedigger)
	{
		// With no descriptor, no object is created and the money flyout starts at the pickup
		// position itself.
		IgLootObject obj = desc == null ? null : IgLootObject.Create(desc.prefab, position);

		// Only a zero amount skips the flyout; negative amounts are still shown.
		if (money != 0)
		{
			Vector3 moneyFlyoutPoint = obj != null && obj.flyoutPos != null ? obj.flyoutPos.position : position;
			IgSingletonMonoBehaviour<IgCombatUI>.i.CreateMoneyActionPoints(moneyFlyoutPoint, money.ToString());
		}
	}
}


[SaveGameSerialize]
public class IgLootMoney : IgLootCommon
{
	/// <summary>
	/// Money loot always takes the database entry with index "money".
	/// </summary>
	public IgLootMoney(int money) : base(IgSingletonClassic<IgDatabase>.i.GetLootByIndex("money"), money) { }
	public IgLootMoney() : base() { }
}


[SaveGameSerialize]
public class IgLootChest : IgLootCommon
{
	public IgLootChest(IgDatabase.Loot desc) : base(desc, 0) { }
	public IgLootChest(IgDatabase.Loot desc, int money) : base(desc, money) { }
	public IgLootChest() : base() { }
}

#endregion


#region IgLootBonus


[SaveGameSerialize]
public class IgLootBonus : IgLoot
{
	[Serialize] private IgSkill bonus;
	public IgLootBonus(IgSkill bonus) { this.bonus = bonus; }
	public IgLootBonus() { }

	public void Pickup(Vector3 position, IgUnit gravedigger)
	{
		IgCoord coord = IgSingletonMonoBehaviour<IgGrid>.i.RemapToCoord(position);

		// A bonus with a drop object replaces any bonus already on that cell. Other bonuses are
		// used at once, either on their owner or on the cell.
		if (bonus.dropObject != null)
		{
			IgSingletonMonoBehaviour<IgCombat>.i.RemoveBonusAtCell(coord);
			var dropObject = IgSingletonMonoBehaviour<IgCombat>.i.AddDropObject(bonus, coord);

			if (IgGuideDialog.NeedShowBonusDialog())
			{
				// When a unit is given, its path following is interrupted before the dialog opens.
				if (gravedigger) gravedigger.InterruptFollowPath();
				IgGuideDialog.ShowBonusDialog(dropObject.model);
			}
		}
		else
		{
			if (bonus.useOnSelf)
				IgSingletonMonoBehaviour<IgCombat>.i.UseSkill(bonus, bonus.owner, false);
			else
				IgSingletonMonoBehaviour<IgCombat>.i.UseSkill(bonus, coord);
		}
	}
}


[Serialization.SpecialistProvider]
public class SerializeLootAsString : Serialization.ISpecialist
{
	public SerializeLootAsString() { }

	public object Serialize(object value)
	{
		return ((IgDatabase.Loot)value).id;
	}

	public object Deserialize(object value)
	{
		string id = (string)value;
		// Uses the same id that Serialize returned.
		return IgSingletonClassic<IgDatabase>.i.GetLootByIndex(id);
	}
}

#endregion
