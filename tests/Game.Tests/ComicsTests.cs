using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ComicsTests : GameTest
{
	// The comics viewer as the main menu scene holds it: its panel with the text, the skip area over the pictures,
	// the previous, pause and next buttons (the pause icon has a "play" and a "pause" frame), and the picture prefab
	// (an animated frame holding its sprite)
	static IgComics Comics()
	{
		Views.GuiManager();
		GameObject holder = new GameObject("Prefabs");
		// The holder stays inactive, so the picture prefab and its Animation never play in the
		// scene; only the copies the comics make count as pictures.
		holder.SetActive(false);
		GameObject picture = Views.Child(holder, "Picture");
		picture.AddComponent<Animation>();
		Views.Child<SimpleSprite>(picture, "Sprite");

		GameObject root = new GameObject("Comics");
		// Inactive while its fields are set: IgComics wakes only at the SetActive(true) below,
		// with every reference already in place.
		root.SetActive(false);
		IgComics comics = root.AddComponent<IgComics>();
		// Every child added to the panel here must be matched by the number Pictures subtracts.
		UIPanel panel = Views.Child<UIPanel>(root, "Panel");
		Views.Set(comics, "picturePrefab", picture);
		Views.Set(comics, "panel", panel);
		Views.Set(comics, "text", Views.Child<SpriteText>(panel.gameObject, "Text"));
		Views.Set(comics, "skipControl", Views.Child<IgInvisibleControl>(panel.gameObject, "Skip"));
		Views.Set(comics, "prevButton", Views.Button(panel.gameObject, "Prev"));
		IgGUIInputHelper pause = Views.Button(panel.gameObject, "Pause");
		Views.Set(comics, "pauseButton", pause);
		Views.Set(comics, "nextButton", Views.Button(panel.gameObject, "Next"));
		PackedSprite icon = Views.Child<PackedSprite>(pause.gameObject, "Icon");
		// The order counts: index 0 shows while playing and index 1 while paused, as the pause
		// test checks through CurAnimIndex.
		icon.States = new TextureAnim[] { new TextureAnim("play"), new TextureAnim("pause") };
		Views.Set(comics, "pauseButtonIcon", icon);
		root.SetActive(true);
		return comics;
	}

	static string Text(IgComics comics)
	{
		return Views.Get<SpriteText>(comics, "text").Text;
	}

	static IgGUIInputHelper Button(IgComics comics, string name)
	{
		return Views.Get<IgGUIInputHelper>(comics, name);
	}

	static int Pictures(IgComics comics)
	{
		// the panel holds its text and four controls besides the pictures
		return Views.Get<UIPanel>(comics, "panel").transform.childCount - 5;
	}

	// The comics of the main menu: the pages play picture by picture with their texts; the player skips ahead, goes
	// back a page, and at the first page back again leaves the comics
	[Fact]
	public void ComicsPlayPageByPageAsThePlayerLeafs()
	{
		IgComics comics = Comics();
		// One frame lets the viewer start before any pages are shown.
		EngineHost.RunFrames(1);
		int finished = 0;

		comics.ShowPages(new string[] { "page1", "page2", "page3" }, () => ++finished);
		Views.Run(2f);
		Assert.Equal("Eldedex, the year of the long drought.", Text(comics));
		Assert.Equal(1, Pictures(comics));
		// the text stays as long as it takes to read it
		Views.Run(10f);
		Assert.Equal(1, Pictures(comics));

		// on to the second picture, which waits for the player
		Views.Tap(Button(comics, "nextButton"));
		// page1 has two pictures: this tap brings the second, and the next tap moves to page2,
		// whose first picture replaces both, so the count drops back to 1.
		Views.Run(5f);
		Assert.Equal(2, Pictures(comics));
		Views.Tap(Button(comics, "nextButton"));
		Views.Run(2f);
		Assert.Equal("The bandits took the wells one by one.", Text(comics));
		Assert.Equal(1, Pictures(comics));

		Views.Tap(Button(comics, "prevButton"));
		Views.Run(2f);
		Assert.Equal("Eldedex, the year of the long drought.", Text(comics));
		Assert.Equal(0, finished);
		// "prev" on the first page ends the comics: the callback runs once, the pictures are
		// removed and the panel is hidden.
		Views.Tap(Button(comics, "prevButton"));
		Views.Run(2f);
		Assert.Equal(1, finished);
		Assert.Equal(0, Pictures(comics));
		Assert.False(Views.Get<UIPanel>(comics, "panel").gameObject.activeSelf);
	}

	// The pause button holds the page (its icon shows the pause) until pressed again; a swipe to the left over the
	// pictures goes on like "next"; pages the game data lacks are passed over
	[Fact]
	public void PauseHoldsThePageAndASwipeGoesOn()
	{
		IgComics comics = Comics();
		EngineHost.RunFrames(1);
		PackedSprite icon = Views.Get<PackedSprite>(comics, "pauseButtonIcon");
		int finished = 0;

		// The game data has no "page0", so the first text shown is that of page1.
		comics.ShowPages(new string[] { "page0", "page1" }, () => ++finished);
		Views.Run(2f);
		Assert.Equal("Eldedex, the year of the long drought.", Text(comics));
		Views.Tap(Button(comics, "pauseButton"));
		Assert.Equal(1, icon.CurAnimIndex);
		// Sixty seconds, far beyond the reading time of the first test, and still one picture.
		Views.Run(60f);
		Assert.Equal(1, Pictures(comics));
		// going on, the next picture comes and waits for the player
		Views.Tap(Button(comics, "pauseButton"));
		Assert.Equal(0, icon.CurAnimIndex);
		Views.Run(5f);
		Assert.Equal(2, Pictures(comics));
		Assert.Equal(0, finished);
		IgInvisibleControl skip = Views.Get<IgInvisibleControl>(comics, "skipControl");
		// A drag of 100 to the left with a rise of 10, mostly horizontal.
		Swipe(skip, new Vector3(300, 200, 0), new Vector3(200, 210, 0));
		Views.Run(2f);
		// page1 was the last page, so going on ends the comics.
		Assert.Equal(1, finished);

		// no pages: the comics end at once
		comics.ShowPages(null, () => ++finished);
		// The callback runs inside ShowPages, with no frames run.
		Assert.Equal(2, finished);
	}

	/// <summary>
	/// Two DRAG events on the same control; the swipe is the movement between their device
	/// positions. The control must be an IUIObject, or the cast throws.
	/// </summary>
	static void Swipe(Component control, Vector3 from, Vector3 to)
	{
		foreach (Vector3 at in new[] { from, to })
		{
			POINTER_INFO ptr = new POINTER_INFO();
			ptr.evt = POINTER_INFO.INPUT_EVENT.DRAG;
			ptr.active = true;
			ptr.targetObj = (IUIObject)control;
			ptr.devicePos = at;
			UIManager.instance.Send(ref ptr);
		}
	}
}
