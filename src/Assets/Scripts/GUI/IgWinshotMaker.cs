using UnityEngine;

// The picture of a victory: its own camera renders the team that survived (or a given piece of the GUI) into a
// texture that shotMaterial shows, and that the share dialog posts
public class IgWinshotMaker : IgSingletonMonoBehaviour<IgWinshotMaker>
{
	public Material shotMaterial;
	public Camera shotCamera;
	public int shotWidth = 512;
	public int shotHeight = 256;
	public float distance = 6.0f;		// from the team, beside its own size
	public float height = 2.5f;
	public float lookHeight = 1.0f;

	Texture2D lastShot;

	// False without a picture: no unit left, or no mission
	public bool MakeShot(IgUnit[] units, IgMissionParameters parameters)
	{
		if (parameters == null || parameters.mission == null || units == null)
			return false;

		bool any = false;
		Bounds bounds = new Bounds();
		foreach (IgUnit u in units)
		{
			if (u == null)
				continue;
			if (!any)
				bounds = new Bounds(u.position, Vector3.zero);
			else
				bounds.Encapsulate(u.position);
			any = true;
		}
		if (!any)
			return false;

		// seen from the side the player looks from
		Vector3 dir = IgCamera.getCamera != null ? -IgCamera.getCamera.transform.forward : Vector3.back;
		dir.y = 0f;
		dir = dir.sqrMagnitude > 0f ? dir.normalized : Vector3.back;
		Vector3 target = bounds.center + Vector3.up * lookHeight;
		Vector3 position = bounds.center + dir * (distance + (bounds.max - bounds.min).magnitude * 0.5f) + Vector3.up * height;
		shotCamera.transform.position = position;
		shotCamera.transform.rotation = Quaternion.LookRotation(target - position);

		Render(shotWidth, shotHeight, "Winshot " + parameters.mission.ident);
		return true;
	}

	// A picture of a piece of the GUI: the camera stands at the object moved by offset and takes width x height
	// GUI units of the object's layer
	public void MakeUIShot(GameObject ui, Vector3 offset, int width, int height)
	{
		if (ui == null)
			return;
		bool orthographic = shotCamera.orthographic;
		float size = shotCamera.orthographicSize;
		int mask = shotCamera.cullingMask;
		Vector3 position = shotCamera.transform.position;
		Quaternion rotation = shotCamera.transform.rotation;

		shotCamera.orthographic = true;
		shotCamera.orthographicSize = height * 0.5f;
		shotCamera.cullingMask = 1 << ui.layer;
		shotCamera.transform.position = ui.transform.position + offset;
		shotCamera.transform.rotation = ui.transform.rotation;

		Render(width, height, "Winshot " + ui.name);

		shotCamera.orthographic = orthographic;
		shotCamera.orthographicSize = size;
		shotCamera.cullingMask = mask;
		shotCamera.transform.position = position;
		shotCamera.transform.rotation = rotation;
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
