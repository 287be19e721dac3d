using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// The game options: sound, vibration, screen and language, and the fields of IgGameOptions marked [StoreInProfile].
// They are made before the player profile and read by everything at once, so they are kept in the player's
// preferences (IgDataStore, one key a field), not in the profile data.
public abstract class IgGameOptionsAbstract : IgSingletonClassic<IgGameOptions>
{
	public enum ShadowsMode
	{
		Disable = -1,
		Fake = 0,
		Realtime = 1
	}

	const string storePrefix = "OPTIONS_";

	public event Action OnChangeOptions;

	public void ChangeOptionsEvent()
	{
		if (OnChangeOptions != null)
			OnChangeOptions();
	}

	#region Sound

	public readonly int musicVolumeMin = 0;
	public readonly int musicVolumeMax = 10;
	[StoreInProfile]
	public int musicVolume = 7;

	public readonly int sfxVolumeMin = 0;
	public readonly int sfxVolumeMax = 10;
	[StoreInProfile]
	public int sfxVolume = 10;

	public readonly int guiSoundVolumeMin = 0;
	public readonly int guiSoundVolumeMax = 10;
	[StoreInProfile]
	public int guiSoundVolume = 10;

	#endregion

	#region Vibration

	[StoreInProfile]
	public bool vibrationEnabled = true;

	public bool IsVibrationSupported()
	{
		return SystemInfo.deviceType == DeviceType.Handheld;
	}

	public bool mustVibrate
	{
		get { return vibrationEnabled && IsVibrationSupported(); }
	}

	#endregion

	#region Screen

	// 0 x 0: the size was never chosen, the window keeps its own
	[StoreInProfile]
	public bool fullScreen = true;
	[StoreInProfile]
	public int screenWidth = 0;
	[StoreInProfile]
	public int screenHeight = 0;

	const float smallScreenInches = 5.0f;
	const int smallScreenPixels = 640;

	// A phone-sized screen (its diagonal under five inches); without the screen's dpi, a short side under 640 pixels
	public static bool IsSmallScreen()
	{
		float dpi = Screen.dpi;
		if (dpi <= 0)
			return Mathf.Min(Screen.width, Screen.height) < smallScreenPixels;
		float diagonal = Mathf.Sqrt((float)Screen.width * Screen.width + (float)Screen.height * Screen.height) / dpi;
		return diagonal < smallScreenInches;
	}

	#endregion

	// Id of the language (IgLocalization); empty until the first start chooses one
	[StoreInProfile]
	public string language = string.Empty;

	#region Load / Save

	protected virtual void Load()
	{
		foreach (FieldInfo field in StoredFields())
		{
			string key = storePrefix + field.Name;
			Type type = field.FieldType;
			if (type == typeof(bool))
				field.SetValue(this, IgDataStore.GetInt(key, (bool)field.GetValue(this) ? 1 : 0) != 0);
			else if (type == typeof(int))
				field.SetValue(this, IgDataStore.GetInt(key, (int)field.GetValue(this)));
			else if (type == typeof(string))
				field.SetValue(this, IgDataStore.GetString(key, (string)field.GetValue(this)));
		}
	}

	public void Save()
	{
		foreach (FieldInfo field in StoredFields())
		{
			string key = storePrefix + field.Name;
			Type type = field.FieldType;
			if (type == typeof(bool))
				IgDataStore.SetInt(key, (bool)field.GetValue(this) ? 1 : 0);
			else if (type == typeof(int))
				IgDataStore.SetInt(key, (int)field.GetValue(this));
			else if (type == typeof(string))
				IgDataStore.SetString(key, (string)field.GetValue(this));
		}
		IgDataStore.Flush();
	}

	// The [StoreInProfile] fields of this class and of the classes derived from it, private ones too
	List<FieldInfo> StoredFields()
	{
		var fields = new List<FieldInfo>();
		for (Type t = GetType(); t != null && t != typeof(IgSingletonClassic<IgGameOptions>); t = t.BaseType)
		{
			foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (field.IsDefined(typeof(StoreInProfile), false))
					fields.Add(field);
			}
		}
		return fields;
	}

	#endregion
}
