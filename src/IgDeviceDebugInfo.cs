using UnityEngine;

// The debug counters in the corner of the screen: frames a second (on or off as the options keep it) and the
// memory of the managed heap
public class IgDeviceDebugInfo : IgSingletonMonoBehaviourAuto<IgDeviceDebugInfo>
{
	/// <summary>
	/// FPS is averaged over at least 0.5 s of real time: 31 frames in 0.52 s shows 59.6.
	/// </summary>
	const float fpsPeriod = 0.5f;

	bool showFPS;
	bool showMemory;
	int frames;
	float time;
	float fps;

	public override bool Awake()
	{
		if (!base.Awake())
			return false;
		// Kept across scene loads.
		Util.DontDestroyOnLoad(gameObject);
		if (IgSingletonClassic<IgGameOptions>.isInstantiated)
			showFPS = IgSingletonClassic<IgGameOptions>.i.showDebugDeviceInfo;
		return true;
	}

	public void Switch()
	{
		showFPS = !showFPS;
		IgGameOptions options = IgSingletonClassic<IgGameOptions>.i;
		options.showDebugDeviceInfo = showFPS;
		// Only the FPS toggle is saved to the options; the memory toggle resets on launch.
		options.Save();
	}

	public void SwitchMemoryInfo()
	{
		showMemory = !showMemory;
	}

	void Update()
	{
		frames++;
		time += IgUtils.RealTimeStep();
		if (time >= fpsPeriod)
		{
			fps = frames / time;
			frames = 0;
			time = 0f;
		}
	}

	void OnGUI()
	{
		float y = 10f;
		if (showFPS)
		{
			GUI.Label(new Rect(10f, y, 200f, 20f), "FPS: " + fps.ToString("0.0"));
			y += 20f;
		}
		if (showMemory)
			GUI.Label(new Rect(10f, y, 200f, 20f), "Mono heap: " + (IgUtils.GetMonoHeapSize() / (1024 * 1024)) + " MB");
	}
}
