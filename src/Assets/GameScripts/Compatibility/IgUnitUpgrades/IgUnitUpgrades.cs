/*
 * Tracks which upgrades a unit has bought and applies the upgrade rules read from IgDatabase.
 * IgUnitUpgrades holds the saved state: a stats array indexed by the non-negative ParamType
 * values, skill entries keyed by id, and an upgrade cap. IgUnitUpgradeHelper pairs one such state
 * with the unit's database stats. Its constructor caches the primary, secondary and hotseat
 * upgrade tables, and its methods read levels, maxima, prices and bonuses from them or raise
 * levels in place. In Steam mode parameters are bought one at a time and the Level stat is
 * recomputed from cap sums after each purchase. In the other modes a whole level is bought from
 * the pack listed for the current level.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Saved upgrade state for one unit. Primary parameters live in the stats array at their ParamType
/// index. Skills live in a separate array keyed by id, because their ParamType values are negative.
/// </summary>
[System.Serializable]
[SaveGameSerialize]
public class IgUnitUpgrades
{
	/// <summary>
	/// Reset builds the stats array and empties the skills, so a new instance never starts with
	/// null arrays.
	/// </summary>
	public IgUnitUpgrades()
	{
		Reset();
	}

	/// <summary>
	/// A shared default instance created once and kept out of save data; it is mutable like any
	/// other instance.
	/// </summary>
	[DoNotSerialize]
	public static readonly IgUnitUpgrades zero = new IgUnitUpgrades();

	/// <summary>
	/// Returns the Stat slot for a non-negative type, growing the array when needed. For example,
	/// with a two-slot array, asking for Level (3) resizes it to four slots and fills slots 2 and
	/// 3.
	/// </summary>
	public IgUnitUpgrades.Stat GetStatByType (ParamType statType)
	{
		int statIndex = (int)statType;

		// Negative types (Damage, SecondaryA, SecondaryB, None) have no stats slot; they are
		// handled through skills instead.
		if (statIndex < 0) {
			return null;
		}

		if (stats == null) {
			stats = new Stat[statIndex + 1];
		} else if (statIndex >= stats.Length) {
			// Array.Resize keeps the existing entries and leaves the new slots null, so the loop
			// below must fill them.
			System.Array.Resize(ref stats, statIndex + 1);
		}

		// Also repairs null slots anywhere in the array, such as after loading, so every index up
		// to Length is non-null on return.
		for (int i = 0; i < stats.Length; ++i) {
			if (stats[i] == null) {
				stats[i] = new Stat();
			}
		}

		return stats[statIndex];
	}

	/// <summary>
	/// Sizes stats from the largest enum value. With the values up to Level = 3, this gives four
	/// slots: Health, Ap, Armor and Level.
	/// </summary>
	public void Reset()
	{
		System.Array enumValues = System.Enum.GetValues(typeof(ParamType));

		if (enumValues == null || enumValues.Length == 0) {
			return;
		}

		// Starting at 1 makes the array at least two slots long, even if every enum value were
		// lower.
		int maxValue = 1;

		for (int i = 0; i < enumValues.Length; ++i) {
			if ((int)enumValues.GetValue(i) > maxValue) maxValue = (int)enumValues.GetValue(i);
		}

		stats = new Stat[maxValue + 1];

		for (int i = 0; i < maxValue + 1; ++i) {
			stats[i] = new Stat();
		}

		// Drops all skill entries and restores the default cap, so Reset is a full wipe rather
		// than a level reset.
		skills = new Skill[0];

		UnitUpgradeCap = LEVELUPS_DEFAULT;
	}

	public static IgUnitUpgrades Create()
	{
		var res = new IgUnitUpgrades();
		return res;
	}

	/// <summary>
	/// Copies only the public level values, plus the skill ids and the cap. The private serialized
	/// fields of Stat and Skill keep their defaults in the copy. This method reads stats.Length and
	/// skills.Length, so both arrays must be set.
	/// </summary>
	public IgUnitUpgrades Clone()
	{
		var res = new IgUnitUpgrades();

		res.stats = new Stat[stats.Length];

		for (int i = 0; i < res.stats.Length; ++i) {
			res.stats[i] = new Stat();
			res.stats[i].level = stats[i].level;
		}

		res.skills = new Skill[skills.Length];

		for (int i = 0; i < res.skills.Length; ++i) {
			res.skills[i] = new Skill();

			res.skills[i].id = skills[i].id;
			res.skills[i].level = skills[i].level;
		}

		res.UnitUpgradeCap = UnitUpgradeCap;

		return res;
	}

	/// <summary>
	/// Never returns null. If no entry has the id, a new level-0 Skill is put at the front and
	/// returned, so every lookup of an unknown id adds a skill record.
	/// </summary>
	public Skill FindSkill(string id)
	{
		var index = System.Array.FindIndex(skills, e => e.id == id);

		if (index != -1) {
			return skills[index];
		}

		// The new entry is written at index 0 next, which relies on ArrayPushFront placing it
		// first.
		IgUtils.ArrayPushFront(ref skills, new Skill());
		skills[0].id = id;

		return skills[0];
	}

	/// <summary>
	/// Lowers each skill's level to the number of skillupgrades entries in its database record. A
	/// skill with no record is clamped to 0.
	/// </summary>
	public void ClipSkillUpgrades(string _statsId)
	{
		if (skills == null) {
			return;
		}

		foreach (var s in skills) {
			var upgrade = IgDatabase.i.GetSecondaryUpgrade(s.id);
			var count = upgrade != null ? upgrade.skillupgrades.Count : 0;

			if (s.level > count) {
				s.level = count;
			}
		}
	}

	/// <summary>
	/// Per-parameter upgrade record; only level is read by the code here.
	/// </summary>
	[System.Serializable]
	[SaveGameSerialize]
	public class Stat
	{
		public int level;

		[Serialize]
		int up;
	}

	/// <summary>
	/// Per-skill upgrade record matched by id; level counts the bought steps.
	/// </summary>
	[System.Serializable]
	[SaveGameSerialize]
	public class Skill
	{
		public string id;
		public int level;

		[Serialize]
		int use_costUp;

		[Serialize]
		int cooldownUp;

		[Serialize]
		int durationUp;

		[Serialize]
		int target_damageUp;

		[Serialize]
		int splash_damageUp;

		[Serialize]
		int pierceUp;

		[Serialize]
		int ap_changeUp;

		[Serialize]
		bool ignore_armor = false;
	}

	public const int LEVELUPS_DEFAULT = 1;

    /// <summary>
    /// Set to the default by Reset and copied by Clone.
    /// </summary>
    public int UnitUpgradeCap = LEVELUPS_DEFAULT;

	/// <summary>
	/// These accessors go through GetStatByType, so reading them can grow the stats array.
	/// </summary>
	public Stat health { get { return GetStatByType (ParamType.Health); } }
	public Stat ap { get { return GetStatByType (ParamType.Ap); } }
	public Stat armor { get { return GetStatByType (ParamType.Armor); } }
	/// <summary>
	/// Returns the int level rather than the Stat, so the unit level is read-only through this
	/// property.
	/// </summary>
	public int level { get { return GetStatByType (ParamType.Level).level; } }

	/// <summary>
	/// Non-negative values index the stats array. Negative values pick a skill slot that
	/// IgUnitUpgradeHelper turns into a skill id; None maps to no skill.
	/// </summary>
	public enum ParamType
	{
		Damage = -4,
		SecondaryB = -3,
		SecondaryA = -2,
		None = -1,
		Health = 0,
		Ap = 1,
		Armor = 2,
		Level = 3,
	}

	/// <summary>
	/// Indexed by ParamType; Reset sizes it to the largest enum value plus one.
	/// </summary>
	[Serialize]
	Stat[] stats;

	/// <summary>
	/// Order follows insertion by FindSkill, which puts new entries first.
	/// </summary>
	[Serialize]
	Skill[] skills;
}

/// <summary>
/// Reads and changes one IgUnitUpgrades through the upgrade tables for one unit type. Changes are
/// written into the passed object, not into a copy.
/// </summary>
public class IgUnitUpgradeHelper
{
	/// <summary>
	/// _hsl selects a hotseat upgrade entry; any negative value leaves hotseatUpgrade null.
	/// </summary>
	public IgUnitUpgradeHelper (IgDatabase.Stat _stats, IgUnitUpgrades _upgrades, int _hsl)
	{
		// stats must be assigned before the primary lookup, because statsId reads stats.id.
		stats = _stats;
		upgrades = _upgrades;

		hsl = _hsl;


		primaryUpgrade = IgDatabase.i.GetPrimaryUpgrade(statsId);

		if (_stats.secondary_skill_a != null) {
			secondary_a = IgDatabase.i.GetSecondaryUpgrade (_stats.secondary_skill_a.id);
		}

		if (_stats.secondary_skill_b != null) {
			secondary_b = IgDatabase.i.GetSecondaryUpgrade (_stats.secondary_skill_b.id);
		}

		if (_stats.primary_skill != null) {
			damage_skill = IgDatabase.i.GetSecondaryUpgrade (_stats.primary_skill.id);
		}

		// Without a hotseat entry, CalculatePrimaryBonus adds only the bought deltas.
		if (hsl >= 0) {
			hotseatUpgrade = IgDatabase.i.FindHSUpgrade(hsl);
		}
	}

	/// <summary>
	/// Builds a helper with no hotseat bonus.
	/// </summary>
	public IgUnitUpgradeHelper (IgDatabase.Stat _stats, IgUnitUpgrades _upgrades) : this (_stats, _upgrades, -1)
	{}

	IgDatabase.Stat stats;
	IgUnitUpgrades upgrades;

	IgDatabase.PrimaryUpgrade primaryUpgrade;
	IgDatabase.SecondaryUpgrade secondary_a;
	IgDatabase.SecondaryUpgrade secondary_b;
	IgDatabase.SecondaryUpgrade damage_skill;
	IgDatabase.UpgradeHS hotseatUpgrade;

	int hsl = -1;

	string statsId { get { return stats.id; } }

	/// <summary>
	/// Every parameter except Level. IsUpgradable(), CalculateLevelByCaps and UpgradeAll iterate
	/// over this list in this order.
	/// </summary>
	private static IgUnitUpgrades.ParamType[] upgradesList =
	{
		IgUnitUpgrades.ParamType.Ap,
		IgUnitUpgrades.ParamType.Armor,
		IgUnitUpgrades.ParamType.Damage,
		IgUnitUpgrades.ParamType.Health,
		IgUnitUpgrades.ParamType.SecondaryA,
		IgUnitUpgrades.ParamType.SecondaryB
	};

	/// <summary>
	/// True while the bought level is below the table length, e.g. level 2 with three health
	/// entries.
	/// </summary>
	bool IsUpgradable(IgUnitUpgrades.ParamType type) 
	{
		return GetParamUpgradeLevel(type) < GetParamUpgradeMaxLevel(type);
	}

	/// <summary>
	/// False only in Steam mode. Tactics and every other mode buy whole levels.
	/// </summary>
	public static bool levelsUpgradeMode {
		get {
			switch (IgGameMode.gameMode) {
			case IgGameMode.Mode.Steam:
				return false;
			case IgGameMode.Mode.Tactics:
			default:
				return true;
			}
		}
	}

	/// <summary>
	/// In level mode only the Level stat counts. Otherwise any listed parameter with steps left
	/// makes the unit upgradable.
	/// </summary>
	public bool IsUpgradable()
	{
		if (levelsUpgradeMode) {
			return IsUpgradable(IgUnitUpgrades.ParamType.Level);
		} else {
			foreach (var type in upgradesList) {
				if (IsUpgradable(type))
					return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the empty string when the unit has no skill in that slot or the type is not a skill
	/// type.
	/// </summary>
	public string GetSecondarySkillId(IgUnitUpgrades.ParamType type)
	{
		switch (type) {
		case IgUnitUpgrades.ParamType.SecondaryA:
			return secondary_a != null ? secondary_a.skillId : string.Empty;
		case IgUnitUpgrades.ParamType.SecondaryB:
			return secondary_b != null ? secondary_b.skillId : string.Empty;
		case IgUnitUpgrades.ParamType.Damage:
			return damage_skill != null ? damage_skill.skillId : string.Empty;
		}

		return string.Empty;
	}

	/// <summary>
	/// Stat types read the stats array. Skill types read the skill entry for the slot's skill id.
	/// </summary>
	public int GetParamUpgradeLevel(IgUnitUpgrades.ParamType type)
	{
		if (type >= 0) {
			return upgrades.GetStatByType(type).level;
		}

		// FindSkill adds an entry when the id is missing, so this read can add a skill record,
		// including one with the empty id.
		var skill = upgrades.FindSkill(GetSecondarySkillId(type));
		return skill != null ? skill.level : 0;
	}

	/// <summary>
	/// The number of steps that can be bought, taken from the cached table length. Missing skills
	/// and None give 0. Primary types read primaryUpgrade directly.
	/// </summary>
	public int GetParamUpgradeMaxLevel(IgUnitUpgrades.ParamType type)
	{
		switch (type) {
		case IgUnitUpgrades.ParamType.Health:
			return primaryUpgrade.health.Count;
		case IgUnitUpgrades.ParamType.Ap:
			return primaryUpgrade.ap.Count;
		case IgUnitUpgrades.ParamType.Armor:
			return primaryUpgrade.armor.Count;
		case IgUnitUpgrades.ParamType.Level:
			return primaryUpgrade.level.Count;
		case IgUnitUpgrades.ParamType.SecondaryA:
			return secondary_a != null ? secondary_a.skillupgrades.Count : 0;
		case IgUnitUpgrades.ParamType.SecondaryB:
			return secondary_b != null ? secondary_b.skillupgrades.Count : 0;
		case IgUnitUpgrades.ParamType.Damage:
			return damage_skill != null ? damage_skill.skillupgrades.Count : 0;
		}

		return 0;
	}

	/// <summary>
	/// Price of the step from level to level + 1, read from table index level. For example, level 2
	/// with three health entries uses health[2].price.
	/// </summary>
	public IgCurrencyConverter.Price GetParamUpgradePrice(IgUnitUpgrades.ParamType type, int level)
	{
		var res = new IgCurrencyConverter.Price();
		res.curr = IgCurrency.Money;

		// At or past the maximum, the price is returned in Money with its default value and skips
		// ConvertPrice.
		if (level >= GetParamUpgradeMaxLevel(type)) return res;

		switch (type) {
		case IgUnitUpgrades.ParamType.Health:
			res.price = primaryUpgrade.health[level].price;
			break;
		case IgUnitUpgrades.ParamType.Ap:
			res.price = primaryUpgrade.ap[level].price;
			break;
		case IgUnitUpgrades.ParamType.Armor:
			res.price = primaryUpgrade.armor[level].price;
			break;
		case IgUnitUpgrades.ParamType.Level:
			// Level prices come from GetLevelUpPrice, which replaces res entirely, currency
			// included.
			res = IgCurrencyConverter.GetLevelUpPrice(primaryUpgrade.level[level]);
			break;
		case IgUnitUpgrades.ParamType.SecondaryA:
			res.price = secondary_a != null ? secondary_a.skillupgrades[level].price : 0;
			break;
		case IgUnitUpgrades.ParamType.SecondaryB:
			res.price = secondary_b != null ? secondary_b.skillupgrades[level].price : 0;
			break;
		case IgUnitUpgrades.ParamType.Damage:
			res.price = damage_skill != null ? damage_skill.skillupgrades[level].price : 0;
			break;
		}

		// Every in-range price passes through ConvertPrice with 0 as its second argument.
		return IgCurrencyConverter.ConvertPrice(res, 0);
	}

	/// <summary>
	/// Maps expression variable names to the unit's base stats, ignoring case. Unknown names
	/// evaluate to 0.
	/// </summary>
	private static float ExpressionStatsDelegate(string variableName, IgDatabase.Stat stats, string resultName)
	{
		switch (variableName.ToLower()) {
		case "ap": return stats.ap;
		case "health": return stats.health;
		case "armor": return stats.armor;
		}

		return 0f;
	}

	/// <summary>
	/// Evaluates expr against the base stats and rounds the result to the nearest int.
	/// </summary>
	public static int EvaluateStatsExpression(IgDatabase.Stat stats, IgExpression expr, string resultName)
	{
		var res = expr.Evaluate (
			(string variableName)=>
		{
			return ExpressionStatsDelegate(variableName, stats, resultName);
		});

		return Mathf.RoundToInt(res);
	}

	/// <summary>
	/// Total bonus the unit has for a parameter. It sums the deltas of the bought steps, then adds
	/// the hotseat bonus for Health, Ap or Armor.
	/// </summary>
	public int CalculatePrimaryBonus(IgUnitUpgrades.ParamType type)
	{
        int result = 0;

        if (primaryUpgrade != null)
        {
            int upgradeLevel = GetParamUpgradeLevel(type);
            List<IgDatabase.PrimaryUpgrade.Content> c = null;

            switch (type)
            {
                case IgUnitUpgrades.ParamType.Health:
                    c = primaryUpgrade.health;
                    break;
                case IgUnitUpgrades.ParamType.Ap:
                    c = primaryUpgrade.ap;
                    break;
                case IgUnitUpgrades.ParamType.Armor:
                    c = primaryUpgrade.armor;
                    break;
                case IgUnitUpgrades.ParamType.Level:
                    c = primaryUpgrade.level;
                    break;
            }

            if (c != null)
            {
                var maxUpgradeLevel = GetParamUpgradeMaxLevel(type);

                // Stops at the bought level or the table length, whichever is smaller. For
                // example, deltas [10, 15, 20] at level 2 sum to 25.
                for (int i = 0; i < upgradeLevel && i < maxUpgradeLevel; ++i)
                {
                    result += c[i].delta;
                }
            }
        }

        // Level and the skill types keep IgExpression.zero here and get no hotseat part.
        if (hotseatUpgrade != null)
        {
            var hsExpression = IgExpression.zero;

            switch (type)
            {
                case IgUnitUpgrades.ParamType.Health: 
                    hsExpression = hotseatUpgrade.health;
                    break;
                case IgUnitUpgrades.ParamType.Ap: 
                    hsExpression = hotseatUpgrade.ap;
                    break;
                case IgUnitUpgrades.ParamType.Armor: 
                    hsExpression = hotseatUpgrade.armor;
                    break;
            }

            if (hsExpression != IgExpression.zero)
            {
                var empty = IgExpression.Parse(type.ToString());
                // Subtracts the value of an expression made only of the parameter name, which
                // reads the base stat. If the hotseat expression yields 60 and base health is 40,
                // this adds 20.
                result += EvaluateStatsExpression(stats, hsExpression, type.ToString()) - EvaluateStatsExpression(stats, empty, type.ToString());
            }
        }

		return result;
	}

	/// <summary>
	/// Delta of the next step, at table index equal to the current level. With deltas [10, 15, 20],
	/// level 1 gives 15, and level 3 or more gives 0. Non-primary types return 0.
	/// </summary>
	public int GetPrimaryBonus(IgUnitUpgrades.ParamType type)
	{
		int level = GetParamUpgradeLevel(type);

		if (level > GetParamUpgradeMaxLevel(type)) return 0;

		List<IgDatabase.PrimaryUpgrade.Content> c = null;

		switch (type) {
		case IgUnitUpgrades.ParamType.Health:
			c = primaryUpgrade.health;
			break;
		case IgUnitUpgrades.ParamType.Ap:
			c = primaryUpgrade.ap;
			break;
		case IgUnitUpgrades.ParamType.Armor:
			c = primaryUpgrade.armor;
			break;
		case IgUnitUpgrades.ParamType.Level:
			c = primaryUpgrade.level;
			break;
		default:
			return 0;
		}

		for (int i = 0; i < c.Count; ++i) {
			if (i == level) {
				return c[i].delta;
			}
		}

		return 0;
	}
	
	/// <summary>
	/// Buys one step if the parameter is still below its maximum. Returns false only when that
	/// check fails.
	/// </summary>
	public bool ParamUpgrade(IgUnitUpgrades.ParamType type)
	{
		if (!IsUpgradable(type)) return false;

		switch (type) {
		case IgUnitUpgrades.ParamType.Health:
		case IgUnitUpgrades.ParamType.Ap:
		case IgUnitUpgrades.ParamType.Armor:
		case IgUnitUpgrades.ParamType.Level:
			var stat = upgrades.GetStatByType(type);
			if (stat != null) stat.level++;
			break;
		case IgUnitUpgrades.ParamType.Damage:
		case IgUnitUpgrades.ParamType.SecondaryB:
		case IgUnitUpgrades.ParamType.SecondaryA:
			// The skill upgrade may cascade into other skills through UpgradeSecondarySkill. Its
			// own result is not passed on.
			UpgradeSecondarySkill(GetSecondarySkillId(type));
			break;
		}

		// In Steam mode the Level stat is derived rather than bought, so it is recomputed after
		// every purchase.
		if (!levelsUpgradeMode) CalculateLevelByCaps();

		return true;
	}

	/// <summary>
	/// Raises a skill by one. It then raises, recursively, each skill id listed in the additional
	/// field of the step just passed.
	/// </summary>
	bool UpgradeSecondarySkill(string skillId)
	{
		var skill = upgrades.FindSkill(skillId);
		// FindSkill creates the entry before the database check, so an id without an upgrade
		// record still gets a skill record.
		if (skill == null) return false;

		var su = IgDatabase.i.GetSecondaryUpgrade(skillId);
		if (su == null) return false;

		var oldLvl = skill.level;
		skill.level += 1;

		var res = true;
		// No bound is checked here. Past the table end, the level still rises, but nothing
		// cascades.
		if (oldLvl < su.skillupgrades.Count) {
			foreach (var add in su.skillupgrades[oldLvl].additional) {
				// The && short-circuits: once any cascade returns false, the remaining additional
				// skills are not upgraded.
				res = res && UpgradeSecondarySkill(add);
			}
		}

		return res;
	}

	/// <summary>
	/// Creates the skill entry when missing, so an unknown id reads as 0.
	/// </summary>
	public int GetSecondaryUpgradeLevel(string id)
	{
		var skill = upgrades.FindSkill(id);
		return skill.level;
	}

	public int GetSecondaryUpgradeMaxLevel(string id)
	{
		var su = IgDatabase.i.GetSecondaryUpgrade(id);
		if (su == null) return 0;

		return su.skillupgrades.Count;
	}
	
	/// <summary>
	/// Level-mode purchase. It applies every entry in the pack for the current level, then raises
	/// Level by one.
	/// </summary>
	public bool UpgradeUnitLevel()
	{
		var maxLevel = GetParamUpgradeMaxLevel(IgUnitUpgrades.ParamType.Level);
		if (upgrades.level >= maxLevel) {
			return false;
		}

		var oldLevel = upgrades.level;

		var up = IgDatabase.i.GetUpgradesPack(statsId);
		// A pack with no entry for this level blocks the purchase, even when the Level table
		// allows more.
		if (up.upgrades.Count <= oldLevel) return false;

		var levelUpgrades = up.upgrades[oldLevel];
		if (levelUpgrades == null || levelUpgrades.Length == 0) return false;

		var res = true;

		// Pack names are lowercased. The three stat names go through ParamUpgrade, and any other
		// name is treated as a skill id.
		for (int i = 0; i < levelUpgrades.Length; ++i) {
			var u = levelUpgrades[i].ToLower();
			if (u == "health") {
				res = res && ParamUpgrade(IgUnitUpgrades.ParamType.Health);
			} else if (u == "armor") {
				res = res && ParamUpgrade(IgUnitUpgrades.ParamType.Armor);
			} else if (u == "ap") {
				res = res && ParamUpgrade(IgUnitUpgrades.ParamType.Ap);
			} else {
				// The skill id passed on is the lowercased pack entry.
				res = res && UpgradeSecondarySkill(u);
			}
		}

		// Upgrades applied before a failure are kept, but Level stays unchanged.
		if (!res) {
			return false;
		}

		return ParamUpgrade(IgUnitUpgrades.ParamType.Level);
	}

	/// <summary>
	/// In level mode, true only when the pack for the current level names this parameter. In Steam
	/// mode it is the plain upgradable check.
	/// </summary>
	public bool IsParamUpgadable(IgUnitUpgrades.ParamType type)
	{
		if (!levelsUpgradeMode) return IsUpgradable(type);

		var maxLevel = GetParamUpgradeMaxLevel(IgUnitUpgrades.ParamType.Level);
		if (upgrades.level >= maxLevel) {
			return false;
		}
		
		var oldLevel = upgrades.level;
		
		var up = IgDatabase.i.GetUpgradesPack(statsId);
		if (up.upgrades.Count <= oldLevel) return false;
		
		var levelUpgrades = up.upgrades[oldLevel];
		if (levelUpgrades == null || levelUpgrades.Length == 0) return false;
		
		// Primary types match by lowercased enum name, e.g. "health"; skill types match by their
		// skill id.
		var s = string.Empty;
		
		if (type == IgUnitUpgrades.ParamType.Damage || type == IgUnitUpgrades.ParamType.SecondaryA || type == IgUnitUpgrades.ParamType.SecondaryB)
		{
			s = GetSecondarySkillId(type);
		} else {
			s = type.ToString().ToLower();
		}
		
		for (int i = 0; i < levelUpgrades.Length; ++i) {
			var u = levelUpgrades[i].ToLower();
			if (u == s) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Sets Level to the table length, then passes each unfinished parameter's current cap sum to
	/// IgMath.UpdateMin against that value. Parameters with no caps are skipped, and so are fully
	/// bought ones.
	/// </summary>
	public void CalculateLevelByCaps()
	{
		var minLevel = GetParamUpgradeMaxLevel(IgUnitUpgrades.ParamType.Level);

		foreach (var type in upgradesList) {
			var maxCap = GetCapLevel(type, int.MaxValue);
			// A total cap of 0 means the parameter has no table or no caps, so it cannot hold the
			// level back.
			if (maxCap == 0) continue;

			var currCap = GetCapLevel(type, GetParamUpgradeLevel(type));
			// Once every step is bought, the parameter no longer limits the level. For example,
			// caps [1, 1, 2] at level 2 give 2 against a total of 4, so the level is limited by 2.
			if (currCap == maxCap) continue;

			IgMath.UpdateMin(ref minLevel, currCap);
		}

		var lst = upgrades.GetStatByType(IgUnitUpgrades.ParamType.Level);
		if (lst != null) lst.level = minLevel;
	}

	/// <summary>
	/// Sum of caps over the first upgradeLevel steps. int.MaxValue gives the total, and a type with
	/// no table gives 0.
	/// </summary>
	int GetCapLevel(IgUnitUpgrades.ParamType type, int upgradeLevel)
	{
		var content = GetPrimaryContent(type);
		if (content != null)
			return GetCapLevel(content.Select(i => i.cap).ToArray(), upgradeLevel);

		var secondaryContent = GetSecondaryContent(type);
		if (secondaryContent != null)
			return GetCapLevel(secondaryContent.Select(i => i.cap).ToArray(), upgradeLevel);

		return 0;
	}

	/// <summary>
	/// Sums content[0] up to content[min(Length, upgradeLevel) - 1]. Caps [1, 1, 2] give 2 for
	/// level 2 and 4 for any level of 3 or more. A level of 0 or below gives 0.
	/// </summary>
	static int GetCapLevel(int[] content, int upgradeLevel)
	{
		var index = Mathf.Min(content.Length, upgradeLevel);

		var res = 0;

		for (int i = 0; i < index; ++i) {
			res += content[i];
		}

		return res;
	}

	/// <summary>
	/// Returns null for the skill types and None; only primary types read primaryUpgrade.
	/// </summary>
	List<IgDatabase.PrimaryUpgrade.Content> GetPrimaryContent(IgUnitUpgrades.ParamType type)
	{
		switch (type) {
		case IgUnitUpgrades.ParamType.Health:
			return primaryUpgrade.health;
		case IgUnitUpgrades.ParamType.Ap:
			return primaryUpgrade.ap;
		case IgUnitUpgrades.ParamType.Armor:
			return primaryUpgrade.armor;
		case IgUnitUpgrades.ParamType.Level:
			return primaryUpgrade.level;
		}

		return null;
	}

	/// <summary>
	/// Returns null when the slot has no skill.
	/// </summary>
	public List<IgDatabase.SecondaryUpgrade.Content> GetSecondaryContent(IgUnitUpgrades.ParamType type)
	{
		switch (type) {
		case IgUnitUpgrades.ParamType.SecondaryA:
			return secondary_a != null ? secondary_a.skillupgrades : null;
		case IgUnitUpgrades.ParamType.SecondaryB:
			return secondary_b != null ? secondary_b.skillupgrades : null;
		case IgUnitUpgrades.ParamType.Damage:
			return damage_skill != null ? damage_skill.skillupgrades : null;
		}
		
		return null;
	}

	/// <summary>
	/// Tries one step for each listed parameter, each subject to its own maximum check. Level is
	/// not in the list.
	/// </summary>
	public void UpgradeAll()
	{
		foreach (var type in upgradesList) {
			ParamUpgrade(type);
		}
	}

	/// <summary>
	/// Clamps stored levels to the current table lengths, e.g. level 5 with three entries becomes
	/// 3. It then clamps skill levels and sets the cap back to 1.
	/// </summary>
	public void ClipUpgrageLevels()
	{
		IgUnitUpgrades.ParamType[] upgradeTypes =
		{
			IgUnitUpgrades.ParamType.Health,
			IgUnitUpgrades.ParamType.Ap,
			IgUnitUpgrades.ParamType.Armor,
			IgUnitUpgrades.ParamType.Level
		};

		foreach (var t in upgradeTypes) {
			var content = GetPrimaryContent(t);
			if (content == null) continue;

			var stat = upgrades.GetStatByType(t);
			if (stat == null) continue;

			if (stat.level > content.Count) {
				stat.level = content.Count;
			}
		}

		// The skill clamp reads each skill's own upgrade record, not this unit's tables.
		upgrades.ClipSkillUpgrades(statsId);
		upgrades.UnitUpgradeCap = 1;
	}
}
