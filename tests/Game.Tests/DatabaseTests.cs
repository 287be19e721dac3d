using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xunit;

public class DatabaseTests : GameTest
{
	// Data/Gamedata.json is decrypted, decoded and read into the tables, with the references between them joined
	[Fact]
	public void GameDataLoadsIntoTheTables()
	{
		IgDatabase db = IgSingletonClassic<IgDatabase>.i;

		IgDatabase.Stat assault = db.GetStatById("CHA_Assault_1");
		Assert.Equal(IgUnit.Class.Assault, assault.clas);
		Assert.Equal(10, assault.health);
		Assert.Equal("p_assault_rifle", assault.primary_skill.id);
		Assert.Equal(new string[] { "w_assault_rifle", "", "", "b_assault" }, assault.resources.ammunition);
		// Per-difficulty arrays are indexed through IgMissionDifficultyIndex, hence the double
		// cast.
		Assert.Equal(16f, db.GetStatById("ENM_BanditHood").visibility_range[(int)(IgMissionDifficultyIndex)IgMissionDifficulty.HARD]);

		IgDatabase.Skill landmine = db.FindSkill("s_landmine");
		Assert.Equal((int)(IgDatabase.Skill.Target.Cell | IgDatabase.Skill.Target.Self), landmine.target);
		Assert.Equal("p_mine_explosion", landmine.drop_object.on_activate.id);

		IgDatabase.Mission second = db.GetMissionByIdentificator("ELDEDEX_2");
		Assert.Equal("ELDEDEX_1", second.prev.ident);
		Assert.Equal(IgDatabase.MissionPack.Ident.ELDEDEX, second.pack.ident);
		// Same, not Equal: the scene lookup returns the mission object held in the table.
		Assert.Same(second, db.GetMissionBySceneName("eldedex_mission_2", null));
		Assert.Equal(0.3f, db.GetMissionVariables(second.ident).reward_bonus_hard);

		// two packs of an item are filled up to three
		Assert.Equal(3, db.FindShopItemById("i_medikit_1").packs.Count);
		Assert.Equal(IgDatabase.LootType.Money, db.GetLootByIndex("money").type);
		Assert.Equal("i_medikit_1", db.GetLootByIndex("chest_wood").items.Find(i => i.chance == 30).id);
	}

	// Each mission script of the build (but the framework's Ig classes and the test scenes) has the mission of its
	// scene, named after it, in a pack, with its name and about texts; each dialog id it names (its own or its bases' string constants, through its GetNovellDialog where it builds them)
	// is a dialog of Data/Novell whose phrases have their texts
	[Fact]
	public void EachMissionScriptHasItsMissionTextsAndDialogs()
	{
		IgLocalization loc = IgLocalization.i;
		// Scripts of test scenes, which have no missions.
		string[] others = { "CameraTest", "OverdrawTest", "Empty" };
		IgNovell.i.UpdateTalkersForGame();
		foreach (Type type in typeof(IgMissionScript).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(IgMissionScript))
			&& !t.IsAbstract && !t.Name.StartsWith("Ig") && !others.Contains(t.Name)))
		{
			IgDatabase.Mission mission = IgDatabase.i.GetMissionBySceneName(type.Name, null);
			Assert.True(mission != null && mission.pack != null, type.Name);
			Assert.NotEqual(mission.locName, loc.GetString(mission.GetNameTag()));
			Assert.NotEqual(mission.locAbout, loc.GetString(mission.GetAboutTag()));
			// Optional: a script without a non-public GetNovellDialog has its strings taken as
			// full dialog ids.
			MethodInfo novell = type.GetMethod("GetNovellDialog", BindingFlags.Instance | BindingFlags.NonPublic);
			// No constructor runs, so GetNovellDialog must build its id without fields set at
			// construction or on wake.
			object script = RuntimeHelpers.GetUninitializedObject(type);
			// Walks the bases up to, but not into, IgMissionScript, whose own strings are not
			// scanned.
			for (Type t = type; t != typeof(IgMissionScript); t = t.BaseType)
			{
				foreach (string s in Strings(t))
				{
					bool part = novell != null && Regex.IsMatch(s, @"^dialog\d+$");
					string id = part ? (string)novell.Invoke(script, new object[] { s }) : s;
					// Only strings ending in "_dialog" and digits are dialog ids; every other
					// constant is passed over.
					if (!Regex.IsMatch(id, @"_dialog\d+$"))
						continue;
					IgNovell.NovellDialog dialog = IgNovell.i.FindDialog(id);
					Assert.True(dialog != null, id);
					foreach (IgNovell.DialogNode node in dialog.MakeRandomDialog())
						Assert.NotEqual(node.tag, loc.GetString(new IgLocalizationTag(node.tag)));
				}
			}
		}
	}

	// The string constants that the methods of a type and of its nested (coroutine) classes load (ldstr)
	static IEnumerable<string> Strings(Type type)
	{
		const BindingFlags all = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static
			| BindingFlags.Public | BindingFlags.NonPublic;
		foreach (Type t in type.GetNestedTypes(all).Append(type))
		{
			foreach (MethodBase method in t.GetMethods(all).Concat<MethodBase>(t.GetConstructors(all)))
			{
				// Methods without a body give no IL and are scanned as empty.
				byte[] il = method.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
				// i + 4 < Length keeps the four token bytes after the opcode inside the array.
				for (int i = 0; i + 4 < il.Length; ++i)
				{
					string s = null;
					try
					{
						// An ldstr is opcode 0x72 followed by a four-byte little-endian token
						// whose high byte 0x70 marks a user string; every byte is tested, so
						// operand bytes of other instructions can match too.
						if (il[i] == 0x72 && il[i + 4] == 0x70)
							s = t.Module.ResolveString(BitConverter.ToInt32(il, i + 1));
					}
					catch (ArgumentException)
					{
					}
					if (s != null)
						yield return s;
				}
			}
		}
	}

	// Each id that a script names for a lookup of the data has its entry: the skills it creates or lays, the stats of
	// the speakers of the dialogs and of the tutorial's dummies, the chests, the items it gives
	[Fact]
	public void IdsTheScriptsLookUpExist()
	{
		IgDatabase db = IgSingletonClassic<IgDatabase>.i;
		foreach (string id in new[] { "w_flameturret_1", "mine", "kndr_mine", "i_beartrap_all", "w_eldedex_boss_machinegun_rf",
			"p_kor_boss_nova", "p_kor_boss_nova_effect", "p_kor_boss_difficulty_normal", "p_kor_boss_difficulty_hard",
			"p_sam_boss_difficulty_normal", "p_sam_boss_difficulty_hard", "i_stimulator" })
			Assert.True(db.FindSkill(id) != null, id);
		// Only the ENM_ talkers are expected to have stats.
		foreach (string id in System.Array.FindAll(IgNovell.otherTalkers, t => t.StartsWith("ENM_")))
			Assert.True(db.GetStatById(id) != null, id);
		Assert.NotNull(db.GetStatById("ENM_Dummy"));
		// The tutorial's chest id comes from the general variables, not from a literal.
		foreach (string id in new[] { db.GetGeneralVariables().chest_tutorial, "chest_brown", "chest_green", "chest_gold" })
			Assert.True(db.GetLootByIndex(id) != null, id);
		foreach (string id in new[] { "i_adrenaline", "i_stimulator", "i_armorshard", "i_medikit_1", IgDatabase.ShopItem.i_phoenix })
			Assert.True(db.FindShopItemById(id) != null, id);
	}
}
