using UnityEngine;

// The picture of a victory: its own camera, as the scene places it, renders the team that survived (or a piece of
// the GUI) into a texture that shotMaterial shows, and that the share dialog posts
public class IgWinshotMaker : IgSingletonMonoBehaviour<IgWinshotMaker>
{
	public Material shotMaterial;
	public Camera shotCamera;
	public int shotWidth = 512;
	public int shotHeight = 256;

	Texture2D lastShot;

	// False without a picture: no unit left, or no mission
	public bool MakeShot(IgUnit[] units, IgMissionParameters parameters)
	{
		if (parameters == null || parameters.mission == null || units == null)
			return false;
		if (System.Array.TrueForAll(units, u => u == null))
			return false;

		Render(shotWidth, shotHeight, "Winshot " + parameters.mission.ident);
		return true;
	}

	// A picture of a piece of the GUI, width x height
	public void MakeUIShot(GameObject ui, Vector3 offset, int width, int height)
	{
		if (ui == null)
			return;
		Render(width, height, "Winshot " + ui.name);
	}

	void Render(int width, int height, string name)
	{
		var target = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
		shotCamera.targetTexture = target;
		shotCamera.Render();
		shotCamera.targetTexture = null;

		var texture = new Texture2D(width, height, TextureFormat.RGB24, false);
		texture.name = name;
		Graphics.SetRenderTarget(target);
		texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		texture.Apply();
		Graphics.SetRenderTarget(null);
		Destroy(target);

		shotMaterial.mainTexture = texture;
		if (lastShot != null)
			Destroy(lastShot);
		lastShot = texture;
	}
}
