using System.Collections;
using Xunit;

public class DatabaseHelperTests : GameTest
{
	// A row of the game data as IgDatabase reads it: MiniJSON's table, the object's fields filled by IgDatabaseHelper
	static T Read<T>(string json) where T : new()
	{
		T obj = new T();
		// Tests write JSON with single quotes, swapped for double ones here, so no test text can
		// hold an apostrophe.
		IgDatabaseHelper.ReadObjectFields(obj, (Hashtable)MiniJSON.jsonDecode(json.Replace('\'', '"')));
		return obj;
	}

	[Fact]
	public void CellsAreReadAsTheTypesOfTheirFields()
	{
		// Numbers and bools may come as strings: '1.5' is a float, '1' is true, 0 is false, '4' a
		// constant range curve, and the descriptions split at spaces.
		IgDatabase.Skill skill = Read<IgDatabase.Skill>("{'ID':'frag','zone':'cross','logic':'Panic','target_radius':'1.5','item_character_level':3,"
			+ "'buff':'1','ignore_armor':true,'major_hp':0,'range':'4','skills_desc':'frag_desc frag_hint',"
			+ "'weapon':'cannon','damage_delay':'soon','drop_object':'mine'}");

		Assert.Equal("frag", skill.id);
		Assert.Equal(IgSkill.Zone.Cross, skill.zone);
		Assert.Equal(IgSkill.Logic.Panic, skill.logic);
		Assert.Equal(1.5f, skill.target_radius);
		Assert.Equal(3, skill.item_character_level);
		Assert.True(skill.buff);
		Assert.True(skill.ignore_armor);
		Assert.False(skill.major_hp);
		Assert.Equal(4f, skill.range.Evaluate(null));
		Assert.Equal(new string[] { "frag_desc", "frag_hint" }, skill.skills_desc);
		// cells that can not be read leave their fields as they are
		Assert.Equal(IgSkill.Weapon.Other, skill.weapon);
		Assert.Equal(0f, skill.damage_delay);
		Assert.Null(skill.drop_object);
	}

	[Fact]
	public void EnumMaskCellsAreTheNamesOfTheirFlags()
	{
		// Flag names may be split by spaces, '|' or, below, commas, in any case; a number is taken
		// as the mask itself.
		IgDatabase.Skill skill = Read<IgDatabase.Skill>("{'target':'Enemy Ally','affectUnits':'enemy|neutral','affect_objects':12}");
		Assert.Equal((int)(IgDatabase.Skill.Target.Enemy | IgDatabase.Skill.Target.Ally), skill.target);
		Assert.Equal((int)(IgDatabase.Skill.AffectUnits.Enemy | IgDatabase.Skill.AffectUnits.Neutral), skill.affectUnits);
		Assert.Equal(12, skill.affect_objects);

		IgDatabase.DropObject mine = Read<IgDatabase.DropObject>("{'affected_by_skills':'Mine, Rocket'}");
		Assert.Equal((int)(IgDatabase.Skill.AffectObjects.Mine | IgDatabase.Skill.AffectObjects.Rocket), mine.affected_by_skills);

		// a name that is not a flag spoils the whole cell
		Assert.Equal(0, Read<IgDatabase.Skill>("{'target':'Enemy Tank'}").target);
	}

	[Fact]
	public void DefaultValueFieldsTakeTheDefaultTheirClassDeclares()
	{
		// A missing cell and an unknown name both leave None; only a flag name sets the field,
		// here in lower case.
		Assert.Equal(IgDatabase.DropObject.Target.None, Read<IgDatabase.DropObject>("{'id':'mine'}").remove);
		Assert.Equal(IgDatabase.DropObject.Target.None, Read<IgDatabase.DropObject>("{'id':'mine','remove':'sometimes'}").remove);
		Assert.Equal(IgDatabase.DropObject.Target.Ally, Read<IgDatabase.DropObject>("{'id':'mine','remove':'ally'}").remove);
	}

	[Fact]
	public void SkippedFieldsAreNeverRead()
	{
		// min_team '2' is read as an int; teamList and _team are never read, so teamList keeps its
		// declared three empty slots and the team stays empty.
		IgDatabase.Mission mission = Read<IgDatabase.Mission>("{'ident':'harbour_1','min_team':'2','teamList':'alpha bravo','_team':'alpha'}");

		Assert.Equal("harbour_1", mission.ident);
		Assert.Equal(2, mission.min_team);
		Assert.Equal(new string[3], mission.teamList);
		Assert.False(mission.HasFixedTeam());
		Assert.Empty(mission.team);
	}
}
