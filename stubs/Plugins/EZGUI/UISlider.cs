// Stand-in for UISlider (AnBSoft EZ GUI, with the game's additions): holds a value from 0 to 1 moved by code or by dragging its knob, fires its value-changed (and changed-by-user) delegates, and scrolls the list it is tied to.
using System;
using UnityEngine;

public class UISlider : AutoSpriteControlBase
{
	// The game's addition: while it lives, the slider's sounds are off (enabledSounds is false)
	public class TemporaryDisableSounds : IDisposable
	{
		UISlider slider;
		bool before;

		public TemporaryDisableSounds(UISlider slider)
		{
			this.slider = slider;
			if(slider == null)
				return;
			before = slider.enabledSounds;
			slider.enabledSounds = false;
		}

		public void Dispose()
		{
			if(slider != null)
				slider.enabledSounds = before;
			slider = null;
		}
	}

	public float defaultValue;
	public float stopKnobFromEdge;
	public Vector3 knobOffset;
	public Vector2 knobSize = new Vector2(10f, 10f);
	public Vector3 knobStartPosDelta;
	public bool enabledSounds = true;
	public TextureAnim[] states = new TextureAnim[] { new TextureAnim("Base"), new TextureAnim("Fill") };

	[SerializeField] protected float m_value;
	[SerializeField] protected UIScrollKnob knob;
	[NonSerialized] protected EZValueChangedDelegate changedByUserDelegate;
	[NonSerialized] UIScrollList list;
	[NonSerialized] bool valueSet;

	public override TextureAnim[] States
	{
		get { return states; }
		set { states = value; }
	}

	// The game's addition: the scroll list this slider scrolls, if any
	public UIScrollList scrolllist
	{
		get { return list; }
		set { list = value; }
	}

	public override void Start()
	{
		bool first = !m_started;
		base.Start();
		if(!first)
			return;
		if(!valueSet)
			m_value = Mathf.Clamp01(defaultValue);
		GetKnob();
		PlaceKnob();
	}

	public float Value
	{
		get { return m_value; }
		set
		{
			float v = Mathf.Clamp01(value);
			valueSet = true;
			if(Mathf.Approximately(v, m_value))
			{
				m_value = v;
				PlaceKnob();
				return;
			}
			m_value = v;
			PlaceKnob();
			FireValueChanged();
		}
	}

	public UIScrollKnob GetKnob()
	{
		if(knob == null)
			knob = GetComponentInChildren<UIScrollKnob>(true);
		if(knob == null)
		{
			GameObject go = new GameObject(name + " - Knob");
			go.layer = gameObject.layer;
			go.transform.parent = transform;
			go.transform.localPosition = knobStartPosDelta;
			knob = go.AddComponent<UIScrollKnob>();
			knob.SetSize(knobSize.x, knobSize.y);
		}
		knob.slider = this;
		return knob;
	}

	void PlaceKnob()
	{
		if(knob == null)
			return;
		float travel = width - stopKnobFromEdge * 2f;
		knob.transform.localPosition = knobStartPosDelta + knobOffset + new Vector3(-travel * 0.5f + travel * m_value, 0f, 0f);
	}

	// A drag of the knob by a distance along the slider
	internal void KnobDragged(Vector3 delta)
	{
		float travel = width - stopKnobFromEdge * 2f;
		if(travel <= 0f)
			return;
		Value = m_value + delta.x / travel;
		OnChangeByUser();
	}

	// The game's additions: delegates told only when the user moved the slider
	public void AddValueChangedByUserDelegate(EZValueChangedDelegate del)
	{
		changedByUserDelegate += del;
	}

	public void RemoveValueChangedByUserDelegate(EZValueChangedDelegate del)
	{
		changedByUserDelegate -= del;
	}

	public void OnChangeByUser()
	{
		if(changedByUserDelegate != null)
			changedByUserDelegate(this);
	}

	public override bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set
		{
			m_controlIsEnabled = value;
			if(knob != null)
				knob.controlIsEnabled = value;
		}
	}
}
