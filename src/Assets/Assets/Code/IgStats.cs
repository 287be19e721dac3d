/*
 * Collects gameplay statistics from game events into three layers: lifetime totals in data.stats,
 * per-mission arrays in missionStats, and per-turn arrays in turnStats. The constructor subscribes
 * to the event dispatcher, which routes each event to the matching OnGameEvent overload; these
 * build Entry objects and fold them into arrays through Add, so equal entries merge instead of
 * piling up. Strings such as unit, mission, skill, item and chest ids are interned to lowercase
 * uint ids by AddId, and that dictionary is saved alongside the totals. Every change clears the
 * saved flag through AddId or OnAdd, so Save(false) writes only when something changed. OnAdd also
 * raises onAddEntry with an EntryType bit mask.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// игровая статистика
/// </summary>
[SaveGameSerialize]
public class IgStats
{
	#region Entries
	/// <summary>
	/// Bit flags passed to onAddEntry, so a listener can test several kinds with one mask.
	/// </summary>
	public enum EntryType : uint
	{
		Mission		= 1u << 0, // 1
		Death		= 1u << 1, // 2
		Damage 	 	= 1u << 2, // 4
		SkillUse 	= 1u << 3, // 8
		Spotted  	= 1u << 4, // 16
		Move			= 1u << 5, // 32
		ItemPurchase = 1u << 6, // 64
		ItemUse 	   	 = 1u << 7, // 128
		Money		   	= 1u << 8, // 256
		ChestOpen		= 1u << 9, // 512
		/// <summary>
		/// ChestLoss also carries the Money bit, so its value is 1024 + 256 = 1280 and a listener
		/// testing for Money also fires on a chest loss.
		/// </summary>
		ChestLoss		= (1u << 10) | Money, // 1024  + 256
		Time       = 1u << 11, // 2048
		StartTurn			= 1u << 12, // 4096
	};

	// элемент статистики
	public abstract class Entry
	{
		/// <summary>
		/// Starts at 1 so a fresh entry counts one occurrence; Merge adds the other entry's count.
		/// </summary>
		public int count = 1;

		protected Entry() { }

		// совпадают ли данные
		public abstract bool IsEqual(Entry o);

		// слияние
		public virtual void Merge(Entry o)
		{
			// Default merge only sums occurrences; subclasses that keep totals add their own
			// fields as well.
			count += o.count;
		}
	}

	// начало миссии
	[SaveGameSerialize]
	public class MissionStartEntry : Entry
	{
		public uint mission;			// миссия

		public int difficulty = -1;

		public MissionStartEntry(IgGameEvent.MissionStart e)
		{ 
			// A null mission is stored as id 0, the value AddId never hands out for a real name.
			mission = (e.mission == null) ? 0 : IgStats.i.AddId(e.mission.ident);
			difficulty = (int)e.difficulty;
		}

		public MissionStartEntry() { }

		public override bool IsEqual(Entry o)
		{
			MissionStartEntry e = (MissionStartEntry)o;
			return mission == e.mission && difficulty == e.difficulty;
		}
	}

	// миссия завершена
	[SaveGameSerialize]
	public class MissionEntry : Entry
	{
		public uint mission;		// миссия
		public int pack;			// пак внутри кампании
		public int difficulty;          // сложность
		public int team;			// размер команды

		/**
		 * режим
		 * */
		public int mode;

		/**
		 * собственно победа
		 * */
		public bool victory;
		public bool surrender;		// миссия сдана

		/**
		 * главный режим, количество раундов при других режимах
		 * */
		public int skirmishRounds;
		public bool restart;
		public bool survivours;
		public bool boss;
		public bool perfect;
		public bool womenTeam;

		/// <summary>
		/// Copies the end-of-mission event into compact fields; strings become interned ids so
		/// equal outcomes compare by number.
		/// </summary>
		public MissionEntry(IgGameEvent.MissionEnd e)
		{
			mission = (e.mission == null) ? 0 : IgStats.i.AddId(e.mission.ident);
			// A missing mission or pack falls back to MissionPack.Ident.NONE cast to int.
			pack = (int)((e.mission == null || e.mission.pack == null) ? IgDatabase.MissionPack.Ident.NONE : e.mission.pack.ident);
			difficulty = (int)e.difficulty;
			team = (e.team == null) ? 0 : e.team.Length;
			womenTeam = false;

			if (e.team != null)
			{
				// Starts true and is cleared by any member whose statId is not one of the two
				// listed ids; an empty team array therefore leaves it true.
				womenTeam = true;

				foreach (string statId in e.team)
				{
					if (statId != "CHA_Scout_1" && statId != "CHA_Scout_2") womenTeam = false;
				}
			}

			mode = (int)e.mode;
			victory = e.victory;
			surrender = e.surrender;
			restart = e.restart;
			survivours = e.survivors > 0;
			boss = e.boss;
			perfect = e.perfect;
			skirmishRounds = e.skirmishRounds;
		}

		public MissionEntry() { }

		public override bool IsEqual(Entry o)
		{
			MissionEntry e = (MissionEntry)o;
			// Every field takes part, so only missions with identical outcome flags merge and
			// raise count.
			return mission == e.mission && pack == e.pack && difficulty == e.difficulty && team == e.team && mode == e.mode
				&& victory == e.victory
				&& surrender == e.surrender
				&& restart == e.restart
				&& survivours == e.survivours
				&& boss == e.boss
				&& perfect == e.perfect
				&& skirmishRounds == e.skirmishRounds
				&& womenTeam == e.womenTeam;
		}
	}

	// прогиб войны
	[SaveGameSerialize]
	public class DeathEntry : Entry
	{
		public uint victim;			// жертва
		public uint killer;			// убийца
		public uint mission;		// миссия
		public IgUnit.Side victimSide;		// сторона жертвы
		public IgUnit.Side killerSide;			// сторона убийцы
		public uint skill; // причина, если нет убийцы. может быть id скилла, а если скилла нет, то уникальные значения для ловушек и т д
		public bool close;	// была ли стрельба с близи

		/// <summary>
		/// Converts ids through AddId and derives sides from the units' original teams, not their
		/// current teams.
		/// </summary>
		public DeathEntry(IgGameEvent.Death e)
		{
			victim = IgStats.i.AddId(e.victim.statId);
			killer = (e.killer == null) ? 0 : IgStats.i.AddId(e.killer.statId);
			mission = (e.mission == null) ? 0 : IgStats.i.AddId(e.mission.ident);
			skill = 0;
			// A skill id wins; without one, a container death outside skirmish missions gets the
			// fixed id "killed_by_container", otherwise skill stays 0.
			if (e.skill !=null) skill = IgStats.i.AddId(e.skill.id);
			else if (e.reason == IgUnit.DieReason.Container && e.mission != null && !e.mission.skirmish)
			{
				skill = IgStats.i.AddId("killed_by_container");
			}
			victimSide = TeamSide(e.victim.originalTeam);
			// With no killer, the killer side is taken as the opposite of the victim's side, e.g.
			// a Team1 victim gets Team2.
			killerSide = (e.killer == null) ? OppositeSide(victimSide) : TeamSide(e.killer.originalTeam);
			// Distance 0 or 1 counts as close.
			close = (e.distance <= 1);
		}

		public DeathEntry() { }

		public override bool IsEqual(Entry o)
		{
			DeathEntry e = (DeathEntry)o;
			return victim == e.victim && killer == e.killer && mission == e.mission && skill == e.skill && victimSide == e.victimSide && killerSide == e.killerSide && close == e.close;
		}
	}

	[SaveGameSerialize]
	public class DeathCommonEntry : DeathEntry
	{
		public string uuid_victim;
		public string uuid_killer;
		public string uuid_killer_team;
		public string uuid_victim_team;

		/// <summary>
		/// Adds the per-instance uuids of both units and their original teams on top of the base
		/// fields; with no killer both killer uuids are empty strings.
		/// </summary>
		public DeathCommonEntry(IgGameEvent.Death e): base(e)
		{
			uuid_victim = e.victim.uuid;
			uuid_victim_team = e.victim.originalTeam.uuid;
			if (e.killer != null)
			{
				uuid_killer = e.killer.uuid;
				uuid_killer_team = e.killer.originalTeam.uuid;
			}
			else
			{
				uuid_killer = string.Empty;
				uuid_killer_team = string.Empty;
			}
		}

		public DeathCommonEntry() { }

		public override bool IsEqual(Entry o)
		{
			DeathCommonEntry e = (DeathCommonEntry)o;
			// Team uuids are not compared, only victim and killer uuids plus the base fields.
			return base.IsEqual(o) && uuid_killer == e.uuid_killer && uuid_victim == e.uuid_victim;
		}
	}


	[SaveGameSerialize]
	public class CloneUnitEntry : Entry
	{
		public string uuid_donor;
		public string uuid_clone;

		/// <summary>
		/// Records which unit instance was cloned into which, by uuid.
		/// </summary>
		public CloneUnitEntry(IgGameEvent.CloneUnit e)
		{
			uuid_clone = e.clone.uuid;
			uuid_donor = e.donor.uuid;
		}

		public CloneUnitEntry() { }

		public override bool IsEqual(Entry o)
		{
			CloneUnitEntry e = (CloneUnitEntry)o;
			return uuid_clone == e.uuid_clone && uuid_donor == e.uuid_donor;
		}
	}

	// урон
	[SaveGameSerialize]
	public class DamageEntry : Entry
	{
		public uint attacker;		// атакующий
		public IgUnit.Side attackerSide;	// сторона атакующего
		public IgUnit.Side attackerOriginalSide;	// сторона атакующего
		public uint target;			// цель атаки
		public IgUnit.Side targetSide;	// сторона цели

		public int hp;					
		public int armor;

		/// <summary>
		/// Positive hp or armor is damage, negative is restoration, as the Damage handler splits
		/// them that way.
		/// </summary>
		public DamageEntry(IgGameEvent.Damage e)
		{
			attacker = (e.attacker == null) ? 0 : IgStats.i.AddId(e.attacker.statId);
			// Without an attacker both attacker sides default to Team1 and attacker stays 0.
			attackerSide = (e.attacker == null) ? IgUnit.Side.Team1 : TeamSide(e.attacker.team);
			attackerOriginalSide = (e.attacker == null) ? IgUnit.Side.Team1 : TeamSide(e.attacker.originalTeam);
			target = IgStats.i.AddId(e.target.statId);
			targetSide = TeamSide(e.target.team);
			hp = e.hp;
			armor = e.armor;
		}

		public DamageEntry() { }

		public override bool IsEqual(Entry o)
		{
			DamageEntry e = (DamageEntry)o;
			// Comparing only the signs of hp and armor keeps damage and healing in separate
			// entries; Unity's Mathf.Sign returns 1 for zero, so a zero amount groups with
			// positive ones.
			return attacker == e.attacker && attackerSide == e.attackerSide && attackerOriginalSide == e.attackerOriginalSide && target == e.target && targetSide == e.targetSide
				&& Mathf.Sign(hp) == Mathf.Sign(e.hp)
					&& Mathf.Sign(armor) == Mathf.Sign(e.armor);
		}

		/// <summary>
		/// Sums the amounts: two hits of hp 5 and 3 on the same target merge into one entry with hp
		/// 8 and count 2.
		/// </summary>
		public override void Merge(Entry o)
		{
			DamageEntry e = (DamageEntry)o;
			hp += e.hp;
			armor += e.armor;
			base.Merge(o);
		}
	}

	// скилл
	[SaveGameSerialize]
	public class SkillEntry : Entry
	{
		public uint skill;		// скилл
		public uint owner;			// хозяин
		public int targetsNum;			// количество целей
		public IgSkill.Type type;			// тип
		public IgUnit.Side side;	// сторона хозяина

		/// <summary>
		/// Skills without an owner are filed under the id of "world" on Team2.
		/// </summary>
		public SkillEntry(IgGameEvent.SkillUse e)
		{
			skill = IgStats.i.AddId(e.skill.id);
			owner = IgStats.i.AddId((e.owner == null) ? "world" : e.owner.statId);
			type = e.skill.type;
			side = (e.owner == null) ? IgUnit.Side.Team2 : TeamSide(e.owner.team);
			// targetsNum is part of equality, so uses hitting different numbers of targets stay
			// separate.
			targetsNum = e.targets.Length;
		}

		public SkillEntry() { }

		public override bool IsEqual(Entry o)
		{
			SkillEntry e = (SkillEntry)o;
			return skill == e.skill && owner == e.owner && type == e.type && side == e.side && targetsNum == e.targetsNum;
		}
	}

	// обнаружение
	[SaveGameSerialize]
	public class SpottedEntry : Entry
	{
		public int spotterId;
		public int spottedId;

		public SpottedEntry(IgGameEvent.Spotted e)
		{
			spotterId = e.spotterId;
			spottedId = e.spottedId;
		}

		public SpottedEntry() { }

		public override bool IsEqual(Entry o)
		{
			SpottedEntry e = (SpottedEntry)o;
			return spotterId == e.spotterId && spottedId == e.spottedId;
		}
	}


	[SaveGameSerialize]
	public class ItemPurchaseEntry : Entry
	{
		public uint item;

		/// <summary>
		/// Takes count from the event, so one purchase of five items starts with count 5.
		/// </summary>
		public ItemPurchaseEntry(IgGameEvent.ItemPurchase e){
			item = IgStats.i.AddId(e.item);
			count = e.count;
		}

		public ItemPurchaseEntry() { }

		public override bool IsEqual(Entry o)
		{
			ItemPurchaseEntry e = (ItemPurchaseEntry)o;
			// Matches on item alone, so every purchase of the same item merges and counts add up.
			return this.item == e.item;
		}
	}

	[SaveGameSerialize]
	public class TeamUnitEntry
	{
		public uint id;
		public int missions;
	}

	[SaveGameSerialize]
	public class ItemUsedEntry
	{
		public uint id;

		public ItemUsedEntry(string itemId)
		{
			id = IgStats.i.AddId(itemId);
		}

		public ItemUsedEntry() { }
	}

	[SaveGameSerialize]
	public class ChestLostEntry : Entry
	{
		public uint id;
		public bool removed;

		public ChestLostEntry(IgGameEvent.ChestLoss e)
		{
			id = IgStats.i.AddId(e.id);
			removed = e.removed;
		}

		public ChestLostEntry() { }
		public override bool IsEqual(Entry o)
		{
			ChestLostEntry e = (ChestLostEntry)o;
			return id == e.id && removed == e.removed;
		}
	}

	[SaveGameSerialize]
	public class ReturnFireSeriesEntry : Entry
	{
		public uint id;

		/// <summary>
		/// Count here is the current length of a series, not an occurrence total, so it starts at
		/// 0.
		/// </summary>
		public ReturnFireSeriesEntry() { count = 0; }

		public override bool IsEqual(Entry o)
		{
			ReturnFireSeriesEntry e = (ReturnFireSeriesEntry)o;
			return id == e.id;
		}

		/// <summary>
		/// Overrides without calling base: an incoming count of 0 resets the series, any other
		/// count extends it by one. By-item, by-item, normal gives 1, then 2, then 0.
		/// </summary>
		public override void Merge(Entry o)
		{
			ReturnFireSeriesEntry e = (ReturnFireSeriesEntry)o;
			if (e.count == 0) count = 0;
			else ++count;
		}
	}

	[SaveGameSerialize]
	public class ChestOpenEntry : Entry
	{
		public uint id;
		public uint[] lastItemsStack;
		/// <summary>
		/// Static and shared by all entries: how many most recent item ids each chest keeps.
		/// </summary>
		public static int maxItemsStackSize = 2;

		/// <summary>
		/// Starts the stack with the one item just taken from the chest.
		/// </summary>
		public ChestOpenEntry(IgGameEvent.ChestOpen e)
		{
			id = IgStats.i.AddId(e.id);
			lastItemsStack = new uint[] { IgStats.i.AddId(e.item) };
		}

		public ChestOpenEntry() { }
		public override bool IsEqual(Entry o)
		{
			ChestOpenEntry e = (ChestOpenEntry)o;
			return id == e.id;
		}

		/// <summary>
		/// Adds counts, then keeps the newest items at the end of the stack, dropping the oldest
		/// beyond maxItemsStackSize.
		/// </summary>
		public override void Merge(Entry e0)
		{
			base.Merge(e0);

			ChestOpenEntry e = e0 as ChestOpenEntry;
			if (e != null && e.lastItemsStack != null && e.lastItemsStack.Length > 0)
			{
				if (this.lastItemsStack == null) this.lastItemsStack = new uint[0];

				// Сливаем стек новых предметов и старого
				int newLength = e.lastItemsStack.Length;
				int currentLength = this.lastItemsStack.Length;
				// With stack [a] and incoming [b], mergeSize is min(2, 1 + 1) = 2.
				int mergeSize = Mathf.Min(IgStats.ChestOpenEntry.maxItemsStackSize, currentLength + newLength);
				uint[] merged = new uint[mergeSize];
				int j = mergeSize - 1;
				// Fills from the back: the incoming items take the last slots, newest in the final
				// one.
				for (int i = 0; i < newLength; i++)
				{
					merged[j] = e.lastItemsStack[newLength - 1 - i];
					j--;
				}

				// Remaining front slots take the current stack's newest items; [a, b] plus [c]
				// becomes [b, c].
				for (int k = 0; k <= j; k++)
				{
					merged[j - k] = this.lastItemsStack[currentLength - 1 - k];
				}

				this.lastItemsStack = merged;
			}
		}
	}


	#endregion

	#region CommonStats
	// общая статистика
	[SaveGameSerialize]
	public class CommonStats
	{
		/// <summary>
		/// Totals for player units only; the Damage handler skips other teams and Console-class
		/// units.
		/// </summary>
		public int hpLost;
		public int armorLost;
		public int hpRestored;
		public int armorRestored;

		public int itemsUsed;
		public int steps;
		public int moneyEarned;
		public int moneySpent;
		public int chestsOpened;

		/// <summary>
		/// Longest series reached; the current* fields hold the running series and reset on the
		/// opposite outcome.
		/// </summary>
		public int victorySeries;
		public int currentVictorySeries;
		public int defeatSeries;
		public int currentDefeatSeries;

		/// <summary>
		/// Seconds of play, accumulated by Pulse5; combatTime only grows while onMission is set.
		/// </summary>
		public float time;
		public float combatTime;
		/// <summary>
		/// Counts AI-team turn starts only, as the StartTurn handler shows.
		/// </summary>
		public int turns;

		public MissionEntry[] missions = new MissionEntry[0];
		public MissionStartEntry[] missionsStarted = new MissionStartEntry[0];
		public DeathEntry[] deaths = new DeathEntry[0];
		public SkillEntry[] skills = new SkillEntry[0];
		public ItemPurchaseEntry[] boughtItems = new ItemPurchaseEntry[0];
		public TeamUnitEntry[] team = new TeamUnitEntry[0];
		public ChestLostEntry[] chestsLost = new IgStats.ChestLostEntry[0];
		public ChestOpenEntry[] chestsOpen = new IgStats.ChestOpenEntry[0];
		public string startDate;
		/// <summary>
		/// -1 marks a missing value; Load fills it in with the current UTC ticks.
		/// </summary>
		public long startTime = -1;
	}


	// статистика миссии
	[SaveGameSerialize]
	public class MissionStats
	{
		/// <summary>
		/// Rebuilt by OnStartMission, so these hold only the current mission.
		/// </summary>
		public int turns;
		public float time;
		
		public DeathCommonEntry[] deaths = new DeathCommonEntry[0];
		public CloneUnitEntry[] clones = new CloneUnitEntry[0];
		public DamageEntry[] damage = new DamageEntry[0];
		public SkillEntry[] skills = new SkillEntry[0];
		public ItemUsedEntry[] itemsUsed = new ItemUsedEntry[0];
		public ReturnFireSeriesEntry[] returnFireByItemSeries = new ReturnFireSeriesEntry[0];
	}


	// статистика хода
	[SaveGameSerialize]
	public class TurnStats
	{
		/// <summary>
		/// Rebuilt by OnStartTurn; the hp/armor fields here are not updated by the handlers in this
		/// class.
		/// </summary>
		public int hpLost;
		public int armorLost;
		public int hpRestored;
		public int armorRestored;

		public DeathCommonEntry[] deaths = new DeathCommonEntry[0];
		public CloneUnitEntry[] clones = new CloneUnitEntry[0];
		public DamageEntry[] damage = new DamageEntry[0];
		public SpottedEntry[] spotted = new SpottedEntry[0];
	}

	#endregion

	#region Data
	/// <summary>
	/// The persisted part: only this object is written by Save and read by Load under PREFS_KEY.
	/// </summary>
	[SaveGameSerialize]
	private class Data
	{
		/// <summary>
		/// Last id handed out; AddId pre-increments, so the first name gets 1 and 0 stays free to
		/// mean none.
		/// </summary>
		public uint nextId = 0;
		public CommonStats stats = new CommonStats();
		/// <summary>
		/// Keys are lowercased names; GetIdString searches it in reverse by value.
		/// </summary>
		public Dictionary<string, uint> ids = new Dictionary<string, uint>();
	}
	#endregion

	[DoNotSerialize]
	private Cached cached;

	[DoNotSerialize]
	private bool onMission = false;

	[Serialize]
	private Data data = new Data();

	[Serialize]
	private MissionStats missionStats = new MissionStats();

	[Serialize]
	private TurnStats turnStats = new TurnStats();

	public static readonly string PREFS_KEY = "STATS";

	/// <summary>
	/// Receives the EntryType bits, e.g. 1280 for a chest loss.
	/// </summary>
	public event Action<uint> onAddEntry; // для проверки добавления статы

	
	// статистика сохранена?
	public bool saved { get; private set; }

	// общая статистика

	public CommonStats common { get { return data.stats; } }

	public MissionStats mission { get { return missionStats; } }

	public TurnStats turn { get { return turnStats; } }

	/// <summary>
	/// Sums counts, not entries, since equal losses merge into one entry.
	/// </summary>
	public int GetAllLostChestCount()
	{

		int result = 0;
		foreach(IgStats.ChestLostEntry entry in common.chestsLost)
		{
			result += entry.count;
		}
		return result;
	}

	/// <summary>
	/// Name lookups here go through GetId, so an unknown chest id maps to 0 and matches no entry.
	/// </summary>
	public int GetLostChestCount(string _id)
	{
		uint id = GetId(_id);
		int result = 0;
		foreach(IgStats.ChestLostEntry entry in common.chestsLost)
		{
			if (entry.id == id) result += entry.count;
		}
		return result;
	}

	public int GetOpenChestCount(string _id)
	{
		uint id = GetId(_id);
		int result = 0;
		foreach (IgStats.ChestOpenEntry entry in common.chestsOpen)
		{
			if (entry.id == id) result += entry.count;
		}
		return result;
	}

	public int GetAllOpenChestCount()
	{

		int result = 0;
		foreach (IgStats.ChestOpenEntry entry in common.chestsOpen)
		{
			result += entry.count;
		}
		return result;
	}

	/// <summary>
	/// Returns the chest's recent item names, oldest first, or null when the chest, its id or its
	/// stack is missing.
	/// </summary>
	public string[] GetLastItemsFromChest(string chestId)
	{
		if (common.chestsOpen == null || common.chestsOpen.Length == 0)
		{
			return null;
		}

		uint chestIdInt = GetId(chestId);
		if (chestIdInt == 0)
		{
			return null;
		}

		// ChestOpenEntry matches only on id, so at most one entry per chest exists and the first
		// match is the only one.
		int index = System.Array.FindIndex(common.chestsOpen, (obj) => obj.id == chestIdInt);
		if (index < 0)
		{
			return null;
		}

		uint[] lastItemsStack = common.chestsOpen[index].lastItemsStack;
		if (lastItemsStack == null || lastItemsStack.Length == 0)
		{
			return null;
		}

		string[] result = new string[lastItemsStack.Length];
		for (int i = 0; i < result.Length; ++i)
		{
			// An id missing from the dictionary yields a null element.
			result[i] = GetIdString(lastItemsStack[i]);
		}

		return result;
	}

	/// <summary>
	/// Drops the previous turn's arrays; the old TurnStats object is not reused.
	/// </summary>
	public void OnStartTurn()
	{
		turnStats = new TurnStats();
	}

	// количество использования скилла юнитом
	public int GetSkillUsedCount(string skillID, string unitID)
	{
		// An empty skill id yields 0 at once rather than searching for id 0.
		if (string.IsNullOrEmpty(skillID))
		{
			return 0;
		}

		uint skillId = GetId(skillID);
		// An empty unit id sets unitId to 0, meaning entries of all owners are summed.
		uint unitId = string.IsNullOrEmpty(unitID) ? 0u : GetId(unitID);

		int sum = 0;
		SkillEntry[] history = data.stats.skills;
		foreach (SkillEntry entry in history)
		{
			if (entry.skill == skillId)
			{
				if (unitId == 0 || entry.owner == unitId)
				{
					sum += entry.count;
				}
			}
		}

		return sum;
	}


	// добавить идентификатор
	public uint AddId(string str)
	{
		// Null or empty names map to 0 and are not stored.
		if (string.IsNullOrEmpty(str)) return 0;
		// Lowercasing makes "Sword" and "sword" share one id.
		str = str.ToLower();

		// проверяем, есть ли уже такое обозначение
		if (data.ids.ContainsKey(str))
		{
			return data.ids[str];
		}

		// увеличиваем счетчик
		uint id = ++data.nextId;

		// записываем в словарь
		data.ids.Add(str, id);

		// статистика не сохранена
		saved = false;

		// A newly added id clears saved, so the next Save(false) writes the grown dictionary.
		return id;
	}

	// получить идентификатор для имени. если нет, то 0
	public uint GetId(string str)
	{
		// Expects a non-null name; unlike AddId it never adds, returning 0 for unknown names.
		str = str.ToLower();
		return data.ids.ContainsKey(str) ? data.ids[str] : 0u;
	}

	/// <summary>
	/// Linear scan over all entries; returns null if the id was never handed out.
	/// </summary>
	public string GetIdString(uint id)
	{
		foreach (KeyValuePair<string, uint> pair in data.ids)
		{
			if (pair.Value == id)
			{
				return pair.Key;
			}
		}
		return null;
	}

	// Старт миссии
	public void OnStartMission()
	{
		// Clears onMission until the MissionStart event arrives, so pre-start time is not counted
		// as combat.
		onMission = false;
		// обнуляем статистику миссии
		missionStats = new MissionStats();
	}


	// начинаем после десериализации
	public void OnDeserialized(IgMissionParameters missionParams)
	{
		// A restored mission is treated as already running, so combat time resumes counting.
		onMission = true;

		if (missionParams.mission != null)
		{
			IgStatistics.Event("Mission Resumed", "mission", missionParams.mission.ident, "mission_uuid", IgGame.GameUUID());

		}

	}

	// начало миссии
	public void OnGameEvent(IgGameEvent.MissionStart e)
	{
		// Starts combat and mission time accumulation in Pulse5.
		onMission = true;



		// заполняем уникальные ID юнитов в команду		
		if (!IgGame.isStatisticsBlocked && e.team != null && e.team.Length > 0)
		{
			foreach (string statId in e.team)
			{
				uint id = AddId(statId);
				TeamUnitEntry teamUnitEntry = System.Array.Find(common.team, x => x.id == id);
				if (teamUnitEntry == null)
				{
					IgUtils.ArrayAppend(ref common.team, teamUnitEntry = new TeamUnitEntry() { id = id });
				}
				++teamUnitEntry.missions;
			}
		}

		// Both reports read IgGame.i.missionParams, not the event, so they describe the current
		// game setup.
		SendFlurryUnitPlayed();
		SendFlurryMissionStart();

		IgStatistics.MissionStartEnd(e.mission, e.difficulty, IgStatistics.MissionEvent.Start);

		// Recorded even when statistics are blocked; only the team tally above honours that flag.
		Add<MissionStartEntry>(ref data.stats.missionsStarted, new MissionStartEntry(e));

		// прогрессия сообщения
		OnAdd(EntryType.Mission);
	}

	/// <summary>
	/// Sends one "Unit Played" event per unit of every team, and for ally units an extra event with
	/// upgrade levels.
	/// </summary>
	void SendFlurryUnitPlayed()
	{
		var missionParams = IgGame.i.missionParams;
		var mission = missionParams.mission;

		if (mission == null) return;

		var teams = new QuataNor.Multiplayer.IgTeamData[0];
		// Multiplayer uses all teams; single player builds a one-team list from the player's team.
		if(missionParams.IsMultiPlayer)
		{
			teams = missionParams.teams;
		}
		else
		{
			IgTeam playerTeam = IgGame.i.GetPlayerTeam();
			teams = missionParams.OnePlayerTeam(playerTeam);
		}

		if (teams == null || teams.Length == 0) return;

		foreach(var team in teams)
		{
			if (team.team == null || team.team.Length == 0) continue;

			foreach (var unitDesc in team.team)
			{
				if (unitDesc == null || string.IsNullOrEmpty(unitDesc.statId)) continue;
				// Key/value pairs; later appends add ammunition type/id pairs and item_N pairs
				// with N the slot index.
				var data = new string[] { "unit", unitDesc.statId, "mission", missionParams.mission.ident, "mission_uuid", IgGame.GameUUID()};

				if (unitDesc.ammunitions != null)
				{
					for (int i = 0; i < unitDesc.ammunitions.Length; ++i)
					{
						var ammo = IgDatabase.i.FindAmmunitionById(unitDesc.ammunitions[i]);
						if (ammo != null)
						{
							IgUtils.ArrayAppend(ref data, ammo.type.ToString(), ammo.id);
						}
					}
				}

				if (unitDesc.items != null)
				{
					for (int i = 0; i < unitDesc.items.Length; ++i)
					{
						if(!string.IsNullOrEmpty(unitDesc.items[i]))
						{
							IgUtils.ArrayAppend(ref data, "item_" + i, unitDesc.items[i]);
						}
					}
				}

				IgStatistics.EventA("Unit Played", data);
				// Divide into groups based on level (upgrade-level) for ally units
				bool isAllyUnit = IgDatabase.IsUnitAlly(unitDesc.statId);
				
				if (isAllyUnit)
				{
					IgPlayerProfile.UnitInfo unitInfo = IgPlayerProfile.i.GetUnitInfo(unitDesc.statId);
					IgUnitUpgradeHelper upgradeHelper = new IgUnitUpgradeHelper(IgDatabase.instance.GetStatById(unitDesc.statId), unitInfo.upgrades);
					// Reuses the first six values of data: the unit, mission and mission_uuid
					// pairs.
					var eventData = new string[]
					{
						data[0], data[1], data[2], data[3], data[4], data[5],
						"level", (upgradeHelper.GetParamUpgradeLevel(IgUnitUpgrades.ParamType.Level)+1).ToString(),
					};

					// Per-parameter levels are added only when levelsUpgradeMode is off.
					if (!IgUnitUpgradeHelper.levelsUpgradeMode)
					{
						IgUtils.ArrayAppend(ref eventData,
							"health", upgradeHelper.GetParamUpgradeLevel(IgUnitUpgrades.ParamType.Health).ToString(),
							"armor", upgradeHelper.GetParamUpgradeLevel(IgUnitUpgrades.ParamType.Armor).ToString(),
							"ap", upgradeHelper.GetParamUpgradeLevel(IgUnitUpgrades.ParamType.Ap).ToString(),
							"damage", upgradeHelper.GetParamUpgradeLevel(IgUnitUpgrades.ParamType.Damage).ToString(),
							"skill_a", upgradeHelper.GetParamUpgradeLevel(IgUnitUpgrades.ParamType.SecondaryA).ToString(),
							"skill_b", upgradeHelper.GetParamUpgradeLevel(IgUnitUpgrades.ParamType.SecondaryB).ToString()  
						);
					}

					IgStatistics.Event("Unit Played Upgrades", eventData);
				}
			}
		}
	}

	void SendFlurryMissionStart()
	{
		IgMissionParameters missionParams = IgGame.i.missionParams;
		if (missionParams.mission != null)
		{
			// Reads the first three slots of the team array for unit1 to unit3.
			string[] teamArray = IgStatistics.MakeTeamArray(missionParams);
			var data = new string[] { "mission", missionParams.mission.ident, "mission_uuid", IgGame.GameUUID(),
				"difficulty", missionParams.difficulty.ToString(),
				"unit1", teamArray[0], "unit2", teamArray[1], "unit3", teamArray[2] };
			IgStatistics.EventA("Mission Start", data);
		}
	}

	// конец миссии
	public void OnGameEvent(IgGameEvent.MissionEnd e)
	{
		// Stops combat time accumulation before the result is recorded.
		onMission = false;

		// Surrender takes precedence over the victory flag when reporting the outcome.
		IgStatistics.MissionStartEnd(e.mission, e.difficulty, e.surrender ? IgStatistics.MissionEvent.Surrender : (e.victory ? IgStatistics.MissionEvent.Win : IgStatistics.MissionEvent.Lost));
		IgStatistics.MissionUsedItems(e.mission);

		Add<MissionEntry>(ref data.stats.missions, new MissionEntry(e));
		// Surrendered or restarted missions do not touch the series or the hint.
		if (!e.surrender && !e.restart)
		{
			// The hint flag is set on a defeat and cleared on a victory.
			IgPlayerProfile.instance.SetHint(IgPlayerProfile.TutorialHint.OPEN_CHEST_AFTER_DEFEAT, !e.victory);
			if (e.victory)
			{
				// A win ends any defeat series; after wins, wins, wins, loss, currentVictorySeries
				// is 0 while victorySeries still holds 3.
				common.currentDefeatSeries = 0;
				common.currentVictorySeries++;
				IgMath.UpdateMax(ref common.victorySeries, common.currentVictorySeries);
			}
			else
			{
				common.currentVictorySeries = 0;
				common.currentDefeatSeries++;
				IgMath.UpdateMax(ref common.defeatSeries, common.currentDefeatSeries);
			}
		}

		// прогрессия сообщения
		OnAdd(EntryType.Mission);
	}

	// начало хода
	public void OnGameEvent(IgGameEvent.StartTurn e)
	{
		if (IgGame.isStatisticsBlocked) return;

		// Only AI team turn starts are counted, in both lifetime and mission totals.
		if (e.team.isAITeam)
		{
			++common.turns;
			++missionStats.turns;

			OnAdd(EntryType.StartTurn);
		}
	}

	// смерть юнита
	public void OnGameEvent(IgGameEvent.Death e)
	{
		if (IgGame.isStatisticsBlocked) return;

		// Three separate entries are built so each array owns its own object and a later merge in
		// one array does not change the others.
		Add<DeathEntry>(ref data.stats.deaths, new DeathEntry(e));
		Add<DeathCommonEntry>(ref missionStats.deaths, new DeathCommonEntry(e));
		Add<DeathCommonEntry>(ref turnStats.deaths, new DeathCommonEntry(e));
		// Reported to analytics only for player-team victims with a known mission.
		if (e.victim.originalTeam.isPlayerTeam && e.mission != null) {
            IgStatistics.Event("Death", "unit", e.victim.statId, "mission", e.mission.ident, "mission_uuid", IgGame.GameUUID());
		}

		// прогрессия сообщения
		OnAdd(EntryType.Death);
	}


	/// <summary>
	/// Unlike most handlers this one does not check isStatisticsBlocked and calls no OnAdd.
	/// </summary>
	public void OnGameEvent(IgGameEvent.CloneUnit e)
	{
		Add<CloneUnitEntry>(ref missionStats.clones, new CloneUnitEntry(e));
		Add<CloneUnitEntry>(ref turnStats.clones, new CloneUnitEntry(e));
	}

	// использование скилла
	public void OnGameEvent(IgGameEvent.SkillUse e)
	{
		if (IgGame.isStatisticsBlocked) return;

		Add<SkillEntry>(ref data.stats.skills, new SkillEntry(e));
		Add<SkillEntry>(ref missionStats.skills, new SkillEntry(e));

		// прогрессия сообщения
		OnAdd(EntryType.SkillUse);
	}

	// урон
	public void OnGameEvent(IgGameEvent.Damage e)
	{
		if (IgGame.isStatisticsBlocked) return;

		// Positive amounts go to lost and other amounts to restored; zero adds nothing either way.
		if (e.target.team.isPlayerTeam && e.target.parms.clas != IgUnit.Class.Console)
		{
			if (e.hp > 0) data.stats.hpLost += e.hp;
			else data.stats.hpRestored += -e.hp;

			if (e.armor > 0) data.stats.armorLost += e.armor;
			else data.stats.armorRestored += -e.armor;
		}

		// Damage from every team is logged per turn and per mission, not only player damage.
		Add<DamageEntry>(ref turn.damage, new DamageEntry(e));
		Add<DamageEntry>(ref missionStats.damage, new DamageEntry(e));

		// прогрессия сообщения
		OnAdd(EntryType.Damage);
	}

	// перемещение
	public void OnGameEvent(IgGameEvent.Move e)
	{
		if (IgGame.isStatisticsBlocked) return;
		// Only player steps are counted and only they raise a Move notification.
		if (e.team.isPlayerTeam)
		{
			data.stats.steps += e.steps;

			// прогрессия сообщения
			OnAdd(EntryType.Move);
		}
	}

	// использование предмета
	public void OnGameEvent(IgGameEvent.ItemUse e)
	{
		if (IgGame.isStatisticsBlocked) return;
		if (e.owner.team.isPlayerTeam)
		{
			++data.stats.itemsUsed;
			IgStatistics.ItemUse(e.item.id);

			// Appended without merging, so the array holds one entry per use.
			IgUtils.ArrayAppend(ref missionStats.itemsUsed, new ItemUsedEntry(e.item.id));

			// прогрессия сообщения
			OnAdd(EntryType.ItemUse);
		}
	}

	/// <summary>
	/// Purchases are recorded whatever their source; only Shop and Recipe sources are also reported
	/// to analytics.
	/// </summary>
	public void OnGameEvent(IgGameEvent.ItemPurchase e)
	{
		Add<ItemPurchaseEntry>(ref data.stats.boughtItems, new ItemPurchaseEntry(e));
		if (e.from == IgGameEvent.ItemPurchase.From.Shop)
			IgStatistics.ItemPurchase(e.item, e.count, e.price, IgStatistics.Purchase.Item);
		else if (e.from == IgGameEvent.ItemPurchase.From.Recipe)
			IgStatistics.ItemPurchaseByRecipe(e.item, e.count);
		OnAdd(EntryType.ItemPurchase);
	}

	public void OnGameEvent(IgGameEvent.AmmoPurchase e)
	{
		IgStatistics.ItemPurchase(e.id, 1, e.price, IgStatistics.Purchase.Ammunition);
	}

	public void OnGameEvent(IgGameEvent.ItemTransfer e)
	{
        IgStatistics.Event("Item Transfer", "item", e.item, "mission_uuid", IgGame.GameUUID() );
	}


	// деньги
	public void OnGameEvent(IgGameEvent.Money e)
	{
		// Any non-positive amount counts as spending; a spend of -30 adds 30 to moneySpent while
		// the event reports -30.
		if (e.amount > 0)
		{
			data.stats.moneyEarned += e.amount;
		}
		else
		{
			data.stats.moneySpent += -e.amount;
            IgStatistics.Event("Money Spend", "amount", e.amount.ToString(), "reason", e.reason.ToString());
		}

		// прогрессия сообщения
		OnAdd(EntryType.Money);
	}

	// алмазы
	public void OnGameEvent(IgGameEvent.Gems e)
	{
		// Only gem spending is reported; positive amounts are ignored.
		if (e.amount > 0)
		{
		}
		else
		{
            IgStatistics.Event("Gems Spend", "amount", e.amount.ToString(), "reason", e.reason.ToString());
		}
	}

	// открытие сундука
	public void OnGameEvent(IgGameEvent.ChestOpen e)
	{
		// The plain counter and the per-chest entries both grow, so chestsOpened equals the sum of
		// their counts.
		++data.stats.chestsOpened;

		Add<IgStats.ChestOpenEntry>(ref data.stats.chestsOpen, new ChestOpenEntry(e));
		IgStatistics.ChestOpen(e);

		// прогрессия сообщения
		OnAdd(EntryType.ChestOpen);
	}

	// сундук исчез
	public void OnGameEvent(IgGameEvent.ChestLoss e)
	{
		// Notifies with ChestLoss bits, which include the Money bit.
		Add<IgStats.ChestLostEntry>(ref data.stats.chestsLost, new ChestLostEntry(e));
        IgStatistics.Event("Chest Loss", "chest", e.id, "removed", e.removed.ToString());
		// прогрессия сообщения
		OnAdd(EntryType.ChestLoss);
	}

	// покупка бойца
	public void OnGameEvent(IgGameEvent.UnitPurchase e)
	{
		IgStatistics.ItemPurchase(e.unit, 1, e.price, IgStatistics.Purchase.Character);
	}

	// улучшение бойца
	public void OnGameEvent(IgGameEvent.UnitUpgrade e)
	{
        IgStatistics.Event("Unit Upgrade", "unit", e.unit, "what", e.what, "level", e.level.ToString());
	}

	// покупка за валюту
	public void OnGameEvent(IgGameEvent.CurrencyPurchase e)
	{
        IgStatistics.Event("Currency Purchase", "type", e.type.ToString(), "amount", e.amount.ToString());
		IgStatistics.SendBuyEvent(e.type.ToString() + e.amount.ToString());
	}

	// обнаружение
	public void OnGameEvent(IgGameEvent.Spotted e)
	{
		if (IgGame.isStatisticsBlocked) return;

		IgStats.SpottedEntry entry = new IgStats.SpottedEntry(e);
		Add<SpottedEntry>(ref turnStats.spotted, entry);

		// прогрессия сообщения
		OnAdd(EntryType.Spotted);
	}

	// возвратка
	public void OnGameEvent(IgGameEvent.ReturnFire e)
	{
		// Only player units' return fire is tracked.
		if (IgGame.isStatisticsBlocked) return;
		if (e.unit == null || !e.unit.originalTeam.isPlayerTeam) return;

		// если это просто возвратка, то этот юнит не ставит серии  возвраток
		var returnFireEntry = new IgStats.ReturnFireSeriesEntry();
		// Normal and Additional return fire submit count 0, which resets the unit's series;
		// AdditionalByItem submits 1 and extends it; Cant and other modes leave it unchanged.
		switch (e.mode)
		{
		case IgGameEvent.ReturnFire.Mode.Cant: return;
		case IgGameEvent.ReturnFire.Mode.Normal: 
			returnFireEntry.count = 0;
			break;
		case IgGameEvent.ReturnFire.Mode.Additional:
			returnFireEntry.count = 0;
			break;
		case IgGameEvent.ReturnFire.Mode.AdditionalByItem:
			returnFireEntry.count = 1;
			break;
		default: return;
		}

		// Uses the static singleton for the id, so it must be the same instance as this one.
		returnFireEntry.id = i.AddId(e.unit.statId);
		Add<IgStats.ReturnFireSeriesEntry>(ref missionStats.returnFireByItemSeries, returnFireEntry);
	}

	// сохранить стаистику не совсем enforced
	public void Save()
	{
		// Writes only when something changed since the last save.
		Save(false);
	}

	// -------------
	// СТАТИЧЕСКИЕ
	// -------------

	// синглтон
	public static IgStats i { get { return IgPlayerProfile.i.stats; } }

	// -------------


	// прибавить новую статистику
	private void Add<T>(ref T[] array, T e) where T : Entry
	{
		// Merges into the first entry that IsEqual accepts, otherwise appends; IsEqual casts its
		// argument, so each array must hold one entry type.
		T found = Array.Find(array, x => x.IsEqual(e));
		if (found != null)
		{
			found.Merge(e);
		}
		else
		{
			IgUtils.ArrayAppend(ref array, e);
		}
	}

	/// <summary>
	/// Marks the data unsaved and the cache stale before notifying listeners.
	/// </summary>
	void OnAdd(EntryType type)
	{
		saved = false;
		cached.updated = false;

		// Listener gets the raw bit mask as uint.
		if (onAddEntry != null) onAddEntry((uint)type);
	}

	// сохранить статистику
	public void Save(bool force)
	{
		// записываем сессию в любом случаеe
		IgStatistics.SaveSessionDuration();

		// сохраняем только после успешной загрузки профиля
		if (!IgPlayerProfile.i.wasSuccessLoaded) return;

		// сохранять будем только если есть изменения
		if (saved && !force) return;

		// Only data is written; mission and turn stats are not saved under this key.
		IgDataStore.SaveData(PREFS_KEY, data);
		saved = true;
	}

	// грузим статистику
	public bool Load()
	{
		// читаем статистику
		Data loaded = new Data();
		// Loads into a fresh object so a failed read leaves the current data in place.
		if (!IgDataStore.LoadData(PREFS_KEY, loaded))
		{
			return false;
		}

		data = loaded;
		// Freshly loaded data matches storage, so Save(false) can skip until a change.
		saved = true;

		// сбрасываем кэшированные значения
		cached.updated = false;

		// Older saves may lack these fields; they get the current date or time instead.
		if(string.IsNullOrEmpty(data.stats.startDate))
		{
			CreateStartDate();
		}
		if(data.stats.startTime < 0)
		{
			CreateStartTime();
		}

		return true;
	}

	void CreateStartDate()
	{
		var today = DateTime.Now;
		// Local date written as day-month-year, e.g. 05-03-2024 for March 5.
		data.stats.startDate = string.Format("{0:D2}-{1:D2}-{2:D4}", today.Day, today.Month, today.Year);
	}

	void CreateStartTime()
	{
		// UTC ticks, 100-nanosecond units since 0001-01-01.
		data.stats.startTime = DateTime.UtcNow.Ticks;
	}

	// -------------
	// КЕШИРОВАННЫЕ
	// -------------


	// обновление кешированных значений
	private void UpdateCached()
	{
		// Only toggles the flag; no cached values are computed here.
		if (cached.updated) return;
		cached.updated = true;
	}


	// -------------
	// ПУЛЬС
	// -------------


	// 5 раз в секунду
	void Pulse5(float dt)
	{
		// dt is the elapsed time passed in by the pulse registered at 0.2 seconds.
		data.stats.time += dt;

		if (onMission)
		{
			data.stats.combatTime += dt;
			missionStats.time += dt;
		}

	}

	// раз в минуту
	void Pulse60(float dt)
	{
		// будем слать сообщение, чтобы ресорс тоже порисовали
		OnAdd(EntryType.Time);
	}

	static IgUnit.Side OppositeSide(IgUnit.Side side)
	{
		return (side == IgUnit.Side.Team1) ? IgUnit.Side.Team2 : IgUnit.Side.Team1;
	}

	static IgUnit.Side TeamSide(IgTeam team)
	{
		// The player team is always Team1 and every other team Team2.
		return team.isPlayerTeam ? IgUnit.Side.Team1 : IgUnit.Side.Team2;
	}

	#region Cached
	struct Cached
	{
		public bool updated;
	}
	#endregion

	public enum MissionMode
	{
		Normal = 0,
		SkirmishRound = 1,
		SkirmishEndless = 2,
		SkirmishOther = 3
	}

	public IgStats()
	{
		// Every dispatched game event is handed to Dispatch with this instance, which is how the
		// OnGameEvent overloads get called.
		IgGameEventDispatcher.AddHandler(delegate(IgGameEventDispatcher.GameEvent e)
		{
			IgGameEventDispatcher.Dispatch(this, e);
		});

		// Pulses are registered only when the app can be used, otherwise time is never
		// accumulated.
		if (IgApp.canUse)
		{
			IgApp.i.AddPulse(Pulse5, 0.2f);
			IgApp.i.AddPulse(Pulse60, 60f);
		}

		// Defaults for a new profile; Load replaces data and keeps the stored values when present.
		CreateStartDate();
		CreateStartTime();
	}

	// сбросить статистику
	public void Reset()
	{
		// Everything is replaced, id dictionary included, so earlier ids no longer resolve.
		data = new Data();
		missionStats = new MissionStats();
		turnStats = new TurnStats();
		cached.updated = false;
		CreateStartDate();
		CreateStartTime();
		// Forced so the reset is written even if the saved flag was set.
		Save(true);
	}
}
