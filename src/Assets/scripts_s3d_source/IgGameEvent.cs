/*
 * Declares the payload types for game events, nested inside an IgGameEventDispatcher subclass.
 * Each type derives from GameEvent and is a set of public fields that whoever raises the event
 * fills in and listeners read; only PickupLoot has constructors and derived properties. They cover
 * mission start and end, deaths, combat actions, items and purchases, currency, chests,
 * interactive objects, turns, loot, return fire, boss stages, AI behaviour and scripted messages.
 */
using UnityEngine;

public class IgGameEvent : IgGameEventDispatcher
{
    // System events
    public class MissionStart : GameEvent { public IgDatabase.Mission mission; public IgMissionDifficulty difficulty; public string[] team; }
    public class MissionEnd : GameEvent
    {
        public IgDatabase.Mission mission; public IgMissionDifficulty difficulty;
        public IgStats.MissionMode mode;
        /// <summary>
        /// Typed as object, so a listener must cast it to whatever type the raiser stored.
        /// </summary>
        public object missionResults;
        public string[] team;
        /// <summary>
        /// These are three independent flags rather than one outcome value; this class does not
        /// stop more than one of them being set.
        /// </summary>
        public bool victory, surrender, restart;
        public int enemies, survivors;
        public bool boss, perfect;

        /// <summary>
        /// Stays at 0 unless the raiser sets it.
        /// </summary>
        public int skirmishRounds;
    }


    // Death
    public class Death : GameEvent { public IgUnit victim, killer; public IgDatabase.Mission mission; public IgSkill skill; public int distance; public IgUnit.DieReason reason; public bool isGunlayerTarget; }

    /// <summary>
    /// Holds both the source unit and the new clone in one event.
    /// </summary>
    public class CloneUnit : GameEvent { public IgUnit donor, clone; }
    public class Bury : GameEvent { public IgUnit unit; }



    // Combat events
    // Damage
    public class Damage : GameEvent { public IgUnit attacker, target; public int hp, armor; public bool returnFire; }
    // Skill use
    public class SkillUse : GameEvent { public IgSkill skill; public IgUnit owner; public IgUnit[] targets; public bool returnFire; }
    // Skill effect
    public class SkillEffect : GameEvent { public IgUnit unit; public IgSkill skill; public bool add; }
    // Drop object
    public class DropObject : GameEvent { public IgCombat.DropObject drop; public bool remove; }
    // Move
    public class Move : GameEvent { public IgUnit unit; public IgTeam team; public int steps; public bool special; }
    // Unit in cell
    public class UnitInCell : GameEvent { public IgUnit unit; public IgCoord newCell, prevCell; }
    // Trigger
    public class Trigger : GameEvent { public bool enter; public IgUnit unit; public IgCellTrigger trigger; }



    // Items and Recipe events
    // ItemUse
    public class ItemUse : GameEvent { public IgSkill item;
    /// <summary>
    /// The used item is carried as an IgSkill, while the purchase and transfer events name items by
    /// string.
    /// </summary>
    public IgUnit owner, target; }
    // ItemPurchase
    public class ItemPurchase : GameEvent { public string item; public int count; public IgCurrencyConverter.Price price;

        public enum From { Shop, Recipe }
        /// <summary>
        /// Says whether the purchase came from the shop or from a recipe; when left unset it reads
        /// Shop, the first enum value.
        /// </summary>
        public From from;
    }
    // RecipeUsed
    public class RecipeUsed : GameEvent { public IgDatabase.Recipe recipe;  public bool canNextRecipeByItem; }
    // ItemTransfer
    public class ItemTransfer : GameEvent { public string item, unit; }
    // UnitPurchase
    public class UnitPurchase : GameEvent { public string unit; public IgCurrencyConverter.Price price; }
    // AmmoPurchase
    public class AmmoPurchase : GameEvent { public string id; public IgCurrencyConverter.Price price; }
    // UnitUpgrade
    public class UnitUpgrade : GameEvent { public string unit, what; public int level; public IgCurrencyConverter.Price price; }

    // Player's profile
    // Money
    public class Money : GameEvent { public int amount; public IgReasonForSpending reason; }
    // Gems
    public class Gems : GameEvent { public int amount; public IgReasonForSpending reason; }
    // Chest
    public class ChestOpen : GameEvent { public string id; public string lootId; public int money; public string item; }
    public class ChestLoss : GameEvent { public string id; public bool removed; }


    // Spotted
    public class Spotted : GameEvent { public int spotterId, spottedId; }


    // Interacting objects
    // door
    public class Door : GameEvent { public IgDoor door; }
    // switch
    public class Switch : GameEvent { public IgSwitch swtch; }
    // container
    public class Container : GameEvent { public IgFallingContainer cont; }

    // When any unit spawned
    public class Spawn : GameEvent { public IgUnit unit;  }

    // Turn starts
    public class PreStartTurn : GameEvent { public int turn; public IgTeam team; }
    /// <summary>
    /// Has the same fields as PreStartTurn, so the two differ only by type.
    /// </summary>
    public class StartTurn : GameEvent { public int turn; public IgTeam team; }

    public class UnitResurrected : GameEvent { public string unit; }

    public class CurrencyPurchase : GameEvent { public IgCurrency type; public int amount; } // event about retailing currency

    /// <summary>
    /// Has no fields, so its type alone carries the signal.
    /// </summary>
    public class EnergyEvent : GameEvent { }

    public class SpecialRewardEvent : GameEvent { public string id; public string type; public int count; } // event about spawning special reward item

    public class PickupLoot : GameEvent
    {
        public IgLoot loot;
        public IgUnit dropper, gravedigger;

        public PickupLoot() { }
        /// <summary>
        /// The parameterless constructor leaves loot and both units null, while this one sets all
        /// three.
        /// </summary>
        public PickupLoot(IgLoot _loot, IgUnit _dropper, IgUnit _gravedigger) { loot = _loot; dropper = _dropper; gravedigger = _gravedigger; }

        /// <summary>
        /// These are type tests on loot: a null loot, or loot of any other class, makes all three
        /// false.
        /// </summary>
        public bool isMoney { get { return loot is IgLootMoney; } }
        public bool isChest { get { return loot is IgLootChest; } }
        public bool isBonus { get { return loot is IgLootBonus; } }
    }

    public class ReturnFire : GameEvent
    {
        public IgUnit unit; // Кто выстрелил
        public IgUnit target; // В кого выстрелил
        /// <summary>
        /// Cant is the first value, so mode reads Cant until a raiser assigns it.
        /// </summary>
        public enum Mode { Cant, Normal, Additional, AdditionalByItem }
        public Mode mode;
    }

    public class BossChangeState : GameEvent
    {
        public IgUnit unit;
        /// <summary>
        /// A plain integer stage number whose range is not checked here.
        /// </summary>
        public int stage;
    }

    /// <summary>
    /// The unit is typed as the AI interface from another namespace rather than as IgUnit.
    /// </summary>
    public class FinishBehavior : GameEvent
    {
        /// Кто закончил поведение
        public LORROTEC.FendeTia.Ai.Units.IUnitAi unit;
    }

    /// <summary>
    /// Sender and receiver are strings, not unit references, and the coordinate is a separate
    /// field.
    /// </summary>
    public class Message : GameEvent
    {
        public string message; // Какое сообщение
        public string obj_from; // От кого
        public string obj_to; // Кому
        public IgCoord coord; // Где
    }
}
