using UnityEngine;

// A panel under a dialog that covers the whole view of its GUI camera, so that no tap goes through to what
// lies behind: its owner hears the taps on it through AddInputDelegate (a tap beside the dialog closes it)
public class IgFullscreenPanel : UIPanel
{
	public override void Start()
	{
		base.Start();
		FitToScreen();
	}

	void FitToScreen()
	{
		Camera cam = UIManager.FindCamera(gameObject, Util.MainCamera);
		if (cam == null || !cam.orthographic)
			return;

		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null)
			box = gameObject.AddComponent<BoxCollider>();

		Vector3 scale = transform.lossyScale;
		float height = cam.orthographicSize * 2f;
		float width = height * cam.aspect;
		Vector3 center = transform.InverseTransformPoint(cam.transform.position);
		box.center = new Vector3(center.x, center.y, 0f);
		box.size = new Vector3(width / Mathf.Abs(scale.x), height / Mathf.Abs(scale.y), box.size.z);
	}
}
