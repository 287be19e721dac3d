/*
 * Places its GameObject relative to an orthographic camera's visible area at Start, on each screen
 * resize, and in edit mode. For each axis the position is either an offset in world units from an
 * edge or the center, or, with usePercentPosition, a fraction of the half extent. The result can
 * then be shifted by the camera position, given a z from the camera z plus zcameraOffset, and
 * snapped to multiples of correctSize. SetCamera ends by calling UpdateAlign, and UpdateAlign
 * calls SetCamera when no camera is set. A found camera therefore runs the alignment twice, and a
 * missing one only snaps the position.
 */
using UnityEngine;

/// <summary>
/// Component for auto alignment on the screen
/// </summary>
[AddComponentMenu("IG/Placement")]
[ExecuteInEditMode]
public class IgPlacement : ScreenResizeUpdater, IUseCamera
{
	public enum OnWidth
	{
		NONE,
		LEFT,
		CENTER,
		RIGHT
	}
	
	public enum OnHeight
	{
		NONE,
		UP,
		CENTER,
		DOWN
	}
	
	public OnWidth widthAlign;
	public OnHeight heightAlign;

	public bool usePercentPosition;
	public float xalign;
	public float yalign;
	public bool useZCameraOffset;
	public bool useCameraCenter = true;
	public bool notOutScreen;
	public float zcameraOffset = 1.0f;
	
	public bool correctPosition;
	public bool correctPositionsInChildren;
	/// <summary>
	/// Snapping step, in local units, used by CorrectPosition.
	/// </summary>
	public int correctSize = 4;

	public Camera plCamera;
	public bool useEditorCameraSizeForReposition;
	public float useEditorCameraAspect = 1.7777778f;

	public float Xalign
	{
		get { return xalign; }
		set { xalign = value; UpdateAlign(); }
	}
	
	public float Yalign
	{
		get { return yalign; }
		set { yalign = value; UpdateAlign(); }
	}
	
	private bool wasStarted;
	
	private void Start()
	{
		// Start runs once, and OnScreenResize ignores resizes that come before it.
		if(wasStarted) return;
		wasStarted = true;
		
		// find camera and make sure object aligned
		SetCamera();
		UpdateAlign();
	}
	
	protected override void OnScreenResize()
	{
		if(!wasStarted) return;
		UpdateAlign();
	}
	
	/// <summary>
	/// Manual update placement
	/// </summary>
	/// <param name="xal">X alignment</param>
	/// <param name="yal">y alignment</param>
	public void UpdateAlign(float xal, float yal)
	{
		xalign = xal;
		yalign = yal;
		UpdateAlign();
	}
	
	/// <summary>
	/// Update placement
	/// </summary>
	public void UpdateAlign()
	{
		if (plCamera == null)
			SetCamera();
		
		//Fix camera problem
		if (plCamera == null)
		{
			UseCorrectPosition();
			return;
		}
		
		var x = 0.0f;
		var y = 0.0f;
		
		if(!usePercentPosition)
		{
			// NONE
			// Nothing to do
			switch(heightAlign)
			{
			case OnHeight.NONE:
				y = gameObject.transform.position.y; 
				break;
				
			case OnHeight.UP:
				// The top edge is at orthographicSize. For example, size 5 and yalign -1 give y =
				// 4.
				y = plCamera.orthographicSize + yalign;
				break;
				
			case OnHeight.CENTER:
				y = yalign;
				break;
				
			case OnHeight.DOWN:
				y = - plCamera.orthographicSize + yalign;
				break;
			}
			
			// NONE
			// Nothing to do
			switch(widthAlign)
			{
			case OnWidth.NONE:
				x = gameObject.transform.position.x; 
				break;
				
			case OnWidth.LEFT:
				// The half width in world units is Screen.width * orthographicSize /
				// Screen.height. At 1920x1080 with size 5 that is about 8.89, so LEFT with xalign
				// 1 gives about -7.89.
				x = - GetScreenWidth() * plCamera.orthographicSize / GetScreenHeight() + xalign; 
				break;
				
			case OnWidth.CENTER:
				x = xalign;
				break;
				
			case OnWidth.RIGHT:
				x = GetScreenWidth() * plCamera.orthographicSize / GetScreenHeight() + xalign; 
				break;
			}

			// Keeps x and y within the visible half extents computed the same way as above.
			if(notOutScreen)
			{
				if(y > plCamera.orthographicSize)
					y = plCamera.orthographicSize;
				
				if(y < - plCamera.orthographicSize)
					y = - plCamera.orthographicSize;

				if(x > GetScreenWidth()
				   * plCamera.orthographicSize / GetScreenHeight())
					x = GetScreenWidth()
							* plCamera.orthographicSize / GetScreenHeight();
				
				if(x < - GetScreenWidth()
				   * plCamera.orthographicSize / GetScreenHeight())
					x = - GetScreenWidth()
								* plCamera.orthographicSize / GetScreenHeight();
			}
		}
		else
		{
			// NONE
			// Nothing to do
			switch(heightAlign)
			{
			case OnHeight.NONE:
				y = gameObject.transform.position.y; 
				break;

			case OnHeight.UP:
				// Here align values are fractions of the half height. For example, size 5 and
				// yalign -0.1 give y = 5 * 0.9 = 4.5.
				y = plCamera.orthographicSize * (yalign + 1.0f);
				break;

			case OnHeight.CENTER:
				y = plCamera.orthographicSize * yalign;
				break;

			case OnHeight.DOWN:
				y = plCamera.orthographicSize * (yalign - 1.0f);
				break;
			}

			// NONE
			// Nothing to do
			switch(widthAlign)
			{
			case OnWidth.NONE:
				x = gameObject.transform.position.x; 
				break;

			case OnWidth.LEFT:
				// With aspect 16/9, size 5 and xalign 0.1, LEFT gives about 8.89 * -0.9, which is
				// about -8.0.
				x = plCamera.orthographicSize * plCamera.aspect * (xalign - 1.0f); 
				break;

			case OnWidth.CENTER:
				x = plCamera.orthographicSize * plCamera.aspect * xalign; 
				break;

			case OnWidth.RIGHT:
				x = plCamera.orthographicSize * plCamera.aspect * (xalign + 1.0f); 
				break;
			}
			
			if(notOutScreen)
			{
				if(yalign > plCamera.orthographicSize)
					yalign = plCamera.orthographicSize;
				
				if(yalign < - plCamera.orthographicSize)
					yalign = - plCamera.orthographicSize;
				
				if(xalign > plCamera.orthographicSize
				   * plCamera.aspect)
					xalign = plCamera.orthographicSize
						* plCamera.aspect;
				
				if(xalign < - plCamera.orthographicSize
				   * plCamera.aspect)
					xalign = - plCamera.orthographicSize
						* plCamera.aspect;
			}
		}

		//Setting position
		var newPos = new Vector3(x, y, gameObject.transform.position.z);
		// The values above are relative to the camera center, so the camera x and y are added for
		// aligned axes. NONE axes get 0 added and keep their current world value.
		if(useCameraCenter && plCamera != null)
		{
			switch(heightAlign)
			{
			case OnHeight.NONE:
				y = 0; 
				break;
				
			case OnHeight.UP:
			case OnHeight.CENTER:
			case OnHeight.DOWN:
				y = plCamera.gameObject.transform.position.y;
				break;
			}
			
			// NONE
			// Nothing to do
			switch(widthAlign)
			{
			case OnWidth.NONE:
				x = 0;
				break;
				
			case OnWidth.LEFT:
			case OnWidth.CENTER:
			case OnWidth.RIGHT:
				x = plCamera.gameObject.transform.position.x;
				break;
			}
			
			newPos += new Vector3(x, y, 0);
		}
		
		if(useZCameraOffset && plCamera != null)
		{
			newPos.z = plCamera.gameObject.transform.position.z + zcameraOffset;
		}
		
		gameObject.transform.position = newPos;
		
		// Snapping acts on localPosition, so under a parent the rounding happens in the parent's
		// space.
		UseCorrectPosition();
	}
	
	private int GetScreenHeight()
	{
		return Screen.height;
	}
	
	private int GetScreenWidth()
	{
		return Screen.width;
	}
	
	/// <summary>
	/// Set render camera
	/// </summary>
	public void SetCamera()
	{
		if(plCamera == null)
		{
			// Searches for a camera for this object, with Util.MainCamera passed to the search;
			// IgCameraOptions on the camera, if present, is updated before aligning.
			plCamera = UIManager.FindCamera(gameObject, Util.MainCamera);
		}
		
		if(plCamera == null) return;
		
		//set default values
		var dCamera = plCamera.gameObject.GetComponent<IgCameraOptions>();
		if(dCamera != null) dCamera.UpdateState();
		
		UpdateAlign();
	}
	
	/// <summary>
	/// Set render camera
	/// </summary>
	public void SetCamera(Camera c)
	{
		plCamera = c;
		SetCamera();
	}
	
	public Camera RenderCamera
	{
  		get { return plCamera; }
  		set { SetCamera(value); }
 	}
	
	//correct position to rounded pixel values
	public void UseCorrectPosition()
	{
		if(correctPosition)
		{
			if(!correctPositionsInChildren)
				CorrectPosition(gameObject.transform.localPosition);
			else
				CorrectPositionRecursively(gameObject.transform.localPosition);
		}
	}
	
	public void CorrectPosition()
	{
		CorrectPosition(gameObject.transform.localPosition);
	}
	
	public void CorrectPosition(Vector3 pos)
	{
		CorrectPosition(pos, gameObject);
	}
	
	public void CorrectPosition(Vector3 pos, GameObject go)
	{
		// Rounds, then truncates to a multiple of correctSize with integer division. With size 4,
		// 13.6 becomes 14 and then 12, and -6 becomes -4, because division truncates toward zero.
		// Z is kept as it is.
		var px = Mathf.RoundToInt(pos.x);
		var py = Mathf.RoundToInt(pos.y);
		
		px = (px / correctSize) * correctSize;
		py = (py / correctSize) * correctSize;
		
		go.transform.localPosition = new Vector3(px, py, pos.z);
	}
	
	public void CorrectPositionRecursively()
	{
		CorrectPositionRecursively(gameObject.transform.localPosition);
	}
	
	public void CorrectPositionRecursively(Vector3 pos)
	{
		CorrectPositionRecursively(pos, gameObject);
	}
	
	/// <summary>
	/// Each child is snapped from its own local position, down the whole hierarchy.
	/// </summary>
	public void CorrectPositionRecursively(Vector3 pos, GameObject go)
	{
		var childCount = go.transform.ChildCount();
		
		CorrectPosition(pos, go);
		
		for(int i = 0; i < childCount; i ++)
			CorrectPositionRecursively(go.transform.GetChild(i).localPosition, 
					go.transform.GetChild(i).gameObject);
	}
}
