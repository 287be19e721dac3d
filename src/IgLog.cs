using System;
using UnityEngine;

public static class IgLog
{
	public static void info(string tag, string format, params object[] args)
	{
		// Args go through string.Format, so literal braces in format must be doubled.
		Debug.Log("[" + tag + "] " + string.Format(format, args));
	}

	public static void LogException(Exception ex)
	{
		UnityEngine.Debug.LogException(ex);
	}
}
