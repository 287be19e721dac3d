/*
 * Holds one unit's combat parameters, built from a database stat record plus the unit's upgrades.
 * Create builds the base skills and bonuses from the stat, UpdateItems and UpdateAmmunition
 * rebuild the item and ammunition skills from the owner, and UpdateParams recomputes the maxima
 * and pushes upgrade levels into every skill through UpdateSkill. Special upgrades take precedence
 * over regular upgrades when a skill's level is looked up. The raw stat carries DoNotSerialize,
 * yet id, clas, rotationSpeed, lootBase, UpdateParams and OnSetDifficulty all read through it.
 */
using UnityEngine;

[SaveGameSerialize]
public class IgUnitParams
{
    /// <summary>
    /// Upper bound for maxArmor in UpdateParams: raw armor 7 plus an upgrade bonus of 4 gives 11,
    /// which is clamped to 9.
    /// </summary>
    [DoNotSerialize]
    public const int limitArmor = 9;

    [Serialize]
    public int level;

    [Serialize]
    public int maxHealth;

    [Serialize]
    public int maxArmor;

    [Serialize]
    public int maxAp;

    [Serialize]
    public int maxMoveCost;

    [Serialize]
    public float visibilityRange;

    [Serialize]
    public IgSkill primary;

    [Serialize]
    public IgSkill[] special_rf;

    [Serialize]
    public IgSkill secondaryA;

    [Serialize]
    public IgSkill secondaryB;

    [Serialize]
    public IgSkill mortal;

    [Serialize]
    public IgSkill resurrect;

    [Serialize]
    public IgSkill[] items;

    [Serialize]
    public IgSkill[] ammunition;

    [Serialize]
    public IgUnitUpgrades.Skill[] specialUpgrades;

    [Serialize]
    public IgSkill[] bonuses;

    /// <summary>
    /// Database stat record assigned by Create; it is the source for the raw-backed properties and
    /// for the base values in UpdateParams.
    /// </summary>
    [DoNotSerialize]
    public IgDatabase.Stat raw;

    /// <summary>
    /// Builds a new array on each access, with entries that may be null; resurrect, special_rf,
    /// items, ammunition and bonuses are not included.
    /// </summary>
    public IgSkill[] skills
    {
        get {
            return new IgSkill[] { primary, secondaryA, secondaryB, mortal };
        }
    }

    public string id
    {
        get {
            return raw.id;
        }
    }

    public IgUnit.Class clas
    {
        get {
            return raw.clas;
        }
    }

    public float rotationSpeed
    {
        get {
            return raw.rotation_speed;
        }
    }

    public int lootBase
    {
        get {
            return raw.loot_base;
        }
    }

    /// <summary>
    /// Skills are created with no upgrade level applied and the maxima are left at zero;
    /// UpdateParams fills both in. The special_rf, ammunition and specialUpgrades arrays stay null,
    /// while items starts empty so that UpdateParams can iterate over it.
    /// </summary>
    public static IgUnitParams Create(string statId, IgUnit owner)
    {
        var parms = new IgUnitParams();
        var stat = IgDatabase.instance.GetAnyStat(statId);
        parms.raw = stat;
        parms.primary = IgSkill.CreateSkill(stat.primary_skill, IgSkill.Type.Primary, null, owner, false);
        parms.secondaryA = IgSkill.CreateSkill(stat.secondary_skill_a, IgSkill.Type.SecondaryA, null, owner, false);
        parms.secondaryB = IgSkill.CreateSkill(stat.secondary_skill_b, IgSkill.Type.SecondaryB, null, owner, false);
        parms.mortal = IgSkill.CreateSkill(stat.mortal_skill, IgSkill.Type.Mortal, null, owner, false);
        parms.resurrect = IgSkill.CreateSkill(stat.resurrect_skill, IgSkill.Type.Other, null, owner, false);
        parms.items = new IgSkill[0];

        if (stat.bonuses != null)
        {
            // Bonuses keep their stat positions, and null ids leave null gaps; GetBonus relies on
            // those positions.
            parms.bonuses = new IgSkill[stat.bonuses.Length];

            for (int i = 0; i < stat.bonuses.Length; i++)
            {
                if (stat.bonuses[i] != null)
                    parms.bonuses[i] = IgSkill.CreateSkill(stat.bonuses[i], IgSkill.Type.Bonus, null, owner, false);
            }
        }

        return parms;
    }

    /// <summary>
    /// Writes to slot 0 of special_rf.
    /// </summary>
    public static void SetReturnFireSkill(string skillId, IgUnit owner, IgSkill.Type skt)
    {
        SetReturnFireSkill(skillId, owner, skt, 0);
    }

    public static void SetReturnFireSkill(string skillId, IgUnit owner, IgSkill.Type skt, int index)
    {
        // The skill is leveled from the owner's upgrades before it is stored, and special_rf is
        // passed by ref so that ArraySetAt may replace the array.
        IgSkill skill = IgSkill.CreateSkill(IgDatabase.instance.FindSkill(skillId), skt, null, owner, false);
        UpdateSkill(skill, owner.GetUpgrades(), owner.parms.specialUpgrades);
        IgUtils.ArraySetAt(ref owner.parms.special_rf, skill, index);
    }

    public void UpdateItems(IgUnit owner)
    {
        string[] unitItems = owner.GetUnitItems();

        // A null item list keeps the current items; any other list replaces them entirely, with
        // each item leveled.
        if (unitItems == null)
        {
            return;
        }

        items = new IgSkill[unitItems.Length];
        IgUnitUpgrades upgrades = owner.GetUpgrades();

        for (int i = 0; i < unitItems.Length; ++i)
        {
            items[i] = CreateItem(unitItems[i], owner);
            UpdateSkill(items[i], upgrades, owner.parms.specialUpgrades);
        }
    }

    /// <summary>
    /// Reconciles the ammunition skills and specialUpgrades with the given ammunition ids while
    /// reusing existing entries. ammoCount and upgradeCount mark a kept prefix: matches are swapped
    /// into it, new entries are written at its end, and anything left past it is cut off at the
    /// end. Example: existing [A,B,C] with wanted skills C then A. C is found at 2 and swapped to
    /// 0, giving [C,B,A]. A is then found at 2 and swapped to 1, giving [C,A,B], which is resized
    /// to [C,A].
    /// </summary>
    public void UpdateAmmunition(IgUnit owner, string[] ammunition)
    {
        int ammoCount = 0;
        int upgradeCount = 0;

        if (owner != null && ammunition != null)
        {
            foreach (string ammunitionId in ammunition)
            {
                IgDatabase.Ammunition ammoDesc = IgDatabase.i.FindAmmunitionById(ammunitionId);

                if (ammoDesc != null && ammoDesc.skill != null)
                {
                    for (int j = 0; j < ammoDesc.skill.Length; ++j)
                    {
                        // The search starts at ammoCount so that entries already placed are not
                        // matched again, and a skill listed twice gets two entries. The match
                        // compares database skill records by reference.
                        int skillIndex = (this.ammunition == null) ? -1 : System.Array.FindIndex(this.ammunition, ammoCount, (IgSkill x) => (x != null) && ((object)x.raw == (object)ammoDesc.skill[j]));

                        if (skillIndex != -1)
                        {
                            IgUtils.ArraySwap(this.ammunition, skillIndex, ammoCount++);
                        }
                        else
                        {
                            // New ammunition skills are flagged but not leveled here; UpdateParams
                            // levels them.
                            IgSkill igSkill = IgSkill.CreateSkill(ammoDesc.skill[j], IgSkill.Type.Other, null, owner, false);

                            if (igSkill != null)
                            {
                                igSkill.ammunitionEffect = true;
                                IgUtils.ArraySetAt(ref this.ammunition, igSkill, ammoCount++);
                            }
                        }
                    }
                }

                if (ammoDesc != null && !string.IsNullOrEmpty(ammoDesc.upgrades))
                {
                    // The upgrade list is a '|'-separated sequence of "id/level" pairs.
                    string[] upgradeEntries = ammoDesc.upgrades.Split('|');

                    foreach (string entry in upgradeEntries)
                    {
                        string[] parts = entry.Split('/');

                        // A malformed pair stops processing of the remaining pairs for this
                        // ammunition.
                        if (parts == null || parts.Length != 2)
                        {
                            break;
                        }

                        string id = parts[0];
                        int level = IgUtils.ParseInt(parts[1]);

                        // A reused entry must match both id and level.
                        int upgradeIndex = (specialUpgrades == null) ? -1 : System.Array.FindIndex(specialUpgrades, upgradeCount, (IgUnitUpgrades.Skill x) => (x != null) && (x.id == id) && (x.level == level));

                        if (upgradeIndex != -1)
                        {
                            IgUtils.ArraySwap(specialUpgrades, upgradeIndex, upgradeCount++);
                        }
                        else
                        {
                            var skill = new IgUnitUpgrades.Skill();
                            skill.id = id;
                            skill.level = level;
                            IgUtils.ArraySetAt(ref specialUpgrades, skill, upgradeCount++);
                        }
                    }
                }
            }
        }

        IgUtils.Assert((ammoCount <= ((this.ammunition == null) ? 0 : this.ammunition.Length)));
        IgUtils.Assert((upgradeCount <= ((specialUpgrades == null) ? 0 : specialUpgrades.Length)));

        // With a null owner or a null list the counts stay 0, so existing arrays are shrunk to
        // length 0 rather than set to null.
        if (this.ammunition != null)
        {
            System.Array.Resize(ref this.ammunition, ammoCount);
        }

        if (specialUpgrades != null)
        {
            System.Array.Resize(ref specialUpgrades, upgradeCount);
        }
    }

    public void OnSetDifficulty(IgMissionDifficulty difficulty)
    {
        // Multiplayer always uses IgMissionDifficultyLim.max, whatever difficulty is passed in.
        if (IgGame.isInstantiated && IgGame.i.IsMultiPlayer)
        {
            difficulty = IgMissionDifficultyLim.max;
        }

        // The difficulty selects an entry of the stat's per-difficulty visibility table.
        visibilityRange = raw.visibility_range[(int)(IgMissionDifficultyIndex)difficulty];
    }

    /// <summary>
    /// A null user is allowed; the skill then gets upgrade level 0.
    /// </summary>
    public static IgSkill CreateItemSkill(string itemId, IgUnit user)
    {
        IgSkill igSkill = CreateItem(itemId, user);

        if (igSkill == null)
        {
            return null;
        }

        UpdateSkill(igSkill, (user == null) ? null : user.GetUpgrades(), (user == null) ? null : user.parms.specialUpgrades);
        return igSkill;
    }

    /// <summary>
    /// Returns null for an empty id or an unknown skill id; a known skill that fails to instantiate
    /// hits the assert and also returns null.
    /// </summary>
    public static IgSkill CreateItem(string iname, IgUnit owner)
    {
        if (string.IsNullOrEmpty(iname))
        {
            return null;
        }

        IgDatabase.Skill skill = IgDatabase.instance.FindSkill(iname);

        if (skill != null)
        {
            IgSkill igSkill = IgSkill.CreateSkill(skill, IgSkill.Type.Other, null, owner, false);

            if (igSkill != null)
            {
                return igSkill;
            }

            IgUtils.Assert(false);
        }

        return null;
    }

    /// <summary>
    /// The helper derives the upgrade bonuses from the raw stat, the upgrades and hsl. Move cost is
    /// copied from the stat without any bonus.
    /// </summary>
    public static void UpdateParams(IgUnitParams parms, IgUnitUpgrades upgrades, int hsl)
    {
        var raw = parms.raw;
        var helper = new IgUnitUpgradeHelper(raw, upgrades, hsl);

        parms.maxHealth = raw.health + helper.CalculatePrimaryBonus(IgUnitUpgrades.ParamType.Health);
        parms.maxArmor = Mathf.Min(raw.armor + helper.CalculatePrimaryBonus(IgUnitUpgrades.ParamType.Armor), limitArmor);
        parms.maxAp = raw.ap + helper.CalculatePrimaryBonus(IgUnitUpgrades.ParamType.Ap);
        parms.maxMoveCost = raw.move_cost;

        UpdateSkill(parms.primary, upgrades, parms.specialUpgrades);
        UpdateSkill(parms.secondaryA, upgrades, parms.specialUpgrades);
        UpdateSkill(parms.secondaryB, upgrades, parms.specialUpgrades);

        parms.level = upgrades.level;
        UpdateSkill(parms.mortal, upgrades, parms.specialUpgrades);
        UpdateSkill(parms.resurrect, upgrades, parms.specialUpgrades);
        // items must not be null here, which Create guarantees by starting it as an empty array.
        foreach (IgSkill item in parms.items)
            UpdateSkill(item, upgrades, parms.specialUpgrades);

        if (parms.ammunition != null)
        {
            foreach (IgSkill item in parms.ammunition)
                UpdateSkill(item, upgrades, parms.specialUpgrades);
        }

        if (parms.bonuses != null)
        {
            foreach (IgSkill bonus in parms.bonuses)
            {
                if (bonus != null)
                    UpdateSkill(bonus, upgrades, parms.specialUpgrades);
            }
        }
    }

    public static void UpdateSkill(IgSkill skill, IgUnitUpgrades upgrades = null)
    {
        UpdateSkill(skill, upgrades, null);
    }

    /// <summary>
    /// Sets the skill's upgrade level by its id, defaulting to 0, then recalculates it. The same is
    /// done recursively for the skills it triggers on attack and on kill and for its dropped
    /// object's activation skill, each looked up by its own id. Null skills are ignored.
    /// </summary>
    public static void UpdateSkill(IgSkill skill, IgUnitUpgrades upgrades, IgUnitUpgrades.Skill[] specialUpgrades)
    {
        if (skill == null)
        {
            return;
        }

        IgUnitUpgrades.Skill upgradeSkill = FindUpgradeSkill(upgrades, specialUpgrades, skill.id);
        skill.upgradeLevel = ((upgradeSkill != null) ? upgradeSkill.level : 0);
        skill.CalculateParameters();

        UpdateSkills(skill.onAttack, upgrades, specialUpgrades);
        UpdateSkills(skill.onKill, upgrades, specialUpgrades);

        if (skill.dropObject != null)
            UpdateSkill(skill.dropObject.onActivate, upgrades, specialUpgrades);
    }

    private static IgUnitUpgrades.Skill FindUpgradeSkill(IgUnitUpgrades upgrades, IgUnitUpgrades.Skill[] specialUpgrades, string id)
    {
        // The first special upgrade with a matching id wins, and the regular upgrades are
        // consulted only when none matches.
        if (specialUpgrades != null && specialUpgrades.Length > 0)
        {
            int index = System.Array.FindIndex(specialUpgrades, new System.Predicate<IgUnitUpgrades.Skill>( (obj) => obj.id == id ));
            if (index != -1)
                return specialUpgrades[index];
        }

        return (upgrades == null) ? null : upgrades.FindSkill(id);
    }

    private static void UpdateSkills(IgSkill[] skills, IgUnitUpgrades upgrades, IgUnitUpgrades.Skill[] specialUpgrades)
    {
        if (skills != null)
        {
            foreach (IgSkill skill in skills)
                UpdateSkill(skill, upgrades, specialUpgrades);
        }
    }

    /// <summary>
    /// threatLevel is 1-based and clamped to the last bonus, and a null slot falls back to the
    /// nearest lower non-null slot. Example: for bonuses [X,null,Y], threat 5 gives Y, threat 2
    /// gives X, and threat 0 gives null.
    /// </summary>
    public IgSkill GetBonus(int threatLevel)
    {
        if (bonuses == null || bonuses.Length == 0)
        {
            return null;
        }

        if (threatLevel < 1)
        {
            return null;
        }

        int i = Mathf.Clamp(threatLevel - 1, 0, bonuses.Length - 1);

        // Returns null when every slot from i down to 0 is empty.
        while (bonuses[i] == null)
        {
            --i;

            if (i < 0)
            {
                return null;
            }
        }

        return bonuses[i];
    }

    /// <summary>
    /// True only when secondaryA exists and its range is exactly 1.
    /// </summary>
    public bool HasCloseAttack()
    {
        return secondaryA != null && secondaryA.range == 1;
    }
}
