using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

// The texts of the localization tags in the current language.
// A language is a text resource of "TAG=text" lines ("\n" in a text is a line break; '#' starts a comment line);
// a tag given on several lines has several variants. A tag missing in the current language falls back to English.
// The game's own languages are in Resources/Data/Localization.
public class IgLocalization : IgSingletonClassic<IgLocalization>
{
	public class LangDesc
	{
		public string id;
		public bool internalLanguage;
		public string iconId;
		public Texture2D iconTexture;
	}

	public static readonly string dataPath = "Data/Localization/";
	public static readonly string defaultLanguage = "ENGLISH";
	static readonly string[] internalLanguages = { "ENGLISH", "RUSSIAN", "FRENCH" };

	public List<LangDesc> availableLanguages { get; private set; }

	LangDesc current;
	Dictionary<string, string[]> strings;
	Dictionary<string, string[]> defaultStrings;

	public IgLocalization()
	{
		Initialize();
	}

	public string currentLanguage
	{
		get { return current.id; }
	}

	public bool currentLanguageInternal
	{
		get { return current.internalLanguage; }
	}

	public string currentLanguageIconId
	{
		get { return current.iconId; }
	}

	public Texture2D currentLanguageIconTexture
	{
		get { return current.iconTexture; }
	}

	// (Re)loads the texts, e.g. after the updater has replaced the game data.
	public void Initialize()
	{
		availableLanguages = new List<LangDesc>();
		foreach (string id in internalLanguages)
		{
			availableLanguages.Add(new LangDesc() { id = id, internalLanguage = true, iconId = id.ToLower() });
		}

		IgGameOptions options = IgSingletonClassic<IgGameOptions>.i;
		LangDesc lang = FindLanguage(options.language);
		if (lang == null)
		{
			lang = FindLanguage(Application.systemLanguage.ToString());
		}
		if (lang == null)
		{
			lang = FindLanguage(defaultLanguage);
		}
		options.language = lang.id;

		defaultStrings = LoadStrings(FindLanguage(defaultLanguage));
		SetLanguage(lang);
	}

	public void SwitchLanguage(string id)
	{
		LangDesc lang = FindLanguage(id);
		if (lang == null || lang == current)
		{
			return;
		}
		SetLanguage(lang);

		IgGameOptions options = IgSingletonClassic<IgGameOptions>.i;
		options.language = lang.id;
		options.Save();

		// texts already on screen
		foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
		{
			IgLocalize localize = behaviour as IgLocalize;
			IgLocalized localized = behaviour as IgLocalized;
			if (localize != null && (localized == null || !string.IsNullOrEmpty(localized.tag)))
			{
				localize.Localize();
			}
		}
	}

	public bool IsString(IgLocalizationTag tag)
	{
		return Find(tag) != null;
	}

	// A variant to show the tag's text with, kept by those who show the same text again (IgLocString).
	public int SelectVariant(IgLocalizationTag tag)
	{
		string[] texts = Find(tag);
		if (texts == null || texts.Length == 1)
		{
			return 0;
		}
		return Random.Range(0, texts.Length);
	}

	public string GetString(IgLocalizationTag tag)
	{
		return GetString(tag, -1);
	}

	// variant < 0: any of the tag's variants. A tag without text shows as itself.
	public string GetString(IgLocalizationTag tag, int variant)
	{
		if (tag.IsEmpty())
		{
			return string.Empty;
		}
		string[] texts = Find(tag);
		if (texts == null)
		{
			return tag.tag;
		}
		if (variant < 0)
		{
			variant = SelectVariant(tag);
		}
		return texts[variant % texts.Length];
	}

	string[] Find(IgLocalizationTag tag)
	{
		if (tag.IsEmpty())
		{
			return null;
		}
		string[] texts;
		if (strings.TryGetValue(tag.tag, out texts) || defaultStrings.TryGetValue(tag.tag, out texts))
		{
			return texts;
		}
		return null;
	}

	LangDesc FindLanguage(string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			return null;
		}
		return availableLanguages.Find(x => string.Equals(x.id, id, StringComparison.OrdinalIgnoreCase));
	}

	void SetLanguage(LangDesc lang)
	{
		current = lang;
		strings = lang.id == defaultLanguage ? defaultStrings : LoadStrings(lang);
	}

	static Dictionary<string, string[]> LoadStrings(LangDesc lang)
	{
		return Parse(IgSingletonClassic<IgUpdater>.i.LoadTextResource(dataPath + lang.id, "localization_" + lang.id.ToLower()));
	}

	static Dictionary<string, string[]> Parse(string text)
	{
		Dictionary<string, List<string>> variants = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
		if (!string.IsNullOrEmpty(text))
		{
			foreach (string rawLine in text.Split('\n'))
			{
				string line = rawLine.TrimEnd('\r');
				int eq = line.IndexOf('=');
				if (eq <= 0 || line.StartsWith("#"))
				{
					continue;
				}
				string tag = line.Substring(0, eq).Trim();
				List<string> list;
				if (!variants.TryGetValue(tag, out list))
				{
					list = new List<string>();
					variants.Add(tag, list);
				}
				list.Add(line.Substring(eq + 1).Replace("\\n", "\n"));
			}
		}
		Dictionary<string, string[]> result = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
		foreach (KeyValuePair<string, List<string>> pair in variants)
		{
			result.Add(pair.Key, pair.Value.ToArray());
		}
		return result;
	}
}
