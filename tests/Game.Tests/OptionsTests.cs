using UnityEngine;
using Xunit;

public class OptionsTests : GameTest
{
	static IgOptionsMenu BuildOptions(params IgOptionsMenu.OptionTab[] tabs)
	{
		MenuViews.SceneServices();
		return MenuScene.Options(tabs);
	}

	static IgOptionsMenu.OptionTab Tab(IgOptionsMenu.OptionState state, params IgOptionsSlider.OPTIONTYPE[] rows)
	{
		return MenuScene.OptionsTab(state, rows);
	}

	// The slider of the option row shown in a tab's list
	static UISlider SliderOf(IgOptionsMenu.OptionTab tab, int row)
	{
		return ((Component)tab.stateList.GetItem(row)).GetComponentInChildren<UISlider>();
	}

	// The player drags the slider's knob by a distance along it and lets go over the slider
	static void DragKnob(UISlider slider, float distance)
	{
		UIScrollKnob knob = slider.GetKnob();
		// The drag carries the knob as both target and press object, so the slider takes it as a
		// drag of its pressed knob.
		UIManager.instance.Send(knob, POINTER_INFO.INPUT_EVENT.PRESS);
		POINTER_INFO drag = new POINTER_INFO();
		drag.evt = POINTER_INFO.INPUT_EVENT.DRAG;
		drag.targetObj = knob;
		drag.pressObject = knob;
		drag.inputDelta = new Vector3(distance, 0f, 0f);
		UIManager.instance.Send(ref drag);
		UIManager.instance.Send(slider, POINTER_INFO.INPUT_EVENT.RELEASE);
	}

	// Options from the main menu: the screen shows the general tab with its rows set from the stored options; the
	// music slider changes the volume as it moves; the back button hides the screen, saves the options and tells
	// the menu it closed
	[Fact]
	public void OptionsScreenSetsAndSavesTheMusicVolume()
	{
		// A stored volume of 5 shows as slider value 0.5.
		IgGameOptions.i.musicVolume = 5;
		IgOptionsMenu.OptionTab general = Tab(IgOptionsMenu.OptionState.GENERAL, IgOptionsSlider.OPTIONTYPE.MUSIC);
		IgOptionsMenu menu = BuildOptions(general);
		EngineHost.RunFrames(2);
		// A built menu stays hidden until ShowOptions.
		Assert.False(menu.generalPanels[0].gameObject.activeSelf);

		bool closed = false;
		menu.onClose += () => closed = true;
		menu.ShowOptions();
		EngineHost.RunFrames(30);
		Assert.True(menu.IsShow);
		Assert.Equal(IgOptionsMenu.OptionState.GENERAL, menu.currentState);
		Assert.Equal(1, general.stateList.Count);
		UISlider music = SliderOf(general, 0);
		Assert.Equal(0.5f, music.Value, 3);

		DragKnob(music, 30f);
		// Here 30 units of drag move the value by 0.3, from 0.5 to 0.8, which is volume 8.
		Assert.Equal(8, IgGameOptions.i.musicVolume);

		Assert.True(MenuViews.Tap(menu.backBtn));
		EngineHost.RunFrames(30);
		Assert.False(menu.IsShow);
		Assert.True(closed);
		Assert.False(menu.generalPanels[0].gameObject.activeSelf);

		// The new run reloads the options, so 8 shows the back button saved them.
		NextRun();
		Assert.Equal(8, IgGameOptions.i.musicVolume);
	}

	// The tabs switch the shown option list; a row the device lacks (iCloud here: no cloud service) is left out;
	// the infographics slider turned off turns off every overlay option, which the overlay rows follow, and it is kept
	[Fact]
	public void TabsSwitchListsAndInfographicsOffTurnsEveryOverlayOff()
	{
		IgOptionsMenu.OptionTab general = Tab(IgOptionsMenu.OptionState.GENERAL, IgOptionsSlider.OPTIONTYPE.MUSIC, IgOptionsSlider.OPTIONTYPE.ICLOUD);
		IgOptionsMenu.OptionTab game = Tab(IgOptionsMenu.OptionState.GAME, IgOptionsSlider.OPTIONTYPE.INFO, IgOptionsSlider.OPTIONTYPE.TEAM_WALK);
		IgOptionsMenu menu = BuildOptions(general, game);
		EngineHost.RunFrames(2);
		menu.ShowOptions();
		EngineHost.RunFrames(30);
		// Two rows were asked for, but the cloud row is left out, leaving one.
		Assert.Equal(1, general.stateList.Count);
		Assert.True(general.statePanels[0].gameObject.activeSelf);
		Assert.False(game.statePanels[0].gameObject.activeSelf);

		Assert.True(MenuViews.Tap(game.tabButton));
		EngineHost.RunFrames(30);
		Assert.Equal(IgOptionsMenu.OptionState.GAME, menu.currentState);
		Assert.True(game.tabButton.Tap);
		Assert.False(general.tabButton.Tap);
		Assert.False(general.statePanels[0].gameObject.activeSelf);
		Assert.True(game.statePanels[0].gameObject.activeSelf);
		UISlider info = SliderOf(game, 0);
		UISlider walk = SliderOf(game, 1);
		Assert.Equal(1f, info.Value);
		Assert.Equal(1f, walk.Value);

		// A drag of -100 takes the slider to zero from any start.
		DragKnob(info, -100f);
		IgGameOptions options = IgGameOptions.i;
		Assert.Equal(0, options.showInfographics);
		Assert.False(options.showAllyWalkRadius);
		Assert.False(options.showEnemyAttackRange);
		Assert.False(options.showUnitBars);
		// The walk row was not touched; it follows the overlay options the infographics slider
		// turned off.
		Assert.Equal(0f, walk.Value);

		MenuViews.Tap(menu.backBtn);
		EngineHost.RunFrames(30);
		NextRun();
		Assert.Equal(0, IgGameOptions.i.showInfographics);
		Assert.False(IgGameOptions.i.showAllyWalkRadius);
	}
}
