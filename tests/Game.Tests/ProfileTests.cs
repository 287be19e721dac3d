using System.Reflection;
using UnityEngine;
using Xunit;

public class ProfileTests : GameTest
{
	static IgPlayerProfile StartGame()
	{
		// as IgStartGame.InstantiateProfile makes it
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
		return IgPlayerProfile.i;
	}

	static void SaveToDisk()
	{
		IgPlayerProfile.i.SaveAll();
		// Flush writes the store out so the next run reads it.
		IgDataStore.Flush();
	}

	// Edits the stored profile as a cheater would, bypassing the game
	static void TamperStore(string field, int value)
	{
		IgPlayerProfile.Data data = new IgPlayerProfile.Data();
		Assert.True(IgDataStore.LoadData(IgPlayerProfile.PREFS_KEY, data));
		// The field is private, so reflection writes it straight into the stored data, past the
		// profile's own checks.
		typeof(IgPlayerProfile.Data.SwitchableData).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(data.main, value);
		Assert.True(IgDataStore.SaveData(IgPlayerProfile.PREFS_KEY, data));
		IgDataStore.Flush();
	}

	[Fact]
	public void PlayerProgressIsSavedAndLoadedOnTheNextStart()
	{
		IgPlayerProfile profile = StartGame();
		int start = profile.money;
		Assert.True(profile.wasSuccessLoaded);
		Assert.True(profile.IsTeamEmpty());
		Assert.Equal(3, profile.teamsStored.Length);

		profile.AddMoney(500);
		profile.SpentMoney(120, IgReasonForSpending.PurchaseItem);
		profile.AddGems(25);
		profile.SpentGems(5, IgReasonForSpending.PurchaseItem);
		// A null slot in the team is kept as null through save and load.
		profile.team = new[] { "CHA_Assault_1", null, "CHA_Sniper_1" };
		profile.AddLoot("chest_green");
		SaveToDisk();

		NextRun();
		profile = StartGame();
		Assert.True(profile.wasSuccessLoaded);
		Assert.False(IgPlayerProfile.WasCheatReported());
		// 500 added and 120 spent add 380 coins; 25 gems less 5 leave 20.
		Assert.Equal(start + 380, profile.money);
		Assert.Equal(20, profile.gems);
		Assert.Equal(new[] { "CHA_Assault_1", null, "CHA_Sniper_1" }, profile.team);
		Assert.Equal("chest_green", profile.loot(0));
		Assert.Equal(3, profile.teamsStored.Length);
	}

	[Fact]
	public void TamperedStoreIsReportedAndImpossibleWealthIsWiped()
	{
		IgPlayerProfile profile = StartGame();
		profile.AddMoney(1000);
		profile.AddGems(10);
		SaveToDisk();

		TamperStore("money", 900000);
		NextRun();
		profile = StartGame();
		Assert.True(IgPlayerProfile.WasCheatReported());
		// A report alone keeps the tampered money as loaded.
		Assert.Equal(900000, profile.money);

		TamperStore("gems", 600000000);
		NextRun();
		profile = StartGame();
		Assert.True(profile.wasSuccessLoaded);
		// This gem amount makes the load zero both gems and money.
		Assert.Equal(0, profile.gems);
		Assert.Equal(0, profile.money);
	}

	[Fact]
	public void BrokenStoreIsKeptUntilTheProfileIsReset()
	{
		IgDataStore.SetString(IgPlayerProfile.PREFS_KEY, "not a profile");
		IgPlayerProfile profile = StartGame();
		Assert.False(profile.wasSuccessLoaded);
		profile.AddMoney(100);
		profile.SaveAll();
		// A profile that failed to load leaves the broken store as it is when saved.
		Assert.Equal("not a profile", IgDataStore.GetString(IgPlayerProfile.PREFS_KEY));

		// with no cloud to restore from, the start resets the profile
		IgGameCloud.ResetProfileData();
		IgDataStore.Flush();
		NextRun();
		profile = StartGame();
		Assert.True(profile.wasSuccessLoaded);
		// The reset profile starts from the start coins, plus the 100 added before the reset.
		Assert.Equal(IgDatabase.i.GetGeneralVariables().start_coins_count + 100, profile.money);
	}

	[Fact]
	public void ChangesAreAnnouncedOnceOnTheNextPulse()
	{
		IgPlayerProfile profile = StartGame();
		// Forty frames let the start's own changes be announced before the handler is added.
		EngineHost.RunFrames(40);
		int announced = 0;
		profile.onModify += () => announced++;

		profile.AddMoney(10);
		profile.SetHint(IgPlayerProfile.TutorialHint.TASK_PANEL);
		// Changes are not announced at once; the two above make one announcement on the next pulse
		// and none after.
		Assert.Equal(0, announced);
		EngineHost.RunFrames(40);
		Assert.Equal(1, announced);
		EngineHost.RunFrames(40);
		Assert.Equal(1, announced);
	}

	[Fact]
	public void MoneyAndGemsCannotGoBelowZeroOrBeAddedNegative()
	{
		IgPlayerProfile profile = StartGame();
		profile.AddMoney(100);
		profile.AddGems(3);
		int money = profile.money;
		Assert.Throws<System.ArgumentException>(() => profile.SpentMoney(money + 10, IgReasonForSpending.PurchaseItem));
		Assert.Throws<System.ArgumentException>(() => profile.SpentGems(4, IgReasonForSpending.PurchaseItem));
		Assert.Throws<System.ArgumentException>(() => profile.AddMoney(-10));
		Assert.Throws<System.ArgumentException>(() => profile.SpentMoney(-10, IgReasonForSpending.PurchaseItem));
		// Each refused call throws ArgumentException and leaves the balances as they were.
		Assert.Equal(money, profile.money);
		Assert.Equal(3, profile.gems);
	}
}
