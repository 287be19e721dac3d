/*
 * Persistent singleton that draws a four-corner highlight frame around a hovered UI element. The
 * SetSelection and HideSelection calls only record a pending target, a frame type and a mirroring
 * mode, and then raise needChange. LateUpdate applies at most one change per frame: it hides the
 * frame in use and then calls Set on the chosen one. SelectionerInfo holds a target's local
 * bounds, its object, its camera and an identity object, which is used to match hide requests to
 * the current target. LateUpdate drops everything while the locker is locked, the game option is
 * off, UI input is blocked, the scroll wheel moves or a list is scrolling.
 */
using System;
using UnityEngine;

[CreateFromResource("Prefabs/UI/IgGUISelection")]
public class IgGUISelection : IgSingletonMonoBehaviourAuto<IgGUISelection>
{
    public enum SelectionInversion
    {
        NONE,
        ONX,
        ONY,
        ONXY
    }
    public enum SelectionType
    {
        TYPE_0,
        TYPE_1,
        TYPE_2,
        TYPE_3,
        TYPE_4,
        TYPE_5,
        TYPE_6,
        TYPE_7,
        TYPE_8,
        TYPE_9,
        TYPE_10,
        TYPE_11,
        TYPE_12,
        TYPE_13,
        TYPE_14,
        TYPE_15,
        TYPE_16,
        TYPE_17,
        TYPE_18,
        TYPE_19,
        TYPE_20,
        TYPE_21,
    }

    /// <summary>
    /// Snapshot of a target. TopLeft has the larger y value and BottomRight the smaller, with both
    /// in the target's local space.
    /// </summary>
    public class SelectionerInfo
    {
        public Vector3 TopLeft = new Vector3();
        public Vector3 BottomRight = new Vector3();

        public GameObject gameObject;
        public Camera RenderCamera;

        /// <summary>
        /// The object the snapshot was built from. Only Compare reads it.
        /// </summary>
        private object comparator;

        public SelectionerInfo()
        { }

        public SelectionerInfo(SpriteRoot sr)
        {
            TopLeft = sr.TopLeft;
            BottomRight = sr.BottomRight;
            gameObject = sr.gameObject;
            RenderCamera = sr.RenderCamera;
            comparator = sr;
        }

        public SelectionerInfo(MeshFilter mf, Camera rc)
        {
            RenderCamera = rc;
            gameObject = mf.gameObject;

            // A missing mesh leaves both corners at zero, and that box is then hidden by the size
            // check in Set.
            if (mf.sharedMesh == null || mf.sharedMesh.vertices == null)
                return;

            // The bounds start at the zero vectors, so the box always includes the local origin.
            // For example, vertex x values of 2 to 5 give TopLeft.x 0 and BottomRight.x 5.
            foreach (Vector3 v in mf.sharedMesh.vertices)
            {
                if (v.x < TopLeft.x)
                    TopLeft.x = v.x;
                if (v.x > BottomRight.x)
                    BottomRight.x = v.x;
                if (v.y > TopLeft.y)
                    TopLeft.y = v.y;
                if (v.y < BottomRight.y)
                    BottomRight.y = v.y;
            }
            comparator = mf;
        }

        public SelectionerInfo(UIScrollList list)
        {
            if (list == null)
                return;

            // Centres the viewable area on the list's origin. For example, an area of 200 by 100
            // gives TopLeft (-100, 50) and BottomRight (100, -50).
            Vector2 size = list.viewableArea;
            TopLeft = new Vector3(-size.x / 2, size.y / 2, 0);
            BottomRight = new Vector3(size.x / 2, -size.y / 2, 0);
            gameObject = list.gameObject;
            RenderCamera = list.renderCamera;
            comparator = list;
        }

        public static bool Compare(SelectionerInfo a, SelectionerInfo b)
        {
            if (a == null && b == null)
                return true;
            if (a == null || b == null)
                return false;
            // Compares the source objects by reference, so two snapshots built separately from the
            // same sprite match. Two snapshots with no source also match.
            return a.comparator == b.comparator;
        }
    }

    public SelectionClass[] selections;

    /// <summary>
    /// Target waiting to be shown, or currently shown. A null value means no selection.
    /// </summary>
    SelectionerInfo selectionSprite;
    SelectionInversion invers;
    bool needChange = false;
    
    /// <summary>
    /// Index into selections of the frame now shown, or -1 when none is shown.
    /// </summary>
    int currentSelection = -1;
    int nextSelection = -1;
    
    [NonSerialized]
    public IgLocker locker = new IgLocker();

    public static bool isAvailable { get { return false; } }

    public IgGUISelection()
    {
    }

    public override bool Awake ()
    {
        if (!base.Awake())
            return false;

        Util.DontDestroyOnLoad(gameObject);

        return true;
    }

	void Start ()
	{
        // Finds each frame's corner objects, which Set needs, and then starts with the frame
        // disabled.
        for (int i = 0; i < selections.Length; i++)
            selections[i].Initial();

        IgGUIManager.SetEnableEZGUI(gameObject, false, false);
	}
    
    public void SetSelection(SpriteRoot sr, SelectionType st, SelectionInversion si)
    {
        if (sr == null)
            SetSelectionImpl(null, st, si);
        else
            SetSelectionImpl(new SelectionerInfo(sr), st, si);
    }

    public void SetSelectionImpl(SelectionerInfo sr, SelectionType st, SelectionInversion si)
    {
        if (sr == null)
        {
            HideSelection(null);
            return;
        }
        // Uses the first frame whose type matches. When no frame matches, it falls back to frame
        // 0.
        nextSelection = Array.FindIndex(selections, obj => obj.selectionType == st);
        if (nextSelection == -1)
            nextSelection = 0;
        selectionSprite = sr;
        invers = si;
        needChange = true;
    }

    public void HideSelection(SpriteRoot sr)
    {
        if (sr == null)
            HideSelectionImpl(null);
        else
            HideSelectionImpl(new SelectionerInfo(sr));
    }

    public void HideSelectionL(UIScrollList list)
    {
        if (list == null)
            HideSelectionImpl(null);
        else
            HideSelectionImpl(new SelectionerInfo(list));
    }

    public void HideSelectionImpl(SelectionerInfo sr)
    {
        // A null argument hides the selection no matter what it is. Otherwise the selection is
        // hidden only when the argument matches the current target, so a late hide from another
        // control does not clear a newer selection.
        if (selectionSprite == null || (sr != null && !SelectionerInfo.Compare(sr, selectionSprite)))
            return;
        selectionSprite = null;
        needChange = true;
    }

    void LateUpdate()
    {
        if (locker.locked
            || (IgSingletonClassic<IgGameOptions>.isInstantiated 
            && !IgSingletonClassic<IgGameOptions>.i.useGUISelection)
                || selectionSprite == null
                || (UIManager.IsInstantiated && UIManager.instance.blockInput)
                || CheckMouseScrollWheel()
                || (IgSingletonMonoBehaviour<IgGUIManager>.isInstantiated && IgSingletonMonoBehaviour<IgGUIManager>.i.IsScrollingList()))
        {
			// Any blocking condition clears both the pending change and the visible frame at once.
			selectionSprite = null;
			needChange = false;
			if (currentSelection == -1)
				return;
            selections[currentSelection].Hide();
            currentSelection = -1;
            nextSelection = -1;
            return;
        }
        if (!needChange)
            return;

        needChange = false;
        // The old frame is hidden before the new one is set, because the two indices can refer to
        // the same frame.
        if (currentSelection != -1)
            selections[currentSelection].Hide();
        currentSelection = nextSelection;
        nextSelection = -1;
        if (currentSelection == -1)
            return;
        selections[currentSelection].Set(selectionSprite, invers);
    }
    
    private bool CheckMouseScrollWheel()
    {
        float sw = Input.GetAxis( "Mouse ScrollWheel" );
        // Any wheel movement this frame counts, and it hides the selection.
        return !Mathf.Approximately( sw, 0 );
    }

    [Serializable]
	public class SelectionClass
	{
		public GameObject parent;
		public SelectionType selectionType = SelectionType.TYPE_0;

        [NonSerialized]
		GameObject[] corners = new GameObject[4];

		/// <summary>
		/// Minimum width and height of the target's box. At or below either value, Set hides the
		/// frame again.
		/// </summary>
		public int minHeight = 32;
		public int minWidth = 64;
		
		public void Initial()
		{
            for (int i = 0; i < corners.Length; i++)
                corners[i] = IgGUIManager.GetComponent<Transform>(parent, i.ToString()).gameObject;
		}
		
		public void Hide()
		{
            IgGUIManager.SetEnableEZGUI(parent, false, true);
		}
		
		public void Set(SelectionerInfo sr, SelectionInversion inv)
		{
			if (sr == null || sr.RenderCamera == null)
				return;
            IgGUIManager.SetEnableEZGUI(parent, true, true);
            
			Vector3 topLeft = sr.TopLeft, bottomRight = sr.BottomRight;

			// Final frame rotation, made from the camera rotation followed by the target rotation.
			// It is applied only after the corners have been placed.
			Quaternion mainRot = sr.RenderCamera.gameObject.transform.rotation * sr.gameObject.transform.rotation;
			
			// The rotation is reset so the corner offsets below are laid out along the world axes.
			// Rotating the parent afterwards turns the whole frame about the target's position.
			parent.gameObject.transform.rotation = Quaternion.identity;
			Vector3 pos = sr.gameObject.transform.position;

			// Puts the frame just past the camera's near plane, with a gap of 0.2.
			pos.z = sr.RenderCamera.gameObject.transform.position.z + 0.2f + sr.RenderCamera.nearClipPlane;

			parent.gameObject.transform.position = pos;
			
			Vector3 mirr = Vector3.one;

			if (inv == SelectionInversion.ONX || inv == SelectionInversion.ONXY)
				mirr.x = -1;
			if (inv == SelectionInversion.ONY || inv == SelectionInversion.ONXY)
				mirr.y = -1;

			// By default corner 0 is min x and min y, corner 1 is min x and max y, corner 2 is max
			// x and max y, and corner 3 is max x and min y. Mirroring also swaps which child takes
			// each spot. For ONX, child 3 goes to min x and min y, and its x scale of -1 flips its
			// art to match.
			int[] indexes ={ 0, 1, 2, 3 };
			if (inv == SelectionInversion.ONX)
			{
				indexes[0] = 3;
				indexes[1] = 2;
				indexes[2] = 1;
				indexes[3] = 0;
			}
			if (inv == SelectionInversion.ONY)
			{
				indexes[0] = 1;
				indexes[1] = 0;
				indexes[2] = 3;
				indexes[3] = 2;
			}
			if (inv == SelectionInversion.ONXY)
			{
				indexes[0] = 2;
				indexes[1] = 3;
				indexes[2] = 0;
				indexes[3] = 1;
			}

			corners[indexes[0]].transform.position = pos + new Vector3(Mathf.Min(topLeft.x, bottomRight.x), Mathf.Min(topLeft.y, bottomRight.y), 0);
			corners[indexes[1]].transform.position = pos + new Vector3(Mathf.Min(topLeft.x, bottomRight.x), Mathf.Max(topLeft.y, bottomRight.y), 0);
			corners[indexes[2]].transform.position = pos + new Vector3(Mathf.Max(topLeft.x, bottomRight.x), Mathf.Max(topLeft.y, bottomRight.y), 0);
			corners[indexes[3]].transform.position = pos + new Vector3(Mathf.Max(topLeft.x, bottomRight.x), Mathf.Min(topLeft.y, bottomRight.y), 0);

            IgUtils.ForeachChildrenRecursively(parent, delegate(GameObject obj)
            { obj.layer = sr.gameObject.layer; });

		    IgGUIManager.SetRenderCamera(parent, sr.RenderCamera);
            
            for (int i = 0; i < corners.Length; i++)
				corners[i].transform.localScale = mirr;

			parent.gameObject.transform.rotation = mainRot;
            // The frame stays visible only if both sides exceed the minimums. For example, a 60 by
            // 40 box with the defaults of 64 and 32 is hidden.
            IgGUIManager.SetEnableEZGUI(parent, (Mathf.Abs(topLeft.x - bottomRight.x) > minWidth && Mathf.Abs(topLeft.y - bottomRight.y) > minHeight), true);
		}
	}
}
