// Stand-in for SpriteRoot (AnBSoft SpriteManager 2 / EZ GUI, with the game's additions): the base of every sprite; holds size, anchor, colour, UVs, clipping, truncation and its camera, draws nothing (the mesh renderer is plain).
using System;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public abstract class SpriteRoot : MonoBehaviour, IUseCamera, EZGUIUtil.IFaded
{
	public enum ANCHOR_METHOD
	{
		UPPER_LEFT,
		UPPER_CENTER,
		UPPER_RIGHT,
		MIDDLE_LEFT,
		MIDDLE_CENTER,
		MIDDLE_RIGHT,
		BOTTOM_LEFT,
		BOTTOM_CENTER,
		BOTTOM_RIGHT,
		TEXTURE_OFFSET
	}

	public enum SPRITE_PLANE
	{
		XY,
		XZ,
		YZ
	}

	public float width;
	public float height;
	public Vector2 bleedCompensation;
	public ANCHOR_METHOD anchor = ANCHOR_METHOD.TEXTURE_OFFSET;
	public SPRITE_PLANE plane = SPRITE_PLANE.XY;
	public Vector3 offset;
	public Color color = Color.white;
	public Camera renderCamera;
	public bool pixelPerfect;
	public bool hideAtStart;
	public bool persistent;
	public bool ignoreClipping;
	public bool useAutoRenderCam = true;
	public bool mirrorY;

	[SerializeField] protected Rect uvRect = new Rect(0f, 0f, 1f, 1f);
	[SerializeField] protected bool m_hidden;
	[SerializeField] protected bool clipped;
	[SerializeField] protected Rect3D clippingRect;
	[SerializeField] protected Color meshColor = Color.white;
	[SerializeField] protected float truncLeft = 1f;
	[SerializeField] protected float truncRight = 1f;
	[SerializeField] protected float truncTop = 1f;
	[SerializeField] protected float truncBottom = 1f;
	[NonSerialized] protected bool m_started;

	protected virtual void Awake()
	{
		meshColor = color;
	}

	public virtual void Start()
	{
		// the UI camera that sees this layer, else the one set, else the main camera
		if(useAutoRenderCam || renderCamera == null)
			renderCamera = UIManager.FindCamera(gameObject, renderCamera != null ? renderCamera : Camera.main);
		if(m_started)
			return;
		m_started = true;
		if(hideAtStart)
			Hide(true);
	}

	public Camera RenderCamera
	{
		get { return renderCamera; }
		set { SetCamera(value); }
	}

	public virtual void SetCamera(Camera c)
	{
		renderCamera = c;
	}

	public virtual void SetSize(float w, float h)
	{
		width = w;
		height = h;
	}

	public virtual void CalcSize()
	{
	}

	public Color Color
	{
		get { return color; }
		set { SetColor(value); }
	}

	public virtual void SetColor(Color c)
	{
		color = c;
		meshColor = c;
	}

	// The game's addition: a new colour keeping the alpha
	public void SetColorRGB(Color c)
	{
		SetColor(new Color(c.r, c.g, c.b, color.a));
	}

	// The game's addition: the colour the mesh shows, leaving the sprite's colour as it is
	public void SetMeshColor(Color c)
	{
		meshColor = c;
	}

	public Color MeshColor
	{
		get { return meshColor; }
	}

	public virtual void SetUVs(Rect uv)
	{
		uvRect = uv;
	}

	public virtual void UpdateUVs()
	{
	}

	public virtual void InitUVs()
	{
	}

	public void SetBleedCompensation()
	{
		SetBleedCompensation(bleedCompensation);
	}

	public virtual void SetBleedCompensation(Vector2 bc)
	{
		bleedCompensation = bc;
	}

	public virtual void SetAnchor(ANCHOR_METHOD a)
	{
		anchor = a;
	}

	public void SetMaterial(Material m)
	{
		Renderer r = renderer;
		if(r != null)
			r.sharedMaterial = m;
	}

	public virtual void Hide(bool tf)
	{
		m_hidden = tf;
		Renderer r = renderer;
		if(r != null)
			r.enabled = !tf;
	}

	public bool IsHidden()
	{
		return m_hidden;
	}

	// Corners of the drawn rectangle in local space, after truncation
	public Vector3 TopLeft
	{
		get
		{
			Vector2 origin = AnchorOrigin();
			return new Vector3(origin.x + width * (1f - truncLeft), origin.y + height - height * (1f - truncTop), 0f) + offset;
		}
	}

	public Vector3 BottomRight
	{
		get
		{
			Vector2 origin = AnchorOrigin();
			return new Vector3(origin.x + width * truncRight, origin.y + height * (1f - truncBottom), 0f) + offset;
		}
	}

	// Lower-left corner of the untruncated rectangle in local space
	protected Vector2 AnchorOrigin()
	{
		switch(anchor)
		{
		case ANCHOR_METHOD.UPPER_LEFT:
			return new Vector2(0f, -height);
		case ANCHOR_METHOD.UPPER_CENTER:
			return new Vector2(-width * 0.5f, -height);
		case ANCHOR_METHOD.UPPER_RIGHT:
			return new Vector2(-width, -height);
		case ANCHOR_METHOD.MIDDLE_LEFT:
			return new Vector2(0f, -height * 0.5f);
		case ANCHOR_METHOD.MIDDLE_RIGHT:
			return new Vector2(-width, -height * 0.5f);
		case ANCHOR_METHOD.BOTTOM_LEFT:
			return Vector2.zero;
		case ANCHOR_METHOD.BOTTOM_CENTER:
			return new Vector2(-width * 0.5f, 0f);
		case ANCHOR_METHOD.BOTTOM_RIGHT:
			return new Vector2(-width, 0f);
		default:
			return new Vector2(-width * 0.5f, -height * 0.5f);
		}
	}

	public void TruncateRight(float pct)
	{
		truncRight = Mathf.Clamp01(pct);
	}

	public void TruncateTop(float pct)
	{
		truncTop = Mathf.Clamp01(pct);
	}

	public void TruncateBottom(float pct)
	{
		truncBottom = Mathf.Clamp01(pct);
	}

	public bool Clipped
	{
		get { return clipped; }
		set
		{
			if(value && !ignoreClipping)
				clipped = true;
			else if(!value)
				Unclip();
		}
	}

	public Rect3D ClippingRect
	{
		get { return clippingRect; }
		set
		{
			if(ignoreClipping)
				return;
			clippingRect = value;
			clipped = true;
		}
	}

	public virtual void Unclip()
	{
		if(ignoreClipping)
			return;
		clipped = false;
	}

	// The game's addition: the part of the sprite left visible by its clipping rectangle, in local space
	public Rect ClipRect
	{
		get
		{
			Vector3 tl = TopLeft;
			Vector3 br = BottomRight;
			Rect own = Rect.MinMaxRect(tl.x, br.y, br.x, tl.y);
			if(!clipped)
				return own;
			Rect clip = clippingRect.GetRect();
			Vector3 at = transform.position;
			float xMin = Mathf.Max(own.xMin, clip.xMin - at.x);
			float xMax = Mathf.Min(own.xMax, clip.xMax - at.x);
			float yMin = Mathf.Max(own.yMin, clip.yMin - at.y);
			float yMax = Mathf.Min(own.yMax, clip.yMax - at.y);
			if(xMax < xMin)
				xMax = xMin;
			if(yMax < yMin)
				yMax = yMin;
			return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
		}
	}

	public virtual void Copy(SpriteRoot s)
	{
		if(s == null)
			return;
		width = s.width;
		height = s.height;
		bleedCompensation = s.bleedCompensation;
		anchor = s.anchor;
		plane = s.plane;
		offset = s.offset;
		color = s.color;
		meshColor = s.meshColor;
		renderCamera = s.renderCamera;
		pixelPerfect = s.pixelPerfect;
		hideAtStart = s.hideAtStart;
		persistent = s.persistent;
		ignoreClipping = s.ignoreClipping;
		useAutoRenderCam = s.useAutoRenderCam;
		uvRect = s.uvRect;
		Renderer mine = renderer;
		Renderer theirs = s.renderer;
		if(mine != null && theirs != null)
			mine.sharedMaterial = theirs.sharedMaterial;
	}
}
