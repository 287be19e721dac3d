// Stand-in for UIScrollKnob (AnBSoft EZ GUI): the knob a UISlider moves; dragging it sets the slider's value.
using UnityEngine;

public class UIScrollKnob : UIButton
{
	[System.NonSerialized] internal UISlider slider;

	public override void OnInput(ref POINTER_INFO ptr)
	{
		base.OnInput(ref ptr);
		if(slider != null && m_controlIsEnabled && ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
			slider.KnobDragged(ptr.inputDelta);
	}
}
