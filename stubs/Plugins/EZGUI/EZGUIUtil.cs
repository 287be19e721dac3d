// Part of the EZ GUI stand-in: small helpers the controls and animations share (the container above a control, a container's hold on the controls of a child, a control's input and collider, what a fade colours, colour sums).
using UnityEngine;

internal static class EZGUIUtil
{
	// The nearest IUIContainer on the parents of a transform
	public static IUIContainer FindContainer(Transform start)
	{
		for(Transform t = start == null ? null : start.parent; t != null; t = t.parent)
		{
			IUIContainer found = t.gameObject.GetComponent<IUIContainer>();
			if(found != null)
				return found;
		}
		return null;
	}

	// A container takes in the controls on a child object (itself excepted), or lets go of those of them it holds
	public static void HoldControls(IUIContainer container, GameObject go, bool hold)
	{
		foreach(Component component in go.GetComponents<Component>())
		{
			IUIObject obj = component as IUIObject;
			if(obj == null)
				continue;
			if(hold && !ReferenceEquals(obj, container))
				obj.Container = container;
			else if(!hold && ReferenceEquals(obj.Container, container))
				obj.Container = null;
		}
	}

	// A control's input: when it is enabled, its input delegates hear it first and its drag follows it; then its container hears of it
	public static void ControlInput(IUIObject control, bool enabled, EZInputDelegate inputDelegate, EZDragState drag, ref POINTER_INFO ptr)
	{
		if(enabled)
		{
			if(inputDelegate != null)
				inputDelegate(ref ptr);
			drag.Process(control, control.IsDraggable, control.DragOffset, ref ptr);
		}
		IUIContainer c = control.Container;
		if(IsAlive(c))
		{
			ptr.callerIsControl = true;
			c.OnInput(ptr);
		}
	}

	// A control's box collider: a sprite's is the size of its drawn rectangle
	public static void AddCollider(Component control)
	{
		if(control.collider != null)
			return;
		BoxCollider box = control.gameObject.AddComponent<BoxCollider>();
		SpriteRoot sprite = control as SpriteRoot;
		if(sprite != null)
		{
			box.size = new Vector3(sprite.width, sprite.height, 0f);
			box.center = (sprite.TopLeft + sprite.BottomRight) * 0.5f;
		}
	}

	// What a fade changes on a sprite or a text: its colour, or only its mesh's tint
	internal interface IFaded
	{
		Color Color { get; }
		Color MeshColor { get; }
		void SetColor(Color c);
		void SetMeshColor(Color c);
	}

	public static bool IsAlive(IUIObject obj)
	{
		Object unityObject = obj as Object;
		return obj != null && (ReferenceEquals(unityObject, null) || unityObject != null);
	}

	public static Color Add(Color a, Color b)
	{
		return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
	}

	// Unclamped, so easings that overshoot keep their shape
	public static Color Lerp(Color a, Color b, float t)
	{
		return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
	}
}
