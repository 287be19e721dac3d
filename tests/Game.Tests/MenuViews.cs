using System;
using UnityEngine;

// The smallest EZ GUI views the main menu scene holds, built as the scene holds them: a GameObject for each panel,
// button, text and icon a view's fields name, under the view's object. A button is an EZ UIButton (or a
// UIStateToggleBtn) with the game's IgGUIInputHelper on it; the player presses it through UIManager, as EZ GUI hands
// a press and release to the control under the pointer.
public static class MenuViews
{
	// The scene services every menu view uses: the GUI manager and the icon manager, and the app without its default
	// start (no statistics session without a profile), as the main menu scene holds them
	public static void SceneServices()
	{
		IgApp.SkipDefaultStart();
		GameObject gui = new GameObject("GUIManager");
		gui.AddComponent<IgGUIManager>();
		gui.AddComponent<IgIconsManager>();
	}

	public static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		if(parent != null)
			child.transform.parent = parent.transform;
		return child;
	}

	// A prefab: not in the scene, it waits under an inactive holder
	public static GameObject Prefab(string name)
	{
		GameObject holder = new GameObject("Prefabs");
		holder.SetActive(false);
		return Child(holder, name);
	}

	public static UIPanel Panel(GameObject parent, string name)
	{
		return Child(parent, name).AddComponent<UIPanel>();
	}

	public static UIPanel[] Panels(GameObject parent, string name)
	{
		return new UIPanel[] { Panel(parent, name) };
	}

	public static IgGUIInputHelper Button(GameObject parent, string name)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<UIButton>();
		return go.AddComponent<IgGUIInputHelper>();
	}

	public static IgGUIInputHelper Toggle(GameObject parent, string name, params string[] states)
	{
		GameObject go = Child(parent, name);
		UIStateToggleBtn toggle = go.AddComponent<UIStateToggleBtn>();
		if(states.Length > 0)
			toggle.states = Array.ConvertAll(states, s => new TextureAnim(s));
		return go.AddComponent<IgGUIInputHelper>();
	}

	public static SpriteText Text(GameObject parent, string name)
	{
		return Child(parent, name).AddComponent<SpriteText>();
	}

	public static IgLocalized Label(GameObject parent, string name)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<SpriteText>();
		return go.AddComponent<IgLocalized>();
	}

	public static IgAutoSetupIcon Icon(GameObject parent, string name)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<PackedSprite>();
		return go.AddComponent<IgAutoSetupIcon>();
	}

	// The player's tap on a button: a press and release over its control
	public static bool Tap(IgGUIInputHelper button)
	{
		return UIManager.instance.Tap(button.Control);
	}

	public static string TextOf(IgLocalized label)
	{
		return label.GetComponent<SpriteText>().Text;
	}

	public static string Loc(IgLocalizationTag tag)
	{
		return IgLocalization.i.GetString(tag);
	}
}
