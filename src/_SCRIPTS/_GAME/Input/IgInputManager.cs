using UnityEngine;

// The game's actions on keys, and the filter a tutorial puts on them
public class IgInputManager : IgInputManagerAbstract
{
	public enum FilterMode
	{
		EnableButtons,		// every key works
		EnableBackButton,	// only the back key
		DisableButtons		// no key
	}

	public static FilterMode filterMode = FilterMode.EnableButtons;

	protected override Binding[] CreateBindings()
	{
		return new Binding[]
		{
			new Binding("End Turn",					KeyCode.Space,			KeyCode.JoystickButton7),
			new Binding("Move",						KeyCode.Return,			KeyCode.JoystickButton0),
			new Binding("Move Left",				KeyCode.LeftArrow,		KeyCode.None),
			new Binding("Move Right",				KeyCode.RightArrow,		KeyCode.None),
			new Binding("Move Forward",				KeyCode.UpArrow,		KeyCode.None),
			new Binding("Move Backward",			KeyCode.DownArrow,		KeyCode.None),
			new Binding("Unit 1",					KeyCode.Alpha1,			KeyCode.None),
			new Binding("Unit 2",					KeyCode.Alpha2,			KeyCode.None),
			new Binding("Unit 3",					KeyCode.Alpha3,			KeyCode.None),
			new Binding("Switch Unit",				KeyCode.Tab,			KeyCode.JoystickButton4),
			new Binding("Next Enemy",				KeyCode.E,				KeyCode.JoystickButton5),
			new Binding("Prev Enemy",				KeyCode.Q,				KeyCode.None),
			new Binding("Attack",					KeyCode.F,				KeyCode.JoystickButton2),
			new Binding("Attack A",					KeyCode.R,				KeyCode.JoystickButton3),
			new Binding("Attack B",					KeyCode.T,				KeyCode.None),
			new Binding("Resurrect",				KeyCode.Y,				KeyCode.None),
			new Binding("Unit Info",				KeyCode.I,				KeyCode.JoystickButton6),
			new Binding("Enemy Info",				KeyCode.O,				KeyCode.None),
			new Binding("Shop",						KeyCode.B,				KeyCode.None),
			new Binding("Show_Hide Items Panel",	KeyCode.V,				KeyCode.None),
			new Binding("Next Item",				KeyCode.X,				KeyCode.None),
			new Binding("Prev Item",				KeyCode.Z,				KeyCode.None),
			new Binding("Use Item",					KeyCode.C,				KeyCode.JoystickButton1),
			new Binding("Use Item 1",				KeyCode.F1,				KeyCode.None),
			new Binding("Use Item 2",				KeyCode.F2,				KeyCode.None),
			new Binding("Use Item 3",				KeyCode.F3,				KeyCode.None),
			new Binding("Use Item 4",				KeyCode.F4,				KeyCode.None),
			new Binding("Interaction",				KeyCode.G,				KeyCode.None),
			new Binding("Camera Left",				KeyCode.A,				KeyCode.None),
			new Binding("Camera Right",				KeyCode.D,				KeyCode.None),
			new Binding("Camera Forward",			KeyCode.W,				KeyCode.None),
			new Binding("Camera Backward",			KeyCode.S,				KeyCode.None),
			new Binding("Camera Rotate Left",		KeyCode.Comma,			KeyCode.None),
			new Binding("Camera Rotate Right",		KeyCode.Period,			KeyCode.None),
			new Binding("Camera Rotate Mouse",		KeyCode.Mouse2,			KeyCode.None),
		};
	}

	public override bool IsKeysBlocked(bool escape)
	{
		switch (filterMode)
		{
			case FilterMode.DisableButtons:
				return true;
			case FilterMode.EnableBackButton:
				return !escape;
		}
		return false;
	}

	// The picture drawn on the tutorial's key in place of the key's name: a name starting with '_' is drawn on
	// the long key; null for a key shown by its name
	public string GetKeyIcon(KeyID key)
	{
		switch (key.code)
		{
			case KeyCode.UpArrow:		return "arrow_up";
			case KeyCode.DownArrow:		return "arrow_down";
			case KeyCode.LeftArrow:		return "arrow_left";
			case KeyCode.RightArrow:	return "arrow_right";
			case KeyCode.Space:			return "_space";
			case KeyCode.Return:		return "_enter";
			case KeyCode.Tab:			return "_tab";
			case KeyCode.Backspace:		return "_backspace";
		}
		return null;
	}
}
