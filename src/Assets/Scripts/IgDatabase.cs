/*
 * Loads the game's static data from an encrypted JSON resource and serves it as a singleton: the
 * constructor calls Load, which decodes the resource with MiniJSON and fills arrays and lists of
 * stats, skills, drop objects, ammunition, shop items, recipes, upgrades, missions, mission packs,
 * loot, grind zones and smaller tables. Load runs its sections in a fixed order because later
 * sections resolve string ids against earlier ones: skills need drop objects, stats and ammunition
 * need skills, recipes need shop items and ammunition, mission packs need missions, and loot
 * classification needs the loot collection. After loading, the public lookup methods search these
 * collections by id, mostly by linear scan and for shop items through a dictionary. Nested data
 * classes such as Loot, GrindZone, Recipe and Ammunition call back into the singleton and the
 * player profile singleton to decide availability at the moment they are asked, so their answers
 * can change as the profile changes.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Serialization;
using System.Text.RegularExpressions;
using UnityEngine;

public class IgDatabase : IgSingletonClassic<IgDatabase>
{
	/// <summary>
	/// Filled by Load from the "bank" section: an entry with a nonzero get_gems goes to gemsBMList
	/// and every other entry to coinsBMList; both lists are then sorted by descending shop_priority
	/// and searched by GetMarketInfo.
	/// </summary>
	public List<BankItem>		coinsBMList;
	public List<BankItem>		gemsBMList;
	/// <summary>
	/// Filled from the "exchange" section and sorted with ExchangeItem.CompareTo, so entries with a
	/// higher priority come first.
	/// </summary>
	public List<ExchangeItem>	exchangeList;

	/// <summary>
	/// The whole parse runs inside the constructor, so the first access to the singleton pays for
	/// it; if LoadJson returns null, Load returns at once and every collection keeps its field
	/// initializer (empty arrays for stats, skills, drop objects, missions and packs, null for
	/// recipes, loot, upgrades and ammunition).
	/// </summary>
	public IgDatabase()
	{
		Load();
	}

#region Init Funcs

	public static readonly bool		encryptionSupported		= true;
	/// <summary>
	/// Resource path handed to IgUpdater.LoadTextResource in LoadJson together with the resource
	/// name "gamedata".
	/// </summary>
	public static readonly string	databasePath			= "Data/Gamedata.json";
	/// <summary>
	/// The two key parts are concatenated in both orders by LoadJson to build the two keys used for
	/// the two decryption passes.
	/// </summary>
	public static readonly string	keyPartA				= "KEY_PART_A_PLACEHOLDER";
	public static readonly string	keyPartB				= "KEY_PART_B_PLACEHOLDER";
	public static readonly float	ap_mod_static			= 5;

	public static string credits_path_data					= "Data/Credits.json";

	/// <summary>
	/// Start as empty arrays so Stats(), GetStatIds, FindSkill and the loops in CheckMissions work
	/// even when Load returns before filling them.
	/// </summary>
	private Stat[]					stats					= new Stat[0];
	private Skill[]					skills					= new Skill[0];
	private DropObject[]			dropObjects				= new DropObject[0];
	private GeneralVariables		generalVariables		= new GeneralVariables();
	/// <summary>
	/// Maps each id listed in a mission_parameters entry to that entry's object, so several ids can
	/// share one MissionVariables instance; the first entry that names an id keeps it.
	/// </summary>
	private readonly
	Dictionary<string, MissionVariables>
									missionVariables		= new Dictionary<string, MissionVariables>();
	/// <summary>
	/// Recipes, grind zones and posts stay null until Load reaches their sections; GetGrindZoneById
	/// and the post getters check for null, GetValidRecipes does not.
	/// </summary>
	private Recipe[]				recipes					= null;
	private List<GrindZone>			grindZones				= null;
	public List<TwitterPost>		twPosts					= null;

	/// <summary>
	/// Each upgrade list is built only when its section exists in the data; GetPrimaryUpgrade,
	/// GetSecondaryUpgrade and GetUpgradesPack iterate them without a null check, so they need that
	/// section to have been loaded.
	/// </summary>
	private List<PrimaryUpgrade>	primaryUpgrades			= null;
	private List<SecondaryUpgrade>	secondaryUpgrades		= null;
	private List<UpgradesPack>		upgradesPacks			= null;
	private UpgradeHS[]				upgradesHs				= null;

	/// <summary>
	/// Built by Load from the "Ammunition" section, then linked into next, child and prev chains in
	/// a second pass over the same data.
	/// </summary>
	public Ammunition[]				ammunitions				= null;
	/// <summary>
	/// Holds the body sources first and the weapon sources after them in one array; ammunition ids
	/// and the entries of Stat.resources.ammunition both refer to these ids.
	/// </summary>
	public AmmunitionSource[]		ammunitionSources		= null;

	public List<AwardMark>			challengeMarks			= new List<AwardMark>();
	public List<AwardMark>			sharingMarks			= new List<AwardMark>();
	public List<SpecialReward>		specialRewards			= new List<SpecialReward>();

	/// <summary>
	/// Built by CreateAllShopItem from consecutive item rows; shopItemsIndex mirrors it by id so
	/// FindShopItemById does not scan this list.
	/// </summary>
	public List<ShopItem>			AllShopItems			= null;

	private List<Loot>				loot					= null;
	private List<LootCollection>	lootCollection			= null;

	/// <summary>
	/// Missions keep the order of the "missions" array, which decides which mission FindMission
	/// returns first; packs keep the order of "mission_packs", which also decides their next chain.
	/// </summary>
	private Mission[]				missions				= new Mission[0];
	private MissionPack[]			missionPacks			= new MissionPack[0];
	public MissionPack[] GetMissionPacks()
	{
		return missionPacks;
	}

	public int GetMissionsCount()
	{
		return missions.Length;
	}

	/// <summary>
	/// No bounds check: the index must lie in 0 to GetMissionsCount() - 1 or the array access
	/// throws.
	/// </summary>
	public Mission GetMissionByIndex(int _index)
	{
		return missions[_index];
	}

	// look ups a mission by its identifier
	public Mission GetMissionByIdentificator(string ident)
	{
		// A null or empty ident returns null without scanning, so a mission with an empty ident
		// can't be found through this method.
		if (string.IsNullOrEmpty(ident)) return null;

		return FindMission(m => m.ident == ident);
	}

	// look ups a mission by its scenename
	public Mission GetMissionBySceneName(string name, string variant)
	{
		// Scene and variant are compared ignoring case; a null variant matches any variant, so
		// scene "Town" with variant null returns the first mission whose scene is "town" whatever
		// its missionVariant.
		return FindMission(m => string.Compare(m.scene, name, true) == 0 && (variant == null || string.Compare(m.missionVariant, variant, true) == 0));
	}

	/// <summary>
	/// Returns the first mission in load order that satisfies pred, or null when none does.
	/// </summary>
	public Mission FindMission(Func<Mission, bool> pred)
	{
		if (missions == null) return null;

		foreach (Mission m in missions)
		{
			if (pred(m)) return m;
		}

		return null;
	}

	// look ups a mission pack by its identifier
	public MissionPack GetMissionPackByIdentificator(MissionPack.Ident ident)
	{
		// Array.Find returns null when no pack has this ident; missionPacks starts as an empty
		// array, so before Load fills it the answer is null.
		return Array.Find(missionPacks, mp => mp.ident == ident);
	}

	public bool IsTutorialMission(string ident)
	{
		Mission m = GetMissionByIdentificator(ident);
		return m != null && m.isTutorial;
	}

	/// <summary>
	/// A skirmish mission counts only after Load has attached it to a pack, which happens only for
	/// missions listed in a pack that are not excluded, not locked, not in a locked pack and not
	/// held back by an inactive DLC.
	/// </summary>
	public bool IsSkirmishPresent()
	{
		foreach (Mission m in missions)
		{
			if (m.skirmish && m.pack != null)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Parses one side of a recipe, a string of bracketed count,id pairs such as "[2,a][5,b]",
	/// which the split turns into "2,a" and "5,b". Each pair is tried first as a shop item, then as
	/// a currency with a positive price, then as ammunition; a pair that resolves to none of them,
	/// or that does not have exactly two comma-separated parts, is dropped. Returns null for an
	/// empty input or when nothing resolves, which Load then treats as an unusable recipe.
	/// </summary>
	private static Recipe.AbstractRecipe[] RecipeParser(string val, IgDatabase dtb)
	{
		if (string.IsNullOrEmpty(val))
		{
			return null;
		}

		string[] valLines = val.Split(new string[] { "[", "]", "][" }, StringSplitOptions.RemoveEmptyEntries);

		if (valLines == null || valLines.Length == 0)
		{
			return null;
		}

		// Sized for the case where every part resolves; m_loop counts the parts that did, and the
		// array is shrunk to that count afterwards.
		Recipe.AbstractRecipe[] m_Result = new Recipe.AbstractRecipe[valLines.Length];
		int m_loop = 0;
		for (int i = 0; i < valLines.Length; i++)
		{
			if (string.IsNullOrEmpty(valLines[i]))
			{
				continue;
			}
			string[] perLine = valLines[i].Split(',');
			if (perLine == null || perLine.Length != 2)
			{
				continue;
			}
			// The first part is the count and the second the id, so "3,x" means three of x; the
			// same count and id are passed to each candidate kind.
			Recipe.ItemRecipe item = new Recipe.ItemRecipe()
			{
				id = perLine[1],
				count = IgUtils.ParseInt(perLine[0])
			};
			// Initial looks the id up in the shop index, so shop items must already be loaded when
			// recipes are parsed, as Load's order ensures.
			item.Initial(dtb);
			if (item.item != null)
			{
				m_Result[m_loop] = item;
				m_loop++;
			}
			else
			{
				Recipe.CurrencyRecipe currency = new Recipe.CurrencyRecipe()
				{
					id = perLine[1],
					count = IgUtils.ParseInt(perLine[0])
				};
				currency.Initial(dtb);
				// A price object with a price of zero or less means the id is not a currency, so
				// the ammunition lookup is tried next.
				if (currency.price != null && currency.price.price > 0)
				{
					m_Result[m_loop] = currency;
					m_loop++;
				}
				else
				{
					Recipe.AmmunitionRecipe ammo = new Recipe.AmmunitionRecipe()
					{
						id = perLine[1],
						count = IgUtils.ParseInt(perLine[0])
					};
					ammo.Initial(dtb);
					if (ammo.ammo != null)
					{
						m_Result[m_loop] = ammo;
						m_loop++;
					}
				}
			}
		}

		if (m_loop < m_Result.Length)
		{
			Array.Resize(ref m_Result, m_loop);
		}

		// m_Result is never null at this point; the check turns an empty result into null so
		// Load's null tests and Recipe.IsValidRecipe treat it as missing.
		if (m_Result == null || m_Result.Length == 0)
		{
			return null;
		}
		return m_Result;
	}

	/// <summary>
	/// Filters a clone, so the stored recipes array is never shrunk; validity depends on the player
	/// profile at call time, so the result can differ between calls.
	/// </summary>
	public Recipe[] GetValidRecipes()
	{
		Recipe[] cl = IgUtils.ArrayClone(recipes);
		IgUtils.ArrayRemoveIf(ref cl, (obj) =>
		{
			return !obj.IsValidRecipe();
		});
		return cl;
	}

	/// <summary>
	/// Returns a filtered copy made by AvailableClone, not the stored zone, and null for a locked
	/// zone or one with no usable key items or items left.
	/// </summary>
	public GrindZone GetGrindZoneById(string id)
	{
		if (string.IsNullOrEmpty(id) || grindZones == null || grindZones.Count == 0)
		{
			return null;
		}
		int index = grindZones.FindIndex(obj =>
		{
			return obj.id == id;
		});
		if (index == -1)
		{
			return null;
		}
		return grindZones[index].AvailableClone();
	}

	/// <summary>
	/// Never returns null: an unknown id, or no loaded posts, yields a new TwitterPost whose fields
	/// are all null.
	/// </summary>
	public TwitterPost GetTwitterPostById(string id)
	{
		if (twPosts != null && twPosts.Count > 0)
		{
			for (int i = 0; i < twPosts.Count; i++)
			{
				if (id == twPosts[i].id)
				{
					return twPosts[i];
				}
			}
		}
		return new TwitterPost();
	}
	/// <summary>
	/// The first post in data order serves as the default; an empty or missing list yields a new
	/// empty post.
	/// </summary>
	public TwitterPost GetDefaultPost()
	{
		if (twPosts != null && twPosts.Count > 0)
		{
			return twPosts[0];
		}
		return new TwitterPost();
	}

	/// <summary>
	/// Builds one PrimaryUpgrade per stat whose id is a key of the "primary_upgrades" table, in
	/// stats order, so stats must already be loaded. Each stat's entry must hold the four arrays
	/// health, armor, ap and level.
	/// </summary>
	private void GetPrimaryUpgrades(Hashtable upgrtable)
	{
		primaryUpgrades = new List<PrimaryUpgrade>();
		for (int i = 0; i < stats.Length; ++i)
		{
			if (!upgrtable.ContainsKey(stats[i].id)) continue;

			PrimaryUpgrade record = new PrimaryUpgrade();
			record.charId = stats[i].id;

			Hashtable info = upgrtable[record.charId] as Hashtable;

			record.health = ReadPrimaryUpgradeContents(info, "health");
			record.armor = ReadPrimaryUpgradeContents(info, "armor");
			record.ap = ReadPrimaryUpgradeContents(info, "ap");
			record.level = ReadPrimaryUpgradeContents(info, "level");

			primaryUpgrades.Add(record);
		}
	}

	/// <summary>
	/// Reads one array of upgrade steps where keys "c", "d" and "p" become cap, delta and price.
	/// The table must contain the array under key and each step all three keys; a missing one
	/// leaves a null that is dereferenced, and the NullReferenceException propagates out of Load.
	/// </summary>
	private List<PrimaryUpgrade.Content> ReadPrimaryUpgradeContents(Hashtable table, string key)
	{
		ArrayList cap_arr = table[key] as ArrayList;

		List<PrimaryUpgrade.Content> list = new List<PrimaryUpgrade.Content>();

		for (int j = 0; j < cap_arr.Count; j++)
		{
			Hashtable healths = cap_arr[j] as Hashtable;
			list.Add(new PrimaryUpgrade.Content
			{
				cap = IgUtils.ParseInt(healths["c"].ToString()),
				delta = IgUtils.ParseInt(healths["d"].ToString()),
				price = IgUtils.ParseInt(healths["p"].ToString())
			});
		}

		return list;
	}

	/// <summary>
	/// Linear search by stat id; returns null when the stat has no primary upgrades.
	/// </summary>
	public PrimaryUpgrade GetPrimaryUpgrade(string statId)
	{
		for (int i = 0; i < primaryUpgrades.Count; i++)
		{
			if (primaryUpgrades[i].charId == statId)
				return primaryUpgrades[i];
		}
		return null;
	}

	/// <summary>
	/// Builds one SecondaryUpgrade per skill whose id is a key of the "secondary_upgrades" table,
	/// in skills order. Each value is an array of per-level objects; ReadObjectFields copies the
	/// matching fields, and "additional" and "on_attack_add" are then split into id arrays by hand.
	/// </summary>
	private void GetSecondaryUpgrades(Hashtable upgrtable)
	{
		secondaryUpgrades = new List<SecondaryUpgrade>();
		for (int i = 0; i < skills.Length; ++i)
		{
			if (!upgrtable.ContainsKey(skills[i].id)) continue;

			SecondaryUpgrade record = new SecondaryUpgrade();
			record.skillId = skills[i].id;

			record.skillupgrades = new List<SecondaryUpgrade.Content>();

			ArrayList upgrIds = upgrtable[record.skillId] as ArrayList;

			for (int j = 0; j < upgrIds.Count; j++)
			{
				Hashtable upgrade = upgrIds[j] as Hashtable;

				SecondaryUpgrade.Content skillupgr = new SecondaryUpgrade.Content();

				IgDatabaseHelper.ReadObjectFields(skillupgr, upgrade);

				object additional = upgrade["additional"];
				// A missing or empty value becomes an empty array rather than null so callers can
				// iterate without checks; the split on single spaces keeps empty entries, so "a
				// b" yields three parts with an empty one in the middle.
				string val = (additional == null) ? null : additional.ToString();
				if (String.IsNullOrEmpty(val))
				{
					skillupgr.additional = new String[0];
				}
				else
				{
					skillupgr.additional = val.Split(new Char [] {' '});
				}

				additional = upgrade["on_attack_add"];
				val = (additional == null) ? null : additional.ToString();
				if (String.IsNullOrEmpty(val))
				{
					skillupgr.on_attack_add = new String[0];
				}
				else
				{
					skillupgr.on_attack_add = val.Split(new Char [] {' '});
				}
				record.skillupgrades.Add(skillupgr);
			}

			secondaryUpgrades.Add(record);
		}
	}

	public SecondaryUpgrade GetSecondaryUpgrade(string skillId)
	{
		for (int i = 0; i < secondaryUpgrades.Count; i++)
		{
			if (secondaryUpgrades[i].skillId == skillId)
				return secondaryUpgrades[i];
		}
		return null;
	}

	/// <summary>
	/// Only ally stats, whose ids start with "CHA_" in any case, get upgrade packs, and only when
	/// the table has an entry for them.
	/// </summary>
	private void GetUpgradesPacks(Hashtable upgrtable)
	{
		upgradesPacks = new List<UpgradesPack>();
		for (int i = 0; i < stats.Length; ++i)
		{
			if (!IsUnitAlly(stats[i].id))
				continue;

			if (!upgrtable.ContainsKey(stats[i].id))
				continue;

			UpgradesPack record = new UpgradesPack();
			record.statId = stats[i].id;

			ArrayList ls = upgrtable[record.statId] as ArrayList;

			record.upgrades = new List<string[]>();

			for (int j = 0; j < ls.Count; j++)
			{
				string upgr = ls[j] as string;

				if (string.IsNullOrEmpty(upgr))
					continue;

				// Each non-empty string becomes one upgrade step split on spaces, tabs and
				// newlines with empty parts removed, so "s1  s2\n" becomes ["s1", "s2"]; empty
				// strings are skipped instead of stored as empty steps.
				record.upgrades.Add(upgr.Split(new char[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries));
			}
			upgradesPacks.Add(record);
		}
	}

	/// <summary>
	/// Never returns null: a stat without a pack gets a new pack with an empty upgrade list, which
	/// is not stored, so each call for such a stat returns a different object.
	/// </summary>
	public UpgradesPack GetUpgradesPack(string _statId)
	{
		int u = upgradesPacks.FindIndex(obj => obj.statId == _statId);
		if (u == -1)
		{
			UpgradesPack pack = new UpgradesPack();
			pack.statId = _statId;
			pack.upgrades = new List<string[]>();
			return pack;
		}
		return upgradesPacks[u];
	}

	/// <summary>
	/// upgradesHs is sorted by level during Load and level is then used directly as an index after
	/// clamping, so entry i is taken to be level i. With five entries, level 7 clamps to index 4
	/// and level -2 to index 0.
	/// </summary>
	public UpgradeHS FindHSUpgrade(int level)
	{
		if (upgradesHs == null || upgradesHs.Length == 0)
		{
			return null;
		}
		level = Mathf.Clamp(level, 0, upgradesHs.Length - 1);
		return upgradesHs[level];
	}

	/// <summary>
	/// Passes upgradesHs in level order to IgUtils.ArraySlice with the filter level &gt; 0 and the
	/// selector exp, so the level-0 entry contributes no value.
	/// </summary>
	public int [] UpgradeHSLevels()
	{
		if (upgradesHs == null || upgradesHs.Length == 0)
		{
			return null;
		}
		return IgUtils.ArraySlice<int, UpgradeHS>(upgradesHs, obj => obj.level > 0, obj => obj.exp);
	}

	/// <summary>
	/// Unit definition loaded from the "stats" section. ReadObjectFields fills the plain fields,
	/// while Load resolves the skill references, class, visibility ranges, bonuses and resources
	/// itself.
	/// </summary>
	public class Stat
	{
		public class Resources
		{
			public string				blob_shadow;
			public string[]				step_sounds;
			public string[]				die_sounds;
			public string				gui_anchor;
			public string				gui_anchor_parent;
			public string				gui_state;
			public string				trap_anchor;
			public string[]				ammunition;
		}

		public string						id;
		/// <summary>
		/// Filled by Load from the "class" key through IgDatabaseHelper.GetEnum.
		/// </summary>
		public IgUnit.Class					clas;

		public int							health;
		public int							armor;
		public int							move_cost;
		public int							ap;

		public Skill						primary_skill;
		public Skill						secondary_skill_a;
		public Skill						secondary_skill_b;
		public Skill						mortal_skill;

		/// <summary>
		/// resurrect_skill is resolved like the others but is not part of the skills array, which
		/// Load builds from the primary, secondary a, secondary b and mortal skills in that order,
		/// null entries included.
		/// </summary>
		public Skill						resurrect_skill;
		public Skill[]						skills;

		public bool							not_show_primary;
		public bool							disable_si;

		public float						move_speed;
		public float						rotation_speed;

		public bool							stationary;
		public bool							locked;
		public int							tooltip_level;
		public int							loot_base;
		public bool							no_return_fire;
		public bool							no_blood_spot;
		public bool							no_bury;
		public bool							no_perception;
		public bool							no_tooltips;
		public bool							no_long_death;
		public bool							hide_ap;

		public SkillReference[]				immuneSkills;
		public string						blockUnitInfoTypes;
		public int							price			= 0;
		public float						ap_mod;
		public MissionPack.Ident			pack;
		public string						unblock_mission;

		public Resources					resources;
		public int							score;
		public Skill[]						bonuses;

		public int							threat_level	= -1;
		public MissionPack.Ident			race			= MissionPack.Ident.NONE;

		public int							rank			= 0;

		/// <summary>
		/// One value per difficulty index; Load fills entry r from the key "visibility_range_" plus
		/// that difficulty's name in lower case.
		/// </summary>
		public float[]						visibility_range= new float[IgMissionDifficultyIndex.Count];

		public string						desc;
	}

	public Stat[] Stats()
	{
		return stats;
	}
	/// <summary>
	/// Returns a new array of ids in stats order; an empty array when stats is null.
	/// </summary>
	public string[] GetStatIds()
	{
		if (stats == null)
		{
			return new string[0];
		}
		string [] ids = new string[stats.Length];
		for (int i = 0; i < stats.Length; i++)
		{
			ids[i] = stats[i].id;
		}
		return ids;
	}

	/// <summary>
	/// Save-game serializer that writes a Skill as its id and reads it back by looking the id up in
	/// the loaded database, so a restored reference points at the shared Skill instance.
	/// </summary>
	[Serializer(typeof(Skill))]
	public class SerializeSkill : SerializeById<Skill>
	{
		protected override object Find(string id)
		{
			return IgSingletonClassic<IgDatabase>.i.FindSkill(id);
		}
	}

	[Serializer(typeof(DropObject))]
	public class SerializeDropObject : SerializeById<DropObject>
	{
		protected override object Find(string id)
		{
			return IgSingletonClassic<IgDatabase>.i.FindDropObject(id);
		}
	}

	public interface INamedData
	{
		string GetName();
	}

	/// <summary>
	/// Stores only GetName(). Loading expects exactly one string and returns null for anything
	/// else, and also when Find does not resolve the id; the base Find always returns null, so each
	/// subclass overrides it.
	/// </summary>
	public class SerializeById<T> : SerializerExtensionBase<T> where T : INamedData
	{
		public override IEnumerable<object> Save(T target)
		{
			return new object[] { target.GetName() };
		}

		public override object Load(object[] data, object instance)
		{
			if (data == null) return null;
			if (data.Length != 1) return null;
			string id = data[0] as string;
			if (id == null) return null;
			return Find(id);
		}

		protected virtual object Find(string id)
		{
			return null;
		}
	}

	public enum SkillsCoexistenceMode
	{
		Independent,
		Deny,
		Remove
	}

	[SaveGameSerialize]
	public class Skill : INamedData
	{
		/// <summary>
		/// Smoke (3) has the bits of One and Percent together.
		/// </summary>
		public enum TargetTooltipMode
		{
			None = (0),
			One = (1 << 0),
			Percent = (1 << 1),
			Smoke = 3,
		}

		/// <summary>
		/// Bit flags; Skill.target stores them as an int combined through EnumMaskDatabaseLoad, so
		/// a skill can have several targets.
		/// </summary>
		public enum Target
		{
			Self			= 1 << 0,
			Ally			= 1 << 1,
			Enemy			= 1 << 2,
			Neutral			= 1 << 3,
			Cell			= 1 << 4,
			CellResurrect	= 1 << 5,
			Area			= 1 << 6,
			Back			= 1 << 7,
		};

		public enum AffectUnits
		{
			Owner			= 1 << 0,
			Ally			= 1 << 1,
			Enemy			= 1 << 2,
			Neutral			= 1 << 3,
		};

		public enum AffectObjects
		{
			Mine			= 1 << 0,
			Ignitable		= 1 << 1,
			Rocket			= 1 << 2,
			Never			= 1 << 3,
			Oil				= 1 << 4,
		}

		public enum BonusType
		{
			NONE			= 0,
			HP				= 1,
			AP				= 2,
			CD				= 3,
			DMG				= 4,
			RF				= 5
		};

		public string							id;

		public IgExpression						range;
		[EnumMaskDatabaseLoad(typeof(Target))]
		public int								target;
		[EnumMaskDatabaseLoad(typeof(AffectUnits))]
		public int								affectUnits;
		public IgSkill.Zone						zone;
		public IgSkill.Logic					logic;
		public IgSkill.ReplaceLogic				replaceLogic;
		public float							target_radius;
		public IgExpression						target_damage;
		public IgExpression						splash_damage;
		public IgExpression						move_change;
		public IgExpression						health_change;
		public IgExpression						pierce;
		public bool								ignore_armor;
		public bool								buff;
		public bool								major_hp;
		public bool								major_ap;
		public bool								singleton;
		public bool								check_side;

		public DropObject						drop_object;

		public IgExpression						duration;
		public IgExpression						cooldown;
		public IgExpression						use_cost;
		public IgExpression						ap_change_max		= IgExpression.zero;
		public IgExpression						ap_change_current	= IgExpression.zero;
		public SkillReference[]					on_attack;
		public SkillReference[]					on_kill;

		public bool								multiple_damage;
		public float							damage_delay;
		public float							damage_duration;

		public bool								splash_damage_from_target;
		public bool								destroy_parent;

		public string							on_attack_effect;
		public string							use_effect_self;
		public string							use_effect_target;
		public string							use_effect_splash;
		public string							on_remove_skill_effect;
		public bool								explosion_effects;

		public bool								dont_aim;
		public bool								dont_rotate;

		public bool								range_upgrade;
		public int								range_change;
		public bool								ignore_visibility;
		public bool								check_useless;

		public bool								item;
		public int								item_character_level;

		public bool								blend_direction;
		public bool								disable_special_idle;
		public bool								target_ignore_smoke;
		public bool								splash_ignore_smoke;
		public bool								look_at_attacker;
		public bool								is_fire;

		public bool								blockUnitInfoEffect;
		public bool								blockUnitInfoSkill;
		public string							skillDescriptionInfo;
		public IgSkill.Weapon					weapon				= IgSkill.Weapon.Other;

		public IgExpression						target_damage_change= IgExpression.zero;
		public IgExpression						splash_damage_change= IgExpression.zero;
		[EnumMaskDatabaseLoad(typeof(AffectObjects))]
		public int								affect_objects;
		public IgExpression						use_cost_change		= IgExpression.zero;
		public IgExpression						cooldown_change		= IgExpression.zero;

		public bool								drop_bonus;
		public BonusType						bonus				= BonusType.NONE;
		public bool								no_long_death;

		public bool								fatality;
		public bool								effect_at_cell;
		public string							target_tooltip;
		public TargetTooltipMode				target_tooltip_mode;
		public Dictionary<string, SkillsCoexistenceMode>	coexistence;

		public bool								suspiciousForAI;

		public string[]							skills_desc;
		public Stat								stat_weapon;

		public string GetName()
		{
			return id;
		}

		/// <summary>
		/// Only constrains skills whose affectUnits is exactly Owner (1): such a skill must target
		/// only Self and use a single zone. Every other mask passes; Load calls this without acting
		/// on the result.
		/// </summary>
		public bool Check()
		{
			if (affectUnits == 1)
			{
				if (target != (int)Target.Self) return false;
				if (zone != IgSkill.Zone.Single) return false;
			}

			return true;
		}
	}

	/// <summary>
	/// FindSkills sets probability to 100 unless the id carried a bracketed value.
	/// </summary>
	public struct SkillReference
	{
		public Skill	skill;
		public byte		probability;
	}

	/// <summary>
	/// Table-driven rules for adding a skill next to an existing one: data[0] lists column ids
	/// (skills being added), data[1] lists row ids (skills already present), and data[2] onward
	/// holds one string per row whose characters line up with the columns. Ids are stored
	/// lower-cased so Check ignores case.
	/// </summary>
	private class SkillsCoexistence
	{
		private readonly Dictionary<string, int> columns = new Dictionary<string, int>();
		private readonly Dictionary<string, string> rows = new Dictionary<string, string>();

		public bool Load(ArrayList data)
		{
			// Clearing first means a failed load leaves the table only as far as it got rather
			// than the previous contents; a pair whose column or row is missing answers
			// Independent.
			columns.Clear();
			rows.Clear();

			if (data == null)
			{
				return false;
			}

			if (data.Count < 2)
			{
				return false;
			}

			ArrayList c = data[0] as ArrayList;
			if (c == null)
			{
				return false;
			}
			for (int i = 0; i < c.Count; i++)
			{
				string id = c[i] as String;
				if (id == null)
				{
					return false;
				}
				// A repeated column id makes Dictionary.Add throw, and the exception leaves this
				// method; a repeated row id does the same.
				columns.Add(id.ToLower(), i);
			}

			ArrayList r = data[1] as ArrayList;
			if (r == null)
			{
				return false;
			}
			// The count of row strings must equal the count of row ids: with 3 row ids the data
			// needs exactly 5 entries.
			if (data.Count != r.Count + 2)
			{
				return false;
			}
			for (int i = 0; i < r.Count; i++)
			{
				string id = r[i] as String;
				if (id == null)
				{
					return false;
				}
				string row = data[i + 2] as String;
				// Each row string needs exactly one character per column, for example a 4-column
				// table needs rows such as "-*,+".
				if (row == null || row.Length != c.Count)
				{
					return false;
				}
				rows.Add(id.ToLower(), row);
			}

			return true;
		}

		/// <summary>
		/// Looks up the new skill's column and the old skill's row: with columns {a:0, b:1} and row
		/// "x" = "-*", Check("b", "x") reads '*' and returns Remove, while Check("c", "x") returns
		/// Independent because c has no column.
		/// </summary>
		public SkillsCoexistenceMode Check(string newSkill, string oldSkill)
		{
			int column;
			if (!columns.TryGetValue(newSkill.ToLower(), out column))
			{
				// skill-to-add not presents in table.
				return SkillsCoexistenceMode.Independent;
			}

			string row;
			if (!rows.TryGetValue(oldSkill.ToLower(), out row))
			{
				// current skill not presents in table.
				return SkillsCoexistenceMode.Independent;
			}

			switch (row[column])
			{
				// ignore next skill (can't add)
				case '-':
					return SkillsCoexistenceMode.Deny;
				// remove current skill
				case '*':
					return SkillsCoexistenceMode.Remove;
				// (placeholder only) two skill can co-exist
				case ',':
				// (placeholder only) two skill can stack (add with combine), max level can by limited
				case '+':
				default:
					return SkillsCoexistenceMode.Independent;
			}
		}
	}

	/// <summary>
	/// Object a skill can place on the map; saved as its id through SerializeDropObject and looked
	/// up with FindDropObject.
	/// </summary>
	[SaveGameSerialize]
	public class DropObject : INamedData
	{
		public enum Target
		{
			Enemy,
			Ally,
			All,
			Remote,
			None,
		}

		public string							id;

		[DefaultValueDatabaseLoad]
		public Target							remove		= Target.None;

		public Target							target;
		public bool								no_shoot;
		public bool								no_pass;
		public bool								no_ai_visibility;
		public bool								no_fence_pass;
		public bool								is_target;
		public bool								no_place;
		public bool								not_hide_corpse;

		[EnumMaskDatabaseLoad(typeof(Skill.AffectObjects))]
		public int								affected_by_skills;

		public bool								activate;
		public bool								fade;
		public bool								visibleToOwner;
		/// <summary>
		/// Resolved in a separate pass of Load after all skills are parsed, so it can name any
		/// skill.
		/// </summary>
		public Skill							on_activate;
		public bool								activate_on_enter;
		public bool								process_on_add;
		public IgSkill.Zone						zone;

		public string[]							prefabs;

		public string							on_remove_fx;

		public string GetName()
		{
			return id;
		}
	}

	/// <summary>
	/// Returns null for a null or empty id or when no ammunition is loaded; otherwise the first
	/// ammunition with exactly this id.
	/// </summary>
	public Ammunition FindAmmunitionById(string id)
	{
		if (ammunitions == null || ammunitions.Length == 0 || String.IsNullOrEmpty(id)) return null;

		return Array.Find(ammunitions, obj => obj.id == id);
	}

	public AmmunitionSource FindAmmunitionSource(string id)
	{
		if (ammunitionSources == null || ammunitionSources.Length == 0 || String.IsNullOrEmpty(id)) return null;

		return Array.Find(ammunitionSources, obj => obj.id == id);
	}

	/// <summary>
	/// Builds the sources for one slot of a unit: the stat's default source for the slot comes
	/// first, then the source of every other ammunition of that type owned by the unit, in
	/// ammunition order. Returns null when ammunition isn't loaded or the stat is unknown.
	/// </summary>
	public AmmunitionSource[] FindAmmunitionSourcesToUnit(string statId, Ammunition.AmmunitionType at)
	{
		if (ammunitions == null || ammunitions.Length == 0) return null;
		Stat s = GetStatById(statId);
		if (s == null) return null;

		List<AmmunitionSource> lr = new List<AmmunitionSource>();
		string defaultAmmoId = null;

		// The slot type indexes the stat's four-entry ammunition array (WEAPON 0, WEAPON_SA 1,
		// WEAPON_SB 2, BODY 3), so for BONUS (4) no default source is added.
		if (s.resources.ammunition != null && s.resources.ammunition.Length > (int)at)
		{
			AmmunitionSource ams = FindAmmunitionSource(s.resources.ammunition[(int)at]);
			if (ams != null)
			{
				lr.Add(ams);
				defaultAmmoId = ams.id;
			}
		}

		for (int i = 0; i < ammunitions.Length; ++i)
		{
			// An ammunition whose id equals the default source's id is skipped so the default
			// source is not listed twice.
			if (ammunitions[i] == null || ammunitions[i].id == defaultAmmoId) continue;

			if (ammunitions[i].type != at) continue;
			if (!ammunitions[i].IsAmmunitionFor(statId)) continue;

			AmmunitionSource eq = FindAmmunitionSource(ammunitions[i].id);
			if (eq == null) continue;

			lr.Add(eq);
		}
		
		return lr.ToArray();
	}

	/// <summary>
	/// Returns the stat's own array, not a copy, so writing into it changes the stat; null for an
	/// unknown stat.
	/// </summary>
	public string[] GetDefaultAmmunition(string statId)
	{
		Stat s = IgSingletonClassic<IgDatabase>.instance.GetStatById(statId);
		if (s != null) return s.resources.ammunition;

		return null;
	}

	/// <summary>
	/// Checks one "type:id" entry against the logged-in social account: "tw:name" matches only when
	/// the tw manager exists, is logged in and reports that user name. Type and id are trimmed, the
	/// comparison is case-sensitive, and the types steam and gc, like unknown types, never match.
	/// </summary>
	private static bool CheckSocial(string social)
	{
		if (social == null) return false;

		// A missing colon or one at position 0 rejects the entry, so ":name" and "name" both
		// return false.
		int index = social.IndexOf(':');
		if (index <= 0) return false;

		string type = social.Substring(0, index).Trim();
		string id = social.Substring(index + 1).Trim();
		if (String.IsNullOrEmpty(id)) return false;

		string social_id = null;
		switch (type)
		{
		case "fb":
			if (IgSingletonMonoBehaviourAuto<IgFacebookManager>.isInstantiated && IgSingletonMonoBehaviourAuto<IgFacebookManager>.i.loggedIn)
			{
				social_id = IgSingletonMonoBehaviourAuto<IgFacebookManager>.i.userId;
			}
			break;
		case "tw":
			if (IgSingletonMonoBehaviourAuto<IgTwitterManager>.isInstantiated && IgSingletonMonoBehaviourAuto<IgTwitterManager>.i.loggedIn)
			{
				social_id = IgSingletonMonoBehaviourAuto<IgTwitterManager>.i.userName;
			}
			break;
		case "steam":
			break;
		case "gc":
			break;
		case "gpgs":
			if (IgSingletonMonoBehaviourAuto<IgGooglePlayGameService>.isInstantiated && IgSingletonMonoBehaviourAuto<IgGooglePlayGameService>.i.loggedIn)
			{
				social_id = IgSingletonMonoBehaviourAuto<IgGooglePlayGameService>.i.userId;
			}
			break;
		}

		if (String.IsNullOrEmpty(social_id))
		{
			return false;
		}

		return id == social_id;
	}

	/// <summary>
	/// Index of the last stat GetStatById found, checked first so repeated lookups of the same id
	/// skip the linear search; a miss resets it to -1.
	/// </summary>
	private int cashedStat = -1;
	public Stat GetStatById(string id)
	{
		if (stats != null && cashedStat >= 0 && cashedStat < stats.Length && stats[cashedStat].id == id)
		{
			return stats[cashedStat];
		}

		int k = FindStatIndex(id);
		if (k >= 0)
		{
			cashedStat = k;
			return stats[k];
		}

		cashedStat = -1;
		return null;
	}

	/// <summary>
	/// No bounds check: index must be within the stats array.
	/// </summary>
	public Stat GetStatByIndex(int index)
	{
		return stats [index];
	}

	public int FindStatIndex(string id)
	{
		if (stats == null) return -1;

		return System.Array.FindIndex(stats, e => e.id == id);
	}

	/// <summary>
	/// Falls back to the first stat when the id is unknown, so it never returns null while at least
	/// one stat is loaded; with no stats the fallback index access throws.
	/// </summary>
	public Stat GetAnyStat(string id)
	{
		Stat stat = GetStatById(id);

		if (stat == null)
		{
			stat = GetStatByIndex(0);
		}

		return stat;
	}

	// searches stats by wildcard mask.
	// note: if no wildcards matches, attempts to search by name directly.

	public int[] FindStatsByWildcard(string id)
	{
		// Any exception, for example from a null id, is swallowed and the result is an empty
		// array. When MakeWildcard returns a regex, every matching index is returned in stats
		// order; when it returns null, the first exact match ignoring case is returned alone.
		try
		{
			Regex r = IgUtils.MakeWildcard(id, false);
			if (r != null)
			{
				List<int> result = new List<int>();
				for (int i = 0; i < stats.Length; i++)
				{
					if (r.IsMatch(stats[i].id))
					{
						result.Add(i);
					}
				}
				return result.ToArray();
			}

			int k = Array.FindIndex(stats, e => id.Equals(e.id, StringComparison.OrdinalIgnoreCase));
			if (k != -1)
			{
				return new int[] { k };
			}
		}
		catch (Exception)
		{
		}

		return new int[0];
	}

	/// <summary>
	/// An unknown id yields the Assault class rather than an error.
	/// </summary>
	public IgUnit.Class GetUnitClass(string id)
	{
		int index = FindStatIndex(id);
		return index < 0 ? IgUnit.Class.Assault : stats[index].clas;
	}

	public Skill[] Skills()
	{
		return skills;
	}

	/// <summary>
	/// Exact, case-sensitive comparison; returns -1 when missing, and FindSkill maps that to null.
	/// </summary>
	public int FindSkillIndex(string id)
	{
		return System.Array.FindIndex(skills, e => e.id == id);
	}

	public Skill FindSkill(string id)
	{
		int index = FindSkillIndex(id);
		return index == -1 ? null : skills[index];
	}

	/// <summary>
	/// Parses a whitespace-separated list of skill ids, each optionally followed by a probability
	/// in brackets: "burn[25] stun" gives burn with 25 and stun with 100. Unknown ids are skipped,
	/// and the result is null when none resolve. The input must not be null, since Split is called
	/// on it directly.
	/// </summary>
	private SkillReference[] FindSkills(string ids)
	{
		SkillReference[] result = null;
		foreach (string id in ids.Split(new char[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string name = id;

			byte probability = 100;

			// The bracket must follow at least one character and end the token; for "burn[25]" the
			// length is 8 and the bracket at 4, so the substring starts at 5 and is 2 long, giving
			// "25".
			int index = name.IndexOf('[');
			if (index > 0 && name[name.Length - 1] == ']')
			{
				// If the text is not a byte value (0 to 255), TryParse leaves probability at 0,
				// and the skill is still added with that value.
				if (!byte.TryParse(name.Substring(index + 1, name.Length - 2 - index), out probability))
				{
				}
				name = name.Substring(0, index);
			}

			Skill skill = FindSkill(name);
			if (skill == null)
			{
				continue;
			}

			IgUtils.ArrayAppend(ref result, new SkillReference { skill = skill, probability = probability });
		}
		return result;
	}

	// searches skills by wildcard mask.
	// note: if no wildcards matches, attempts to search by name directly.

	public Skill[] FindSkillsByWildcard(string id)
	{
		// Same search scheme as FindStatsByWildcard but returns the Skill objects: all regex
		// matches in skills order, otherwise the first exact match ignoring case, and an empty
		// array on any exception.
		try
		{
			Regex r = IgUtils.MakeWildcard(id, false);
			if (r != null)
			{
				List<Skill> result = new List<Skill>();
				for (int i = 0; i < skills.Length; i++)
				{
					if (r.IsMatch(skills[i].id))
					{
						result.Add(skills[i]);
					}
				}
				return result.ToArray();
			}

			Skill skill = Array.Find(skills, e => id.Equals(e.id, StringComparison.OrdinalIgnoreCase));
			if (skill != null)
			{
				return new Skill[] { skill };
			}
		}
		catch (Exception)
		{
		}

		return new Skill[0];
	}

	private readonly SkillsCoexistence skillsCoexistence = new SkillsCoexistence();
	/// <summary>
	/// The global table wins; if it answers Independent, the new skill's own coexistence list is
	/// checked for the old skill, then the old skill's list for the new skill.
	/// </summary>
	public SkillsCoexistenceMode CheckSkillsCoexistence(string newSkill, string oldSkill)
	{
		SkillsCoexistenceMode mode = skillsCoexistence.Check(newSkill, oldSkill);
		if (mode != SkillsCoexistenceMode.Independent)
		{
			return mode;
		}

		Skill k = FindSkill(newSkill);
		if (k != null && k.coexistence != null && k.coexistence.TryGetValue(oldSkill.ToLower(), out mode))
		{
			return mode;
		}

		k = FindSkill(oldSkill);
		if (k != null && k.coexistence != null && k.coexistence.TryGetValue(newSkill.ToLower(), out mode))
		{
			return mode;
		}

		// When every lookup failed, the last TryGetValue has left mode at its default value,
		// Independent.
		return mode;
	}

	/// <summary>
	/// Each entry is a skill id followed by a marker: "poison*" means Remove and "poison-" means
	/// Deny. Entries of one character or less, without a marker, naming a skill FindSkill can't
	/// find, or repeating an id already taken are skipped, so the first occurrence wins; keys are
	/// lower-cased to match CheckSkillsCoexistence.
	/// </summary>
	private Dictionary<string, SkillsCoexistenceMode> ImportCoexistence(string[] list)
	{
		if (list == null || list.Length == 0)
		{
			return null;
		}

		Dictionary<string, SkillsCoexistenceMode> result = new Dictionary<string, SkillsCoexistenceMode>();
		foreach (string entry in list)
		{
			if (entry.Length <= 1)
			{
				continue;
			}

			SkillsCoexistenceMode mode;
			char marker = entry[entry.Length - 1];
			if (marker == '*')
			{
				mode = SkillsCoexistenceMode.Remove;
			}
			else if (marker == '-')
			{
				mode = SkillsCoexistenceMode.Deny;
			}
			else
			{
				continue;
			}

			string skillId = entry.Substring(0, entry.Length - 1).ToLower();
			if (FindSkill(skillId) == null)
			{
				continue;
			}
			if (result.ContainsKey(skillId))
			{
				continue;
			}
			result[skillId] = mode;
		}
		return result;
	}

	/// <summary>
	/// IsShopItemAvailable treats an id missing from the shop as available, so the phoenix item
	/// only disables this when it exists and is unavailable.
	/// </summary>
	public bool IsPhoenixEnabled()
	{
		return IsShopItemAvailable(ShopItem.i_phoenix);
	}

	/// <summary>
	/// Returns a coupon for every shop item whose keys contain "cupon", or null before shop items
	/// are loaded.
	/// </summary>
	public List<IgCupon.Cupon> GetCupon()
	{
		if (AllShopItems == null)
			return null;

		List<IgCupon.Cupon> coupons = new List<IgCupon.Cupon>();
		for (int i = 0; i < AllShopItems.Count; i++)
		{
			if (AllShopItems[i].IsCupon())
				coupons.Add(new IgCupon.Cupon(AllShopItems[i]));
		}
		
		return coupons;
	}

	/// <summary>
	/// One row of the "items" section; CreateAllShopItem groups consecutive rows with the same
	/// contains_id into one ShopItem.
	/// </summary>
	public class ShopItemPack
	{
		public string					id;
		public string					contains_id;
		public int						amount;
		public int						shop_price_coins;
		public string					character;
		public string					promo;
		public bool						buy;
		public bool						isnew;
		public bool						locked;
		public MissionPack.Ident		pack;
		public AmmunitionPack			installed_pack;
		public string					keys;

		public ShopItemPack()
		{
		}

		/// <summary>
		/// Copy used by AddItem to build the extra packs; it does not copy character, which AddItem
		/// sets on the copy itself.
		/// </summary>
		public ShopItemPack(ShopItemPack p)
		{
			id					= p.id;
			contains_id			= p.contains_id;
			amount				= p.amount;
			shop_price_coins	= p.shop_price_coins;
			promo				= p.promo;
			buy					= p.buy;
			isnew				= p.isnew;
			locked				= p.locked;
			pack				= p.pack;
			installed_pack		= p.installed_pack;
			keys				= p.keys;
		}

		public IgCurrencyConverter.Price price
		{
			get
			{
				return IgCurrencyConverter.GetItemPrice(this);
			}
		}
	}

	[SaveGameSerialize]
	public class BankItem
	{
		/// <summary>
		/// Sorts in descending order: priorities 1, 5 and 3 come out as 5, 3, 1.
		/// </summary>
		public class SortByShopPriotity : IComparer<BankItem>
		{
			public int Compare(BankItem x, BankItem y)
			{
				return y.shop_priority.CompareTo(x.shop_priority);
			}
		}

		public string					id;
		public int						get_coins;
		public int						get_gems;
		public string					real_cost;
		public int						shop_priority;
		public string					promo;
	}

	[SaveGameSerialize]
	public class ExchangeItem : IComparable
	{
		public string					id;
		
		public IgCurrency				currency_from;
		public IgCurrency				currency_to;
		public int						value_from;
		public int						value_to;
		public int						priority;
		
		public string					icon;

		public IgCurrencyConverter.Price priceFrom
		{
			get { return IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price(currency_from, value_from), 0); }
		}

		public IgCurrencyConverter.Price priceTo
		{
			get { return IgCurrencyConverter.ConvertPrice(new IgCurrencyConverter.Price(currency_to, value_to), 0); }
		}

		/// <summary>
		/// Higher priority sorts first (for priorities 5 and 2 the result is 2 - 5 = -3, so the 5
		/// comes first); the cast throws on an argument that is not an ExchangeItem.
		/// </summary>
		public int CompareTo(object obj)
		{
			ExchangeItem item = (ExchangeItem)obj;
			
			return item.priority - priority;
		}
	}

	/// <summary>
	/// A conversion between two parsed lists of parts; UseRecipe spends every From part and then
	/// grants every To part.
	/// </summary>
	public class Recipe
	{
		public string items_from;
		public string items_to;

		/// <summary>
		/// Initial must be called to resolve id before IsValidRecipe or UseRecipe are meaningful;
		/// RecipeParser does so for every part it creates.
		/// </summary>
		public abstract class AbstractRecipe
		{
			public int count;
			public string id;

			public abstract void UseRecipe(bool rfrom);
			public abstract bool IsValidRecipe();

			public abstract void Initial(IgDatabase dtb);
		};

		public class CurrencyRecipe : AbstractRecipe
		{
			/// <summary>
			/// Starts as an empty Price so price is never null before Initial runs.
			/// </summary>
			private IgCurrencyConverter.Price priceValue = new IgCurrencyConverter.Price();

			public IgCurrencyConverter.Price price
			{
				get { return priceValue; }
			}

			public override void Initial(IgDatabase dtb)
			{
				priceValue = IgCurrencyConverter.GetRecipePrice(this);
			}

			public override void UseRecipe(bool rfrom)
			{
				if (rfrom)
				{
					IgCurrencyConverter.SpentCurrency(price, IgReasonForSpending.ConvertItems);
				}
				else
				{
					IgCurrencyConverter.AddCurrency(price);
				}
			}

			public override bool IsValidRecipe()
			{
				return true;
			}
		};

		public class AmmunitionRecipe : AbstractRecipe
		{
			public Ammunition ammo = null;

			public override void Initial(IgDatabase dtb)
			{
				ammo = dtb.FindAmmunitionById(id);
			}

			/// <summary>
			/// Ammunition can only be granted: as a From part it throws NotSupportedException.
			/// count is not used, so each part makes one BuyAmmunition call.
			/// </summary>
			public override void UseRecipe(bool rfrom)
			{
				if (rfrom)
				{
					throw new NotSupportedException();
				}
				IgSingletonClassic<IgPlayerProfile>.i.BuyAmmunition(ammo.id);
			}
			public override bool IsValidRecipe()
			{
				return (ammo != null && ammo.IsAvailable());
			}
		}

		public class ItemRecipe : AbstractRecipe
		{
			public ShopItem item = null;

			public override void Initial(IgDatabase dtb)
			{
				item = dtb.FindShopItemById(id);
			}

			/// <summary>
			/// Spending removes count items; granting adds them and fires an ItemPurchase event
			/// marked as coming from a recipe.
			/// </summary>
			public override void UseRecipe(bool rfrom)
			{
				if (rfrom)
				{
					IgSingletonClassic<IgPlayerProfile>.i.SpentShopItem(item.id, count);
				}
				else
				{
					IgSingletonClassic<IgPlayerProfile>.i.AddShopItem(item.id, count);
					IgGameEvent.ItemPurchase e = new IgGameEvent.ItemPurchase();
					e.item = item.id;
					e.count = count;
					e.from = IgGameEvent.ItemPurchase.From.Recipe;
					IgGameEventDispatcher.Fire(e);
				}
			}
			public override bool IsValidRecipe()
			{
				return (item != null && item.IsItem() && item.IsAvailable());
			}
		}

		public AbstractRecipe[] RecipeFrom;
		public AbstractRecipe[] RecipeTo;

		public Recipe(string s1, string s2, IgDatabase dtb)
		{
			items_from = s1;
			items_to = s2;
			RecipeFrom = RecipeParser(s1, dtb);
			RecipeTo = RecipeParser(s2, dtb);
		}

		/// <summary>
		/// Both sides must be non-empty and every part valid at this moment, which for items and
		/// ammunition depends on locks and installed packs in the player profile.
		/// </summary>
		public bool IsValidRecipe()
		{
			if (RecipeFrom == null ||
				RecipeFrom.Length == 0 ||
				RecipeTo == null ||
				RecipeTo.Length == 0)
			{
				return false;
			}

			if (Array.FindIndex(RecipeFrom, obj =>
			{
				return !obj.IsValidRecipe();
			}) != -1)
			{
				return false;
			}

			if (Array.FindIndex(RecipeTo, obj =>
			{
				return !obj.IsValidRecipe();
			}) != -1)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Performs no validity or balance check of its own; IsValidRecipe is a separate call. All
		/// spending happens before any granting.
		/// </summary>
		public void UseRecipe()
		{
			for (int i = 0; i < RecipeFrom.Length; i++)
			{
				RecipeFrom[i].UseRecipe(true);
			}
			for (int i = 0; i < RecipeTo.Length; i++)
			{
				RecipeTo[i].UseRecipe(false);
			}
		}
	}

	public class GrindZone
	{
		public string						id;
		public string[]						key_items;
		public bool							use_once;
		public bool							locked;
		public List<ChestItem>				items;

		/// <summary>
		/// Wraps the zone's items in a temporary chest Loot and draws with no level cap, no penalty
		/// and withEmpty set, so items are picked by chance without availability filtering.
		/// </summary>
		public ChestItem GetRandomItem()
		{
			Loot loot = new Loot();
			loot.id		= this.id;
			loot.type	= LootType.Chest;
			loot.items	= this.items;

			return loot.GetRandomItem(int.MaxValue, false, null, true);;
		}

		/// <summary>
		/// Keeps only key items that are available shop items flagged both item and grind; keys
		/// ["k1", "", "k2"] with only k2 valid leave ["k2"]. Returns null when the zone is locked
		/// or no key item remains.
		/// </summary>
		public GrindZone AvailableClone()
		{
			if (locked)
			{
				return null;
			}
			if (key_items == null || key_items.Length == 0)
			{
				return null;
			}
			string[] cark = new string[key_items.Length];
			int count = 0;

			for (int i = 0; i < key_items.Length; i++)
			{
				if (string.IsNullOrEmpty(key_items[i])) continue;
				IgDatabase.ShopItem cart = IgSingletonClassic<IgDatabase>.i.FindShopItemById(key_items[i]);
				if (cart == null || !cart.IsItem() || !cart.IsGrind() || !cart.IsAvailable()) continue;
				cark[count] = key_items[i];
				count++;
			}

			if (count == 0)
			{
				return null;
			}
			if (count < key_items.Length)
			{
				Array.Resize(ref cark, count);
			}

			List<ChestItem> ci = new List<ChestItem>();
			count = 0;

			// Chest items that are not shop items (such as coins) are kept and available shop
			// items are kept, but at least one shop item must remain or the clone is null; each
			// kept item is cloned so the stored zone's entries are not shared.
			for (int i = 0; i < items.Count; i++)
			{
				if (string.IsNullOrEmpty(items[i].id)) continue;
				IgDatabase.ShopItem cart = IgSingletonClassic<IgDatabase>.i.FindShopItemById(items[i].id);
				if (cart != null && !cart.IsAvailable()) continue;
				if (cart != null)
				{
					count++;
				}
				ci.Add(items[i].Clone());
			}

			if (count == 0 || ci.Count == 0)
			{
				return null;
			}

			GrindZone obj = new GrindZone();
			obj.id = this.id;
			obj.locked = this.locked;
			obj.key_items = cark;
			obj.items = ci;
			obj.use_once = this.use_once;
			return obj;
		}
	}
	public class TwitterPost
	{
		public string						id;
		public string						texttag;
		public string						picid;
	}

	public class PrimaryUpgrade
	{
		public class Content
		{
			public int						cap;
			public int						delta;
			public int						price;
		}

		public string										charId;
		public List<Content>								health;
		public List<Content>								armor;
		public List<Content>								ap;
		public List<Content>								level;
	}

	public class SecondaryUpgrade
	{
		public class Content
		{
			public int						cap;
			public int						use_cost;
			public int						cooldown;
			public int						duration;
			public int						target_damage;
			public int						splash_damage;
			public int						pierce;
			public IgExpression				ap_change_max;
			public IgExpression				ap_change_current;

			public bool						ignore_armor;
			public string[]					additional;
			public string[]					on_attack_add;
			public int						price;

			public IgExpression				target_damage_change;
			public IgExpression				splash_damage_change;
		}

		public string										skillId;
		public List<Content>								skillupgrades;
	}

	public class UpgradesPack
	{
		public string										statId;
		public List<string[]>								upgrades;
	}

	/// <summary>
	/// Entries are sorted by level during Load, and FindHSUpgrade uses the level as an array index.
	/// </summary>
	public class UpgradeHS
	{
		public int												level;
		public int												exp;
		public IgExpression										health;
		public IgExpression										ap;
		public IgExpression										armor;
		public IgExpression										target_damage;
		public int												slot;
	}

	public enum AmmunitionPack
	{
		None			= 0,
		City			= 1,
		Desert			= 2,
		ExtraWeapon		= 3,
		Somali			= 4,
	}

	public class Ammunition
	{
		public enum AmmunitionType
		{
			WEAPON,
			WEAPON_SA,
			WEAPON_SB,
			BODY,
			BONUS
		}

		/// <summary>
		/// Bit n stands for AmmunitionType value n, since CheckType shifts 1 by the type; BONUS (4)
		/// has no named bit here.
		/// </summary>
		public enum AmmunitionTypeMask
		{
			WEAPON		= (1 << 0),
			WEAPON_SA	= (1 << 1),
			WEAPON_SB	= (1 << 2),
			WEAPON_ALL	= (1 << 0) | (1 << 1) | (1 << 2),
			BODY		= (1 << 3),
		}

		public string							id;
		public AmmunitionType					type;
		public AmmunitionSource					source;
		public string[]							owners;
		public int								price;
		public int								discount;
		public IgCurrency						price_type;
		public int								level;
		public string							price_steam;
		public string							price_mobile;
		public string							price_mobile_premium;
		public Skill[]							skill;
		public string							upgrades;
		public int								slot_change			= 0;
		public Ammunition						next				= null;
		public Ammunition						child				= null;
		public Ammunition						prev				= null;
		public bool								childBranch			= false;
		public MissionPack.Ident				available_from		= MissionPack.Ident.NONE;
		public AmmunitionPack					installed_pack;
		public int								monetization		= 0;
		public string							bonus_text;
		public string							bonus_icon;
		public string							bonus_stat_type;
		public bool								isnew				= false;
		public bool								internal_use		= false;
		public bool								locked_steam		= false;
		public bool								locked_mobile		= false;
		public bool								locked_underground	= false;
		public bool								checkIcon			= false;
		public string							icon;

		/// <summary>
		/// The Tactics mode reads locked_mobile; every other mode, defined or not, reads
		/// locked_steam.
		/// </summary>
		public bool locked
		{
			get
			{
				switch (IgGameMode.gameMode)
				{
				case IgGameMode.Mode.Steam:
					return locked_steam;
				case IgGameMode.Mode.Tactics:
					return locked_mobile;
				}
				return locked_steam;
			}
		}

		/// <summary>
		/// Overrides price, price_type and discount from price_mobile_premium when it holds exactly
		/// three '|' parts: "1 200|X|10" gives price from "1200", price_type from a
		/// case-insensitive parse of X as an IgCurrency name, and discount 10. Spaces, newlines and
		/// tabs are removed from both numbers; an unknown currency name keeps the previous
		/// price_type.
		/// </summary>
		public static void SetPriceValues(Ammunition a)
		{
			string s = a.price_mobile_premium;
			if (string.IsNullOrEmpty(s))
			{
				return;
			}
			string[] val = s.Split(new char[] { '|' }, StringSplitOptions.None);
			if (val == null || val.Length != 3)
			{
				return;
			}
			a.price = IgUtils.ParseInt(val[0].Replace(" ", string.Empty).Replace("\n", string.Empty).Replace("\t", string.Empty));
			try
			{
				a.price_type = (IgCurrency)System.Enum.Parse(typeof(IgCurrency), val[1], true);
			}
			catch (Exception)
			{
			}
			a.discount = IgUtils.ParseInt(val[2].Replace(" ", string.Empty).Replace("\n", string.Empty).Replace("\t", string.Empty));
		}

		/// <summary>
		/// Exact, case-sensitive match against owners; Load splits owners on spaces and commas
		/// without removing empty parts, so "a, b" becomes ["a", "", "b"], and the empty part never
		/// matches a non-empty id.
		/// </summary>
		public bool IsAmmunitionFor(string statId)
		{
			if (owners == null || owners.Length == 0 || String.IsNullOrEmpty(statId)) return false;
			if (owners.Length == 1) return owners[0] == statId;
			return Array.FindIndex(owners, obj =>
			{
				return obj == statId;
			}) != -1;
		}

		/// <summary>
		/// WEAPON_SB (2) gives bit 4, which WEAPON_ALL (7) contains and BODY (8) does not.
		/// </summary>
		public bool CheckType(AmmunitionTypeMask mask)
		{
			return ((1 << (int)this.type) & (int)mask) != 0;
		}

		public bool IsAvailable()
		{
			return IsAvailable(IgSingletonClassic<IgPlayerProfile>.i);
		}

		/// <summary>
		/// Checked in order: a lock always hides the item, a missing ammunition pack install hides
		/// it too, a purchase then makes it available regardless of mission packs, and otherwise
		/// the required mission pack must be available.
		/// </summary>
		public bool IsAvailable(IgPlayerProfile prf)
		{
			if (locked)
			{
				return false;
			}
			if (!prf.IsAmmunitionPackInstalled(this.installed_pack))
			{
				return false;
			}
			if (prf.AmmunitionWasBuyed(this.id))
			{
				return true;
			}
			if (!prf.IsMissionPackAvailable(this.available_from))
			{
				return false;
			}
			return true;
		}

		public bool IsAvailableForUnit(int unitLevel)
		{
			return this.level <= unitLevel;
		}
	}

	public class AmmunitionSource
	{
		public string							id;
		public string[]							prefabs;
		public string							sound;
		public string							pose;
	}

	public class AwardMark
	{
		public string							id;
		public int								progress;
		public int								gems;
	}

	public class SpecialReward
	{
		public string							id;
		public string							tag;
		public string							type;
		public int								count;
		public bool								locked;
		public int[]							updateFromVersions;
		public string[]							socials;

		/// <summary>
		/// All gates must pass: not locked; if versions are listed, the profile must match at least
		/// one (0 means installed without an update); if socials are listed, at least one must pass
		/// CheckSocial.
		/// </summary>
		public bool IsAvailable()
		{
			if (locked) return false;

			if (updateFromVersions != null && updateFromVersions.Length != 0)
			{
				bool a = false;
				foreach (int version in updateFromVersions)
				{
					if (version == 0)
					{
						if (IgSingletonClassic<IgPlayerProfile>.i.WasInstalWithoutUpdate())
						{
							a = true;
							break;
						}
					}
					else if (IgSingletonClassic<IgPlayerProfile>.i.WasUpdateFromVersion(version))
					{
						a = true;
						break;
					}
				}
				if (!a)
				{
					return false;
				}
			}

			if (socials != null && socials.Length > 0)
			{
				bool b = false;
				foreach (string social in socials)
				{
					if (CheckSocial(social))
					{
						b = true;
						break;
					}
				}
				if (!b)
				{
					return false;
				}
			}

			return true;
		}
	}

	public class ShopItem
	{
		public static readonly string	i_gasoline				= "i_gasoline";
		public static readonly string	i_gasoline_empty		= "i_gasoline_empty";
		public static readonly string	i_phoenix				= "i_phoenix";

		public string					id;
		public List<ShopItemPack>		packs;
		public bool						buy;
		public bool						isnew;
		public bool						locked;
		public string					character;
		public MissionPack.Ident		pack;
		public AmmunitionPack			installed_pack;
		public int						item_level;
		public bool						useOnDead;
		public string					keys;
		public string					desc;

		public bool IsCupon()
		{
			return ContainKey("cupon");
		}

		/// <summary>
		/// With only set, an item that is also a coupon, grind key, reciper or opener is rejected.
		/// </summary>
		public bool IsItem(bool only = false)
		{
			return ContainKey("item") && (!only || (!IsCupon() && !IsGrind() && !IsReciper() && !IsOpener()));
		}

		public bool IsGrind()
		{
			return ContainKey("grind");
		}

		public bool IsReciper()
		{
			return ContainKey("reciper");
		}

		public bool IsOpener()
		{
			return ContainKey("opener");
		}

		/// <summary>
		/// Plain, case-sensitive substring search, so a key matches anywhere inside keys, including
		/// inside a longer word.
		/// </summary>
		public bool ContainKey(string k)
		{
			if (string.IsNullOrEmpty(keys) || String.IsNullOrEmpty(k))
			{
				return false;
			}
			return keys.Contains(k);
		}

		public bool IsAvailable()
		{
			return IsAvailable(IgSingletonClassic<IgPlayerProfile>.i);
		}

		/// <summary>
		/// Available means not locked and its ammunition pack installed in the given profile; the
		/// mission pack is not checked here.
		/// </summary>
		public bool IsAvailable(IgPlayerProfile plp)
		{
			return (!this.locked && plp.IsAmmunitionPackInstalled(this.installed_pack));
		}
	}

	/// <summary>
	/// chance is a relative weight, not a percentage; Loot picks sum the weights of the candidates.
	/// </summary>
	public class ChestItem
	{
		public string							id;
		public int								chance;
		
		public override string ToString()
		{
			return "id: '" + id + "' chance: '" + chance.ToString() + "'";
		}

		public ChestItem Clone()
		{
			ChestItem ci		= new ChestItem();
			ci.id				= this.id;
			ci.chance			= this.chance;
			return ci;
		}
	}

	public class Slot
	{
		public string							id;
		public int								chance;

		public Slot(string setId, int setChance) { id = setId; chance = setChance; }
	}

	public enum LootChestType
	{
		COINS,
		GEMS,
		ITEM,
		COINS_SPEC,
		C_ITEM
	}

	public enum LootType
	{
		Money,
		Chest,
	}

	public class Loot
	{
		public string							id;
		public LootType							type;
		public int								drop_chance;
		public string							statistics_id;

		public int								getChestCoins;
		public int								getChestCoins_Mobile;
		public int								getChestCoins_Mobile_Premium;
		public int								getChestCoins_Steam;
		public int								getChestGems;
		public int								openSlots;
		public IgCurrency						open_currency;
		public int								open_price;
		public string							prefab;
		public List<ChestItem>					items;
		public string[]							fixedOpen;

		public List<List<Slot>>					slots;

		/// <summary>
		/// Fixed slot count; Load fills slots with this many null entries before parsing
		/// slots_data.
		/// </summary>
		public static int MaxSlotsSize()
		{
			return (8);
		}

		/// <summary>
		/// Checked in order coins, gems, jackpot, rare, normal, so an item that is both jackpot and
		/// rare reports jackpot, and an empty id reports normal.
		/// </summary>
		public string GetTypeSlot(string itemId)
		{
			if (String.IsNullOrEmpty(itemId))
			{
				return "normal";
			}
			if (itemId == "coins")
			{
				return "coins";
			}
			if (itemId == "gems")
			{
				return "gems";
			}
			string[] oj = FindJackpotItems();
			if (oj != null && Array.FindIndex(oj, obj => obj == itemId) != -1)
			{
				return "jackpot";
			}
			string[] r = FindRareItems();
			if (r != null && Array.FindIndex(r, obj => obj == itemId) != -1)
			{
				return "rare";
			}
			return "normal";
		}
		
		/// <summary>
		/// Returns MaxSlotsSize() + 1 entries: index 0 is always null and entries 1 to 8 hold one
		/// pick from slots 0 to 7, null for an empty slot; slots must have eight entries, as Load
		/// creates.
		/// </summary>
		public string[] GetLootSlot(string [] excl)
		{
			string [] ret = new string [MaxSlotsSize() + 1];
			ret[0] = null;
			for (int i = 0; i < MaxSlotsSize(); i++)
			{
				ret[i + 1] = GetLootSlot(slots[i], excl);
			}
			return ret;
		}
		
		/// <summary>
		/// Weighted pick ignoring excluded ids: slot a:10, b:30, c:60 with b excluded gives sum 70,
		/// a roll of 0 to 9 picks a and 10 to 69 picks c. All weights zero or all ids excluded
		/// returns null.
		/// </summary>
		private string GetLootSlot(List<Slot> slot, string [] excl)
		{
			if (slot == null || slot.Count == 0)
			{
				return null;
			}

			int sum = 0;
			for (int i = 0; i < slot.Count; i++)
			{
				if (excl != null && Array.FindIndex(excl, obj => {
					return obj == slot[i].id;
				}) != -1)
				{
					continue;
				}
				sum += slot[i].chance;
			}

			if (sum == 0)
			{
				return null;
			}

			// UnityEngine.Random.Range with int arguments excludes the upper bound, so the roll
			// lies in 0 to sum - 1.
			int client = UnityEngine.Random.Range(0, sum);
			sum = 0;
			for (int i = 0; i < slot.Count; i++)
			{
				if (excl != null && Array.FindIndex(excl, obj => {
					return obj == slot[i].id;
				}) != -1)
				{
					continue;
				}
				sum += slot[i].chance;
				if (sum > client)
				{
					return slot[i].id;
				}
			}

			return slot [slot.Count - 1].id;
		}

		/// <summary>
		/// For coins or gems returns count copies of that word. For rare, normal or jackpot draws
		/// count ids from that class, avoiding the banned id and earlier draws while any remain; an
		/// unknown classification or an empty class yields null.
		/// </summary>
		public string[] GetItemByClassification(string ban, int count, string classification)
		{
			string [] ret = new string [count];
			if (classification == "coins" || classification == "gems")
			{
				for (int i = 0; i < count; i++)
				{
					ret[i] = classification;
				}
				return ret;
			}
			
			string [] lr;
			switch (classification)
			{
			case "rare":
				lr = FindRareItems();
				break;
			case "normal":
				lr = FindNormalItems();
				break;
			case "jackpot":
				lr = FindJackpotItems();
				break;
			default:
				return null;
			}

			if (lr == null || lr.Length == 0)
			{
				return null;
			}

			List<int> exclude = new List<int>();
			if (!string.IsNullOrEmpty(ban))
			{
				int h = Array.FindIndex(lr, obj =>
				{
					return obj == ban;
				});
				if (h != -1)
				{
					exclude.Add(h);
				}
			}

			for (int i = 0; i < count; i++)
			{
				int rid = 0;
				// Picks uniformly among indices not yet excluded: it draws from a range shrunk by
				// the excluded count, then walks the sorted excluded indices and steps past each
				// one at or below the draw. With 5 ids and excluded {1, 3}, a draw of 2 becomes 3
				// after passing 1 and then 4 after passing 3.
				if (lr.Length - exclude.Count > 0)
				{
					exclude.Sort(delegate(int x, int y) {
						return x - y;
					});
					rid = UnityEngine.Random.Range(0, lr.Length - exclude.Count);
					for (int j = 0; j < exclude.Count; j++)
					{
						if (rid >= exclude[j])
						{
							rid++;
						}
					}
				}
				else
				{
					// Once every id has been used, the draw falls back to the whole list, so
					// repeats occur only when count exceeds the class size.
					rid = UnityEngine.Random.Range(0, lr.Length);
				}

				ret[i] = lr[rid];
				exclude.Add(rid);
			}

			return ret;
		}
		
		/// <summary>
		/// Rare items are those whose shop item is not buyable.
		/// </summary>
		public string[] FindRareItems()
		{
			return FindPredicateItems((arg) => {
				return !arg.buy;
			});
		}

		/// <summary>
		/// Jackpot items have at least one pack with a negative coin price; an item can be both
		/// rare and jackpot.
		/// </summary>
		public string[] FindJackpotItems()
		{
			return FindPredicateItems((arg) => {
				if (arg.packs == null || arg.packs.Count == 0)
				{
					return false;
				}
				foreach (IgDatabase.ShopItemPack pack in arg.packs)
				{
					if (pack.shop_price_coins < 0)
					{
						return true;
					}
				}
				return false;
			});
		}

		/// <summary>
		/// Normal items are buyable and have no pack with a negative coin price, so they never
		/// overlap with rare or jackpot items.
		/// </summary>
		public string[] FindNormalItems()
		{
			return FindPredicateItems((arg) => {
				if (!arg.buy)
				{
					return false;
				}
				if (arg.packs == null || arg.packs.Count == 0)
				{
					return false;
				}
				foreach (IgDatabase.ShopItemPack pack in arg.packs)
				{
					if (pack.shop_price_coins < 0)
					{
						return false;
					}
				}
				return true;
			});
		}

		/// <summary>
		/// Only entries that IsChestItemAvailable accepts without a level cap and that resolve to
		/// an available shop item flagged item are tested; a C_ITEM entry is judged by the shop
		/// item its collection grants. Coins and gems resolve to no shop item and are never listed.
		/// Returns chest item ids, not shop item ids, or null if none pass.
		/// </summary>
		private string[] FindPredicateItems(System.Func<IgDatabase.ShopItem, bool> pred)
		{
			if (pred == null)
			{
				return null;
			}

			if (items == null || items.Count == 0)
			{
				return null;
			}

			string[] lr = new string[items.Count];
			int count = 0;

			for (int i = 0; i < items.Count; i++)
			{
				if (!IgSingletonClassic<IgDatabase>.i.IsChestItemAvailable(items[i], int.MaxValue)) continue;

				IgDatabase.LootChestType cardType = IgSingletonClassic<IgDatabase>.i.CalculateLootChestType(items[i].id);
				IgDatabase.ShopItem cart = null;

				switch (cardType)
				{
					case IgDatabase.LootChestType.ITEM:
						cart = IgSingletonClassic<IgDatabase>.i.FindShopItemById(items[i].id);
						break;
					case IgDatabase.LootChestType.C_ITEM:
						IgDatabase.LootCollection activeLootCollection = IgSingletonClassic<IgDatabase>.i.GetLootCollection(items[i].id);
						if (activeLootCollection == null)
						{
							continue;
						}
						cart = IgSingletonClassic<IgDatabase>.i.FindShopItemById(activeLootCollection.idI);
						break;
				}

				if (cart == null || !cart.IsItem() || !cart.IsAvailable()) continue;
				if (!pred(cart)) continue;
				lr[count] = items[i].id;
				count++;
			}

			if (count != lr.Length)
			{
				Array.Resize(ref lr, count);
			}

			if (lr == null || lr.Length == 0)
			{
				return null;
			}

			return lr;
		}
	
		/// <summary>
		/// Tries four progressively looser candidate sets: level cap with the exclusion, level cap
		/// without it, no cap with it, and no cap without it. Each weight is chance times the
		/// penalty factor, and the walk returns the first item whose running total reaches the
		/// roll.
		/// </summary>
		public ChestItem GetRandomItem(int maxItemLevel, bool penalty, string excluded, bool withEmpty = false)
		{
			if (items == null || items.Count <= 0)
			{
				return null;
			}

			List<ChestItem> avlist = null;
			int sum = 0;

			avlist = GetAvaliableItems(maxItemLevel, penalty, excluded, out sum, withEmpty);

			if (avlist.Count == 0)
			{
				avlist = GetAvaliableItems(maxItemLevel, penalty, string.Empty, out sum, withEmpty);
			}

			if (avlist.Count == 0)
			{
				avlist = GetAvaliableItems(int.MaxValue, penalty, excluded, out sum, withEmpty);
			}

			if (avlist.Count == 0)
			{
				avlist = GetAvaliableItems(int.MaxValue, penalty, string.Empty, out sum, withEmpty);
			}

			if(avlist.Count == 0)
			{
				return null;
			}

			int random = UnityEngine.Random.Range(0, sum + 1);
			
			sum = 0;
			foreach(ChestItem ci in avlist)
			{
				sum += ci.chance * CheckPenalty(ci, penalty);
				if(random <= sum)
				{
					return ci;
				}
			}
						
			return avlist[avlist.Count -1];
		}

		/// <summary>
		/// withEmpty skips the availability check, so every item except the excluded id counts;
		/// passing string.Empty as excluded only drops items whose id is empty.
		/// </summary>
		private List<ChestItem> GetAvaliableItems(int maxItemLevel, bool penalty, string excluded, out int sum, bool withEmpty)
		{
			sum = 0;
			List<ChestItem> avlist = new List<ChestItem>();
			foreach (ChestItem ci in items)
			{
				if (!withEmpty && !IgSingletonClassic<IgDatabase>.i.IsChestItemAvailable(ci, maxItemLevel)) continue;
				if (ci.id == excluded) continue;
				sum += ci.chance * CheckPenalty(ci, penalty);
				avlist.Add(ci);
			}
			return avlist;
		}

		/// <summary>
		/// With penalty on, shop items and collection items weigh four times their chance, so
		/// chance 10 counts as 40, while coins and gems keep their plain chance.
		/// </summary>
		private int CheckPenalty(IgDatabase.ChestItem ci, bool penalty)
		{
			if (!penalty)
			{
				return 1;
			}
			IgDatabase.LootChestType lct = IgSingletonClassic<IgDatabase>.i.CalculateLootChestType(ci.id);
			if (lct == IgDatabase.LootChestType.ITEM || lct == IgDatabase.LootChestType.C_ITEM)
			{
				return 4;
			}
			return 1;
		}
	}

	/// <summary>
	/// Loaded from "loot_collection": coins is the money amount and idI the shop item id the
	/// collection grants.
	/// </summary>
	public class LootCollection
	{
		public string							id;
		public string							idI;
		public int								coins;
	}
	
	public class MiniGameElement
	{
		public string							id;
		public string[]							alchemy;
		public int								startProbability;
		public int								playProbability;
		public int								reward;
		public int								rewardItemProbability;
		public string							rewardItem;
		public int								successProbability;
		public int								timeBonus;
		public string							effect;
		public string							sound;

		public bool moving
		{
			get { return alchemyEnabled; }
		}

		public bool alchemyEnabled
		{
			get { return alchemy != null && alchemy.Length != 0; }
		}

		/// <summary>
		/// Returns one of the alchemy ids chosen uniformly, the only one when there is a single
		/// entry, or null when there are none.
		/// </summary>
		public string GetAlchemyResult()
		{
			if (alchemy == null || alchemy.Length == 0)
			{
				return null;
			}

			if (alchemy.Length == 1)
			{
				return alchemy[0];
			}

			return alchemy[UnityEngine.Random.Range(0, alchemy.Length)];
		}
	}

	public MiniGameElement[]							miniGameElements			{ get; private set; }

	/// <summary>
	/// Array.Find needs a loaded array; miniGameElements is only assigned by Load.
	/// </summary>
	public MiniGameElement FindMiniGameElement(string id)
	{
		return Array.Find(miniGameElements, i => i.id == id);
	}

	private void CheckMiniGameElements()
	{
		foreach (MiniGameElement e in miniGameElements)
		{
			if (!string.IsNullOrEmpty(e.rewardItem) && FindShopItemById(e.rewardItem) == null)
			{
			}
			if (e.alchemy != null)
			{
				foreach (var a in e.alchemy)
				{
					if (FindMiniGameElement(a) == null)
					{
					}
				}
			}
		}
	}

	public class ConversionInfo
	{
		public string						name;
		public string						id;
		public string						label;
		public string						value;
		public bool							repeatable;
	}

	public class MissionWalkthrough
	{
		public string							mission;
		public IgMissionDifficulty				difficulty;
		public int								number;
		public string							link;
		public int								priceValue;
		public IgCurrency						priceCurrency;
	}

	public ConversionInfo[]							conversionInfo				{ get; private set; }

	/// <summary>
	/// Matches by name, not by id, ignoring case; returns null before conversions are loaded.
	/// </summary>
	public ConversionInfo FindConversion(string id)
	{
		if (conversionInfo == null)
		{
			return null;
		}
		return Array.Find(conversionInfo, i => i.name.Equals(id, StringComparison.InvariantCultureIgnoreCase));
	}

	public IgLeaderBoards.Leaderboard[]				leaderboards				{ get; private set; }
	public MissionWalkthrough[]						missionsWalkthrough			{ get; private set; }

	/// <summary>
	/// All three fields must match exactly; missionsWalkthrough must have been loaded.
	/// </summary>
	public MissionWalkthrough FindMissionWalkthrough(string _mission, IgMissionDifficulty _difficulty, int _number)
	{
		return Array.Find(missionsWalkthrough, x => x.mission == _mission && x.difficulty == _difficulty && x.number == _number);
	}

	public GeneralVariables GetGeneralVariables()
	{
		return generalVariables;
	}

	/// <summary>
	/// Falls back to the "default" entry, then to a new MissionVariables with all fields zero or
	/// false, which is not stored.
	/// </summary>
	public MissionVariables GetMissionVariables(string id)
	{
		MissionVariables v;
		if (missionVariables.TryGetValue(id, out v))
		{
			return v;
		}
		if (missionVariables.TryGetValue("default", out v))
		{
			return v;
		}
		return new MissionVariables();
	}
	
	/// <summary>
	/// Returns null when the resource is absent, when its text is not marked as encrypted, or when
	/// it does not decode to a JSON object, so plain JSON is never accepted.
	/// </summary>
	public static Hashtable LoadJson()
	{
		string encText = IgSingletonClassic<IgUpdater>.i.LoadTextResource(databasePath, "gamedata");
		if (encText == null)
		{
			return null;
		}

		string jsonText = null;

		if (IgEncrypt.IsEncrypted(encText))
		{
			// The prefix is stripped and the rest Base64-decoded, then decrypted with the key
			// built from part B plus part A, then again with part A plus part B, and finally
			// passed through SimpleDecrypt and turned into a string; the passes run in the reverse
			// of the order the key parts are joined.
			byte[] encBytes = Convert.FromBase64String(IgEncrypt.RemovePrefix(encText));
			jsonText = IgEncryptSimple.SimpleDecrypt(IgEncrypt.DecryptBytes(IgEncrypt
					 .DecryptBytes(encBytes, IgEncrypt.MakeKeyArray(keyPartB + keyPartA), null), IgEncrypt.MakeKeyArray(keyPartA + keyPartB), null))
					 .FromBytesArray();
		}
		else
		{
			return null;
		}

		Hashtable jsonData = MiniJSON.jsonDecode(jsonText) as Hashtable;
		if (jsonData == null)
		{
			return null;
		}
		return jsonData;
	}

	/// <summary>
	/// Fills every table from the decoded JSON in dependency order. The sections read through
	/// direct casts and used without a null check, such as stats, skills, drop_objects, bodies,
	/// weapons, Ammunition, items, Recipes, missions, mission_icons, mission_packs,
	/// mission_parameters, twitter, loot_collection, loot and grind_zones, must be present or the
	/// resulting exception leaves Load and the constructor.
	/// </summary>
	public void Load()
	{
		Hashtable json = LoadJson();
		if (json == null)
		{
			return;
		}

		ArrayList stats_dump = (ArrayList) json["stats"];
		ArrayList skills_dump = (ArrayList) json["skills"];
		ArrayList dropObjects_dump = (ArrayList) json["drop_objects"];
		stats = new Stat[stats_dump.Count];
		skills = new Skill[skills_dump.Count];
		dropObjects = new DropObject[dropObjects_dump.Count];

		// Drop objects come first because skills refer to them by id in the next loop.
		for (int i = 0; i < dropObjects_dump.Count; i++)
		{
			Hashtable dropObjectDump = (Hashtable) dropObjects_dump[i];
			DropObject dropObject = new DropObject();

			IgDatabaseHelper.ReadObjectFields(dropObject, dropObjectDump);

			dropObjects[i] = dropObject;
		}

		// First skill pass: copies fields and links drop objects. on_attack, on_kill and
		// coexistence wait for the second pass because they may name skills that appear later in
		// the array.
		for (int n = 0; n < skills_dump.Count; n++)
		{
			Hashtable skillDump = (Hashtable) skills_dump[n];
			Skill skill = new Skill();

			IgDatabaseHelper.ReadObjectFields(skill, skillDump);

			string dropObjectRef = IgDatabaseHelper.GetString(skillDump, "drop_object");
			if (!string.IsNullOrEmpty(dropObjectRef))
			{
				skill.drop_object = FindDropObject(dropObjectRef);
				if (skill.drop_object == null)
				{
				}
			}

			skill.weapon = IgDatabaseHelper.GetEnum<IgSkill.Weapon>(skillDump, "weapon");

			if (skill.drop_object != null && skill.replaceLogic != IgSkill.ReplaceLogic.None)
			{
			}

			if (!skill.Check())
			{
			}
			
			skills[n] = skill;
		}

		// Second pass over the same dump, now that every skill exists, so FindSkills and
		// ImportCoexistence can resolve forward references.
		for (int n = 0; n < skills_dump.Count; n++)
		{
			Hashtable skillDump = (Hashtable) skills_dump[n];
			Skill skill = skills[n];
			
			skill.coexistence	= ImportCoexistence(IgDatabaseHelper.GetStringArray(skillDump, "coexistence"));
			
			skill.on_attack		= FindSkills((string) skillDump["on_attack"]);
			skill.on_kill		= FindSkills((string) skillDump["on_kill"]);
		}

		// Drop objects receive their activation skill only after all skills are created, since
		// drop objects were built before any skill.
		for (int n = 0; n < dropObjects_dump.Count; n++)
		{
			Hashtable dropObjectDump = (Hashtable) dropObjects_dump[n];
			dropObjects[n].on_activate = FindSkill((string) dropObjectDump["on_activate"]);
		}

		ArrayList bodies_dump	= (ArrayList)json["bodies"];
		ArrayList weapons_dump	= (ArrayList)json["weapons"];
		int currSourceId = 0;
		// Bodies fill the first indices and weapons follow, so with 3 bodies and 4 weapons the
		// weapons occupy indices 3 to 6.
		ammunitionSources = new AmmunitionSource[bodies_dump.Count + weapons_dump.Count];

		for (int i = 0; i < bodies_dump.Count; i++)
		{
			Hashtable sourceDump = (Hashtable) bodies_dump[i];
			AmmunitionSource source = new AmmunitionSource();

			IgDatabaseHelper.ReadObjectFields(source, sourceDump);

			ammunitionSources[currSourceId] = source;
			currSourceId++;
		}

		for (int i = 0; i < weapons_dump.Count; i++)
		{
			Hashtable sourceDump = (Hashtable) weapons_dump[i];
			AmmunitionSource source = new AmmunitionSource();
			
			IgDatabaseHelper.ReadObjectFields(source, sourceDump);
			
			ammunitionSources[currSourceId] = source;
			currSourceId++;
		}

		ArrayList ammunition_dump = (ArrayList) json["Ammunition"];
		ammunitions = new Ammunition[ammunition_dump.Count];
		for (int i = 0; i < ammunition_dump.Count; i++)
		{
			Hashtable ammoDump = (Hashtable) ammunition_dump[i];
			Ammunition ammunition = new Ammunition();
			
			IgDatabaseHelper.ReadObjectFields(ammunition, ammoDump);

			// Runs after ReadObjectFields so a valid price_mobile_premium string overrides the
			// price fields read from the table.
			Ammunition.SetPriceValues(ammunition);

			// owners is split on spaces and commas without removing empty parts, which
			// IsAmmunitionFor tolerates because an empty entry never matches.
			string own = ammoDump["owners"] as string;
			if (own != null)
			{
				ammunition.owners = own.Split(new char[] { ' ', ',' });
			}

			// Skill names are split on spaces and commas; unknown names are skipped, and
			// ammunition.skill stays null when none resolve.
			string skillstr = IgDatabaseHelper.GetString(ammoDump, "skill");
			if (!String.IsNullOrEmpty(skillstr))
			{
				string[] skillarr = skillstr.Split(new char[] { ' ', ',' });
				foreach (string skillPart in skillarr)
				{
					Skill k = FindSkill(skillPart);
					if (k != null)
					{
						IgUtils.ArrayAppend(ref ammunition.skill, k);
					}
				}
			}

			ammunitions[i] = ammunition;
		}
		//pass two
		//make a connection between child and next
		for (int i = 0; i < ammunition_dump.Count; i++)
		{
			Hashtable ammoDump = (Hashtable)ammunition_dump[i];
			// Second ammunition pass links next and child by id; both links set the target's prev,
			// so an ammunition that is the next of one item and the child of another keeps
			// whichever prev was set last.
			Ammunition amm = FindAmmunitionById(ammoDump["id"] as string);
			if (amm == null)
			{
				continue;
			}
			string next = (ammoDump["next"] as string);
			string child = (ammoDump["child"] as string);
			if (!String.IsNullOrEmpty(next))
			{
				amm.next = FindAmmunitionById(next);
				if (amm.next != null)
				{// add a couple
					amm.next.prev = amm;
				}
			}
			if (!String.IsNullOrEmpty(child))
			{
				amm.child = FindAmmunitionById(child);
				if (amm.child != null)
				{// add a couple
					amm.child.prev = amm;
				}
			}
		}
		//mark child line skip
		for (int i = 0; i < ammunitions.Length; i++)
		{
			// Every ammunition reached from some child by following next is marked childBranch:
			// A.child = B and B.next = C mark B and C. CreateAmmunitionList skips these at top
			// level and lists them only under their parent.
			for (Ammunition child = ammunitions[i].child; child != null; child = child.next)
			{
				child.childBranch = true;
			}
		}

		// Stats are parsed after skills and ammunition so their skill references and default
		// ammunition ids can be resolved.
		for (int i = 0; i < stats_dump.Count; i++)
		{
			Hashtable statDump = (Hashtable) stats_dump[i];
			Stat stat = new Stat();

			IgDatabaseHelper.ReadObjectFields(stat, statDump);

			stat.clas				= IgDatabaseHelper.GetEnum<IgUnit.Class>(statDump, "class");
			stat.primary_skill		= FindSkill(IgDatabaseHelper.GetString(statDump, "primary_skill"));
			stat.secondary_skill_a	= FindSkill(IgDatabaseHelper.GetString(statDump, "secondary_skill_a"));
			stat.secondary_skill_b	= FindSkill(IgDatabaseHelper.GetString(statDump, "secondary_skill_b"));
			stat.mortal_skill		= FindSkill(IgDatabaseHelper.GetString(statDump, "mortal_skill"));
			stat.resurrect_skill	= FindSkill(IgDatabaseHelper.GetString(statDump, "resurrect_skill"));
			// Order is primary, secondary a, secondary b, mortal; unresolved names leave null
			// entries in place.
			stat.skills				= new Skill[] { stat.primary_skill, stat.secondary_skill_a, stat.secondary_skill_b, stat.mortal_skill };
			stat.immuneSkills		= FindSkills(IgDatabaseHelper.GetString(statDump, "immune"));

			// One value per difficulty index, read from "visibility_range_" plus the difficulty
			// name in lower case.
			for (int r = 0; r < stat.visibility_range.Length; r++)
			{
				IgMissionDifficulty difficulty = (IgMissionDifficulty) new IgMissionDifficultyIndex(r);
				string rangeKey = "visibility_range_" + difficulty.ToString().ToLower();
				stat.visibility_range[r] = IgDatabaseHelper.GetFloat(statDump, rangeKey);
			}

			// Bonus ids are split on spaces, tabs and commas; an unknown id leaves a null entry,
			// and no ids leave bonuses null.
			string[] bonusIds = IgDatabaseHelper.GetString(statDump, "bonus").Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
			if (bonusIds.Length > 0)
			{
				stat.bonuses = new Skill[bonusIds.Length];
				for (int k = 0; k < bonusIds.Length; k++)
				{
					stat.bonuses[k] = FindSkill(bonusIds[k]);
				}
			}

			Stat.Resources statResources = new Stat.Resources();
			IgDatabaseHelper.ReadObjectFields(statResources, statDump);
			// The four entries follow AmmunitionType order WEAPON, WEAPON_SA, WEAPON_SB, BODY,
			// which FindAmmunitionSourcesToUnit relies on when indexing by type.
			statResources.ammunition = new string[]
			{
				IgDatabaseHelper.GetString(statDump, "weapon"),
				IgDatabaseHelper.GetString(statDump, "weapon_sa"),
				IgDatabaseHelper.GetString(statDump, "weapon_sb"),
				IgDatabaseHelper.GetString(statDump, "body")
			};
			stat.resources = statResources;

			stats[i] = stat;
		}

		ArrayList item_packs = (ArrayList) json["items"];
		ShopItemPack [] shopItemPacks = new ShopItemPack [item_packs.Count];
		for (int i = 0; i < item_packs.Count; i++)
		{
			ShopItemPack shopItemPack = new ShopItemPack();	
			IgDatabaseHelper.ReadObjectFields(shopItemPack, (Hashtable) item_packs[i]);
			shopItemPacks[i] = shopItemPack;
		}
		AllShopItems = CreateAllShopItem(shopItemPacks);
		// The index is rebuilt from scratch; when two ShopItems share an id, the later one
		// replaces the earlier in the index.
		shopItemsIndex.Clear();
		foreach (ShopItem item in AllShopItems)
		{
			shopItemsIndex[item.id] = item;
		}

		// Parsed after shop items and ammunition because RecipeParser resolves parts against both.
		ArrayList recipes_dump = (ArrayList) json["Recipes"];
		recipes = new Recipe [recipes_dump.Count];
		int prev_i = 0;
		for (int i = 0; i < recipes_dump.Count; i++)
		{
			Hashtable per_val = (Hashtable)recipes_dump[i];
			Recipe itemExchange = new Recipe(per_val["items_from"] as string, per_val["items_to"] as string, this);
			// A recipe is kept only when both sides resolved at least one part; the array is
			// shrunk afterwards to the count kept.
			if (itemExchange != null && itemExchange.RecipeTo != null && itemExchange.RecipeFrom != null)
			{
				this.recipes[prev_i] = itemExchange;
				prev_i++;
			}
		}
		if (prev_i < recipes.Length)
		{
			Array.Resize(ref this.recipes, prev_i);
		}

		// The three upgrade sections are optional; a missing one leaves its list null.
		Hashtable primarValues = (Hashtable)json["primary_upgrades"];
		if (primarValues != null)
		{
			GetPrimaryUpgrades(primarValues);
		}

		Hashtable secondaryUpgrades = (Hashtable)json["secondary_upgrades"];
		if (secondaryUpgrades != null)
		{
			GetSecondaryUpgrades(secondaryUpgrades);
		}

		Hashtable cpacks = (Hashtable)json["upgrades_packs"];
		if (cpacks != null)
		{
			GetUpgradesPacks(cpacks);
		}

		Hashtable generalvables = (Hashtable) json["general_variables"];
		generalVariables = new GeneralVariables();
		IgDatabaseHelper.ReadObjectFields(generalVariables, generalvables);

		challengeMarks = new List<AwardMark>();
		ArrayList challengemarks = (ArrayList) json["challenge_marks"];
		if (challengemarks != null)
		{	
			for (int i = 0; i < challengemarks.Count; i++)
			{
				Hashtable challengemarkTable	= (Hashtable) challengemarks[i];
				AwardMark challengemarkData		= new AwardMark();	
				IgDatabaseHelper.ReadObjectFields(challengemarkData, challengemarkTable);
				challengeMarks.Add(challengemarkData);
			}
		}

		sharingMarks = new List<AwardMark>();
		ArrayList sharingmarks = (ArrayList) json["sharing_marks"];
		if (sharingmarks != null)
		{
			for (int i = 0; i < sharingmarks.Count; i++)
			{
				Hashtable sharingmarkTable	= (Hashtable) sharingmarks[i];
				AwardMark sharingmarkData	= new AwardMark();
				IgDatabaseHelper.ReadObjectFields(sharingmarkData, sharingmarkTable);
				sharingMarks.Add(sharingmarkData);
			}
		}

		coinsBMList = new List<BankItem>();
		gemsBMList = new List<BankItem>();
		ArrayList banktables = (ArrayList) json["bank"];
		if (banktables != null)
		{
			for (int i = 0; i < banktables.Count; i++)
			{
				Hashtable bankTable	= (Hashtable) banktables[i];
				BankItem bankData	= new BankItem();	
				IgDatabaseHelper.ReadObjectFields(bankData, bankTable);
				if (bankData.get_gems != 0)
				{
					gemsBMList.Add(bankData);
				}
				else
				{
					coinsBMList.Add(bankData);
				}
			}
		}
		// Both bank lists are sorted by descending shop_priority, so the first entry of each has
		// the highest priority.
		gemsBMList.Sort(new BankItem.SortByShopPriotity());
		coinsBMList.Sort(new BankItem.SortByShopPriotity());

		exchangeList = new List<ExchangeItem>();
		ArrayList exchangetables = (ArrayList) json["exchange"];
		if (exchangetables != null)
		{
			for (int i = 0; i < exchangetables.Count; i++)
			{
				Hashtable exchangeTable			= (Hashtable) exchangetables[i];
				ExchangeItem exchangeData		= new ExchangeItem();	
				IgDatabaseHelper.ReadObjectFields(exchangeData, exchangeTable);
				exchangeList.Add(exchangeData);
			}
		}
		// Uses ExchangeItem.CompareTo, putting higher priorities first.
		exchangeList.Sort();

		ArrayList mission_dump = (ArrayList) json["missions"];
		missions = new Mission[mission_dump.Count];
		ArrayList mission_icons = (ArrayList)json["mission_icons"];
		for (int i = 0; i < mission_dump.Count; i++)
		{
			Hashtable missionDump	= (Hashtable) mission_dump[i];
			Mission m				= new Mission();
			IgDatabaseHelper.ReadObjectFields(m, missionDump);

			m.locName			= IgDatabaseHelper.GetString(missionDump, "localization_name");
			m.locAbout			= IgDatabaseHelper.GetString(missionDump, "localization_about");
			m.locWinshot		= IgDatabaseHelper.GetString(missionDump, "localization_winshot");
			m.missionVariant	= IgDatabaseHelper.GetString(missionDump, "variant");
			m.isTutorial		= IgDatabaseHelper.GetBool(missionDump, "tutorial");
			m.isMiniTutorial	= IgDatabaseHelper.GetBool(missionDump, "mini_tutorial");
			m.lockDifficulty	= IgDatabaseHelper.GetBool(missionDump, "lock_difficulty");

			string novellLang = missionDump["novell_lang"] as string;
			if (string.IsNullOrEmpty(novellLang))
			{
				m.novellLangs = new string[0];
			}
			else
			{
				m.novellLangs = novellLang.ToLower().Split(new char[] { ' ', ',' });
			}

			// Each of team_0 to team_2 is "unitId|flags". Missing flags default to "PAB", enabling
			// all three skill groups, while "x|P" enables only the primary skill; an absent key
			// leaves that slot null with every flag true.
			for (int t = 0; t < 3; t++)
			{
				string teamDump = IgDatabaseHelper.GetString(missionDump, "team_" + t.ToString());
				m.teamList[t] = null;
				m.teamStates[t] = new Mission.CharacterState();
				if (teamDump == null)
				{
					continue;
				}
				string[] teamParts = teamDump.Split(new char[] { '|' });
				if (teamParts.Length >= 1)
				{
					m.teamList[t] = teamParts[0];
				}
				string teamFlags = "PAB";
				if (teamParts.Length >= 2)
				{
					teamFlags = teamParts[1];
				}
				m.teamStates[t].Primary		= teamFlags.Contains("P");
				m.teamStates[t].SecondaryA	= teamFlags.Contains("A");
				m.teamStates[t].SecondaryB	= teamFlags.Contains("B");
			}

			string iconId = string.Empty;
			// The first icon entry whose "missions" list names this ident sets iconId; otherwise
			// it stays empty.
			foreach (object iconEntry in mission_icons)
			{
				Hashtable iconDump = (Hashtable) iconEntry;
				if (iconDump == null)
				{
					continue;
				}
				string iconMissions = iconDump["missions"] as string;
				if (string.IsNullOrEmpty(iconMissions))
				{
					continue;
				}
				string[] iconIdents = iconMissions.Split(new char[] { ' ', ',', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
				if (iconIdents == null || iconIdents.Length == 0)
				{
					continue;
				}
				if (Array.FindIndex(iconIdents, obj => obj == m.ident) != -1)
				{
					iconId = iconDump["icon"] as string;
					break;
				}
			}
			m.iconId = iconId;

			missions[i] = m;
		}

		// Each mission takes the first DLC entry that lists it; later entries naming the same
		// mission are ignored.
		IgDLC.CheckDLCInstalled();
		IgDLC.MissionsDLC[] missionsDlc = !IgGameMode.isDefined ? IgDLC.GetMissionsDLC() : IgDLC.GetMissionsDLC(IgGameMode.gameMode);
		foreach (IgDLC.MissionsDLC dlcEntry in missionsDlc)
		{
			foreach (string dlcMissionId in dlcEntry.missions)
			{
				Mission dlcMission = GetMissionByIdentificator(dlcMissionId);
				if (dlcMission == null)
				{
					continue;
				}
				if (dlcMission.dlc != null)
				{
					continue;
				}
				dlcMission.dlc = dlcEntry;
			}
		}

		// A mission joins a pack only if it is not excluded or locked and the pack is not locked;
		// a mission of an inactive DLC is flagged disabledByDLC instead of joining. Single-player
		// missions are chained with prev and next in the order of missions_identificators, and
		// hotseat missions are collected separately.
		ArrayList packs_dump = (ArrayList) json["mission_packs"];
		missionPacks = new MissionPack[packs_dump.Count];
		for (int i = 0; i < packs_dump.Count; i++)
		{
			Hashtable packDump	= (Hashtable) packs_dump[i];
			MissionPack pack	= new MissionPack();
			IgDatabaseHelper.ReadObjectFields(pack, packDump);

			pack.locName		= IgDatabaseHelper.GetString(packDump, "localization_name");
			pack.locCountry		= IgDatabaseHelper.GetString(packDump, "localization_country");

			string packMissions = IgDatabaseHelper.GetString(packDump, "missions_identificators");
			string[] packIdents = packMissions.Split(new char[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

			List<Mission> singleMissions	= new List<Mission>();
			List<Mission> hotseatMissions	= new List<Mission>();

			for (int j = 0; j < packIdents.Length; j++)
			{
				Mission packMission = GetMissionByIdentificator(packIdents[j]);
				if (packMission == null)
				{
					continue;
				}
				// Missions skipped here keep a null pack, which makes them invisible to
				// IsSkirmishPresent and CheckMissions.
				if (packMission.excluded || packMission.locked || pack.locked)
				{
					continue;
				}
				if (packMission.dlc != null && !packMission.dlc.isActive)
				{
					packMission.disabledByDLC = true;
				}
				else
				{
					if (packMission.IsHotSeat)
					{
						hotseatMissions.Add(packMission);
					}
					else
					{
						Mission lastMission = singleMissions.Count <= 0 ? null : singleMissions[singleMissions.Count - 1];
						if (lastMission != null)
						{
							lastMission.next = packMission;
							packMission.prev = lastMission;
						}
						singleMissions.Add(packMission);
					}
					packMission.pack = pack;
				}
			}

			pack.missions_single	= singleMissions.ToArray();
			pack.missions_hotseat	= hotseatMissions.ToArray();

			int packProgress = 0;
			for (int j = 0; j < pack.missions_single.Length; j++)
			{
				packProgress += pack.missions_single[j].pack_progress;
			}
			// If entirety is 30 and the single missions' pack_progress values sum to 24, entirety
			// becomes 24 and entiretyOriginal keeps 30.
			pack.entiretyOriginal	= pack.entirety;
			pack.entirety			= Mathf.Min(pack.entirety, packProgress);

			// Packs are chained through next in data order; the last pack's next stays null.
			if (i > 0)
			{
				missionPacks[i - 1].next = pack;
			}
			missionPacks[i] = pack;
		}

		ArrayList parameters_dump = (ArrayList) json["mission_parameters"];
		// Each entry's id may list several ids separated by newlines, commas, spaces or tabs, all
		// mapped to the same object; an id already claimed by an earlier entry keeps that earlier
		// entry.
		missionVariables.Clear();
		for (int i = 0; i < parameters_dump.Count; i++)
		{
			Hashtable parametersTable		= (Hashtable) parameters_dump[i];
			MissionVariables variablesData	= new MissionVariables();
			IgDatabaseHelper.ReadObjectFields(variablesData, parametersTable);

			string[] variableIds = variablesData.id.Split(new char[] { '\n', ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			IgUtils.Assert(variableIds != null && variableIds.Length > 0);
			if (variableIds == null)
			{
				continue;
			}
			foreach (string variableId in variableIds)
			{
				if (missionVariables.ContainsKey(variableId))
				{
					continue;
				}
				missionVariables[variableId] = variablesData;
			}
		}

		ArrayList twposts = (ArrayList)json["twitter"];
		twPosts = new List<TwitterPost>();
		for (int i = 0; i < twposts.Count; i++)
		{
			Hashtable twTable = (Hashtable)twposts[i];
			TwitterPost obj = new TwitterPost();	
			IgDatabaseHelper.ReadObjectFields(obj, twTable);
			twPosts.Add(obj);
		}

		ArrayList loot_coll = (ArrayList)json["loot_collection"];
		lootCollection = new List<LootCollection>();
		for (int i = 0; i < loot_coll.Count; i++)
		{
			Hashtable lootObj		= (Hashtable)loot_coll[i];
			LootCollection obj		= new LootCollection();	

			// Keys are lower-cased; id and coins are read directly, and any other key whose value
			// parses as true becomes idI. If several such keys exist, the last one iterated wins,
			// and Hashtable iteration order is not defined. Parse errors for a key are swallowed.
			foreach (DictionaryEntry de in lootObj)
			{
				string key		= (de.Key as string).ToLower();
				string value	= de.Value as string;
				try
				{
					switch (key.ToLower())
					{
					case "id":			obj.id		= value; break;
					case "coins":		obj.coins	= IgGameMode.MoneyRoundUp(IgUtils.ParseInt(value)); break;
					default:
						if (IgUtils.ParseBool(value))
						{
							obj.idI = key;
						}
						break;
					}
				}
				catch (Exception)
				{
				}
			}

			lootCollection.Add(obj);
		}

		// Loot tables: after the named fields are read, every other key that is not a Loot field
		// name is treated as an item id whose integer value is its chance. Key "x" with value "15"
		// adds a ChestItem with chance 15; values of 0 or less are ignored.
		ArrayList loot_values = (ArrayList) json["loot"];
		loot = new List<Loot>();
		HashSet<string> lootDic = new HashSet<string>();
		for (int i = 0; i < loot_values.Count; i++)
		{
			Hashtable lootObj		= (Hashtable)loot_values[i];
			Loot obj				= new Loot();	
			obj.items				= new List<ChestItem>();
			obj.slots				= new List<List<Slot>>();

			// slots gets eight null entries up front so slots_data can assign by index and
			// GetLootSlot can read all eight.
			for (int index_slot = 0; index_slot < Loot.MaxSlotsSize(); index_slot++)
			{
				obj.slots.Add(null);
			}

			IgDatabaseHelper.ReadObjectFields(obj, lootObj);
			
			if (!String.IsNullOrEmpty(obj.prefab))
			{
				obj.prefab = "Prefabs/Objects/" + obj.prefab;
			}
			
			System.Reflection.FieldInfo [] fieldInfos = typeof(Loot).GetFields();
			foreach (DictionaryEntry de in lootObj)
			{
				string key		= (de.Key as string).ToLower();
				string value	= de.Value as string;
				
				if (string.IsNullOrEmpty(key)) continue;
				if (Array.FindIndex(fieldInfos, obj_field => key == obj_field.Name) != -1) continue;
				
				try
				{
					if (key == "slots_data" && !String.IsNullOrEmpty(value))
					{
						// slots_data holds groups separated by '|', each a space-separated list of
						// id.weight pairs: "a.10 b.30|c.5" fills slot 0 with a:10 and b:30 and
						// slot 1 with c:5. Groups beyond the eighth are dropped.
						string[] sparse = value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
						
						int slot_id = 0;
						for (int index_part = 0; index_part < sparse.Length; index_part++)
						{
							
							string [] sparseSplit = sparse[index_part].Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
							if (sparseSplit == null || sparseSplit.Length == 0) continue;
							
							obj.slots[slot_id] = new List<Slot>();
							for (int index_sparse = 0; index_sparse < sparseSplit.Length; index_sparse++)
							{
								string [] pair = sparseSplit[index_sparse].Split(new char [] {'.'}, StringSplitOptions.RemoveEmptyEntries);
								if (pair != null && pair.Length == 2)
								{
									// A pair that does not split into exactly two parts, such as
									// an id containing a dot, is skipped; a weight short.Parse
									// rejects throws, and the catch ends the parsing of the rest
									// of slots_data.
									obj.slots[slot_id].Add(new Slot(pair[0], short.Parse(pair[1])));
								}
							}
							slot_id++;
							if (slot_id >= obj.slots.Count)
							{
								break;
							}
						}
						continue;
					}
					
					int id = IgUtils.ParseInt(value);
					if (id > 0)
					{
						obj.items.Add(new ChestItem()
						              {
							id		= key,
							chance	= id
						});
					}
				}
				catch (Exception)
				{
				}
			}

			// An id of "money" in any case makes a money loot; every other id makes a chest. The
			// id must be present or ToLower throws.
			switch (obj.id.ToLower())
			{
			case "money":
				obj.type = LootType.Money;
				break;
			default:
				obj.type = LootType.Chest;
				break;
			}

			// Needs the loot collection already loaded, since CalculateLootChestType consults it.
			IgCurrencyConverter.ConvertLootVariants(obj, CalculateLootChestType);

			loot.Add(obj);
			if (lootDic.Contains(obj.id))
			{
			}
			lootDic.Add(obj.id);
		}

		// Grind zones use the same key scheme as loot: keys not named like a Loot field and with a
		// positive integer value become chest items with that chance.
		ArrayList grind_list = (ArrayList) json["grind_zones"];
		grindZones = new List<GrindZone>();
		for (int i = 0; i < grind_list.Count; i++)
		{
			Hashtable grindObj					= (Hashtable) grind_list[i];
			GrindZone obj						= new GrindZone();	
			obj.items							= new List<ChestItem>();
			IgDatabaseHelper.ReadObjectFields(obj, grindObj);

			System.Reflection.FieldInfo [] fieldInfos = typeof(Loot).GetFields();
			
			foreach (DictionaryEntry de in grindObj)
			{
				string key		= (de.Key as string).ToLower();
				string value	= de.Value as string;
				
				if (string.IsNullOrEmpty(key)) continue;
				if (Array.FindIndex(fieldInfos, obj_field => key == obj_field.Name) != -1) continue;

				try
				{
					int id = IgUtils.ParseInt(value);
					if (id > 0)
					{
						obj.items.Add(new ChestItem()
						{
							id				= key,
							chance			= id
						});
					}
				}
				catch (Exception)
				{
				}
			}

			grindZones.Add(obj);
		}

		// Coexistence table from "skills_coexistence"; when it fails to load,
		// CheckSkillsCoexistence falls back to the per-skill lists.
		if (!skillsCoexistence.Load(json["skills_coexistence"] as ArrayList))
		{
		}

		// Special rewards are optional; a missing section leaves an empty list.
		specialRewards			= new List<SpecialReward>();
		ArrayList specialRewardsDump = (ArrayList) json["special_rewards"];
		if (specialRewardsDump != null)
		{
			for (int i = 0; i < specialRewardsDump.Count; i++)
			{
				Hashtable specialRewardDump	= (Hashtable) specialRewardsDump[i];
				SpecialReward specialReward	= new SpecialReward();	
				IgDatabaseHelper.ReadObjectFields(specialReward, specialRewardDump);
				specialRewards.Add(specialReward);
			}
		}

		// Sorted by ascending level so FindHSUpgrade can index by level and UpgradeHSLevels
		// returns values in level order.
		upgradesHs	= IgDatabaseHelper.LoadObjectsArray<UpgradeHS>(json["upgrades_hs"]);
		if (upgradesHs != null)
		{
			Array.Sort(upgradesHs, (x, y) => x.level - y.level);
		}

		LoadAnimationEvents(json["animation_events"] as Hashtable);
		
		miniGameElements = IgDatabaseHelper.LoadObjectsArray<MiniGameElement>(json["Minigame"]);
		CheckMiniGameElements();

		conversionInfo = IgDatabaseHelper.LoadObjectsArray<ConversionInfo>(json["Conversion"]);
		comics = LoadComics(json["comics"] as ArrayList);
		leaderboards = IgDatabaseHelper.LoadObjectsArray<IgLeaderBoards.Leaderboard>(json["Leaderboards"]);
		missionsWalkthrough = IgDatabaseHelper.LoadObjectsArray<MissionWalkthrough>(json["MissionsWalkthrough"]);

		// Runs last because it needs missions, packs and stats all linked; its result is not used
		// here.
		CheckMissions();
	}

#endregion

#region Additional parser + Funcs

	/// <summary>
	/// Loaded from "mission_parameters" and looked up by mission id through GetMissionVariables,
	/// with a "default" entry as fallback.
	/// </summary>
	public class MissionVariables
	{
		public string						id;
		public int							bonus_chance_casual;
		public int							bonus_chance_easy;
		public int							bonus_chance_normal;
		public int							bonus_chance_hard;
		public int							bonus_chance_skirmish;
		public int							death_coundtown_casual;
		public int							death_coundtown_easy;
		public int							death_coundtown_normal;
		public int							death_coundtown_hard;
		public float						reward_bonus_casual;
		public float						reward_bonus_easy;
		public float						reward_bonus_normal;
		public float						reward_bonus_hard;
		public bool							drop_chest;
	}

	public class GeneralVariables
	{
		public float						chest_goldpack_modificator;
		public int							loot_dev;
		public int							loot_values;
		public int							loot_rounding;
		public int							loot_tank_victims;
		public int							loot_casual_factor;
		public float						mod_transport_a;
		public float						mod_transport_b;
		public float						mod_transport_c;
		public float						reward_mod_onestar;
		public float						reward_mod_twostar;
		public float						reward_mod_threestar;
		public float						reward_mod_loose;
		public float						reward_mod_surrender;
		public float						reward_base_factor_normal;
		public float						reward_base_factor_hard;
		public float						reward_bonus_part_minimum;
		public float						reward_bonus_part_medium;
		public float						reward_bonus_part_maximum;
		public int							reward_mod_coins;
		public float						reward_tutorial;
		public string						chest_tutorial;
		public int							cap_unlock_gems_step;
		public int							min_time_resurrect;
		public int							mod_resurrect_aa;
		public int							mod_resurrect_bb;
		public int							low_coins;
		public int							low_gems;
		public int							low_coins_check;
		public int							low_gems_check;
		public int							sharing_coins;
		public int							energy_price_gems;
		public int							energy_max_count;
		public string						statsRecorderURL;
		public int							statsRecorderMaxMessagesCount;
		public int							start_gems_count;
		public int							start_coins_count;
		public float						bossReplaceProbabilityMin;
		public float						bossReplaceProbabilityMax;
		public float						bossReplaceProbabilityFactor;

		public string						menuIconLinkIPhoneURL;
		public string						menuIconLinkAndroidURL;
		public string						menuIconLinkAmazonURL;
		public string						menuIconLinkYandexURL;
		public string						menuIconLinkAndroidFreeURL;

		public string						marketLinkIPhoneURL;
		public string						marketLinkAndroidURL;
		public string						marketLinkAmazonURL;
		public string						marketLinkYandexURL;
		public string						marketLinkAndroidFreeURL;

		/// <summary>
		/// Both link properties return the Android fields whatever the platform.
		/// </summary>
		public string menuIconLinkURL
		{
			get { return menuIconLinkAndroidURL; }
		}

		public string marketLinkURL
		{
			get { return marketLinkAndroidURL; }
		}
	}

	public class Mission
	{
		public string							ident;
		public string							locName;
		public string							locAbout;
		public string							locWinshot;
		public string							missionVariant;
		public string[]							posvar;
		public string							scene;
		public string[]							geometry;
		public TypeSound						sound_type;
		public bool								isTutorial;
		public bool								isMiniTutorial;
		public bool								lockDifficulty;
		public bool								excluded;
		public bool								locked;
		public bool								challengesEnabled;
		public int								reward;
		public int								reward_next;
		public int[]							reward_wave;
		public int								min_team;
		public int								price_buy;
		/// <summary>
		/// prev, next and pack are held through WeakReference, so a Mission does not keep its
		/// neighbours or its pack alive; the database arrays hold the strong references, and each
		/// setter creates a new WeakReference.
		/// </summary>
		private WeakReference					_prev = new WeakReference(null);
		private WeakReference					_next = new WeakReference(null);
		private WeakReference					_pack = new WeakReference(null);
		public int								finalGuide;
		public string							iconId;
		public IgDLC.MissionsDLC				dlc;
		public bool								disabledByDLC;

		public Mission prev
		{
			get
			{
				return (Mission) _prev.Target;
			}
			set
			{
				_prev = new WeakReference(value);
			}
		}

		public Mission next
		{
			get
			{
				return (Mission) _next.Target;
			}
			set
			{
				_next = new WeakReference(value);
			}
		}

		public MissionPack pack
		{
			get
			{
				return (MissionPack) _pack.Target;
			}
			set
			{
				_pack = new WeakReference(value);
			}
		}

		public class CharacterState
		{
			public bool Primary		= true;
			public bool SecondaryA	= true;
			public bool SecondaryB	= true;
		}

		/// <summary>
		/// Skipped by the automatic loader; Load fills teamStates and teamList from the team_0 to
		/// team_2 keys.
		/// </summary>
		[SkipAutoDatabaseLoad]
		public readonly CharacterState[] teamStates = new CharacterState[3];
		[SkipAutoDatabaseLoad]
		public readonly string[] teamList = new string[3];

		public bool IsHotSeat
		{
			get { return hotseat; }
		}

		public bool IsMultiPlayer
		{
			get { return IsHotSeat; }
		}

		public CharacterState GetTeamCharacterState(string stateId)
		{
			for (int i = 0; i < teamList.Length; i++)
			{
				if (teamList[i] == stateId)
				{
					return teamStates[i];
				}
			}
			return null;
		}

		public string[] blockedUnits = new string[0];
		
		/// <summary>
		/// Cache for the team property, skipped by the automatic loader.
		/// </summary>
		[SkipAutoDatabaseLoad]
		private string[] _team = new string[0];
		
		public string[] team
		{
			// Built on first read from the non-empty teamList entries and cached; an empty result
			// is not cached and is rebuilt on each call, and later changes to teamList don't reach
			// a non-empty cache.
			get
			{
				if (_team != null && _team.Length > 0)
				{
					return _team;
				}
				foreach (string id in teamList)
				{
					if (!string.IsNullOrEmpty(id))
					{
						IgUtils.ArrayAppend(ref _team, id);
					}
				}
				return _team;
			}
		}

		// is mission with fixed team? Player can't add other persons to the team.
		// this implies that the mission is not skirmish, not a multiplayer one, and have at least one person in the team.
		public bool FixedTeamMode()
		{
			// min_team must be 0 as well, so a mission that asks for a minimum team size is never
			// treated as fixed.
			return !skirmish && min_team == 0 && HasFixedTeam();
		}

		// return `true` if developer set at least one person in the team
		public bool HasFixedTeam()
		{
			if (teamList == null) return false;

			foreach (string l in teamList)
			{
				if (!String.IsNullOrEmpty(l))
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// True when this is a tutorial in the TUTOR pack and no later mission in its next chain is
		/// a tutorial with nonzero pack_progress; the walk stops at the first such mission.
		/// </summary>
		public bool IsLastTutorial()
		{
			if (pack == null || pack.ident != MissionPack.Ident.TUTOR || !isTutorial)
			{
				return false;
			}
			Mission m_next = next;
			bool result = true;
			while (m_next != null && result != false)
			{
				result = !m_next.isTutorial || m_next.pack_progress == 0;
				m_next = m_next.next;
			}
			return result;
		}

		// returns last maximum values for restarting for mission with energy (`- 1' if mission not implement energy).
		public int GetMaxFreeRestartCount(IgMissionDifficulty d)
		{
			// Missions without energy, or not attached to a pack, return -1; any difficulty other
			// than easy, normal or hard also returns -1.
			if (!energy || pack == null)
			{
				return -1;
			}
			switch (d)
			{
				case IgMissionDifficulty.EASY:		return pack.restart_easy;
				case IgMissionDifficulty.NORMAL:	return pack.restart_normal;
				case IgMissionDifficulty.HARD:		return pack.restart_hard;
			}
			return -1;
		}

		public int pack_progress;

		/// <summary>
		/// Skirmish missions and full tutorials fix the difficulty; mini tutorials do not.
		/// </summary>
		public bool fixedDifficulty
		{
			get
			{
				return skirmish || (isTutorial && !isMiniTutorial);
			}
		}

		public bool auto_load;
		public string statistics_id;

		public bool skirmish;
		public bool hotseat;
		public bool energy;
		public int energy_recovery;

		public string[] novellLangs;
	
		public IgLocalizationTag GetAboutTag()
		{
			return new IgLocalizationTag(locAbout);
		}

		public IgLocalizationTag GetNameTag()
		{
			return new IgLocalizationTag(locName);
		}
	}

	/// <summary>
	/// Pack of missions from "mission_packs"; Load fills missions_single and missions_hotseat and
	/// links packs through next.
	/// </summary>
	public class MissionPack
	{
		public enum Ident
		{
			NONE,
			TUTOR,
			ELDEDEX,
			KNDR,
			SOMA,
		}

		public Mission[]						missions_single;
		public Mission[]						missions_hotseat;

		public Ident							ident;
		public string							bossMission;
		public string							locName;
		public string							locCountry;
		public int								price_buy;
		public int								price_unlock;
		public int								entirety;
		public int								entiretyOriginal;
		public Ident							condition;
		public bool								locked;
		public int								restart_easy;
		public int								restart_normal;
		public int								restart_hard;
		
		private WeakReference					_next = new WeakReference(null);
		public MissionPack next
		{
			get
			{
				return (MissionPack) _next.Target;
			}
			set
			{
				_next = new WeakReference(value);
			}
		}

		public IgLocalizationTag GetNameTag()
		{
			return new IgLocalizationTag(locName);
		}

		/// <summary>
		/// The SOMA pack uses the "_K" variant of its country tag while the character
		/// "CHA_Sniper_2" is not installed in the profile.
		/// </summary>
		public IgLocalizationTag GetCountryTag()
		{
			return ident == Ident.SOMA && !IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled("CHA_Sniper_2") ? new IgLocalizationTag(locCountry + "_K") : new IgLocalizationTag(locCountry);
		}
		
		/// <summary>
		/// Yields the base country tag and, for SOMA, the "_K" variant as well, so callers can
		/// reach both tags whatever the profile state.
		/// </summary>
		public IEnumerator GetCountryTags()
		{
			yield return new IgLocalizationTag(locCountry);
			if (ident == Ident.SOMA)
			{
				yield return new IgLocalizationTag(locCountry + "_K");
			}
		}
	}

#endregion

#region Progress Loading
	/// <summary>
	/// Returns false when any packed, non-skirmish mission lists a team unit that is missing or
	/// locked, or when an ally stat's unblock_mission, unless it starts with "?", names a mission
	/// that is missing or has no pack without being disabled by DLC.
	/// </summary>
	public bool CheckMissions()
	{
		bool all_pass = true;
		foreach (Mission m in missions)
		{
			if (m.pack == null || m.skirmish) continue;
			foreach (string per_team in m.teamList)
			{
				if (string.IsNullOrEmpty(per_team)) continue;
				Stat s = GetStatById(per_team);
				if (s == null || s.locked)
				{
					all_pass = false;
				}
			}
		}
		foreach (Stat s in stats)
		{
			if (!IsUnitAlly(s.id)) continue;
			if (string.IsNullOrEmpty(s.unblock_mission)) continue;
			if (s.unblock_mission.StartsWith("?")) continue;
			Mission m = GetMissionByIdentificator(s.unblock_mission);
			if (m == null || (m.pack == null && !m.disabledByDLC))
			{
				all_pass = false;
			}
		}
		return all_pass;
	}

	public void CheckAmmunitionIcons()
	{
	}

	/// <summary>
	/// Lists the ammunition a unit can see for the given type mask. Top-level entries must match
	/// the type, not be a child branch or internal, be available and viewable and be owned by the
	/// unit, and unbought ones also need the unit's upgrade level; returns an empty list when the
	/// profile has no info for the unit.
	/// </summary>
	public List<IgDatabase.Ammunition> CreateAmmunitionList(IgDatabase.Ammunition.AmmunitionTypeMask at, string statId)
	{
		List<IgDatabase.Ammunition> ammos = new List<Ammunition>();

		IgPlayerProfile.UnitInfo ui = IgSingletonClassic<IgPlayerProfile>.i.GetUnitInfo(statId);
		if (ui == null)
		{
			return ammos;
		}

		foreach (IgDatabase.Ammunition ammunition in ammunitions)
		{
			if (!ammunition.CheckType(at))
			{
				continue;
			}

			// Child-branch entries are listed only through their parent's child chain, and only
			// when the parent has been bought.
			if (ammunition.childBranch)
			{
				continue;
			}

			if (ammunition.internal_use)
			{
				continue;
			}

			if (!ammunition.IsAvailable())
			{
				continue;
			}

			if (!IgSingletonClassic<IgPlayerProfile>.instance.IsViewShopItem(ammunition.id, true))
			{
				continue;
			}

			if (!ammunition.IsAmmunitionFor(statId))
			{
				continue;
			}

			bool am = IgSingletonClassic<IgPlayerProfile>.instance.AmmunitionWasBuyed(ammunition.id);

			if (!am && !ammunition.IsAvailableForUnit(ui.upgrades.level))
			{
				continue;
			}

			ammos.Add(ammunition);

			if (!am)
			{
				continue;
			}

			// The visited set ends the walk if next links loop back; children need owner,
			// viewability and availability, plus either a purchase or a sufficient unit level.
			HashSet<Ammunition> set = new HashSet<Ammunition>();
			IgDatabase.Ammunition child = ammunition.child;
			while (child != null)
			{
				if (set.Contains(child))
				{
					break;
				}
				set.Add(child);

				if (!child.IsAmmunitionFor(statId))
				{
					child = child.next;
					continue;
				}
				if (IgSingletonClassic<IgPlayerProfile>.i.IsViewShopItem(child.id, true) && child.IsAvailable())
				{
					if (IgSingletonClassic<IgPlayerProfile>.i.AmmunitionWasBuyed(child.id) || child.IsAvailableForUnit(ui.upgrades.level))
					{
						ammos.Add(child);
					}
				}
				child = child.next;
			}
		}

		return ammos;
	}
#endregion

	/// <summary>
	/// Ammunition with no required pack is always available; otherwise its pack must exist and
	/// contain at least one single-player mission.
	/// </summary>
	public bool IsAmmunitionAvailable(Ammunition amm)
	{
		if (amm.available_from == MissionPack.Ident.NONE)
		{
			return true;
		}
		MissionPack mp = GetMissionPackByIdentificator(amm.available_from);
		if (mp == null || mp.missions_single == null || mp.missions_single.Length == 0)
		{
			return false;
		}
		return true;
	}

#region Localization Functions

	/// <summary>
	/// Returns false for skills that block effect info, place a drop object, have a duration
	/// evaluating to 0, or belong to any ammunition's skill list.
	/// </summary>
	public bool SkillNeedEffectTags(Skill skill)
	{
		if (skill.blockUnitInfoEffect)
		{
			return false;
		}
		if (skill.drop_object != null)
		{
			return false;
		}
		// If evaluating the duration throws, the exception is swallowed and the duration test
		// counts as passed.
		try
		{
			bool dfull = IgSkill.EvaluateSkillExpression(new IgSkill(), skill.duration, "duration") != 0;
			if (!dfull)
			{
				return false;
			}
		}
		catch (Exception)
		{
		}
		foreach (Ammunition amm in ammunitions)
		{
			if (IgUtils.ArrayContains(amm.skill, skill))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Ids are upper-cased, so "box" gives "CHEST_NAME_BOX"; item, ammunition and skill names share
	/// the NAME_ prefix, so one id yields the same tag for all three.
	/// </summary>
	public static IgLocalizationTag GetChestNameTag(string id)
	{
		return new IgLocalizationTag("CHEST_NAME_" + id.ToUpper());
	}

	public static IgLocalizationTag GetChestDescTag(string id)
	{
		return new IgLocalizationTag("CHEST_DESC_" + id.ToUpper());
	}
	public static IgLocalizationTag GetItemNameTag(string id)
	{
		return new IgLocalizationTag("NAME_" + id.ToUpper());
	}

	public static IgLocalizationTag GetAmmunitionNameTag(string id)
	{
		return new IgLocalizationTag("NAME_" + id.ToUpper());
	}

	public static IgLocalizationTag GetAmmunitionDescTag(string id)
	{
		return new IgLocalizationTag("DESC_" + id.ToUpper());
	}
	public static IgLocalizationTag GetSkillNameTag(string id)
	{
		return new IgLocalizationTag("NAME_" + id.ToUpper());
	}

	public static IgLocalizationTag GetSkillDescTag(string id)
	{
		return new IgLocalizationTag("DESC_" + id.ToUpper());
	}

#endregion

#region Store Items Loader

#region Chest data load
	/// <summary>
	/// Groups consecutive packs with the same non-empty contains_id into one ShopItem; an id that
	/// reappears after a different id starts a second, separate ShopItem. Item level and useOnDead
	/// come from the skill with the same id when one exists, otherwise item_level is -1.
	/// </summary>
	private List<ShopItem> CreateAllShopItem(ShopItemPack[] shopItemPacks)
	{
		List<ShopItem> _content = new List<ShopItem>();
		string _itemKey = string.Empty;
		ShopItem item = null;
		for (int i = 0; i < shopItemPacks.Length; i++)
		{
			// A change of contains_id finishes the previous item through AddItem and starts a new
			// one; packs with an empty contains_id are skipped.
			if (_itemKey != shopItemPacks[i].contains_id && shopItemPacks[i].contains_id != string.Empty)
			{
				AddItem(item, _content);
				_itemKey = shopItemPacks[i].contains_id;
				item = null;
				Skill k = FindSkill(_itemKey);
				bool phoeinx = k != null && k.logic == IgSkill.Logic.Phoenix;
				item = new ShopItem();
				item.id = shopItemPacks[i].contains_id;
				item.packs = new List<ShopItemPack>();
				item.packs.Add(shopItemPacks[i]);
				item.character = shopItemPacks[i].character;
				item.keys = shopItemPacks[i].keys;
				item.item_level = (k != null) ? k.item_character_level : -1;
				item.useOnDead = phoeinx;
			}
			else if (shopItemPacks[i].contains_id != string.Empty)
			{
				item.packs.Add(shopItemPacks[i]);
			}
		}
		AddItem(item, _content);
		return _content;
	}
	
	/// <summary>
	/// Aggregates pack flags: buy if any pack is buyable, isnew and locked if any pack is, and pack
	/// and installed_pack from the first pack.
	/// </summary>
	private static void AddItem(ShopItem currentitem, List<ShopItem> list)
	{
		int countPkgs = 3;
		if (currentitem != null)
		{
			bool b = false;
			int i;
			for (i = 0; i < currentitem.packs.Count; i++)
			{
				b = (b || currentitem.packs[i].buy);
				if (b)
				{
					break;
				}
			}
			currentitem.buy = b;
			bool flag = false;
			bool flag2 = false;
			for (int j = 0; j < currentitem.packs.Count; j++)
			{
				flag = (flag || currentitem.packs[j].isnew);
				flag2 = (flag2 || currentitem.packs[j].locked);
			}
			currentitem.isnew = flag;
			currentitem.locked = flag2;
			if (currentitem.packs.Count > 0)
			{
				currentitem.pack = currentitem.packs[0].pack;
				currentitem.installed_pack = currentitem.packs[0].installed_pack;
			}
			// Only an item with exactly two packs gets one synthetic pack: k = 2 gives amount 6,
			// an id ending in "_added_6", no promo, and a coin price of the first pack's price
			// times 6.
			if (currentitem.packs.Count > 1 && currentitem.packs.Count < countPkgs)
			{
				int count = currentitem.packs.Count;
				for (int k = count; k < countPkgs; k++)
				{
					ShopItemPack shopItemPack = new ShopItemPack(currentitem.packs[0]);
					shopItemPack.id = currentitem.packs[0].id + "_added_" + (k * 3);
					shopItemPack.amount = k * 3;
					shopItemPack.promo = string.Empty;
					shopItemPack.shop_price_coins = currentitem.packs[0].shop_price_coins * (3 * k);
					shopItemPack.character = currentitem.packs[0].character;
					currentitem.packs.Add(shopItemPack);
				}
			}
			list.Add(currentitem);
		}
	}

	/// <summary>
	/// The names coins, coins_spec and gems are checked first, then loot collection ids, and any
	/// other id counts as ITEM; lootCollection must be loaded.
	/// </summary>
	public LootChestType CalculateLootChestType(string id)
	{
		if (id == "coins")
		{
			return LootChestType.COINS;
		}
		if (id == "coins_spec")
		{
			return LootChestType.COINS_SPEC;
		}
		if (id == "gems")
		{
			return LootChestType.GEMS;
		}

		for (int i = 0; i < lootCollection.Count; i++)
		{
			if (lootCollection[i].id == id)
			{
				return LootChestType.C_ITEM;
			}
		}
		return LootChestType.ITEM;
	}

	public LootCollection GetLootCollection(string id)
	{
		for (int i = 0; i < lootCollection.Count; i++)
		{
			if (lootCollection[i].id == id)
			{
				return lootCollection[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Unknown chest ids give a base of 0, and GetChestCoinsBonus returns 0 for a non-positive
	/// base.
	/// </summary>
	public int GetCoinsFromChest(string chi)
	{
		int ret_ = 0;
		Loot l = GetLootByIndex(chi);
		if (l != null)
		{
			ret_ = IgGameMode.MoneyRoundUp(l.getChestCoins);
		}

		ret_ += GetChestCoinsBonus(ret_);
		return ret_;
	}

	/// <summary>
	/// Coins use the chest's own amount plus bonus, special coins come from the currency converter
	/// plus bonus, and a collection returns its fixed coins amount; gems and items give no coins.
	/// </summary>
	public int GetChestCoins(ChestItem ci, Loot lo)
	{
		LootChestType lootChestType = CalculateLootChestType(ci.id);
		switch (lootChestType)
		{
		case LootChestType.COINS:
		case LootChestType.COINS_SPEC:
			if (lootChestType == LootChestType.COINS)
			{
				return GetCoinsFromChest(lo != null ? lo.id : string.Empty);
			}
			int specCoins = IgCurrencyConverter.GetLootCoinsSpecial(lo != null ? lo.id : string.Empty);
			specCoins += GetChestCoinsBonus(specCoins);
			return specCoins;
		case LootChestType.GEMS:
			return 0;
		case LootChestType.ITEM:
			return 0;
		case LootChestType.C_ITEM:
			LootCollection cics = GetLootCollection(ci.id);
			return cics.coins;
		}
		return 0;
	}

	/// <summary>
	/// Returns 0 when the modifier is zero or negative, the base is not positive, or no packs are
	/// loaded. Each available pack with single missions that the profile has completed compounds
	/// the running total by 1 + modifier, rounding each step through RoundIntUp with 100; the bonus
	/// is the growth over the base, rounded the same way and then through MoneyRoundUp.
	/// </summary>
	public int GetChestCoinsBonus(int baseCoins)
	{
		float add_chance = GetGeneralVariables().chest_goldpack_modificator;

		if (add_chance <= float.Epsilon || baseCoins <= 0)
		{
			return 0;
		}

		MissionPack[] m_packs = GetMissionPacks();
		if (m_packs == null || m_packs.Length == 0)
		{
			return 0;
		}

		int baseCoinsAndBonuses = baseCoins;

		foreach (MissionPack mp in m_packs)
		{
			if (mp == null || mp.missions_single == null || mp.missions_single.Length == 0) continue;
			if (!IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackAvailable(mp.ident)) continue;

			if (IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackGeneralCompleted(mp.ident))
			{
				// With modifier 0.1 and base 1000, one completed pack gives 1000 × 1.1 = 1100
				// before rounding, and a second multiplies that rounded total by 1.1 again.
				baseCoinsAndBonuses = IgMath.RoundIntUp(Mathf.RoundToInt((float)baseCoinsAndBonuses * (1 + add_chance)), 100);
			}
		}

		return IgGameMode.MoneyRoundUp(IgMath.RoundIntUp((baseCoinsAndBonuses - baseCoins), 100));
	}

	public string GetChestItem(ChestItem ci, Loot lo)
	{
		LootChestType lootChestType = CalculateLootChestType(ci.id);
		switch (lootChestType)
		{
		case LootChestType.COINS:
			return null;
		case LootChestType.GEMS:
			return null;
		case LootChestType.ITEM:
			return ci.id;
		case LootChestType.C_ITEM:
			LootCollection lcls = GetLootCollection(ci.id);
			return lcls.idI;
		}
		return null;
	}

	/// <summary>
	/// Coins, special coins and gems always count as available. Items and collections need an
	/// existing, available shop item, and when IgUnitUpgradeHelper.levelsUpgradeMode is on, an
	/// item_level no higher than maxItemLevel; items with no matching skill have level -1 and
	/// always pass that cap.
	/// </summary>
	public bool IsChestItemAvailable(ChestItem ci, int maxItemLevel)
	{
		LootChestType lootChestType = CalculateLootChestType(ci.id);
		ShopItem shopItem = null;
		switch (lootChestType)
		{
		case LootChestType.C_ITEM:
			LootCollection targetLootCollection = GetLootCollection(ci.id);
			if (targetLootCollection == null)
			{
				return false;
			}
			shopItem = FindShopItemById(targetLootCollection.idI);
			break;
		case LootChestType.ITEM:
			shopItem = FindShopItemById(ci.id);
			break;
		default:
			return true;
		}
		if (shopItem == null)
		{
			return false;
		}
		if (!shopItem.IsAvailable())
		{
			return false;
		}
		if (IgUnitUpgradeHelper.levelsUpgradeMode && (shopItem.item_level > maxItemLevel))
		{
			return false;
		}

		return true;
	}

	public int GetLootCount()
	{
		return loot.Count;
	}

	/// <summary>
	/// No bounds check: idx must be within the loot list.
	/// </summary>
	public Loot GetLootByIndex(int idx)
	{
		return loot[idx];
	}

	public Loot GetLootByIndex(string id)
	{
		if (loot == null)
		{
			return null;
		}
		for (int i = 0; i < loot.Count; i++)
		{
			if (loot[i].id == id)
			{
				return loot[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Sized for the worst case and shrunk to the number of matches, keeping data order.
	/// </summary>
	public Loot[] GetLootByType(LootType type)
	{
		Loot [] ret_ = new Loot[GetLootCount()];
		int retLoop = 0;
		for (int i = 0, m = GetLootCount(); i < m; i++)
		{
			Loot val = loot[i];
			if (val.type == type)
			{
				ret_[retLoop++] = val;
			}
		}
		Array.Resize(ref ret_, retLoop);
		return ret_;
	}
#endregion
#endregion

#region Store Item Search

	/// <summary>
	/// Dictionary lookup with an exact, case-sensitive id; null when the id is null or unknown.
	/// </summary>
	public ShopItem FindShopItemById(string id)
	{
		if (id == null)
		{
			return null;
		}
		ShopItem obj;
		return shopItemsIndex.TryGetValue(id, out obj) ? obj : null;
	}

	/// <summary>
	/// Returns true for ids that are not shop items, so only a known, unavailable item returns
	/// false.
	/// </summary>
	public bool IsShopItemAvailable(string id)
	{
		ShopItem item = FindShopItemById(id);
		if (item != null && !item.IsAvailable())
		{
			return false;
		}
		return true;
	}

#endregion

#region animation events

	/// <summary>
	/// Maps model name to clip name to that clip's events sorted by time.
	/// </summary>
	private readonly Dictionary<string, Dictionary<string, AnimationEvent[]>> animationEvents = new Dictionary<string, Dictionary<string, AnimationEvent[]>>();

	/// <summary>
	/// Model and clip keys are stored exactly as they appear in the data, while GetAnimationEvents
	/// lower-cases its arguments, so only lower-case keys in the data can be found.
	/// </summary>
	private void LoadAnimationEvents(Hashtable models)
	{
		animationEvents.Clear();
		if (models == null)
		{
			return;
		}

		foreach (string model in models.Keys)
		{
			ArrayList animList = models[model] as ArrayList;
			if (animList == null)
			{
				continue;
			}

			Dictionary<string, AnimationEvent[]> clipAnimationEvents = new Dictionary<string, AnimationEvent[]>();

			foreach (object animEntry in animList)
			{
				Hashtable curAnim = animEntry as Hashtable;
				if (curAnim == null)
				{
					continue;
				}

				string name = curAnim["animation"] as string;
				if (string.IsNullOrEmpty(name))
				{
					continue;
				}

				float time;
				if (!System.Parser.ParseFloat(curAnim["time"] as string, out time))
				{
					continue;
				}

				AnimationEvent animEvent	= new AnimationEvent();
				animEvent.functionName		= curAnim["function"] as string;
				animEvent.stringParameter	= curAnim["arg"] as string;
				animEvent.time				= time;

				AnimationEvent[] list		= null;
				// The existing array is taken out and the appended one put back, since ArrayAppend
				// writes the result through its ref argument.
				if (clipAnimationEvents.TryGetValue(name, out list))
				{
					clipAnimationEvents.Remove(name);
				}

				IgUtils.ArrayAppend(ref list, animEvent);

				clipAnimationEvents.Add(name, list);
			}

			foreach (KeyValuePair<string, AnimationEvent []> kv in clipAnimationEvents)
			{
				// Sorted by ascending time using the sign of the difference, so events at 0.5 and
				// 0.2 come out as 0.2 then 0.5.
				Array.Sort(kv.Value, (x, y) => IgMath.Sign(x.time - y.time));
			}

			if (clipAnimationEvents.Count != 0)
			{
				animationEvents.Add(model, clipAnimationEvents);
			}
		}
	}

	/** Default : null
	 */
	public AnimationEvent[] GetAnimationEvents(string model, string clip)
	{
		// Returns the stored array itself; model and clip must not be null, since both are
		// lower-cased before lookup.
		Dictionary<string, AnimationEvent[]> models;
		if (!animationEvents.TryGetValue(model.ToLower(), out models))
		{
			return null;
		}

		AnimationEvent[] list;
		if (!models.TryGetValue(clip.ToLower(), out list))
		{
			return null;
		}

		return list;
	}

#endregion

	/// <summary>
	/// Allies are units whose id starts with "CHA_" in any case, so "cha_x" counts; the id must not
	/// be null.
	/// </summary>
	public static bool IsUnitAlly(string id)
	{
			return id.ToUpper().StartsWith("CHA_");
	}

	/// <summary>
	/// Rebuilt by Load from AllShopItems; read by FindShopItemById.
	/// </summary>
	private readonly Dictionary<string, ShopItem>											shopItemsIndex				= new Dictionary<string, ShopItem>();

	public DropObject[] DropObjects
	{
		get { return dropObjects; }
	}

	public DropObject FindDropObject(string id)
	{
		int index = Array.FindIndex(dropObjects, e => e.id == id);
		return index == -1 ? null : dropObjects[index];
	}
	
	/// <summary>
	/// The last '_'-separated part of the name is the amount: "pack_coins_5000" looks for a coins
	/// bank entry with get_coins 5000 and copies its real_cost and promo into price and currency. A
	/// name containing both COINS and GEMS is treated as coins, and no match leaves both outputs
	/// unchanged.
	/// </summary>
	public void					GetMarketInfo(string itemName, ref string price, ref string currency)
	{
		string[] parts = itemName.Split(new string[] { "_" }, StringSplitOptions.None);
		if (itemName.ToUpper().Contains("COINS"))
		{
			int getCoins = IgUtils.ParseInt(parts[parts.Length - 1]);
			foreach (BankItem item in coinsBMList)
			{
				if (item.get_coins == getCoins)
				{
					price = item.real_cost;
					currency = item.promo;
					break;
				}
			}
		}
		else if (itemName.ToUpper().Contains("GEMS"))
		{
			int getGems = IgUtils.ParseInt(parts[parts.Length - 1]);
			foreach (BankItem item in gemsBMList)
			{
				if (item.get_gems == getGems)
				{
					price = item.real_cost;
					currency = item.promo;
					break;
				}
			}
		}
	}

	public class ComicsPage
	{
		public string					name;
		public ComicsPicture[]			pictures;
	}

	public class ComicsPicture
	{
		public string					picture;
		public string					animation;
		public string					text;
	}
	
	private ComicsPage[]				comics						= new ComicsPage[0];
	
	public ComicsPage GetComicsPage(string id)
	{
		return Array.Find(comics, p => p.name == id);
	}

	public ComicsPage[] GetComicsPages()
	{
		return comics;
	}
	
	/// <summary>
	/// A null list gives an empty array; each entry needs a "pictures" array, whose items are read
	/// field by field into ComicsPicture objects.
	/// </summary>
	private static ComicsPage[] LoadComics(ArrayList list)
	{
		if (list == null)
		{
			return new ComicsPage[0];
		}
		ComicsPage[] comics = new ComicsPage[list.Count];
		
		for (int i = 0; i < list.Count; ++i)
		{
			Hashtable comicsInfo	= list[i] as Hashtable;
			ComicsPage comics0		= new ComicsPage();
			comics[i]				= comics0;
			comics0.name			= comicsInfo["name"] as string;
			
			ArrayList pictures		= comicsInfo["pictures"] as ArrayList;
			comics0.pictures		= new ComicsPicture[pictures.Count];
			for (int j = 0; j < pictures.Count; ++j)
			{
				comics0.pictures[j] = new ComicsPicture();
				IgDatabaseHelper.ReadObjectFields(comics0.pictures[j], pictures[j] as Hashtable);
			}	
		}
		
		return comics;
	}

	private static string[] SplitStringList(string val)
	{
		if (String.IsNullOrEmpty(val))
		{
			return null;
		}
		return val.Split(new string[] { " " }, StringSplitOptions.None);
	}
}
