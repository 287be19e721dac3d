using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// The smallest EZ GUI views the main menu scene holds, built as the scene holds them: a GameObject for each panel,
// button, text and icon a view's fields name, under the view's object. A button is an EZ UIButton (or a
// UIStateToggleBtn) with the game's IgGUIInputHelper on it; the player presses it through UIManager, as EZ GUI hands
// a press and release to the control under the pointer.
public static class MenuViews
{
	// The scene services every menu view uses: the GUI manager and the icon manager, and the app without its default
	// start (no statistics session without a profile), as the main menu scene holds them. The player has seen the
	// tutorial hints of the menu screens (IgGuideDialog tells each once, through the scene's IgGUIDialog).
	public static void SceneServices()
	{
		// Marked before the GUI manager exists, so no menu screen opens a guide dialog over the
		// view under test.
		HintsSeen();
		// Set before any object of the scene starts, so the app skips its default start.
		IgApp.SkipDefaultStart();
		GameObject gui = new GameObject("GUIManager");
		gui.AddComponent<IgGUIManager>();
		gui.AddComponent<IgIconsManager>();
	}

	public static void HintsSeen()
	{
		// A menu screen whose hint is left off this list still shows its guide dialog once.
		IgPlayerProfile.TutorialHint[] hints =
		{
			IgPlayerProfile.TutorialHint.MISSIONS_ABOUT, IgPlayerProfile.TutorialHint.MISSIONS_ELDEDEX_PACK,
			IgPlayerProfile.TutorialHint.MISSIONS_SELECT_COMP, IgPlayerProfile.TutorialHint.MISSIONS_SELECT_NEXT,
			IgPlayerProfile.TutorialHint.UNIT_INFO_CHESTS, IgPlayerProfile.TutorialHint.UNIT_INFO_SHOP,
			IgPlayerProfile.TutorialHint.UNIT_INFO_WORKSHOP, IgPlayerProfile.TutorialHint.TEAM_CAROUSEL,
			IgPlayerProfile.TutorialHint.TEAM_CAROUSEL_FIXED, IgPlayerProfile.TutorialHint.RAR_ITEM
		};
		foreach(IgPlayerProfile.TutorialHint hint in hints)
			IgPlayerProfile.i.SetHint(hint);
	}

	// A prefab: not in the scene, it waits under an inactive holder
	public static GameObject Prefab(string name)
	{
		// Each call makes its own holder. The child is inactive in the hierarchy, so its
		// components do not wake until a copy is made.
		GameObject holder = new GameObject("Prefabs");
		holder.SetActive(false);
		return Views.Child(holder, name);
	}

	public static UIPanel Panel(GameObject parent, string name)
	{
		return Views.Child(parent, name).AddComponent<UIPanel>();
	}

	public static UIPanel[] Panels(GameObject parent, string name)
	{
		// One panel, for view fields that hold an array of panels.
		return new UIPanel[] { Panel(parent, name) };
	}

	public static IgGUIInputHelper Toggle(GameObject parent, string name, params string[] states)
	{
		GameObject go = Views.Child(parent, name);
		UIStateToggleBtn toggle = go.AddComponent<UIStateToggleBtn>();
		// With no states given, the toggle keeps the states it was made with.
		if(states.Length > 0)
			toggle.states = Array.ConvertAll(states, s => new TextureAnim(s));
		return go.AddComponent<IgGUIInputHelper>();
	}

	public static SpriteText Text(GameObject parent, string name)
	{
		return Views.Child(parent, name).AddComponent<SpriteText>();
	}

	public static IgAutoSetupIcon Icon(GameObject parent, string name)
	{
		GameObject go = Views.Child(parent, name);
		go.AddComponent<PackedSprite>();
		return go.AddComponent<IgAutoSetupIcon>();
	}

	// An atlas sprite with a picture (one frame) for each named state
	public static PackedSprite Sprite(GameObject parent, string name, params string[] states)
	{
		PackedSprite sprite = Views.Child(parent, name).AddComponent<PackedSprite>();
		// Each state gets one empty frame, so every named state has a frame to show.
		sprite.States = Array.ConvertAll(states, s => new TextureAnim(s) { spriteFrames = new CSpriteFrame[] { new CSpriteFrame() } });
		sprite.SetSize(100f, 50f);
		return sprite;
	}

	// The fade behind dialogs (IgBackground): a panel with an invisible control catching taps
	public static IgBackground Background()
	{
		GameObject go = new GameObject("Background");
		// Built inactive: Unity holds back Awake and OnEnable until the object is activated, so
		// IgBackground wakes with its panel, its control and permanent = false already in place.
		go.SetActive(false);
		go.AddComponent<UIPanel>();
		go.AddComponent<IgInvisibleControl>();
		IgBackground background = go.AddComponent<IgBackground>();
		background.permanent = false;
		go.SetActive(true);
		return background;
	}

	// The "not enough coins" message a screen holds: the shipped one, under the screen's object
	public static IgNoMoneyMessage NoMoneyMessage(GameObject parent)
	{
		IgNoMoneyMessage message = MessageBoxTests.NoMoneyMessage();
		// Under the screen's object, the message goes with the screen and is found among its
		// children.
		message.transform.parent = parent.transform;
		return message;
	}

	// The player's tap on a button: a press and release over its control
	public static bool Tap(IgGUIInputHelper button)
	{
		// False when the press does not reach the control; Press fails the test on that.
		return UIManager.instance.Tap(button.Control);
	}

	// The player presses a button that is on the screen, and the screen answers for a while (two seconds)
	public static void Press(IgGUIInputHelper button)
	{
		Xunit.Assert.True(Tap(button), button.name + " is not there to press");
		// 60 frames are the two seconds above, at 30 frames a second.
		EngineHost.RunFrames(60);
	}

	public static string TextOf(IgLocalized label)
	{
		return label.GetComponent<SpriteText>().Text;
	}

	public static string Loc(IgLocalizationTag tag)
	{
		return IgLocalization.i.GetString(tag);
	}

	// A part of a view the scene wires to a private field of it, found by the name Fill gives it
	public static T Part<T>(Component view, string name) where T : Component
	{
		// Inactive children count too. With two parts of the same name, the first in hierarchy
		// order wins; with none, null.
		foreach(T part in view.GetComponentsInChildren<T>(true))
		{
			if(part.name == name)
				return part;
		}
		return null;
	}

	// Sets a private [SerializeField] field of a view, as the scene does
	public static void Set(object view, string field, object value)
	{
		// A field name the view's class does not have gives null from GetField, and the call
		// throws.
		view.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(view, value);
	}

	// Wires each view field of a view (public or [SerializeField], on the view's class and its bases) that is still
	// empty to an object of its own under the view's object, named after the field, as a scene wires a view to
	// its parts: panels, buttons (toggles, which the views tap), texts, labels, icons, plain objects, and an object
	// with the component for any other component field. Prefab fields (named so), the view's nested classes and the
	// parts it shares with other views are set by the caller, before.
	public static void Fill(MonoBehaviour view)
	{
		Fill(view, view.gameObject);
	}

	public static void Fill(object view, GameObject root)
	{
		// Stops before MonoBehaviour, so Unity's own fields are left alone. DeclaredOnly reads
		// each class's private fields at that class, since GetFields does not return a base
		// class's private fields.
		for(Type type = view.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
		{
			foreach(FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// Only the fields Unity serializes: public ones or those marked [SerializeField].
				if(!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
					continue;
				// Any name holding "prefab" in any case is skipped, as in "enemyPrefab" or
				// "PrefabRow". A field already set keeps its value, which is why the caller sets
				// shared parts first.
				if(field.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || field.GetValue(view) != null)
					continue;
				object part = Part(field.FieldType, root, field.Name);
				// A type with no rule below (a Transform, an abstract type, a non-component)
				// leaves the field null.
				if(part != null)
					field.SetValue(view, part);
			}
		}
	}

	static object Part(Type type, GameObject root, string name)
	{
		// An array gets one element named after the field: a UIPanel[] basePanels field holds one
		// panel, "basePanels". If the element type has no rule, the field stays null.
		if(type.IsArray)
		{
			object one = Part(type.GetElementType(), root, name);
			if(one == null)
				return null;
			Array array = Array.CreateInstance(type.GetElementType(), 1);
			array.SetValue(one, 0);
			return array;
		}
		if(type == typeof(GameObject))
			return Views.Child(root, name);
		if(type == typeof(UIPanel))
			return Panel(root, name);
		// A toggle serves for any button field, as it is also an EZ button.
		if(type == typeof(IgGUIInputHelper))
			return Toggle(root, name);
		if(type == typeof(SpriteText))
			return Text(root, name);
		if(type == typeof(IgLocalized))
			return Views.Label(root, name);
		if(type == typeof(IgAutoSetupIcon))
			return Icon(root, name);
		// After the specific types above, so they get their own helpers. A GameObject already has
		// its one Transform, and an abstract type cannot be added.
		if(typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform))
			return Views.Child(root, name).AddComponent(type);
		return null;
	}
}
