// Stand-in for Unity's player (the host program): plays the game's first scene, "Start", whose one object holds IgStartGame with the views its inspector gives it, runs frames until Application.Quit() or --frames N, and prints the log.
using System;
using UnityEngine;

public static class Program
{
	static int Main(string[] args)
	{
		int frames = int.MaxValue;
		for(int i = 0; i + 1 < args.Length; i++)
		{
			if(args[i] == "--frames")
				frames = int.Parse(args[i + 1]);
		}
		EngineHost.levels.Add("Start");
		EngineHost.scenes["Start"] = StartScene;
		EngineHost.LoadScene("Start");
		int run = EngineHost.RunFrames(frames);
		Console.WriteLine(EngineHost.hasQuit ? "Quit after " + run + " frames." : "Stopped after " + run + " frames.");
		return 0;
	}

	// The scene's one object: IgStartGame with the prefabs of its inspector, the mobile GUI's views being the same ones (the tests play this scene too)
	public static void StartScene()
	{
		IgStartGame start = new GameObject("StartGame").AddComponent<IgStartGame>();
		start.loadingUIPrefab = Resources.Load<GameObject>("Prefabs/UI/LoadingUI");
		start.loadingUIMobilePrefab = start.loadingUIPrefab;
		start.messageBoxPrefab = Resources.Load<GameObject>("Prefabs/UI/MessageBox");
		start.cloudDialogPrefab = Resources.Load<GameObject>("Prefabs/UI/CloudDialog");
		start.cloudDialogMobilePrefab = start.cloudDialogPrefab;
	}
}
