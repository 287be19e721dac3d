using System;
using System.Collections;
using UnityEngine;

// Key bindings of the game's actions (IgInputManager names them): each action has a keyboard key and a joystick
// button that the player may change; the bindings are kept in PlayerPrefs.
public abstract class IgInputManagerAbstract : IgSingletonClassic<IgInputManager>
{
	public enum PressKeyMode
	{
		KEYBOARD,
		JOYSTICK,
		ANY
	}

	// A key or a joystick button
	public struct KeyID
	{
		public static readonly KeyID empty = new KeyID(KeyCode.None);

		public readonly KeyCode code;

		public KeyID(KeyCode code)
		{
			this.code = code;
		}

		public bool isEmpty
		{
			get { return code == KeyCode.None; }
		}

		public bool isJoystick
		{
			get { return IsJoystickKey(code); }
		}
	}

	// The keys of one binding as they are at the moment it is asked for
	public class AssignableKey
	{
		public KeyCode key;
		public KeyCode joystick;

		public AssignableKey(KeyCode key) : this(key, KeyCode.None)
		{
		}

		public AssignableKey(KeyCode key, KeyCode joystick)
		{
			this.key = key;
			this.joystick = joystick;
		}

		public KeyID keyID
		{
			get { return new KeyID(key); }
		}
	}

	// A binding as the options screen shows it: the action's id, its localization tag and the names of its keys
	public class InputKeyInfo
	{
		public string id;
		public string tag;
		public string key;
		public string joystick;
	}

	protected class Binding
	{
		public readonly string id;
		public readonly string tag;
		public readonly KeyCode defaultKey;
		public readonly KeyCode defaultJoystick;
		public KeyCode key;
		public KeyCode joystick;

		public Binding(string id, KeyCode defaultKey, KeyCode defaultJoystick)
		{
			this.id = id;
			tag = "GUI_KEY_" + id.ToUpper().Replace(' ', '_');
			this.defaultKey = key = defaultKey;
			this.defaultJoystick = joystick = defaultJoystick;
		}

		public bool IsDefault
		{
			get { return key == defaultKey && joystick == defaultJoystick; }
		}
	}

	const string storePrefix = "INPUT_";

	readonly Binding[] bindings;

	static KeyCode[] allKeys;

	protected IgInputManagerAbstract()
	{
		bindings = CreateBindings();
		Load();
	}

	// The game's actions with their default keys
	protected abstract Binding[] CreateBindings();

	// Whether the keys are switched off for now (Escape: the back key)
	public abstract bool IsKeysBlocked(bool escape);

	Binding Find(string id)
	{
		return Array.Find(bindings, b => b.id == id);
	}

	#region Keys state

	public bool GetButton(string id)
	{
		if (IsKeysBlocked(false))
			return false;
		Binding b = Find(id);
		return b != null && (IsKey(b.key) || IsKey(b.joystick));
	}

	public bool GetButtonDown(string id)
	{
		if (IsKeysBlocked(false))
			return false;
		Binding b = Find(id);
		return b != null && (IsKeyDown(b.key) || IsKeyDown(b.joystick));
	}

	public bool GetEscapeDown()
	{
		return !IsKeysBlocked(true) && Input.GetKeyDown(KeyCode.Escape);
	}

	public AssignableKey GetButtonKey(string id)
	{
		Binding b = Find(id);
		return b == null ? null : new AssignableKey(b.key, b.joystick);
	}

	public bool CheckAssignableKey(AssignableKey key, bool down)
	{
		if (key == null)
			return false;
		return down ? IsKeyDown(key.key) || IsKeyDown(key.joystick) : IsKey(key.key) || IsKey(key.joystick);
	}

	public KeyID GetPressedKey()
	{
		return GetPressedKey(null, PressKeyMode.ANY);
	}

	// The key pressed in this frame; the pointer buttons of the GUI (Mouse0, Mouse1) do not count, nor, when a key
	// is being chosen for an action (a mode other than ANY), the back key
	public KeyID GetPressedKey(KeyID[] except, PressKeyMode mode)
	{
		if (IsKeysBlocked(false))
			return KeyID.empty;
		if (allKeys == null)
			allKeys = (KeyCode[])Enum.GetValues(typeof(KeyCode));
		foreach (KeyCode code in allKeys)
		{
			if (code == KeyCode.None || code == KeyCode.Mouse0 || code == KeyCode.Mouse1)
				continue;
			if (mode != PressKeyMode.ANY && code == KeyCode.Escape)
				continue;
			if (mode == PressKeyMode.KEYBOARD && IsJoystickKey(code))
				continue;
			if (mode == PressKeyMode.JOYSTICK && !IsJoystickKey(code))
				continue;
			if (except != null && Array.Exists(except, k => k.code == code))
				continue;
			if (Input.GetKeyDown(code))
				return new KeyID(code);
		}
		return KeyID.empty;
	}

	static bool IsKey(KeyCode code)
	{
		return code != KeyCode.None && Input.GetKey(code);
	}

	static bool IsKeyDown(KeyCode code)
	{
		return code != KeyCode.None && Input.GetKeyDown(code);
	}

	static bool IsJoystickKey(KeyCode code)
	{
		return code.ToString().StartsWith("Joystick");
	}

	#endregion

	#region Bindings

	public InputKeyInfo[] GetKeysInfo()
	{
		var infos = new InputKeyInfo[bindings.Length];
		for (int i = 0; i < bindings.Length; i++)
		{
			Binding b = bindings[i];
			infos[i] = new InputKeyInfo()
			{
				id = b.id,
				tag = b.tag,
				key = GetKeyCodeString(new KeyID(b.key)),
				joystick = GetKeyCodeString(new KeyID(b.joystick))
			};
		}
		return infos;
	}

	// Gives the action the key (empty: no key); an action that had the key before loses it
	public void ChangeButton(string id, KeyID key, bool joystick)
	{
		Binding b = Find(id);
		if (b == null)
			return;
		if (!key.isEmpty)
		{
			foreach (Binding other in bindings)
			{
				if (other == b)
					continue;
				if (joystick && other.joystick == key.code)
					other.joystick = KeyCode.None;
				if (!joystick && other.key == key.code)
					other.key = KeyCode.None;
			}
		}
		if (joystick)
			b.joystick = key.code;
		else
			b.key = key.code;
	}

	public bool IsDefaultKeys()
	{
		return Array.TrueForAll(bindings, b => b.IsDefault);
	}

	public void SetDefaultKeys()
	{
		foreach (Binding b in bindings)
		{
			b.key = b.defaultKey;
			b.joystick = b.defaultJoystick;
		}
	}

	void Load()
	{
		foreach (Binding b in bindings)
		{
			b.key = LoadKey(storePrefix + b.id + "_KEY", b.key);
			b.joystick = LoadKey(storePrefix + b.id + "_JOYSTICK", b.joystick);
		}
	}

	static KeyCode LoadKey(string prefsKey, KeyCode def)
	{
		if (!PlayerPrefs.HasKey(prefsKey))
			return def;
		KeyCode code;
		return Enum.TryParse(PlayerPrefs.GetString(prefsKey), out code) ? code : def;
	}

	public void Save()
	{
		foreach (Binding b in bindings)
		{
			PlayerPrefs.SetString(storePrefix + b.id + "_KEY", b.key.ToString());
			PlayerPrefs.SetString(storePrefix + b.id + "_JOYSTICK", b.joystick.ToString());
		}
		PlayerPrefs.Save();
	}

	#endregion

	#region Key names

	static IgLocalizationTag KeyCodeTag(KeyCode code)
	{
		return new IgLocalizationTag("KEY_" + code.ToString().ToUpper());
	}

	// The name of the key to show: its localized name if the texts have one, else its own
	public static string GetKeyCodeString(KeyID key)
	{
		if (key.isEmpty)
			return string.Empty;
		IgLocalizationTag tag = KeyCodeTag(key.code);
		if (IgSingletonClassic<IgLocalization>.isInstantiated && IgSingletonClassic<IgLocalization>.i.IsString(tag))
			return IgSingletonClassic<IgLocalization>.i.GetString(tag);
		string name = key.code.ToString();
		if (name.StartsWith("Alpha"))
			return name.Substring("Alpha".Length);
		return name;
	}

	// The localization tags of the key names, shown on the given text
	public IEnumerator EnumKeyCodes(SpriteText text)
	{
		if (allKeys == null)
			allKeys = (KeyCode[])Enum.GetValues(typeof(KeyCode));
		foreach (KeyCode code in allKeys)
		{
			if (code == KeyCode.None)
				continue;
			yield return new IgLocalizationTagInfo(KeyCodeTag(code), new Component[] { text });
		}
	}

	#endregion
}
