using System.Reflection;
using UnityEngine;
using Xunit;

public class LocalizationTests : GameTest
{
	static IgLocalized Label(string tag)
	{
		GameObject go = new GameObject(tag);
		go.AddComponent<SpriteText>();
		IgLocalized label = go.AddComponent<IgLocalized>();
		label.tag = tag;
		return label;
	}

	static string Text(IgLocalized label)
	{
		return label.GetComponent<SpriteText>().text;
	}

	// The options screen's language button: a toggle with a state for each language's icon (set by the button, not by the press),
	// and the label of the language mode
	static UIStateToggleBtn LanguageButton(IgLocalized mode)
	{
		GameObject root = new GameObject("LanguageButton");
		// The root stays inactive while the private mode field is set, so the button's startup on
		// activation already sees the label.
		root.SetActive(false);
		GameObject icon = new GameObject("Icon");
		icon.transform.parent = root.transform;
		UIStateToggleBtn toggle = icon.AddComponent<UIStateToggleBtn>();
		toggle.States = new TextureAnim[] { new TextureAnim("english"), new TextureAnim("russian"), new TextureAnim("french") };
		// Off, so the icon state follows the language the button sets and not the tap.
		toggle.changeStateOnInvoke = false;
		icon.AddComponent<IgGUIInputHelper>();
		IgOptionsLanguageButton button = root.AddComponent<IgOptionsLanguageButton>();
		// GetField gives null if the field is renamed, and SetValue then throws.
		typeof(IgOptionsLanguageButton).GetField("mode", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(button, mode);
		root.SetActive(true);
		return toggle;
	}

	[Fact]
	public void LanguageButtonSwitchesTheLanguageOfOpenTexts()
	{
		new GameObject("GUI").AddComponent<IgGUIManager>();
		IgLocalized play = Label("GUI_MENU_PLAY");
		IgLocalized services = Label("GPGS_ERR_MESS_TITLE");
		// The mode label has no tag of its own; the language button gives it its text.
		IgLocalized mode = Label(null);
		UIStateToggleBtn toggle = LanguageButton(mode);
		EngineHost.RunFrames(1);
		Assert.Equal("Play", Text(play));
		Assert.Equal("Language", Text(mode));
		Assert.Equal("english", toggle.StateName);

		UIManager.instance.Tap(toggle);
		Assert.Equal("RUSSIAN", IgLocalization.i.currentLanguage);
		Assert.Equal("Играть", Text(play));
		Assert.Equal("Язык", Text(mode));
		Assert.Equal("russian", toggle.StateName);
		// a text the language lacks is shown in English
		Assert.Equal("Game services", Text(services));

		// the choice is kept for the next run
		NextRun();
		Assert.Equal("RUSSIAN", IgLocalization.i.currentLanguage);
	}
}
