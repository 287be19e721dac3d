using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI4
{
	// A uGUI control that only tells what the pointer and the keys do to it: a click, a press, a drag, the
	// mouse wheel over it, the submit key. While it is pressed it holds the user action (EventSystemExtensions).
	public class SelectableControl : Selectable, IHaveRegister, IPointerClickHandler, ISubmitHandler, IDragHandler, IScrollHandler
	{
		public event Action<BaseEventData> onSubmit;
		public event Action<PointerEventData> onPointerClick;
		public event Action<PointerEventData> onPointerDown;
		public event Action<PointerEventData> onPointerUp;
		public event Action<PointerEventData> onDrag;
		public event Action<float> OnMouseWheel;

		bool pressed;

		public bool CanUnregister
		{
			get { return !pressed; }
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			pressed = true;
			if (EventSystemExtensions.isInstantiated)
				EventSystemExtensions.i.Register(this);
			if (onPointerDown != null)
				onPointerDown(eventData);
		}

		public override void OnPointerUp(PointerEventData eventData)
		{
			base.OnPointerUp(eventData);
			pressed = false;
			if (onPointerUp != null)
				onPointerUp(eventData);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (onPointerClick != null)
				onPointerClick(eventData);
		}

		public void OnSubmit(BaseEventData eventData)
		{
			if (onSubmit != null)
				onSubmit(eventData);
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (onDrag != null)
				onDrag(eventData);
		}

		public void OnScroll(PointerEventData eventData)
		{
			if (OnMouseWheel != null)
				OnMouseWheel(eventData.scrollDelta.y);
		}

		protected override void OnDisable()
		{
			pressed = false;
			base.OnDisable();
		}
	}
}
