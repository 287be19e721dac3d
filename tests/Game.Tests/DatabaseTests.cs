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
		Assert.Equal(16f, db.GetStatById("ENM_BanditHood").visibility_range[(int)(IgMissionDifficultyIndex)IgMissionDifficulty.HARD]);

		IgDatabase.Skill landmine = db.FindSkill("s_landmine");
		Assert.Equal((int)IgDatabase.Skill.Target.Cell, landmine.target);
		Assert.Equal("p_mine_explosion", landmine.drop_object.on_activate.id);

		IgDatabase.Mission second = db.GetMissionByIdentificator("ELDEDEX_2");
		Assert.Equal("ELDEDEX_1", second.prev.ident);
		Assert.Equal(IgDatabase.MissionPack.Ident.ELDEDEX, second.pack.ident);
		Assert.Same(second, db.GetMissionBySceneName("eldedex_mission_2", null));
		Assert.Equal(0.3f, db.GetMissionVariables(second.ident).reward_bonus_hard);

		// two packs of an item are filled up to three
		Assert.Equal(3, db.FindShopItemById("i_medikit_1").packs.Count);
		Assert.Equal(IgDatabase.LootType.Money, db.GetLootByIndex("money").type);
		Assert.Equal("i_medikit_1", db.GetLootByIndex("chest_wood").items.Find(i => i.chance == 30).id);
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
		foreach (string id in System.Array.FindAll(IgNovell.otherTalkers, t => t.StartsWith("ENM_")))
			Assert.True(db.GetStatById(id) != null, id);
		Assert.NotNull(db.GetStatById("ENM_Dummy"));
		foreach (string id in new[] { db.GetGeneralVariables().chest_tutorial, "chest_brown", "chest_green", "chest_gold" })
			Assert.True(db.GetLootByIndex(id) != null, id);
		foreach (string id in new[] { "i_adrenaline", "i_stimulator", "i_armorshard", "i_medikit_1" })
			Assert.True(db.FindShopItemById(id) != null, id);
	}
}
