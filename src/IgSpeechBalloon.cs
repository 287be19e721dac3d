/*
 * Draws a nine-slice speech balloon as a 4x4-vertex mesh sized around a child SpriteText, and
 * places the text, box collider and two attached elements. SetText measures the wrapped text, adds
 * margins and clamps the result to the size limits. It then calls SetSize, whose UpdateVertices
 * lays out the mesh for the chosen anchor, and TextPlacement then positions the text from
 * meshCenter and actualSize. UVs come from the divisionX and divisionY pixel widths of the
 * texture's border slices. Init creates the camera, mesh, text and panel lazily and is called by
 * the public entry points. The remaining methods forward show and dismiss calls to a UIPanel.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class IgSpeechBalloon : MonoBehaviour, IUseCamera
{
    [Serializable]
    public struct Parameters
    {
        /// <summary>
        /// Compares the sizing fields, the anchor and only the x and y of localPos, using exact
        /// float equality.
        /// </summary>
        public bool IsEqual(IgSpeechBalloon.Parameters pars)
        {
            return this.ballonMinWidth == pars.ballonMinWidth && this.ballonMaxWidth == pars.ballonMaxWidth && this.ballonMinHeight == pars.ballonMinHeight && this.ballonMaxNumberLines == pars.ballonMaxNumberLines && this.method == pars.method && this.localPos.x == pars.localPos.x && this.localPos.y == pars.localPos.y;
        }
        public float ballonMinWidth;
        public float ballonMaxWidth;
        public float ballonMinHeight;
        public int ballonMaxNumberLines;
        public IgSpeechBalloon.AnhcorMethod method;
        public Vector2 localPos;
    }

    public enum AnhcorMethod
    {
        UPPER_LEFT,
        UPPER_RIGHT,
        BOTTOM_LEFT,
        BOTTOM_RIGHT,
        BOTTOM_CENTER,
        UPPER_CENTER,
        MIDDLE_LEFT,
        MIDDLE_RIGHT,
        MIDDLE_CENTER
    }

    private static readonly int division = 3;

    /// <summary>
    /// With three slices per axis, the grid is 4 vertices wide, giving 16 vertices.
    /// </summary>
    private static readonly int gridDim = IgSpeechBalloon.division + 1;

    private static readonly int verticesNum = IgSpeechBalloon.gridDim * IgSpeechBalloon.gridDim;

    /// <summary>
    /// Two triangles per cell of the 3x3 grid, 18 in all. A vertex index is row*4+col, so the first
    /// cell is 0,4,5 plus 0,5,1.
    /// </summary>
    private static readonly int[] faces = new int[]{ 0, 4, 5, 0, 5, 1, 1, 5, 6, 1, 6, 2,
            2, 6, 7, 2, 7, 3, 4, 8, 9, 4, 9, 5, 5, 9, 10, 5, 10, 6, 6, 10, 11, 6, 11, 7, 8, 12,
            13, 8, 13, 9, 9, 13, 14, 9, 14, 10, 10, 14, 15, 10, 15, 11 };

    public SpriteText spriteText;

    public IgSpeechBalloon.AnhcorMethod anchor = IgSpeechBalloon.AnhcorMethod.BOTTOM_LEFT;

    /// <summary>
    /// Pixel widths of the left, middle and right texture slices. UVs use all three, but vertices
    /// use only [0] and [2] scaled by scaleFactor, so the middle slice stretches.
    /// </summary>
    public int[] divisionX = new int[IgSpeechBalloon.division];

    /// <summary>
    /// Pixel heights of the top, middle and bottom slices: [0] is the top border and [2] the
    /// bottom, matching both the UV and vertex row order.
    /// </summary>
    public int[] divisionY = new int[IgSpeechBalloon.division];

    public UnityEngine.Color color = UnityEngine.Color.white;

    public float marginX;

    public float marginY;

    public float marginLeft;

    public float marginRight;

    public float marginTop;

    public float marginBottom;

    /// <summary>
    /// Local z given to the text by TextPlacement.
    /// </summary>
    public float textOffset = -0.01f;

    public Vector3 offset;

    /// <summary>
    /// Screen pixels added to the box collider size, converted to world units through renderCamera.
    /// </summary>
    public float colliderInf = 40f;

    public float minWidth;

    /// <summary>
    /// Upper bound for the balloon width. After margins are removed it is also the text wrap width.
    /// </summary>
    public float maxWidth = Single.MaxValue;

    public float minHeight;

    public UIPanel panel;

    public int maxNumberLines;

    /// <summary>
    /// Converts the border slice pixel sizes into mesh units.
    /// </summary>
    public float scaleFactor = 1f;

    public Camera renderCamera;

    private MeshFilter meshFilter;

    private MeshRenderer meshRenderer;

    private Texture texture;

    private Mesh mesh;

    private Vector2 actualSize;

    private Vector2 meshSize;

    private Vector2 meshCenter;

    private bool started;

    /// <summary>
    /// Placed at the bottom centre of the mesh, with downrightElement at its bottom-right corner;
    /// each keeps its own z.
    /// </summary>
    public GameObject downElement;

    public GameObject downrightElement;

    public Vector2 GetMeshSize()
    {
        return this.meshSize;
    }

    public Vector2 GetMeshCenter()
    {
        return this.meshCenter;
    }

    /// <summary>
    /// The getter returns null without a SpriteText. The setter goes through SetText, so the
    /// balloon is resized.
    /// </summary>
    public string text
    {
        get
        {
            return (!this.spriteText) ? null : this.spriteText.Text;
        }
        set
        {
            this.SetText(value);
        }
    }

    /// <summary>
    /// The width and height last passed to SetSize. This can be smaller than meshSize, because the
    /// mesh never shrinks below its border slices.
    /// </summary>
    public Vector2 size
    {
        get
        {
            return this.actualSize;
        }
    }

    public void BringIn()
    {
        if (this.panel)
        {
            this.panel.BringIn();
        }
        this.PlaySound();
    }

    public void Dismiss()
    {
        if (this.panel != null)
        {
            this.panel.Dismiss();
        }
    }

    /// <summary>
    /// Without a panel, ondis is never called. Otherwise AllActionsToNull runs before ondis is
    /// subscribed to onDismissed.
    /// </summary>
    public void Dismiss(Action ondis)
    {
        if (this.panel != null)
        {
            this.panel.AllActionsToNull();
            this.panel.onDismissed += ondis;
            this.panel.Dismiss();
        }
    }

    public void DismissImmediate()
    {
        if (this.panel)
        {
            this.panel.DismissImmediate();
        }
    }

    public void AddTempTransitionDelegate(UIPanelBase.TransitionCompleteDelegate del)
    {
        if (this.panel)
        {
            this.panel.AddTempTransitionDelegate(del);
        }
    }

    public void SetColor(Color c)
    {
        this.color = c;
        this.UpdateColors(this.color);
    }

    public virtual Camera RenderCamera
    {
        get { return this.renderCamera; }
        set
        {
            this.renderCamera = value;
            this.SetCamera(value);
        }
    }

    public IgSpeechBalloon.Parameters parameters
    {
        get
        {
            return new IgSpeechBalloon.Parameters
            {
                ballonMinWidth = this.minWidth,
                ballonMaxWidth = this.maxWidth,
                ballonMinHeight = this.minHeight,
                ballonMaxNumberLines = this.maxNumberLines,
                localPos = new Vector2(base.gameObject.transform.localPosition.x, base.gameObject.transform.localPosition.y),
                method = this.anchor
            };
        }
        // Equal values skip the update. Otherwise the fields are written, the local z is reset to
        // 0 and Init runs. Init only creates missing parts, so the new sizes take effect on the
        // next SetText.
        set
        {
            if (this.parameters.IsEqual(value))
            {
                return;
            }
            this.minWidth = value.ballonMinWidth;
            this.maxWidth = value.ballonMaxWidth;
            this.minHeight = value.ballonMinHeight;
            this.maxNumberLines = value.ballonMaxNumberLines;
            base.gameObject.transform.localPosition = new Vector3(value.localPos.x, value.localPos.y, 0f);
            this.anchor = value.method;
            this.Init();
        }
    }

    private void Start()
    {
    }

    /// <summary>
    /// Each part is created only if missing, so repeated calls are cheap. The camera comes first
    /// because UpdateVertices returns early without one.
    /// </summary>
    private void Init()
    {
        if (!this.renderCamera)
        {
            this.InitRenderCamera();
        }
        if (!this.mesh)
        {
            this.InitMesh();
        }
        if (!this.spriteText)
        {
            this.InitSpriteText();
        }
        if (!this.panel)
        {
            this.panel = base.GetComponent<UIPanel>();
        }
    }

    /// <summary>
    /// Reuses an existing shared mesh but gives it 16 zeroed vertices, UVs and colours. Without a
    /// material, the UVs stay zero.
    /// </summary>
    private void InitMesh()
    {
        this.meshFilter = base.gameObject.GetComponent<MeshFilter>();
        if (this.meshFilter == null)
        {
            this.meshFilter = base.gameObject.AddComponent<MeshFilter>();
        }
        this.meshRenderer = base.gameObject.GetComponent<MeshRenderer>();
        if (this.meshRenderer == null)
        {
            this.meshRenderer = base.gameObject.AddComponent<MeshRenderer>();
        }
        if (!this.meshFilter.sharedMesh)
        {
            this.meshFilter.sharedMesh = new Mesh();
        }
        this.mesh = this.meshFilter.sharedMesh;
        // Vertices are assigned before triangles because Unity rejects triangle indices beyond the
        // current vertex count.
        this.mesh.vertices = new Vector3[IgSpeechBalloon.verticesNum];
        this.mesh.uv = new Vector2[IgSpeechBalloon.verticesNum];
        this.mesh.triangles = IgSpeechBalloon.faces;
        this.mesh.colors = new UnityEngine.Color[IgSpeechBalloon.verticesNum];
        if (this.meshRenderer.sharedMaterial != null)
        {
            this.SetTexture(this.meshRenderer.sharedMaterial.GetTexture("_MainTex"));
        }
        this.UpdateColors(this.color);
    }

    private void InitSpriteText()
    {
        if (!this.spriteText)
        {
            this.spriteText = base.GetComponentInChildren<SpriteText>();
        }
        if (this.spriteText)
        {
            // Middle_Center makes TextPlacement use its centre branches on both axes.
            this.spriteText.anchor = SpriteText.Anchor_Pos.Middle_Center;
            this.spriteText.multiline = true;
            this.spriteText.maxWidthInPixels = false;
        }
    }

    private float GetTextMaxWidth(float mWidth)
    {
        // For example, width 200 with marginX 10 and left and right margins of 5 each leaves 170
        // for text.
        return mWidth - (2f * this.marginX + this.marginLeft + this.marginRight);
    }

    public void SetText(string text)
    {
        this.Init();
        if (!this.spriteText)
        {
            return;
        }
        this.spriteText.SetMaxWidth(this.GetTextMaxWidth(this.maxWidth));
        this.spriteText.maxNumberLines = this.maxNumberLines;
        this.spriteText.Text = text;
        // TopLeft and BottomRight are mapped through the text's position and rotation at unit
        // scale, and the absolute differences give the measured width and height.
        Matrix4x4 a = Matrix4x4.TRS(
            this.spriteText.transform.position,
            this.spriteText.transform.rotation,
            Vector3.one);
        Vector3 lhs = a.MultiplyPoint3x4(this.spriteText.TopLeft);
        Vector3 rhs = a.MultiplyPoint3x4(this.spriteText.BottomRight);
        float num = Mathf.Abs(rhs.x - lhs.x);
        float num2 = Mathf.Abs(rhs.y - lhs.y);
        // For example, text 150 wide with marginX 10 and side margins of 5 gives 180, which is
        // then clamped to minWidth and maxWidth. Height has only a minimum; its growth is limited
        // through maxNumberLines.
        num += 2f * this.marginX + this.marginLeft + this.marginRight;
        num2 += 2f * this.marginY + this.marginBottom + this.marginTop;
        num = Mathf.Clamp(num, this.minWidth, this.maxWidth);
        num2 = Mathf.Max(num2, this.minHeight);
        this.SetSize(num, num2);
        this.TextPlacement();
    }

    private void SetTexture(Texture tex)
    {
        this.texture = tex;
        this.UpdateUVs();
    }

    private void UpdateUVs()
    {
        // Skipped without a texture or with a zero-size one. Edges are cumulative pixel offsets
        // from the texture's top-left corner, and v is measured down from the top. A texture 64
        // high with divisionY {8,16,8} gives rows at v 0.5, 0.625, 0.875 and 1.
        if (this.texture != null && this.texture.width > 0 && this.texture.height > 0)
        {
            float[]a = new float[]
			{
				0f,
				(float)this.divisionX[0],
				(float)(this.divisionX[0] + this.divisionX[1]),
				(float)(this.divisionX[0] + this.divisionX[1] + this.divisionX[2])
			};
            float[]array = new float[]
			{
				(float)(this.divisionY[0] + this.divisionY[1] + this.divisionY[2]),
				(float)(this.divisionY[0] + this.divisionY[1]),
				(float)this.divisionY[0],
				0f
			};
            // Mesh.uv returns a copy, so the array is filled and then written back.
            Vector2[] realUV = this.mesh.uv;
            int num = 0;
            for (int i = 0; i < IgSpeechBalloon.gridDim; i++)
            {
                for (int j = 0; j < IgSpeechBalloon.gridDim; j++)
                {
                    realUV[num++] = new Vector2(a[j] / (float)this.texture.width, ((float)this.texture.height - array[i]) / (float)this.texture.height);
                }
            }
            this.mesh.uv = realUV;
        }
    }

    private void SetSize(float wdt, float hgh)
    {
        this.Init();
        // actualSize is stored even when UpdateVertices returns for lack of a camera, so SetCamera
        // can rebuild it later.
        this.actualSize.x = wdt;
        this.actualSize.y = hgh;
        this.UpdateVertices(wdt, hgh);
    }

    private void UpdateVertices(float wdt, float hgh)
    {
        if (this.renderCamera == null)
        {
            return;
        }
        float num = 0f;
        float num2 = 0f;
        float num3 = 0f;
        float num4 = 0f;
        IgSpeechBalloon.AnhcorMethod anhcorMethod = this.anchor;
        // num is the vertical growth sign and num2 the horizontal one; num3 and num4 centre the
        // mesh horizontally and vertically. For example, UPPER_LEFT grows down and to the right of
        // the pivot. Any other value throws.
        switch (anhcorMethod)
        {
            case IgSpeechBalloon.AnhcorMethod.UPPER_LEFT:
                num = -1f;
                num2 = 1f;
                break;
            case IgSpeechBalloon.AnhcorMethod.UPPER_RIGHT:
                num = -1f;
                num2 = -1f;
                break;
            case IgSpeechBalloon.AnhcorMethod.BOTTOM_LEFT:
                num = 1f;
                num2 = 1f;
                break;
            case IgSpeechBalloon.AnhcorMethod.BOTTOM_RIGHT:
                num = 1f;
                num2 = -1f;
                break;
            case IgSpeechBalloon.AnhcorMethod.BOTTOM_CENTER:
                num = 1f;
                num2 = 1f;
                num3 = 1f;
                break;
            case IgSpeechBalloon.AnhcorMethod.UPPER_CENTER:
                num = -1f;
                num2 = 1f;
                num3 = 1f;
                break;
            case IgSpeechBalloon.AnhcorMethod.MIDDLE_CENTER:
                num = 1f;
                num2 = 1f;
                num3 = 1f;
                num4 = 1f;
                break;
            case IgSpeechBalloon.AnhcorMethod.MIDDLE_LEFT:
                num = 1f;
                num2 = 1f;
                num4 = 1f;
                break;
            case IgSpeechBalloon.AnhcorMethod.MIDDLE_RIGHT:
                num = 1f;
                num2 = -1f;
                num4 = 1f;
                break;
            default:
                throw new ArgumentException();
        }
        float num5 = this.divisionX[0] * this.scaleFactor;
        float num6 = this.divisionX[2] * this.scaleFactor;
        float num7 = this.divisionY[0] * this.scaleFactor;
        float num8 = this.divisionY[2] * this.scaleFactor;
        // The middle slices take whatever size remains, clamped at 0. A size smaller than the two
        // borders still yields a mesh exactly the size of the borders.
        float num9 = Mathf.Max(wdt - num5 - num6, 0f);
        float num10 = Mathf.Max(hgh - num7 - num8, 0f);
        float[] array = new float[]
		{
			0f,
			num5,
			num5 + num9,
			num5 + num9 + num6
		};
        // Row edges run bottom-up: the bottom border divisionY[2], then the middle, then the top
        // border divisionY[0].
        float[] array2 = new float[]
		{
			0f,
			num8,
			num8 + num10,
			num8 + num10 + num7
		};
        Vector3[] verts = this.mesh.vertices;
        int num11 = 0;
        for (int i = 0; i < IgSpeechBalloon.gridDim; i++)
        {
            for (int j = 0; j < IgSpeechBalloon.gridDim; j++)
            {
                // The centring term shifts by half the full size. For example, borders of 10 and
                // width 100 give a middle of 80, so x runs from -50 to 50.
                verts[num11++] = this.offset + new Vector3(
                    -(num5 + num9 / 2f) * num3 + array[j] * num2,
                    -(num8 + num10 / 2f) * num4 + array2[i] * num,
                    0f);
            }
        }
        this.mesh.vertices = verts;
        this.mesh.RecalculateBounds();
        // On a centred axis, (1 - num3) or (1 - num4) is 0, so the centre sits at offset.
        // Otherwise it lies half the size along the growth sign; BOTTOM_RIGHT with width 100 puts
        // it at x -50.
        this.meshCenter = this.offset + new Vector3(
            (num5 + num9 / 2f) * num2 * (1f - num3),
            (num8 + num10 / 2f) * num * (1f - num4),
            0f);
        this.meshSize.Set(num5 + num9 + num6, num8 + num10 + num7);
        if (base.collider is BoxCollider)
        {
            BoxCollider boxCollider = (BoxCollider)base.collider;
            boxCollider.center = this.meshCenter;
            boxCollider.size = this.meshSize;
            float x = this.colliderInf;
            // The difference of two ScreenToWorldPoint calls turns colliderInf pixels into world
            // units; its z part is added to the size too.
            Vector3 vector = this.renderCamera.ScreenToWorldPoint(new Vector3(x, x, 0f)) - this.renderCamera.ScreenToWorldPoint(Vector3.zero);
            boxCollider.size += vector;
        }
        if (this.downElement != null)
        {
            this.downElement.transform.localPosition = new Vector3(
                this.meshCenter.x,
                this.meshCenter.y - this.meshSize.y / 2f,
                this.downElement.transform.localPosition.z);
        }
        if (this.downrightElement != null)
        {
            this.downrightElement.transform.localPosition = new Vector3(
                this.meshCenter.x + this.meshSize.x / 2f,
                this.meshCenter.y - this.meshSize.y / 2f,
                this.downrightElement.transform.localPosition.z);
        }
    }

    private void UpdateColors(UnityEngine.Color c)
    {
        // Every vertex gets the same colour. The array is read, filled and assigned back because
        // Mesh.colors returns a copy.
        Color[] colors = this.mesh.colors;
        IgUtils.ArrayFill<Color>(ref colors, c);
        this.mesh.colors = colors;
    }

    private void TextPlacement()
    {
        if (!this.spriteText)
        {
            return;
        }
        Vector3 localPosition = new Vector3();
        switch (this.spriteText.anchor)
        {
        case SpriteText.Anchor_Pos.Upper_Center:
        case SpriteText.Anchor_Pos.Middle_Center:
        case SpriteText.Anchor_Pos.Lower_Center:
            // Centred text is shifted by half the margin difference. Left 10 and right 4 move it 3
            // units right.
            localPosition.x = this.meshCenter.x + (this.marginLeft - this.marginRight) / 2f;
            break;

        case SpriteText.Anchor_Pos.Upper_Right:
        case SpriteText.Anchor_Pos.Middle_Right:
        case SpriteText.Anchor_Pos.Lower_Right:
            localPosition.x = this.meshCenter.x + this.actualSize.x / 2f - this.marginRight;
            break;

        case SpriteText.Anchor_Pos.Upper_Left:
        case SpriteText.Anchor_Pos.Middle_Left:
        case SpriteText.Anchor_Pos.Lower_Left:
            localPosition.x = this.meshCenter.x - this.actualSize.x / 2f + this.marginLeft;
            break;
        }

        switch (this.spriteText.anchor)
        {
        case SpriteText.Anchor_Pos.Middle_Left:
        case SpriteText.Anchor_Pos.Middle_Center:
        case SpriteText.Anchor_Pos.Middle_Right:
            // The same rule applies vertically: half of marginBottom minus marginTop.
            localPosition.y = this.meshCenter.y + (this.marginBottom - this.marginTop) / 2f;
            break;

        case SpriteText.Anchor_Pos.Lower_Left:
        case SpriteText.Anchor_Pos.Lower_Center:
        case SpriteText.Anchor_Pos.Lower_Right:
            localPosition.y = this.meshCenter.y - this.actualSize.y / 2f + this.marginBottom;
            break;

        case SpriteText.Anchor_Pos.Upper_Left:
        case SpriteText.Anchor_Pos.Upper_Center:
        case SpriteText.Anchor_Pos.Upper_Right:
            localPosition.y = this.meshCenter.y + this.actualSize.y / 2f - this.marginTop;
            break;
        }

        localPosition.z = this.textOffset;
        this.spriteText.transform.localPosition = localPosition;
    }

    public void SetCamera()
    {
        this.SetCamera(this.renderCamera);
    }
    /// <summary>
    /// A null camera is ignored. Otherwise the current actualSize is reapplied, so vertices and
    /// collider are recomputed with the new camera.
    /// </summary>
    public virtual void SetCamera(Camera c)
    {
        if (c == null)
            return;
        if (!this.started)
        {
            return;
        }
        this.SetSize(this.actualSize.x, this.actualSize.y);
    }

    private void InitRenderCamera()
    {
        if (this.renderCamera == null)
        {
            this.renderCamera = UIManager.FindCamera(base.gameObject, Util.MainCamera);
        }
    }

    /// <summary>
    /// Requires spriteText to be assigned already, because Init is not called. maxWidth is set
    /// directly from pars rather than through SetMaxWidth.
    /// </summary>
    public IgLocalizationFieldInfo GetTagsField(string name, IgSpeechBalloon.Parameters pars, IgLocalizationTagMode mode)
    {
        this.spriteText.maxWidth = this.GetTextMaxWidth(pars.ballonMaxWidth);
        this.spriteText.multiline = true;
        this.spriteText.maxNumberLines = pars.ballonMaxNumberLines;
        return new IgLocalizationFieldInfo(name, this.spriteText, mode);
    }

    private void PlaySound()
    {
        // Sound plays only if this object has an AudioSource.
        AudioSource component = base.GetComponent<AudioSource>();
        if (component != null)
        {
            IgGUIManager.PlayGUIAudioSource(component);
        }
    }
}
