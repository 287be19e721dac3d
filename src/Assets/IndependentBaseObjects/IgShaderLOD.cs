/*
 * Caps the listed shaders at LOD 250 on start while raising the global maximum to 1000; a repeat
 * call with the current value does nothing.
 */
using UnityEngine;

public class IgShaderLOD : MonoBehaviour
{
	public Shader[] shaders;
	private int shadersLOD = 0;

	void Start()
	{
		int lod = 250;
		SetLOD(lod);
	}
	
	public void SetLOD(int lod)
	{
		if (lod == shadersLOD)
			return;
		shadersLOD = lod;
		Shader.globalMaximumLOD = 1000;
		if (shaders != null)
			foreach (var i in shaders)
				i.maximumLOD = shadersLOD;
	}
}
