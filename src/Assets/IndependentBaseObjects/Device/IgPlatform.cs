/*
 * Holds the device capability levels and render settings. The static constructor fixes them at
 * high levels, the "Fastest" quality name and environment maps on. It then pushes the envmap
 * choice to all shaders as global keywords. Init has an empty body, so calling it only forces the
 * static constructor to run.
 */
using UnityEngine;
using System.Xml.Serialization;

public static class IgPlatform
{
	public enum CpuLevel { Low, Middle, High }
	public enum GpuLevel { Low, Middle, High }
	public enum MemoryLevel { Low, Middle, High }

	#region Settings

	public static CpuLevel cpuLevel { get; private set; }
	public static GpuLevel gpuLevel { get; private set; }
	public static MemoryLevel memoryLevel { get; private set; }
	
	public static string qualityLevel { get; private set; }

	public static bool envmapEnabled { get; private set; }

	static void SelectSettings()
	{
		cpuLevel = CpuLevel.High;
		gpuLevel = GpuLevel.High;
		memoryLevel = MemoryLevel.High;
		qualityLevel = "Fastest";
		envmapEnabled = true;
	}

	static void ApplySettings()
	{
		// Exactly one of the two keywords is enabled, so shader variants keyed on either one see a
		// consistent state.
		if (envmapEnabled)
		{
			Shader.EnableKeyword("ENVMAP_ON");
			Shader.DisableKeyword("ENVMAP_OFF");
		}
		else
		{
			Shader.DisableKeyword("ENVMAP_ON");
			Shader.EnableKeyword("ENVMAP_OFF");
		}
	}

	#endregion

	#region Init
	static IgPlatform()
	{
		// Select device settings
		SelectSettings();

		// Apply device and user settings
		ApplySettings();
	}

	public static void Init()
	{}

	#endregion
}
