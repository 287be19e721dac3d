using System;
using System.Reflection;
using UI4;
using UnityEngine;
using UnityEngine.UI;

// Builders of the small views the scenes hold (EZ GUI objects and uGUI buttons), the fields a scene sets, and the
// player's presses: EZ GUI input goes through UIManager to the control, a uGUI button through its onClick
public static class Views
{
	// The scene's GUI manager (IgGUIInputHelper wires its control only when there is one)
	public static IgGUIManager GuiManager()
	{
		return new GameObject("GUI").AddComponent<IgGUIManager>();
	}

	// The uGUI screens' event system
	public static EventSystemExtensions EventSystem()
	{
		return new GameObject("EventSystem").AddComponent<EventSystemExtensions>();
	}

	public static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		// Without a parent the object stays at the scene root.
		if (parent != null)
			child.transform.parent = parent.transform;
		return child;
	}

	public static T Child<T>(GameObject parent, string name) where T : Component
	{
		return Child(parent, name).AddComponent<T>();
	}

	// A text with its localization
	public static IgLocalized Label(GameObject parent, string name)
	{
		GameObject label = Child(parent, name);
		label.AddComponent<SpriteText>();
		return label.AddComponent<IgLocalized>();
	}

	public static string Text(Component label)
	{
		return label.GetComponent<SpriteText>().Text;
	}

	// An EZ GUI button with the game's input helper
	public static IgGUIInputHelper Button(GameObject parent, string name)
	{
		GameObject button = Child(parent, name);
		button.AddComponent<UIButton>();
		return button.AddComponent<IgGUIInputHelper>();
	}

	// A uGUI button with the game's extension
	public static ButtonExtension UButton(GameObject parent, string name)
	{
		GameObject button = Child(parent, name);
		button.AddComponent<Button>();
		return button.AddComponent<ButtonExtension>();
	}

	// A paged text (IgListText) with its scroll list, its line and page-mark prefabs (under an inactive holder)
	public static IgListText ListText(GameObject parent, string name)
	{
		GameObject holder = new GameObject("Prefabs");
		// Objects under an inactive holder do not wake or show, so the line and page-mark prefabs
		// stay out of the scene.
		holder.SetActive(false);
		GameObject line = Child(holder, "Line");
		line.AddComponent<UIListItemContainer>();
		Child<SpriteText>(line, "_text");
		GameObject punct = Child(holder, "Punct");
		punct.AddComponent<UIStateToggleBtn>();
		IgListText text = Child<IgListText>(parent, name);
		text.list = Child<UIScrollList>(text.gameObject, "Scroll");
		text.prefabContainer = line;
		text.prefabPunct = punct;
		text.punctContainer = Child<UIPanel>(text.gameObject, "Puncts");
		return text;
	}

	// The player taps an EZ GUI control (press and release over it)
	public static bool Tap(Component control)
	{
		// Takes either the control itself or any component on the control's object, such as its
		// input helper.
		return UIManager.instance.Tap(control as IUIObject ?? control.GetComponent<IUIObject>());
	}

	// One pointer event of the player on an EZ GUI control
	public static bool Send(Component control, POINTER_INFO.INPUT_EVENT evt)
	{
		return UIManager.instance.Send(control as IUIObject ?? control.GetComponent<IUIObject>(), evt);
	}

	// The player clicks a uGUI button
	public static void Click(ButtonExtension button)
	{
		((Button)button.button).onClick.Invoke();
	}

	// Gives each view field of a component (public or [SerializeField], not set yet) its own child object of the field's
	// type, named after the field: panels, texts, sprites, buttons, plain objects
	public static T Fill<T>(T view) where T : MonoBehaviour
	{
		// Walks from the concrete type up to, but not including, MonoBehaviour, so Unity's own
		// fields are never filled. DeclaredOnly lists each field once, and base-class private
		// fields are reached on their own level.
		for (Type t = view.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
					continue;
				// The cast puts Unity's null check in use, so a destroyed object counts as unset
				// and gets a fresh child.
				if (field.GetValue(view) as UnityEngine.Object != null)
					continue;
				GameObject parent = view.gameObject;
				Type type = field.FieldType;
				object value = null;
				if (type == typeof(GameObject))
					value = Child(parent, field.Name);
				else if (type == typeof(IgGUIInputHelper))
					value = Button(parent, field.Name);
				else if (type == typeof(IgLocalized))
					value = Label(parent, field.Name);
				else if (typeof(UIPanelBase).IsAssignableFrom(type) || typeof(SpriteRoot).IsAssignableFrom(type) || type == typeof(SpriteText)
					|| type == typeof(UIButton) || type == typeof(ParticleSystem) || type == typeof(UIProgressBar) || type == typeof(IgAutoSetupIcon)
					|| type == typeof(UIScrollList))
					value = Child(parent, field.Name).AddComponent(type);
				// Fields of any other type, such as numbers, strings or lists, are left untouched.
				if (value != null)
					field.SetValue(view, value);
			}
		}
		return view;
	}

	// A field as the scene sets it ([SerializeField] private ones included)
	public static void Set(object target, string name, object value)
	{
		Field(target.GetType(), name).SetValue(target, value);
	}

	public static T Get<T>(object target, string name)
	{
		return (T)Field(target.GetType(), name).GetValue(target);
	}

	static FieldInfo Field(Type type, string name)
	{
		// GetField does not return private fields declared on a base class, so each base type is
		// searched in turn.
		for (Type t = type; t != null; t = t.BaseType)
		{
			FieldInfo field = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (field != null)
				return field;
		}
		// An unknown field name throws here rather than passing silently.
		throw new ArgumentException(type + " has no field " + name);
	}

	// Frames for a period of game time
	public static void Run(float seconds)
	{
		// Rounds up, so 0.5 seconds at 0.02-second frames is 25 frames and 0.51 seconds is 26.
		EngineHost.RunFrames(Mathf.CeilToInt(seconds / EngineHost.frameTime));
	}
}
