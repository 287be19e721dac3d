using LORROTEC.Core;
using UnityEngine;

/// <summary>
/// Builds a material carrying a loaded texture and keeps both so Unload can release them; each Load
/// first unloads the previous pair.
/// </summary>
public struct IgTextureLoader {
	Texture texture;
	Material material;

    //*************************************
	public Material Load(Material materialTemplate, string texturePath) {
		Unload();

		texture = IgSingletonClassic<IgResources>.i.Load(texturePath) as Texture;
		// If the texture fails to load, the template itself is returned and nothing is kept, so
		// Unload then does nothing.
		if (texture == null) {
			return materialTemplate;
		}

		material = new Material(materialTemplate);
		material.mainTexture = texture;

		return material;
	}

    //*************************************
	public void Unload() {
		if (texture == null) {
			return;
		}

		material.mainTexture = null;

		IgSingletonClassic<IgResources>.i.Unload(texture);
		texture = null;

		IgUtils.SafeDestroyImmediate(ref material);
	}
}
