using UnityEngine;

// Short log calls: D - debug trace, W - warning, E - error
public static class IgMain
{
	public static void D(string message)
	{
		Debug.Log(message);
	}

	public static void W(string message)
	{
		IgDebug.LogWarning(message);
	}

	public static void E(string message)
	{
		IgDebug.LogError(message);
	}
}
