/*
 * Adds tap-to-jump, click sounds and knob hiding to a UISlider on the same object. Start lays an
 * invisible button from emptyButtonPrefab over the whole slider, and ClickFunction turns a tap on
 * it into a slider value and replays the tap on the knob. With a scroll list attached, the list's
 * ChangeCount and changeTouchScroll events drive VisibleKnobFunction and ChangeTouchScroll. These
 * hide the knob while everything fits and toggle input. SoundFunction plays a click on value
 * changes. Start and OnEnable can both run, and flags keep setup from repeating.
 */
using UnityEngine;
using System;

public class IgSliderClickHelper
    : MonoBehaviour
{
    public UIButton emptyButtonPrefab;

    public IgGUIManager.CLICKS soundOnDrag = IgGUIManager.CLICKS.SLIDER1;

    public IgGUISelection.SelectionType selectionType;
    public IgGUISelection.SelectionInversion selectionInverse;

    public Orientation orientation = Orientation.LEFT;

    [HideInInspector]
    public UISlider slider;
    [HideInInspector]
    public UIButton emptyButton;

    [SerializeField]
    private GameObject knobAdder = null;	// Слагаемое прикрепляемое к центру ползунка

    public enum Orientation
    {
        UP, DOWN,
        LEFT, RIGHT
    }

    public bool notScrollIfListNotTouch = true;

    public float scrollWheelFactor = 0.1f;
    public bool baseScrollWheel = true;

    /// <summary>
    /// Set once ChangeCount is subscribed, so Start and OnEnable never add the handler twice.
    /// </summary>
    bool wasSetList = false;
    bool wasStarted = false;

    public System.Action<float> wheelAction;

    float h = 0, w = 0;

    /// <summary>
    /// VisibleKnobFunction saves h and w only on the change from shown to hidden, so a repeated
    /// hide cannot overwrite them with the zero size.
    /// </summary>
    bool visible = true;
    public bool enableVisible = true;

    public void Start()
    {
        // Repeat calls return at once. A missing prefab or slider returns before wasStarted is
        // set, so a later call can still finish setup.
        if (wasStarted)
        {
            return;
        }

        if (emptyButtonPrefab == null)
        {
            return;
        }

        slider = gameObject.GetComponent<UISlider>();
        if (slider == null)
        {
            return;
        }

        wasStarted = true;

        slider.Start();

        GameObject emptyButtonObj = Radical.AddChild(
            gameObject,
            emptyButtonPrefab.transform);

        emptyButtonObj.transform.localPosition = new Vector3(
                0f,
                0f,
                slider.knobStartPosDelta.z * 0.5f);

        emptyButton = emptyButtonObj.GetComponent<UIButton>();
        emptyButton.SetSize(slider.width, slider.height);

        // Задаем размер бокс коллайдеру
        BoxCollider bc = emptyButton.collider as BoxCollider;
        bc.center = Vector3.zero;
        // The collider covers the slider face with 0.01 depth, so a tap anywhere on the track hits
        // the overlay.
        bc.size = new Vector3(slider.width, slider.height, 0.01f);

        emptyButton.SetInputDelegate(ClickFunction);

        if (slider.Container != null)
            slider.Container.AddSubject(emptyButtonObj);

        slider.AddValueChangedDelegate(SoundFunction);

        if (slider.scrolllist != null)
        {
            slider.scrolllist.ChangeCount += VisibleKnobFunction;
            slider.scrolllist.changeTouchScroll += ChangeTouchScroll;
            wasSetList = true;
        }

        if (knobAdder != null)
        {
            GameObject go = Radical.AddChild(
                slider.GetKnob().gameObject,
                knobAdder.transform);

            UIPanel panel = slider.Container as UIPanel;
            if (panel != null && go != null)
            {
                Transform[] trans = go.GetComponentsInChildren<Transform>(true);

                foreach (Transform tr in trans)
                {
                    panel.AddChild(tr.gameObject);
                }
            }
        }

        // Applies the current knob visibility right away rather than waiting for the first
        // ChangeCount event.
        VisibleKnobFunction();
    }

    private void WindowsSelection(ref POINTER_INFO ptr)
    {
        IgGUISelectionHelper.SetWindowsSelection(
            slider.GetKnob(),
            selectionType,
            selectionInverse,
            ref ptr);
    }

    /// <summary>
    /// When notScrollIfListNotTouch is off, the slider keeps its input whatever the list reports.
    /// </summary>
    private void ChangeTouchScroll(bool val)
    {
        if (!notScrollIfListNotTouch)
        {
            return;
        }

        slider.controlIsEnabled = val;
        emptyButton.controlIsEnabled = val;
    }

    private void ScrollWheel(ref POINTER_INFO ptr)
    {
        if ((ptr.evt & POINTER_INFO.INPUT_EVENT.NO_INPUT) != 0)
        {
            return;
        }

        if (slider == null || !baseScrollWheel)
            return;

        if (!Mathf.Approximately(ptr.inputDelta.z, 0) &&
            ptr.type != POINTER_INFO.POINTER_TYPE.RAY)
        {
            if (slider.scrolllist != null)
            {
                slider.scrolllist.ScrollWheel(ptr.inputDelta.z);
            }
            else
            {
                slider.Value = Mathf.Clamp01(
                    slider.Value
                    - Mathf.Sign(ptr.inputDelta.z) * scrollWheelFactor);
            }

            if (wheelAction != null)
            {
                wheelAction(ptr.inputDelta.z);
            }
        }
    }

    /// <summary>
    /// Only taps count. The offset from the slider centre along the axis is divided by the usable
    /// length (width less stopKnobFromEdge at each end), then 0.5 is added. Example: width 200,
    /// stopKnobFromEdge 10, LEFT, a tap 45 right of centre gives 45 / 180 + 0.5 = 0.75. RIGHT and
    /// UP flip the sign.
    /// </summary>
    private void ClickFunction(ref POINTER_INFO ptr)
    {
        if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
        {
            return;
        }

        Camera camLocal = slider.renderCamera;

        if (camLocal == null)
            return;

        Vector3 pt = camLocal.ScreenToWorldPoint(ptr.devicePos);

        float res = 0;
        switch (orientation)
        {
            case Orientation.LEFT:
                res = (pt.x - slider.gameObject.transform.position.x)
                    / (slider.width - slider.stopKnobFromEdge * 2f) + 0.5f;
                break;
            case Orientation.RIGHT:
                res = -(pt.x - slider.gameObject.transform.position.x)
                    / (slider.width - slider.stopKnobFromEdge * 2f) + 0.5f;
                break;
            case Orientation.UP:
                res = -(pt.y - slider.gameObject.transform.position.y)
                    / (slider.width - slider.stopKnobFromEdge * 2f) + 0.5f;
                break;
            case Orientation.DOWN:
                res = (pt.y - slider.gameObject.transform.position.y)
                    / (slider.width - slider.stopKnobFromEdge * 2f) + 0.5f;
                break;
        }

        slider.Value = res;

        // The same tap is retargeted to the knob so the knob runs its own input handling.
        ptr.targetObj = slider.GetKnob();
        slider.GetKnob().OnInput(ptr);
    }

    private void SoundFunction(IUIObject obj)
    {
        if (soundOnDrag == IgGUIManager.CLICKS.NONE)
        {
            return;
        }

        // Silent while the knob is hidden, but only when enableVisible is on.
        if (!visible && enableVisible)
        {
            return;
        }

        if (slider != null
            && (!slider.gameObject
                || !Util.IsActiveSafe(slider.gameObject)
                || !slider.enabledSounds))
        {
            return;
        }

        if (IgSingletonMonoBehaviour<IgGUIManager>
            .isInstantiated)
        {
            IgGUIManager.instance.PlaySoundClick(
                soundOnDrag,
                false);
        }
    }

    private void VisibleKnobFunction()
    {
        if (slider == null)
            return;

        if (slider.scrolllist != null)
        {
            // There is nothing to scroll when all items are in view, so the knob is collapsed to
            // zero size and made unrenderable. Turning enableVisible off forces the same.
            if (slider.scrolllist.AllInView || !enableVisible)
            {
                if (visible)
                {
                    visible = false;
                    h = slider.GetKnob().height;
                    w = slider.GetKnob().width;
                    slider.GetKnob().SetSize(0, 0);
                    slider.GetKnob().InitUVs();
                    slider.GetKnob()
                        .gameObject.SetRenderableRecursively(false);
                }
            }
            else if (!visible)
            {
                visible = true;
                slider.GetKnob().SetSize(w, h);
                slider.GetKnob()
                    .gameObject.SetRenderableRecursively(true);
            }
        }
    }

    void OnEnable()
    {
        // Covers a scroll list that was missing when Start ran. Only ChangeCount is subscribed
        // here.
        if (slider != null
            && slider.scrolllist != null
            && !wasSetList)
        {
            slider.scrolllist.ChangeCount += VisibleKnobFunction;
            wasSetList = true;
        }

        VisibleKnobFunction();
    }
}
