/*
 * Static wrappers that forward warnings and errors to the Unity log and hand out timers, ignoring
 * the id.
 */
using UnityEngine;

public static class IgDebug
{
	// Log
	public static IgDebugTimer Timer(string id)
	{
		return new IgDebugTimer();
	}

	public static void LogWarning(string message)
	{
		Debug.LogWarning(message);
	}

	public static void LogError(string message)
	{
		Debug.LogError(message);
	}
}
