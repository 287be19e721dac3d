// Stand-in for EZScreenPlacement (AnBSoft EZ GUI): places an object at a position on the screen through a camera, measured from a screen edge or from another object, at Start and when asked.
using System;
using UnityEngine;

public class EZScreenPlacement : MonoBehaviour, IUseCamera
{
	public enum HORIZONTAL_ALIGN
	{
		NONE,
		SCREEN_LEFT,
		SCREEN_RIGHT,
		SCREEN_CENTER,
		OBJECT
	}

	public enum VERTICAL_ALIGN
	{
		NONE,
		SCREEN_TOP,
		SCREEN_BOTTOM,
		SCREEN_CENTER,
		OBJECT
	}

	[Serializable]
	public class RelativeTo
	{
		public HORIZONTAL_ALIGN horizontal = HORIZONTAL_ALIGN.SCREEN_LEFT;
		public VERTICAL_ALIGN vertical = VERTICAL_ALIGN.SCREEN_TOP;
	}

	public Camera renderCamera;
	// Pixels from the edges (or object) it is placed by; z is the distance from the camera
	public Vector3 screenPos = Vector3.forward;
	public bool ignoreZ;
	public RelativeTo relativeTo = new RelativeTo();
	public Transform relativeObject;
	// The offset used for placing, worked out from screenPos (y measured upward)
	[NonSerialized] public Vector3 realScreenPos;

	public Camera RenderCamera
	{
		get { return renderCamera; }
		set { SetCamera(value); }
	}

	public void SetCamera(Camera c)
	{
		renderCamera = c;
		PositionOnScreen();
	}

	protected virtual void Awake()
	{
		UpdateRealScreenPos();
	}

	public virtual void Start()
	{
		if(renderCamera == null)
			renderCamera = UIManager.IsInstantiated ? UIManager.FindCamera(gameObject, Camera.main) : Camera.main;
		PositionOnScreen();
	}

	public void UpdateRealScreenPos()
	{
		realScreenPos = new Vector3(screenPos.x, relativeTo.vertical == VERTICAL_ALIGN.SCREEN_TOP ? -screenPos.y : screenPos.y, screenPos.z);
	}

	public void PositionOnScreen()
	{
		if(renderCamera == null)
			return;
		Vector3 objectScreen = relativeObject != null ? renderCamera.WorldToScreenPoint(relativeObject.position) : Vector3.zero;
		float x = realScreenPos.x;
		float y = realScreenPos.y;
		switch(relativeTo.horizontal)
		{
		case HORIZONTAL_ALIGN.SCREEN_RIGHT:
			x += renderCamera.pixelWidth;
			break;
		case HORIZONTAL_ALIGN.SCREEN_CENTER:
			x += renderCamera.pixelWidth * 0.5f;
			break;
		case HORIZONTAL_ALIGN.OBJECT:
			x += objectScreen.x;
			break;
		}
		switch(relativeTo.vertical)
		{
		case VERTICAL_ALIGN.SCREEN_TOP:
			y += renderCamera.pixelHeight;
			break;
		case VERTICAL_ALIGN.SCREEN_CENTER:
			y += renderCamera.pixelHeight * 0.5f;
			break;
		case VERTICAL_ALIGN.OBJECT:
			y += objectScreen.y;
			break;
		}
		Vector3 world = renderCamera.ScreenToWorldPoint(new Vector3(x, y, realScreenPos.z));
		if(ignoreZ)
			world.z = transform.position.z;
		transform.position = world;
	}
}
