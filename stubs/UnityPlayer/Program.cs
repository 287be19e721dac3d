// Stand-in for Unity's player (the host program): plays the game's first scene, "Start", whose one object holds IgStartGame, runs frames until Application.Quit() or --frames N, and prints the log.
using System;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		int frames = int.MaxValue;
		for(int i = 0; i + 1 < args.Length; i++)
		{
			if(args[i] == "--frames")
				frames = int.Parse(args[i + 1]);
		}
		Type startGame = Type.GetType("IgStartGame, Assembly-CSharp");
		if(startGame == null)
		{
			Console.Error.WriteLine("IgStartGame is not in the build yet: scene \"Start\" cannot be played.");
			return 1;
		}
		EngineHost.levels.Add("Start");
		EngineHost.scenes["Start"] = () => new GameObject("StartGame").AddComponent(startGame);
		EngineHost.LoadScene("Start");
		int run = EngineHost.RunFrames(frames);
		Console.WriteLine(EngineHost.hasQuit ? "Quit after " + run + " frames." : "Stopped after " + run + " frames.");
		return 0;
	}
}
