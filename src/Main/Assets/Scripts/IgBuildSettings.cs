/*
 * Reads build metadata from text resources under Data/ on first access and caches it in static
 * fields. Every reader returns a non-null fallback, so each resource is loaded at most once per
 * run. The bundle version is signature-checked and decrypted before use, and bundleVersionNumber
 * turns it into an integer. CheckDefines tests whitespace-separated define expressions against the
 * define list read from Data/Defines.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;

public static class IgBuildSettings
{
	public static readonly string BuildVersionAsset = "Data/BuildVersion";
	public static readonly string BuildStringAsset = "Data/BuildString";
	public static readonly string BuildVersionInfoAsset = "Data/BuildVersionInfo";
	public static readonly string BuildTagAsset = "Data/BuildTag";
	public static readonly string BundleVersionNumberAsset = "Data/BuildVersionNumber";
	public static readonly string DefinesAsset = "Data/Defines";

	private static string _buildNumber;
	private static string _bundleVersion;
	private static string _buildString;
	private static string _buildVersionInfo;
	private static string _buildTag;
	private static string[] _buildDefines;

	public static string buildNumber
	{
		get { return _buildNumber ?? (_buildNumber = ReadBuildNumber()); }
	}

	public static string bundleVersion
	{
		get { return _bundleVersion ?? (_bundleVersion = ReadBundleVersion()); }
	}

	/// <summary>
	/// -1 means not yet computed; a failed parse stores 0 so parsing is not retried.
	/// </summary>
	private static int _bundleVersionNumber = -1;
	public static int bundleVersionNumber
	{
		get
		{
			if(_bundleVersionNumber == -1 && !ParseBundleVersion(bundleVersion, ref _bundleVersionNumber))
				_bundleVersionNumber = 0;

			return _bundleVersionNumber;
		}
	}

	/// <summary>
	/// Scales by 100 and rounds: "1.23" gives 123, "1.5" gives 150 and "1.234" gives 123. On
	/// failure ver is left unchanged and false is returned.
	/// </summary>
	public static bool ParseBundleVersion(string str, ref int ver)
	{
		float fver;
		if(Parser.ParseFloat(str, out fver))
		{
			ver = (int)Mathf.Round(fver*100);
			return true;
		}
		return false;
	}

	public static string buildString
	{
		get { return _buildString ?? (_buildString = ReadBuildString()); }
	}

	public static string buildVersionInfo
	{
		get { return _buildVersionInfo ?? (_buildVersionInfo = ReadBuildVersionInfo()); }
	}

	public static string buildTag
	{
		get { return _buildTag ?? (_buildTag = ReadBuildTag()); }
	}

	public static string[] buildDefines
	{
		get { return _buildDefines ?? (_buildDefines = ReadDefines(DefinesAsset)); }
	}

	public static string ReadBuildNumber()
	{
		var text = IgUtils.LoadTextResource(BuildVersionAsset);
		return text == null ? "<unknown>" : text.Trim();
	}

	public static string ReadBundleVersion()
	{
		// A missing asset skips the checks and yields the "1.0" fallback.
		TextAsset resource = Resources.Load(BundleVersionNumberAsset) as TextAsset;
		if(resource != null)
		{
			try
			{
				if(IgSign.VerifyDataSign(resource.bytes, "bundleversion"))
				{
					string data = resource.text;
					data = IgEncrypt.DecryptString(data, DefinesAsset);
					if(data != null)
					{
						return data.Trim();
					}
				}
				// Reached when the signature check fails or decryption returns null: Quit is
				// requested, the finally block still unloads the asset, and "1.0" is returned.
				IgApp.i.Quit();
			}
			finally
			{
				Resources.UnloadAsset(resource);
			}
		}

		return "1.0";
	}

	public static string ReadBuildString()
	{
		var text = IgUtils.LoadTextResource(BuildStringAsset);
		return text == null ? "For internal use" : text.Trim();
	}

	public static string ReadBuildVersionInfo()
	{
		var text = IgUtils.LoadTextResource(BuildVersionInfoAsset);
		return text == null ? string.Empty : text.Trim();
	}

	public static string ReadBuildTag()
	{
		var text = IgUtils.LoadTextResource(BuildTagAsset);
		return text == null ? string.Empty : text.Trim();
	}

	private static string[] ReadDefines(string DefinesAsset)
	{
		var text = IgUtils.LoadTextResource(DefinesAsset);
		if(text != null)
		{
			// Defines are separated by any whitespace. UNITY_ANDROID is appended only when the
			// resource exists; a missing resource yields an empty list.
			var set = text.Split(new char[]
			{
				' ',
				'\t',
				'\n',
				'\r'
			}, StringSplitOptions.RemoveEmptyEntries);
			IgUtils.ArrayAppend(ref set, "UNITY_ANDROID");
			return set;
		}

		return new string[0];
	}

	// Converts a string that contains defines condition like "IG_SHORT & !IG_COCKPIT"
	// in an actual boolean value
	public static bool CheckDefines(string condition, bool emptyResult)
	{
		// Tokens are split on whitespace, so "&" must stand apart from the defines. A
		// whitespace-only condition, or one with no define names, returns emptyResult.
		if(string.IsNullOrEmpty(condition))
			return emptyResult;

		string[] stringSplit = condition.Split(new[]
		{
			' ',
			'\t',
			'\n',
			'\r'
		}, StringSplitOptions.RemoveEmptyEntries);

		bool allEmpty = true;
		bool result = false;
		bool hasAnd = false;

		foreach(string driter in stringSplit)
		{
			var status = driter.Trim();

			if(status.IsBlank())
				continue;

			if(status == "&")
			{
				hasAnd = true;
				continue;
			}

			// previous condition is already true and no "&" follows -> stop calculating next conditions
			if(!hasAnd && result)
				return true;

			bool not = false;

			if(status[0] == '!')
			{
				not = true;
				status = status.Substring(1).Trim();
			}

			// allEmpty flag indicates that there is no any flags in specified string
			if(!status.IsBlank())
			{
				// on first valid condition set allEmpty = false
				allEmpty = false;

				status = status.ToUpper();

				// Only the condition token is upper-cased; defines are compared exactly as stored.
				bool isDefined = Array.IndexOf(buildDefines, status) != -1;

				// With defines {IG_SHORT}, "IG_SHORT & !IG_COCKPIT" sets result true at IG_SHORT,
				// and !IG_COCKPIT keeps it true. If IG_COCKPIT were also defined, that term would
				// clear result. Only a true result stops evaluation early.
				if(!not == isDefined)
				{
					// for "&" condition keep the previous result
					if(!hasAnd)
						result = true;
				}
				else
				{
					result = false;
				}
			}
			hasAnd = false;
		}

		return allEmpty ? emptyResult : result;
	}
}
