using UnityEngine;
using Xunit;

public class CreditsTests : GameTest
{
	// The credits screen as the main menu scene holds it: a back button, the scroll list, its panel and the row styles (a label each)
	static IgCredits MakeCreditsScreen(out UIButton back)
	{
		new GameObject("GUI").AddComponent<IgGUIManager>();

		GameObject screen = new GameObject("Credits");
		// Inactive until its fields are set, so IgCredits wakes with them in place.
		screen.SetActive(false);
		IgCredits credits = screen.AddComponent<IgCredits>();

		back = new GameObject("Back").AddComponent<UIButton>();
		credits.backBnt = back.gameObject.AddComponent<IgGUIInputHelper>();

		// Scales the wait below: frames for four times 5 seconds reach the last row.
		credits.oneTime = 5f;
		credits.list = new GameObject("List").AddComponent<UIScrollList>();
		// Rows of 50 in an area 100 high: two of the four rows show at a time, so the list has to
		// scroll.
		credits.list.viewableArea = new Vector2(400f, 100f);
		credits.backPanel = new GameObject("Panel").AddComponent<UIPanel>();
		credits.otherPanels = new UIPanel[0];
		credits.allStyles = new UIListItemContainer[] { MakeStyle("Title"), MakeStyle("Text") };
		screen.SetActive(true);
		return credits;
	}

	static UIListItemContainer MakeStyle(string name)
	{
		UIListItemContainer style = new GameObject(name).AddComponent<UIListItemContainer>();
		style.height = 50f;
		GameObject label = new GameObject("Label");
		label.transform.parent = style.transform;
		label.AddComponent<SpriteText>();
		label.AddComponent<IgLocalized>();
		return style;
	}

	static void Tap(UIButton button)
	{
		POINTER_INFO ptr = new POINTER_INFO();
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		ptr.targetObj = button;
		ptr.pressObject = button;
		button.OnInput(ref ptr);
	}

	static string RowText(UIScrollList list, int index)
	{
		// true also finds labels on inactive objects.
		return ((UIListItemContainer)list.GetItem(index)).GetComponentInChildren<SpriteText>(true).Text;
	}

	[Fact]
	public void CreditsShowTheRowsOfTheBuildScrollToTheEndAndGoBack()
	{
		IgSingletonClassic<IgGameOptions>.Instantiate();
		IgSingletonClassic<IgLocalization>.Instantiate();
		IgSingletonClassic<IgPlayerProfile>.Instantiate();
		UIButton back;
		IgCredits credits = MakeCreditsScreen(out back);
		bool hidden = false;
		credits.HideCreditsCallBack = () => hidden = true;
		EngineHost.RunFrames(1);

		credits.ShowCredits();
		// A few frames for the rows to be built.
		EngineHost.RunFrames(5);

		// the Google Play row is only for the builds that define UNITY_ANDROID
		Assert.Equal(4, credits.list.Count);
		Assert.Equal("QuataNor", RowText(credits.list, 0));
		Assert.Equal("Made with Unity", RowText(credits.list, 1));
		Assert.Equal("Thank you for playing!", RowText(credits.list, 3));
		// Row items are named after the style they copy, hence StartsWith.
		Assert.StartsWith("Title", credits.list.GetItem(3).gameObject.name);

		// it rolls by itself to the last row, and reaching it completes the achievement for reading the credits (the
		// flag of that achievement is static and only the credits set it: a run of the game sets it once); it stands
		// there a while, then starts again from the top
		for(int frame = 0; frame < 100 && credits.list.ScrollPosition <= 0f; frame++)
			EngineHost.RunFrames(1);
		// 1.2 seconds after it starts moving, it is partway and not yet at the end.
		EngineHost.RunFrames((int)(1.2f / EngineHost.frameTime));
		Assert.InRange(credits.list.ScrollPosition, 0.01f, 0.45f);
		Assert.False(IgAchievementsManager.i.GetAchievementById("ACH_CURIOUS").complete);
		EngineHost.RunFrames((int)(credits.oneTime * 4 / EngineHost.frameTime));
		Assert.Equal(1f, credits.list.ScrollPosition, 3);
		Assert.True(IgAchievementsManager.i.GetAchievementById("ACH_CURIOUS").complete);
		// After 1.5 seconds it still stands at the end; after 3 it is back near the top.
		Views.Run(1.5f);
		Assert.Equal(1f, credits.list.ScrollPosition, 3);
		Views.Run(1.5f);
		Assert.InRange(credits.list.ScrollPosition, 0f, 0.45f);

		Tap(back);
		EngineHost.RunFrames(30);
		Assert.True(hidden);
		// Going back resets the scroll to the top.
		Assert.Equal(0f, credits.list.ScrollPosition);
	}
}
