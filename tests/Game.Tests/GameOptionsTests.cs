using Xunit;

public class GameOptionsTests : GameTest
{
	[Fact]
	public void StoredOptionsComeBackInTheNextRun()
	{
		IgGameOptions options = IgGameOptions.i;
		options.musicVolume = 3;
		options.vibrationEnabled = false;
		options.language = "FRENCH";
		options.animationSpeed = 1;
		options.Save();

		NextRun();
		IgGameOptions loaded = IgGameOptions.i;
		// The next run loads a new instance from the store.
		Assert.NotSame(options, loaded);
		Assert.Equal(3, loaded.musicVolume);
		Assert.False(loaded.vibrationEnabled);
		Assert.Equal("FRENCH", loaded.language);
		Assert.Equal(1, loaded.animationSpeed);
		// sfxVolume was never set, so it keeps its default of 10.
		Assert.Equal(10, loaded.sfxVolume);
	}
}
