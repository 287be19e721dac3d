/*
 * Component placed on a UI control that turns EZGUI pointer events into show and hide requests on
 * IgGUISelection. Start finds the control, trying the specific button and toggle types before the
 * general interfaces. The static helpers wrap a sprite or a scroll list in a SelectionerInfo.
 * SetWindowsSelectionImpl ignores ray pointers and hides the frame while a press on the target is
 * still active. Otherwise moving, dragging or holding shows the frame, and pressing, releasing,
 * tapping or leaving hides it.
 */
using UnityEngine;

public class IgGUISelectionHelper : MonoBehaviour
{
    public IgGUISelection.SelectionType selectionType = IgGUISelection.SelectionType.TYPE_0;
    public IgGUISelection.SelectionInversion selectionInverse = IgGUISelection.SelectionInversion.NONE;
    IUIObject control;
    public SpriteRoot overrideSprite;
    
    bool wasStarted;

	public void Start ()
    {
        if (wasStarted)
            return;
        wasStarted = true;

        control = gameObject.GetComponentIfExist<UIButton>();
        if (control == null)
            control = gameObject.GetComponentIfExist<UIStateToggleBtn>();
        if (control == null)
            control = gameObject.GetComponentIfExist<AutoSpriteControlBase>();
        if (control == null)
            control = gameObject.GetComponentIfExist<IUIObject>();
    }

    void SetWindowsSelection(ref POINTER_INFO ptr)
    {
        // overrideSprite, when set, replaces the control as the target of the frame.
        SpriteRoot r = overrideSprite != null ? overrideSprite : control as SpriteRoot;
        if (r != null)
            SetWindowsSelection(r, selectionType, selectionInverse, ref ptr);
        else
        {
            UIScrollList sl = control as UIScrollList;
            // A scroll list with one item or none gets no frame.
            if (sl != null && sl.Count > 1)
                SetWindowsSelectionL(sl, selectionType, selectionInverse, ref ptr);
        }
    }

    void OnDisable()
    {
        if (!IgGUISelection.isAvailable)
            return;

        // Sends a hide for the same target so the frame does not stay on a disabled control.
        // HideSelectionImpl ignores the request if another target is selected.
        SpriteRoot r = overrideSprite != null ? overrideSprite : control as SpriteRoot;
        if (r != null)
            IgGUISelection.i.HideSelection(r);
        else
        {
            UIScrollList sl = control as UIScrollList;
            if (sl != null)
                IgGUISelection.i.HideSelectionL(sl);
        }
    }
    
    public static void SetWindowsSelection(SpriteRoot sr, IgGUISelection.SelectionType st, IgGUISelection.SelectionInversion si, ref POINTER_INFO ptr)
    {
        if (sr == null)
            return;
        SetWindowsSelectionImpl(new IgGUISelection.SelectionerInfo(sr), st, si, ref ptr);
    }

    public static void SetWindowsSelectionL(UIScrollList list, IgGUISelection.SelectionType st, IgGUISelection.SelectionInversion si, ref POINTER_INFO ptr)
    {
        if (list == null)
            return;
        SetWindowsSelectionImpl(new IgGUISelection.SelectionerInfo(list), st, si, ref ptr);
    }

    public static void SetWindowsSelectionImpl(IgGUISelection.SelectionerInfo sr, IgGUISelection.SelectionType st, IgGUISelection.SelectionInversion si, ref POINTER_INFO ptr)
    {
        if (!IgGUISelection.isAvailable)
            return;
        if (ptr.type == POINTER_INFO.POINTER_TYPE.RAY)
            return;
        if (sr == null)
            return;
        // While the object that was pressed is still under an active pointer, the frame is hidden
        // and not shown.
        if (ptr.pressObject != null && ptr.pressObject == ptr.targetObj && ptr.active)
        {
            IgGUISelection.i.HideSelectionImpl(sr);
            return;
        }
        // Any event not listed here leaves the selection as it is.
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.MOVE:
            case POINTER_INFO.INPUT_EVENT.DRAG:
            case POINTER_INFO.INPUT_EVENT.PRESS_HOLD:
                IgGUISelection.i.SetSelectionImpl(sr, st, si);
                break;
            case POINTER_INFO.INPUT_EVENT.PRESS:
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
            case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                IgGUISelection.i.HideSelectionImpl(sr);
                break;
        }
    }
}
