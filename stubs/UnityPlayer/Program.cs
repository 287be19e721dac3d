// Stand-in for Unity's player (the host program): plays the game's first scene, "Start", whose one object holds IgStartGame with the views its inspector gives it, runs frames until Application.Quit() or --frames N, and prints the log.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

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

	// The scene's objects: the GUI manager that wires its views' buttons, and IgStartGame with the views of its inspector,
	// which the scene holds inactive, made from the prefabs under Resources (the mobile GUI's views being the same
	// ones), the continue panel whose buttons call it back and its sound (the tests play this scene too)
	public static void StartScene()
	{
		new GameObject("GUIManager").AddComponent<IgGUIManager>();
		Transform views = new GameObject("Prefabs").transform;
		views.gameObject.SetActive(false);
		IgStartGame start = new GameObject("StartGame").AddComponent<IgStartGame>();
		start.loadingUIPrefab = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/LoadingUI"), views);
		start.loadingUIMobilePrefab = start.loadingUIPrefab;
		start.messageBoxPrefab = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/MessageBox"), views);
		start.cloudDialogPrefab = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/CloudDialog"), views);
		start.cloudDialogMobilePrefab = start.cloudDialogPrefab;
		start.dialog = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/ContinueDialog")).GetComponent<UIPanel>();
		foreach(UIButton button in start.dialog.GetComponentsInChildren<UIButton>(true))
			button.scriptWithMethodToInvoke = start;
		start.sound = start.gameObject.AddComponent<AudioSource>();
	}
}
