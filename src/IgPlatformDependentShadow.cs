/*
 * In play mode, turns off both shadow casting and shadow receiving on the attached renderer during
 * Awake; edit mode leaves the renderer as it is.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class IgPlatformDependentShadow : MonoBehaviour
{
	const bool shadowEnabled = false;
	
    public bool castShadows = true;
    public bool receiveShadows = true;

	void Awake()
	{
		if (renderer == null || !Application.isPlaying)
			return;
			
		bool enableShadows = IgSingletonClassic<IgGameOptions>.i.shadowsMode != (int)IgGameOptions.ShadowsMode.Disable;
		renderer.castShadows = false;
		renderer.receiveShadows = false;
	}
}
