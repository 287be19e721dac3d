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
}
