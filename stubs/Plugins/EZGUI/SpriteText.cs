// Stand-in for SpriteText (AnBSoft EZ GUI, with the game's additions): holds its text, colour, anchor, alignment and size, reads "[#RRGGBB]" colour tags, and breaks the text into lines by a fixed advance per character (half the character size); nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class SpriteText : MonoBehaviour, IUseCamera, EZGUIUtil.IFaded
{
	public enum Anchor_Pos
	{
		Upper_Left,
		Upper_Center,
		Upper_Right,
		Middle_Left,
		Middle_Center,
		Middle_Right,
		Lower_Left,
		Lower_Center,
		Lower_Right
	}

	public enum Alignment_Type
	{
		Left,
		Center,
		Right
	}

	public string text = "";
	public Color color = Color.white;
	public Anchor_Pos anchor = Anchor_Pos.Upper_Left;
	public Alignment_Type alignment = Alignment_Type.Left;
	public float characterSize = 1f;
	public float characterSpacing = 1f;
	public float lineSpacing = 1.1f;
	public float maxWidth;
	public bool maxWidthInPixels;
	public bool multiline = true;
	public int maxNumberLines;
	public Vector3 offset;
	public Camera renderCamera;
	public bool useAutoRenderCam = true;
	public bool hideAtStart;
	public bool persistent;
	public bool ignoreClipping;

	[SerializeField] protected bool m_hidden;
	[SerializeField] protected bool clipped;
	[SerializeField] protected Rect3D clippingRect;
	[SerializeField] protected Color meshColor = Color.white;
	[NonSerialized] protected bool m_started;
	[NonSerialized] string[] lines;
	[NonSerialized] Color[] colors;
	[NonSerialized] int[] colorInserts;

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

	public string Text
	{
		get { return text; }
		set
		{
			text = value ?? "";
		}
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

	public Color Color
	{
		get { return color; }
		set { SetColor(value); }
	}

	public void SetColor(Color c)
	{
		color = c;
		meshColor = c;
	}

	// The game's addition: a new colour keeping the alpha
	public void SetColorRGB(Color c)
	{
		SetColor(new Color(c.r, c.g, c.b, color.a));
	}

	// The game's addition: the colour the mesh shows, leaving the text's colour as it is
	public void SetMeshColor(Color c)
	{
		meshColor = c;
	}

	public Color MeshColor
	{
		get { return meshColor; }
	}

	public void SetAnchor(Anchor_Pos a)
	{
		anchor = a;
	}

	public void SetAlignment(Alignment_Type a)
	{
		alignment = a;
	}

	public void SetCharacterSize(float size)
	{
		characterSize = size;
	}

	public void SetMaxWidth(float w)
	{
		maxWidth = w;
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

	float Advance
	{
		get { return characterSize * 0.5f * characterSpacing; }
	}

	// Height of one line
	public float LineSpan
	{
		get { return characterSize * lineSpacing; }
	}

	// The game's additions: the displayed lines, and the colours of the text's colour tags with where they start in it
	public string[] Lines
	{
		get
		{
			Parse();
			return lines;
		}
	}

	public Color[] cols_r
	{
		get
		{
			Parse();
			return colors;
		}
	}

	public int[] colorInserts_r
	{
		get
		{
			Parse();
			return colorInserts;
		}
	}

	// The game's addition: how much of the room the text would take (above 1 it does not fit)
	public float CheckTextFit(string s)
	{
		List<Color> c;
		List<int> inserts;
		string plain = StripColorTags(s ?? "", out c, out inserts);
		if(maxWidth <= 0f)
			return 0f;
		if(multiline && maxNumberLines > 0)
			return (float)Wrap(plain).Length / maxNumberLines;
		float widest = 0f;
		foreach(string line in plain.Split('\n'))
			widest = Mathf.Max(widest, line.Length * Advance);
		return widest / maxWidth;
	}

	float TextWidth
	{
		get
		{
			float widest = 0f;
			foreach(string line in Lines)
				widest = Mathf.Max(widest, line.Length * Advance);
			return widest;
		}
	}

	float TextHeight
	{
		get { return Lines.Length * LineSpan; }
	}

	// Corners of the text block in local space
	public Vector3 TopLeft
	{
		get
		{
			Vector2 origin = AnchorOrigin();
			return new Vector3(origin.x, origin.y + TextHeight, 0f) + offset;
		}
	}

	public Vector3 BottomRight
	{
		get
		{
			Vector2 origin = AnchorOrigin();
			return new Vector3(origin.x + TextWidth, origin.y, 0f) + offset;
		}
	}

	Vector2 AnchorOrigin()
	{
		float w = TextWidth;
		float h = TextHeight;
		float x = 0f;
		float y = 0f;
		switch(anchor)
		{
		case Anchor_Pos.Upper_Center:
		case Anchor_Pos.Middle_Center:
		case Anchor_Pos.Lower_Center:
			x = -w * 0.5f;
			break;
		case Anchor_Pos.Upper_Right:
		case Anchor_Pos.Middle_Right:
		case Anchor_Pos.Lower_Right:
			x = -w;
			break;
		}
		switch(anchor)
		{
		case Anchor_Pos.Upper_Left:
		case Anchor_Pos.Upper_Center:
		case Anchor_Pos.Upper_Right:
			y = -h;
			break;
		case Anchor_Pos.Middle_Left:
		case Anchor_Pos.Middle_Center:
		case Anchor_Pos.Middle_Right:
			y = -h * 0.5f;
			break;
		}
		return new Vector2(x, y);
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

	public void Unclip()
	{
		if(ignoreClipping)
			return;
		clipped = false;
	}

	public void CalcSize()
	{
	}

	void Parse()
	{
		List<Color> c;
		List<int> inserts;
		string plain = StripColorTags(text ?? "", out c, out inserts);
		colors = c.ToArray();
		colorInserts = inserts.ToArray();
		lines = Wrap(plain);
	}

	string[] Wrap(string plain)
	{
		List<string> result = new List<string>();
		string[] paragraphs = multiline ? plain.Split('\n') : new string[] { plain.Replace("\n", " ") };
		float advance = Advance;
		int perLine = maxWidth > 0f && advance > 0f ? Mathf.Max(1, Mathf.FloorToInt(maxWidth / advance)) : int.MaxValue;
		foreach(string paragraph in paragraphs)
		{
			if(!multiline || paragraph.Length <= perLine)
			{
				result.Add(paragraph);
				continue;
			}
			string rest = paragraph;
			while(rest.Length > perLine)
			{
				int cut = rest.LastIndexOf(' ', perLine);
				if(cut <= 0)
					cut = perLine;
				result.Add(rest.Substring(0, cut).TrimEnd());
				rest = rest.Substring(cut).TrimStart();
			}
			result.Add(rest);
		}
		if(maxNumberLines > 0 && result.Count > maxNumberLines)
			result.RemoveRange(maxNumberLines, result.Count - maxNumberLines);
		return result.ToArray();
	}

	// Takes out "[#RRGGBB]" and "[#RRGGBBAA]" tags, noting each colour and where in the plain text it starts
	static string StripColorTags(string s, out List<Color> colors, out List<int> inserts)
	{
		colors = new List<Color>();
		inserts = new List<int>();
		StringBuilder plain = new StringBuilder(s.Length);
		int i = 0;
		while(i < s.Length)
		{
			if(s[i] == '[' && i + 1 < s.Length && s[i + 1] == '#')
			{
				int close = s.IndexOf(']', i);
				Color parsed;
				if(close > 0 && TryParseColor(s.Substring(i + 2, close - i - 2), out parsed))
				{
					colors.Add(parsed);
					inserts.Add(plain.Length);
					i = close + 1;
					continue;
				}
			}
			plain.Append(s[i]);
			i++;
		}
		return plain.ToString();
	}

	static bool TryParseColor(string hex, out Color c)
	{
		c = Color.white;
		if(hex.Length != 6 && hex.Length != 8)
			return false;
		uint value;
		if(!uint.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out value))
			return false;
		if(hex.Length == 6)
			value = (value << 8) | 0xFF;
		c = new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
		return true;
	}
}
