/*
 * Picks which game tips to show for a mission, difficulty, action and set of units, and separately
 * picks random shop item ids to use as skill icons. SelectTips scans the mda rule table for a rule
 * whose mission, pack, difficulty bit and action bits match the call. It then collects each entry
 * of the tips array that is available and whose conds has an entry under that rule's key that
 * accepts the lowercased unit ids. The conditions and both public methods read the
 * IgPlayerProfile, IgDatabase and IgStats singletons through their i members, so those must be set
 * up before either method is called.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Other code reaches this manager through the IgSingletonClassic base, the same way it reaches the
/// profile and database singletons here.
/// </summary>
class IgGameTipsManager : IgSingletonClassic<IgGameTipsManager>
{
	/// <summary>
	/// Receives the stat ids of the units passed to SelectTips, already lowercased and with null or
	/// empty ids dropped, so conditions compare against lowercase names.
	/// </summary>
	public delegate bool Condition( string[] units );

	/// <summary>
	/// One selection rule, keyed in mda by a name that tip conds refer to; SelectTips applies the
	/// first matching rule it reaches.
	/// </summary>
	private class MDA
	{
		/// <summary>
		/// Either a lowercase mission ident compared exactly, "*" to match any mission (including a
		/// null one), or "*skirmish" to match only missions whose skirmish flag is set.
		/// </summary>
		public string mission;
		/// <summary>
		/// Left at its zero default, the rule matches any pack; otherwise it must equal the
		/// mission's pack.
		/// </summary>
		public IgDatabase.MissionPack.Ident pack;
		/// <summary>
		/// Bitmask of difficulty bits built from the CASUAL/EASY/NORMAL/HARD constants below; a
		/// rule matches if it shares any bit with the requested difficulty.
		/// </summary>
		public int diff;
		/// <summary>
		/// Bitmask over START/CONT/EXIT/DEFEAT/SURRENDER; a rule matches if it shares any bit with
		/// the caller's action value.
		/// </summary>
		public int action;
		/// <summary>
		/// When true and the rule yields no tips, SelectTips keeps scanning later rules instead of
		/// stopping.
		/// </summary>
		public bool nextIfEmpty;
	}

	/// <summary>
	/// A tip plus its per-rule conditions; a tip only appears for rules whose key is present in
	/// conds.
	/// </summary>
	public class TC : IgGameTips
	{
		/// <summary>
		/// If a matching exclusive tip is reached, it replaces every tip gathered so far for that
		/// rule and no later tip is checked.
		/// </summary>
		public bool exclusive;
		/// <summary>
		/// Keys are mda rule names; the value decides, from the unit ids, whether the tip is
		/// offered under that rule.
		/// </summary>
		public Dictionary<string, Condition> conds;
	}

	/// <summary>
	/// Action flags are single bits so callers can combine them and rules can list several with |.
	/// </summary>
	public static readonly int START = 1;
	public static readonly int CONT = 2;
	public static readonly int EXIT = 4;
	public static readonly int DEFEAT = 8;
	/// <summary>
	/// Equals 22, so it carries bit 16 plus the CONT (2) and EXIT (4) bits; a call with SURRENDER
	/// therefore also matches rules that accept CONT or EXIT, and a rule listing SURRENDER also
	/// accepts CONT or EXIT calls.
	/// </summary>
	public static readonly int SURRENDER = 2 + 4 + 16;

	/// <summary>
	/// Each difficulty becomes one bit at its enum index, matching the shift SelectTips applies to
	/// the requested difficulty.
	/// </summary>
	private static readonly int CASUAL = 1 << (int) IgMissionDifficulty.CASUAL;
	private static readonly int EASY = 1 << (int) IgMissionDifficulty.EASY;
	private static readonly int NORMAL = 1 << (int) IgMissionDifficulty.NORMAL;
	private static readonly int HARD = 1 << (int) IgMissionDifficulty.HARD;
	/// <summary>
	/// Sets bits 0 through 27, so it matches any action flag and any difficulty whose enum index is
	/// below 28.
	/// </summary>
	private static readonly int ANY = 0x0FFFFFFF;

	/// <summary>
	/// Rule table scanned by SelectTips; the rule reached first that fits the call decides which
	/// conds key is used. The "other" rule matches any mission, pack, difficulty and action, so it
	/// serves as the fallback whenever no more specific rule is reached first. Which rule wins
	/// therefore depends on the order in which the dictionary enumerates its entries. The
	/// soma_defeat rule sets nextIfEmpty, so if none of its tips qualify the scan goes on to later
	/// rules.
	/// </summary>
	readonly Dictionary<string, MDA> mda = new Dictionary<string, MDA>()
	{
		{ "tutor1_st_cn", new MDA() { mission="tutor", diff=ANY, action=START | CONT } },
		{ "tutor1_ex",    new MDA() { mission="tutor", diff=ANY, action=EXIT } },

		{ "tutor2_ex",    new MDA() { mission="tutor_a", diff=ANY, action=EXIT } },

		{ "tutor3_ex",    new MDA() { mission="tutor_b", diff=ANY, action=EXIT } },

		{ "mini1",        new MDA() { mission="mini1", diff=ANY, action=ANY } },
		{ "mini2",        new MDA() { mission="mini2", diff=ANY, action=ANY } },
		{ "mini3",        new MDA() { mission="mini3", diff=ANY, action=ANY } },
		{ "mini4",        new MDA() { mission="mini4", diff=ANY, action=ANY } },
		{ "mini5",        new MDA() { mission="mini5", diff=ANY, action=ANY } },
		{ "mini6",        new MDA() { mission="mini6", diff=ANY, action=ANY } },
		{ "mini7",        new MDA() { mission="mini7", diff=ANY, action=ANY } },
		{ "mini8",        new MDA() { mission="mini8", diff=ANY, action=ANY } },
		{ "mini9",        new MDA() { mission="mini9", diff=ANY, action=ANY } },
		{ "mini10",       new MDA() { mission="mini10", diff=ANY, action=ANY } },

		{ "eldedex1_easy_st", new MDA() { mission="eldedex1", diff=EASY | CASUAL, action=START } },
		{ "eldedex1_easy_cn", new MDA() { mission="eldedex1", diff=EASY | CASUAL, action=CONT } },
		{ "eldedex1_easy_ex", new MDA() { mission="eldedex1", diff=EASY | CASUAL, action=EXIT } },

		{ "eldedex2_easy_st_ex", new MDA() { mission="eldedex2", diff=EASY | CASUAL, action=START | EXIT } },
		{ "eldedex2_easy_cn", new MDA() { mission="eldedex2", diff=EASY | CASUAL, action=CONT } },

		{ "eldedex1_norm_st_ex", new MDA() { mission="eldedex1", diff=NORMAL | HARD, action=START | EXIT } },

		{ "eldedex3_easy_st_ex", new MDA() { mission="eldedex3", diff=EASY | CASUAL, action=START | EXIT } },
		{ "eldedex3_easy_cn", new MDA() { mission="eldedex3", diff=EASY | CASUAL, action=CONT } },

		{ "eldedex4_easy_st_ex", new MDA() { mission="eldedex4", diff=EASY | CASUAL, action=START | EXIT } },
		{ "eldedex4_easy_cn", new MDA() { mission="eldedex4", diff=EASY | CASUAL, action=CONT } },

		{ "eldedex5_easy_st_ex", new MDA() { mission="eldedex5", diff=EASY | CASUAL, action=START | EXIT } },

		{ "kndr1_easy_st", new MDA() { mission="kndr1", diff=EASY | CASUAL, action=START } },

		{ "soma1_easy_st", new MDA() { mission="soma1", diff=EASY | CASUAL, action=START } },

		{ "soma_defeat",   new MDA() { mission="*", pack=IgDatabase.MissionPack.Ident.SOMA, diff=ANY, action=DEFEAT | SURRENDER, nextIfEmpty=true } },

		{ "skirmish_st",  new MDA() { mission="*skirmish", diff=ANY, action=START } },

		{ "other", new MDA() { mission="*", diff=ANY, action=ANY } }
	};

	/// <summary>
	/// Candidate tips in the order SelectTips returns them. Most unit-specific conditions test
	/// whether a lowercase stat id is in the units list, while isAvailable checks the installed
	/// character using the mixed-case id passed to the profile as written. Condition lambdas can
	/// also read stats counters, such as BoughtItemsCount() &lt;= 2 or DefeatsCount() &gt;= 2. For
	/// tips 78 and 79, a soma_defeat match shows each tip only when the count of SOMA defeats is
	/// exactly 1 or 2, while the "other" rule shows it once the count has reached that value.
	/// </summary>
	public readonly TC[] tips =
	{
		new TC() { id = IgLocTag.TIP_ON_LOAD_1, icon = "S_KNIFE",
			conds = new Dictionary<string, Condition>()
			{
				{ "tutor1_ex",		TRUE },
				{ "mini1",			TRUE },
				{ "eldedex1_easy_ex",	(u) => Array.IndexOf( u, "cha_assault_1" ) != -1 },
				{ "eldedex2_easy_cn",	TRUE },
				{ "eldedex1_norm_st_ex",(u) => Array.IndexOf( u, "cha_assault_1" ) != -1 },
				{ "eldedex5_easy_st_ex",(u) => Array.IndexOf( u, "cha_assault_1" ) != -1 },
				{ "other",			TRUE }
			},
			isAvailable = () => IsCharacterAvailable( "CHA_Assault_1" )
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_2, icon = "S_GUARDIAN",
			conds = new Dictionary<string, Condition>()
			{
				{ "tutor1_ex",			TRUE },
				{ "mini2",				TRUE },
				{ "eldedex1_easy_cn",		TRUE },
				{ "eldedex2_easy_st_ex",	(u) => Array.IndexOf( u, "cha_assault_1" ) != -1 },
				{ "eldedex1_norm_st_ex",	(u) => Array.IndexOf( u, "cha_assault_1" ) != -1 },
				{ "eldedex5_easy_st_ex",	(u) => Array.IndexOf( u, "cha_assault_1" ) != -1 },
				{ "other",				TRUE }
			},
			isAvailable = () => IsCharacterAvailable( "CHA_Assault_1" )
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_3, icon = "S_GRENADE",
			conds = new Dictionary<string, Condition>()
			{
				{ "tutor3_ex", TRUE },
				{ "mini3", TRUE },
				{ "eldedex1_easy_ex", (u) => Array.IndexOf( u, "cha_grenade_1" ) != -1 },
				{ "eldedex2_easy_cn", TRUE },
				{ "eldedex1_norm_st_ex", (u) => Array.IndexOf( u, "cha_grenade_1" ) != -1 },
				{ "eldedex5_easy_st_ex", (u) => Array.IndexOf( u, "cha_grenade_1" ) != -1 },
				{ "other", TRUE },
			},
			isAvailable = () => IsCharacterAvailable( "CHA_Grenade_1" )
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_4, icon = "S_LANDMINE",
			conds = new Dictionary<string, Condition>()
			{
				{ "tutor3_ex", TRUE },
				{ "mini4", TRUE },
				{ "eldedex1_easy_cn", TRUE },
				{ "eldedex2_easy_st_ex", (u) => Array.IndexOf( u, "cha_grenade_1" ) != -1 },
				{ "eldedex1_norm_st_ex", (u) => Array.IndexOf( u, "cha_grenade_1" ) != -1 },
				{ "eldedex5_easy_st_ex", (u) => Array.IndexOf( u, "cha_grenade_1" ) != -1 },
				{ "other", TRUE },
			},
			isAvailable = () => IsCharacterAvailable( "CHA_Grenade_1" )
		},


		new TC() { id = IgLocTag.TIP_ON_LOAD_5, icon = "S_BULLETSTORM",
			conds = new Dictionary<string, Condition>()
			{
				{ "tutor2_ex", TRUE },
				{ "mini5", TRUE },
				{ "eldedex1_easy_ex", (u) => Array.IndexOf( u, "cha_machinegun_1" ) != -1 },
				{ "eldedex2_easy_cn", TRUE },
				{ "eldedex1_norm_st_ex", (u) => Array.IndexOf( u, "cha_machinegun_1" ) != -1 },
				{ "eldedex5_easy_st_ex", (u) => Array.IndexOf( u, "cha_machinegun_1" ) != -1 },
				{ "other", TRUE },
			},
			isAvailable = () => IsCharacterAvailable( "CHA_Machinegun_1" )
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_6, icon = "S_SIEGE",
			conds = new Dictionary<string, Condition>()
			{
				{ "tutor2_ex", TRUE },
				{ "mini6", TRUE },
				{ "eldedex2_easy_st_ex", (u) => Array.IndexOf( u, "cha_machinegun_1" ) != -1 },
				{ "eldedex1_norm_st_ex", (u) => Array.IndexOf( u, "cha_machinegun_1" ) != -1 },
				{ "eldedex5_easy_st_ex", (u) => Array.IndexOf( u, "cha_machinegun_1" ) != -1 },
				{ "other", TRUE },
			},
			isAvailable = () => IsCharacterAvailable( "CHA_Machinegun_1" )
		},


		new TC() { id = IgLocTag.TIP_ON_LOAD_7, icon = "S_ACID",
			conds = new Dictionary<string, Condition>()
			{
				{ "tutor2_ex", TRUE },
				{ "mini7", TRUE },
				{ "eldedex1_easy_ex", (u) => Array.IndexOf( u, "cha_scout_1" ) != -1 },
				{ "eldedex2_easy_cn", TRUE },
				{ "eldedex1_norm_st_ex", (u) => Array.IndexOf( u, "cha_scout_1" ) != -1 },
				{ "eldedex5_easy_st_ex", (u) => Array.IndexOf( u, "cha_scout_1" ) != -1 },
				{ "other", TRUE },
			},
			isAvailable = () => IsCharacterAvailable( "CHA_Scout_1" )
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_8, icon = "S_SMOKE",
			conds = new Dictionary<string, Condition>()
			{
				{ "tutor2_ex", TRUE },
				{ "mini8", TRUE },
				{ "eldedex2_easy_st_ex", (u) => Array.IndexOf( u, "cha_scout_1" ) != -1 },
				{ "eldedex1_norm_st_ex", (u) => Array.IndexOf( u, "cha_scout_1" ) != -1 },
				{ "eldedex5_easy_st_ex", (u) => Array.IndexOf( u, "cha_scout_1" ) != -1 },
				{ "other", TRUE },
			},
			isAvailable = () => IsCharacterAvailable( "CHA_Scout_1" )
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_9, icon = "S_CHARM",
			conds = new Dictionary<string, Condition>()
			{
				{ "eldedex1_easy_ex", (u) => Array.IndexOf( u, "cha_scout_2" ) != -1 },
				{ "eldedex1_norm_st_ex", (u) => Array.IndexOf( u, "cha_scout_2" ) != -1 },
				{ "eldedex5_easy_st_ex", (u) => Array.IndexOf( u, "cha_scout_2" ) != -1 },
				{ "other", TRUE }
			},
			isAvailable = () => IsCharacterAvailable( "CHA_Scout_2" )
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_10, icon = "S_STUNMASS",
			conds = new Dictionary<string, Condition>()
			{
				{ "eldedex2_easy_st_ex", (u) => Array.IndexOf( u, "cha_scout_2" ) != -1 },
				{ "eldedex1_norm_st_ex", (u) => Array.IndexOf( u, "cha_scout_2" ) != -1 },
				{ "eldedex5_easy_st_ex", (u) => Array.IndexOf( u, "cha_scout_2" ) != -1 },
				{ "other", TRUE }
			},
			isAvailable = () => IsCharacterAvailable( "CHA_Scout_2" )
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_11, icon = "S_BLIND",
			conds = new Dictionary<string, Condition>()
			{
				{ "mini9", TRUE },
				{ "eldedex1_easy_ex", (u) => Array.IndexOf( u, "cha_sniper_1" ) != -1 },
				{ "eldedex2_easy_cn", TRUE },
				{ "eldedex1_norm_st_ex", (u) => Array.IndexOf( u, "cha_sniper_1" ) != -1 },
				{ "eldedex5_easy_st_ex", (u) => Array.IndexOf( u, "cha_sniper_1" ) != -1 },
				{ "other", TRUE }
			},
			isAvailable = () => IsCharacterAvailable( "CHA_Sniper_1" )
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_12, icon = "S_SPRINT",
			conds = new Dictionary<string, Condition>()
			{
				{ "mini10", TRUE },
				{ "eldedex1_easy_cn", TRUE },
				{ "eldedex2_easy_st_ex", (u) => Array.IndexOf( u, "cha_sniper_1" ) != -1 },
				{ "eldedex1_norm_st_ex", (u) => Array.IndexOf( u, "cha_sniper_1" ) != -1 },
				{ "eldedex5_easy_st_ex", (u) => Array.IndexOf( u, "cha_sniper_1" ) != -1 },
				{ "other", TRUE }
			},
			isAvailable = () => IsCharacterAvailable( "CHA_Sniper_1" )
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_13, icon = "S_WORKUP",
			conds = new Dictionary<string, Condition>()
			{
				{ "eldedex1_easy_ex", (u) => Array.IndexOf( u, "cha_machinegun_2" ) != -1 },
				{ "eldedex1_norm_st_ex", (u) => Array.IndexOf( u, "cha_machinegun_2" ) != -1 },
				{ "eldedex5_easy_st_ex", (u) => Array.IndexOf( u, "cha_machinegun_2" ) != -1 },
				{ "other", TRUE }
			},
			isAvailable = () => IsCharacterAvailable( "CHA_Machinegun_2" )
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_14, icon = "S_ROBBERY",
			conds = new Dictionary<string, Condition>()
			{
				{ "eldedex2_easy_st_ex", (u) => Array.IndexOf( u, "cha_machinegun_2" ) != -1 },
				{ "eldedex1_norm_st_ex", (u) => Array.IndexOf( u, "cha_machinegun_2" ) != -1 },
				{ "eldedex5_easy_st_ex", (u) => Array.IndexOf( u, "cha_machinegun_2" ) != -1 },
				{ "other", TRUE }
			},
			isAvailable = () => IsCharacterAvailable( "CHA_Machinegun_2" )
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_15, icon = "INVENTORY",
			conds = new Dictionary<string, Condition>()
			{
				{ "eldedex1_easy_cn", TRUE },
				{ "eldedex1_norm_st_ex", (u) => BoughtItemsCount() <= 2 },
				{ "eldedex3_easy_st_ex", TRUE },
				{ "eldedex3_easy_cn", TRUE },
				{ "eldedex4_easy_st_ex", (u) => BoughtItemsCount() <= 2 },
				{ "other", TRUE }
			},
			isAvailable = () => !IgUnitUpgradeHelper.levelsUpgradeMode
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_61, icon = "UPGRADE",
			conds = new Dictionary<string, Condition>()
			{
				{ "eldedex2_easy_st_ex", (u) => DefeatsCount() >= 2 },
				{ "eldedex1_norm_st_ex", (u) => DefeatsCount() >= 2 },
				{ "eldedex3_easy_st_ex", (u) => DefeatsCount() >= 2 },
				{ "eldedex4_easy_st_ex", (u) => DefeatsCount() >= 2 },
				{ "eldedex5_easy_st_ex", (u) => DefeatsCount() >= 2 },
				{ "other", TRUE }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_16, icon = "CHEST_BROWN",
			conds = new Dictionary<string, Condition>()
			{
				{ "eldedex1_norm_st_ex", TRUE },
				{ "eldedex3_easy_st_ex", (u) => IgSingletonClassic<IgPlayerProfile>.i.IsFullLoot },
				{ "eldedex3_easy_cn", TRUE },
				{ "eldedex5_easy_st_ex", (u) => IgSingletonClassic<IgPlayerProfile>.i.IsFullLoot },
				{ "other", TRUE }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_17, icon = "CHEST_GREEN",
			conds = new Dictionary<string, Condition>()
			{
				{ "eldedex3_easy_st_ex", (u) => IgSingletonClassic<IgPlayerProfile>.i.IsFullLoot },
				{ "eldedex3_easy_cn", TRUE },
				{ "eldedex5_easy_st_ex", (u) => IgSingletonClassic<IgPlayerProfile>.i.IsFullLoot },
				{ "other", TRUE }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_18, icon = "CHEST_GOLD",
			conds = new Dictionary<string, Condition>()
			{
				{ "eldedex3_easy_st_ex", (u) => IgSingletonClassic<IgPlayerProfile>.i.IsFullLoot },
				{ "eldedex3_easy_cn", TRUE },
				{ "eldedex5_easy_st_ex", (u) => IgSingletonClassic<IgPlayerProfile>.i.IsFullLoot },
				{ "other", TRUE }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_28, icon = "TIP_ON_LOAD_28",
			conds = new Dictionary<string, Condition>()
			{
				{ "eldedex4_easy_st_ex", TRUE },
				{ "eldedex4_easy_cn", TRUE },
				{ "other", TRUE }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_68, icon = "TIP_ON_LOAD_68",
			conds = new Dictionary<string, Condition>()
			{
				{ "eldedex4_easy_st_ex", TRUE },
				{ "eldedex4_easy_cn", TRUE },
				{ "other", TRUE }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_44, icon = "ZOOM",
			conds = new Dictionary<string, Condition>()
			{
				{ "eldedex3_easy_cn", TRUE },
				{ "eldedex4_easy_st_ex", TRUE },
				{ "eldedex4_easy_cn", TRUE },
				{ "eldedex5_easy_st_ex", TRUE },
				{ "other", TRUE }
			},
			isAvailable = () => true
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_54, exclusive = true, icon = "TIPS_TUTOR", type = IgGameTips.Type.Big,
			conds = new Dictionary<string, Condition>()
			{
				{ "tutor1_st_cn", TRUE }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_57, exclusive = true, icon = "TIPS_ELDEDEX", type = IgGameTips.Type.Big,
			conds = new Dictionary<string, Condition>()
			{
				{ "eldedex1_easy_st", TRUE }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_58, exclusive = true, icon = "TIPS_KNDR", type = IgGameTips.Type.Big,
			conds = new Dictionary<string, Condition>()
			{
				{ "kndr1_easy_st", TRUE }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_62, icon = "TIP_ON_LOAD_62",
			conds = new Dictionary<string, Condition>()
			{
				{ "eldedex3_easy_st_ex", TRUE },
				{ "other", TRUE },
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_63, icon = "TIP_ON_LOAD_63",
			conds = new Dictionary<string, Condition>()
			{
				{ "eldedex4_easy_st_ex", TRUE },
				{ "other", TRUE },
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_64, icon = "TIP_ON_LOAD_64",
			conds = new Dictionary<string, Condition>()
			{
				{ "eldedex4_easy_st_ex", TRUE },
				{ "other", TRUE },
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_65, icon = "CHEST_GOLD",
			conds = new Dictionary<string, Condition>()
			{
				{ "eldedex4_easy_st_ex", TRUE },
				{ "other", TRUE }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_69, icon = "TIP_ON_LOAD_69",
			conds = new Dictionary<string, Condition>()
			{
				{ "eldedex1_easy_st", TRUE },
				{ "eldedex1_easy_ex", TRUE },
				{ "eldedex1_norm_st_ex", TRUE },
				{ "other", TRUE }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_70, icon = "TIP_ON_LOAD_70",
			conds = new Dictionary<string, Condition>()
			{
				{ "skirmish_st", TRUE }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_78, icon = "TIP_ON_LOAD_78",
			conds = new Dictionary<string, Condition>()
			{
				{ "soma_defeat", (u) => CountSomaDefeats() == 1 },
				{ "other", (u) => CountSomaDefeats() >= 1 }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_79, icon = "TIP_ON_LOAD_79",
			conds = new Dictionary<string, Condition>()
			{
				{ "soma_defeat", (u) => CountSomaDefeats() == 2 },
				{ "other", (u) => CountSomaDefeats() >= 2 }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_80, exclusive = true, icon = "TIPS_SOMA", type = IgGameTips.Type.Big,  // <== S.O.M.A. First Starts
			isAvailable = () => IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled( "CHA_Sniper_2" )
				&& IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackInstalledAndBought( IgDatabase.MissionPack.Ident.SOMA ),
			conds = new Dictionary<string, Condition>()
			{
				{ "soma1_easy_st", TRUE }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_81, icon = "I_PAPERBACK",  // <== paperback
			isAvailable = () => IgSingletonClassic<IgDatabase>.i.IsShopItemAvailable( "i_paperback" ),
			conds = new Dictionary<string, Condition>()
			{
				{ "other", TRUE }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_82, icon = "I_BINOC",  // <== binoculars
			isAvailable = () => IgSingletonClassic<IgDatabase>.i.IsShopItemAvailable( "i_binoc" ),
			conds = new Dictionary<string, Condition>()
			{
				{ "other", TRUE }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_83, icon = "TIP_ON_LOAD_83",
			isAvailable = () => IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackInstalledAndBought( IgDatabase.MissionPack.Ident.SOMA ),
			conds = new Dictionary<string, Condition>()
			{
				{ "other", TRUE }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_84, icon = "TIP_ON_LOAD_84",
			isAvailable = () => IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackInstalledAndBought( IgDatabase.MissionPack.Ident.SOMA ),
			conds = new Dictionary<string, Condition>()
			{
				{ "other", TRUE }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_85, icon = "TIP_ON_LOAD_85",
			isAvailable = () => IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackInstalledAndBought( IgDatabase.MissionPack.Ident.SOMA ),
			conds = new Dictionary<string, Condition>()
			{
				{ "other", TRUE }
			}
		},

		new TC() { id = IgLocTag.TIP_ON_LOAD_87, icon = "TIP_ON_LOAD_87",
			isAvailable = () => false,
			conds = new Dictionary<string, Condition>()
			{
				{ "other", TRUE }
			}
		},

		new TC() { type = IgGameTips.Type.Items,
			conds = new Dictionary<string, Condition>()
			{
				{ "other", TRUE }
			},
			isAvailable = () => IgUnitUpgradeHelper.levelsUpgradeMode
		},
	};

	/// <summary>
	/// A character counts as available only if the profile reports it installed and it is not
	/// blocked by missions; the stat id is passed through unchanged.
	/// </summary>
	static bool IsCharacterAvailable( string statId )
	{
		return IgSingletonClassic <IgPlayerProfile>.i.IsCharacterInstalled( statId )
			&& !IgSingletonClassic <IgPlayerProfile>.i.IsUnitBlockedByMissions( statId );
	}

	/// <summary>
	/// Sums count over every mission entry that is not a victory and belongs to the SOMA pack;
	/// unlike DefeatsCount, surrendered entries are included.
	/// </summary>
	static int CountSomaDefeats()
	{
		IgStats.MissionEntry[] ee = IgStats.i.common.missions;
		// The pack is stored as an int in the stats entry, hence the cast of the enum for
		// comparison.
		return (from m in ee where !m.victory && m.pack == (int) IgDatabase.MissionPack.Ident.SOMA select m.count).Sum();
	}

	/// <summary>
	/// Shared condition for tips that should appear whenever their rule matches, regardless of
	/// units.
	/// </summary>
	static private bool TRUE( string[] units ) { return true; }

	/// <summary>
	/// Returns the tips for the first rule that fits the call, or an empty array if none fits or,
	/// for a nextIfEmpty rule, if no rule yields tips.
	/// </summary>
	public IgGameTips[] SelectTips( IgDatabase.Mission _mission, IgMissionDifficulty _diff, int _action, IgUnitDesc[] _units )
	{
		// Lowercased so it can be compared with the lowercase mission names in mda; a null mission
		// becomes an empty string, which only the "*" rules can match.
		string mission = _mission == null ? string.Empty : _mission.ident.ToLower();
		// NONE is used when there is no mission or the mission has no pack, so only rules with the
		// default pack value, or one equal to NONE, can match.
		IgDatabase.MissionPack.Ident pack = _mission == null || _mission.pack == null ? IgDatabase.MissionPack.Ident.NONE : _mission.pack.ident;
		// Builds the lowercase id list the conditions test, skipping null units and units with
		// null or empty stat ids.
		string[] units = new string[0];
		if( _units != null )
			for( int i = 0; i < _units.Length; i++ )
				if( _units[i] != null && !string.IsNullOrEmpty( _units[i].statId ) )
					IgUtils.ArrayAppend( ref units, _units[i].statId.ToLower() );

		// Turns the difficulty into the same one-bit form as the rule masks; for example, an enum
		// index of 2 gives 4, which matches a rule only if its diff mask has bit 4 set.
		int diff = 1 << (int) _diff;
		IgGameTips[] tips_ = new IgGameTips[0];

		// Rules are tried one at a time; a rule that fits stops the scan unless it is nextIfEmpty
		// and produced nothing.
		foreach( KeyValuePair<string, MDA> mda_pair in mda )
		{
			MDA mda = mda_pair.Value;
			// && binds tighter than ||, so the skirmish test is one alternative on its own and
			// requires a non-null mission with skirmish set.
			if( mda.mission == "*" || mda.mission == mission || mda.mission == "*skirmish" && _mission != null && _mission.skirmish )
				if( mda.pack == 0 || mda.pack == pack )
					if( ( mda.diff & diff ) != 0 && ( mda.action & _action ) != 0 )
					{
						// Tips are examined in array order, so non-exclusive results keep the
						// order of the tips array.
						foreach( TC tip in tips )
							if( tip.isAvailable() )
							{
								Condition cond;
								// A tip with no entry for this rule's key is skipped, even when
								// the tip is available.
								if( tip.conds.TryGetValue( mda_pair.Key, out cond ) && cond( units ) )
								{
									if( tip.exclusive )
									{
										// Discards tips gathered earlier under this rule so the
										// exclusive tip is shown alone.
										tips_ = new IgGameTips[] { tip };
										break;
									}
									else
										IgUtils.ArrayAppend( ref tips_, tip );
								}
							}

						// Ends the scan after the first fitting rule unless it asked to fall
						// through and found nothing; the fallthrough leaves tips_ empty, so later
						// rules start fresh.
						if( !mda.nextIfEmpty || tips_.Length > 0 )
							break;
					}
		}
		// Empty when no rule fits, including when the action value shares no bit with any rule.
		return tips_;
	}

	/// <summary>
	/// Moves one randomly chosen element from listFrom to the end of listTo; both arrays are
	/// replaced through ref. listFrom must not be empty, and the callers check that before calling.
	/// </summary>
	static void MoveRandomElement<T>( ref T[] listFrom, ref T[] listTo )
	{
		// The returned value is used as an index into listFrom.
		int rnd = IgMath.RandomItem <T> ( listFrom );
		IgUtils.ArrayAppend <T> ( ref listTo, listFrom[ rnd ] );
		// Removal comes after the append, so the element is read before its slot is gone.
		IgUtils.ArrayRemoveAt <T> ( ref listFrom, rnd );
	}

	/// <summary>
	/// Returns up to count distinct shop item ids, taken at random from two groups. Ids go into the
	/// first group if the profile's IsViewShopItem check is true or if they are only on the
	/// profile's bought list; other available items go into the second group.
	/// </summary>
	public string[] SelectSkillIcons( int count )
	{
		var iconsForViewAndBought = new HashSet <string> ();
		var iconsForViewOnly = new HashSet <string> ();

		foreach( IgDatabase.ShopItem shopItem in IgSingletonClassic <IgDatabase>.i.AllShopItems )
		{
			// Only entries that are items and currently available are considered.
			if( !shopItem.IsItem() || !shopItem.IsAvailable() )
				continue;

			if( IgSingletonClassic <IgPlayerProfile>.i.IsViewShopItem( shopItem.id, false ) )
			{
				if( !iconsForViewAndBought.Contains( shopItem.id ) )
					iconsForViewAndBought.Add( shopItem.id );
			}
			else if( !iconsForViewOnly.Contains( shopItem.id ) )
				iconsForViewOnly.Add( shopItem.id );
		}

		// Bought ids join the first group only if neither group already holds them, so an id
		// already sorted into the second group stays there.
		foreach( string buySkillId in IgSingletonClassic <IgPlayerProfile>.i.GetListShopItems() )
		{
			IgDatabase.ShopItem shopItem = IgSingletonClassic <IgDatabase>.i.FindShopItemById( buySkillId );
			// Bought ids with no shop entry, or that are not items or not available, are ignored.
			if( shopItem == null || !shopItem.IsItem() || !shopItem.IsAvailable() )
				continue;

			if( !iconsForViewAndBought.Contains( buySkillId ) && !iconsForViewOnly.Contains( buySkillId ) )
				iconsForViewAndBought.Add( buySkillId );
		}

		string[] arrAndBought = iconsForViewAndBought.ToArray();
		string[] arrOnly = iconsForViewOnly.ToArray();

		// Reserves enough picks from the first group to leave room for the whole second group, but
		// at least 2. For example, count 5 with 4 ids in the second group gives max(2, 1) = 2
		// first-group picks and then 3 from the second group. With only 1 second-group id it gives
		// 4, then 1.
		int forViewCount = Mathf.Max( 2, count - arrOnly.Length );
		string[] retval = new string[0];
		// Also capped by count, so count 1 yields a single id even though forViewCount is at least
		// 2; a count of zero or less returns an empty array.
		while( retval.Length < forViewCount && retval.Length < count && arrAndBought.Length > 0 )
			MoveRandomElement <string> ( ref arrAndBought, ref retval );

		// Fills what is left from the second group. The first group is not revisited, so the
		// result can be shorter than count when the second group runs out.
		while( retval.Length < count && arrOnly.Length > 0 )
			MoveRandomElement <string> ( ref arrOnly, ref retval );

		return retval;
	}

	/// <summary>
	/// Total count over mission entries that are neither victories nor surrenders.
	/// </summary>
	static int DefeatsCount()
	{
		int defeats = 0;
		foreach( IgStats.MissionEntry m in IgStats.i.common.missions.Where( x => !x.victory && !x.surrender ) )
			defeats += m.count;
		return defeats;
	}

	/// <summary>
	/// Adds up the count of every purchase entry, so repeat purchases of one item each add to the
	/// total.
	/// </summary>
	static int BoughtItemsCount()
	{
		int count = 0;
		foreach( IgStats.ItemPurchaseEntry ip in IgStats.i.common.boughtItems )
			count += ip.count;
		return count;
	}

	/// <summary>
	/// Number of completed challenges, taken as the length of the profile's completeChallenges
	/// array.
	/// </summary>
	static int ChallengesCount()
	{
		return IgSingletonClassic <IgPlayerProfile>.i.completeChallenges.Length;
	}
}
