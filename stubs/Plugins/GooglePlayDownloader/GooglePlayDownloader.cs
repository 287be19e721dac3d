// Stand-in for the Google Play OBB Downloader plugin's GooglePlayDownloader (outside service), with the game's fetch-state additions: plain; there is no Android and no Play store, so no download is ever needed.
using System.Collections;
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
	public enum FetchOBBState
	{
		NoFetch,
		Processing,
		Paused,
		Fail,
		Success,
	}

	// Nothing is to be fetched: the state is Success and the progress full from the start.
	public static FetchOBBState fetchOBBState
	{
		get { return FetchOBBState.Success; }
	}

	public static float fetchOBBProgress
	{
		get { return 1f; }
	}

	public static bool RunningOnAndroid()
	{
		return Application.platform == RuntimePlatform.Android;
	}

	// No expansion storage: the game needs no OBB here.
	public static string GetExpansionFilePath()
	{
		return null;
	}

	// The main OBB in the expansion folder, if one is there.
	public static string GetMainOBBPath(string expansionFilePath)
	{
		if (string.IsNullOrEmpty(expansionFilePath) || !Directory.Exists(expansionFilePath))
		{
			return null;
		}
		string[] files = Directory.GetFiles(expansionFilePath, "main.*.obb");
		return files.Length > 0 ? files[0] : null;
	}

	// There is no OBB file to remove.
	public static void RemoveOBB(bool all)
	{
	}

	// The download finishes at once: there is nothing to download.
	public static IEnumerator ProcessFetchOBB()
	{
		yield break;
	}

	public static void OnPauseFetch(bool paused)
	{
	}

	public static void PauseDownload(bool pause)
	{
	}

	public static void RetryFetchOBB()
	{
	}

	public static string GetStateString()
	{
		switch (fetchOBBState)
		{
			case FetchOBBState.Processing:
				return "Downloading";
			case FetchOBBState.Paused:
				return "Paused";
			case FetchOBBState.Fail:
				return "Download failed";
			case FetchOBBState.Success:
				return "Download complete";
			default:
				return string.Empty;
		}
	}
}
