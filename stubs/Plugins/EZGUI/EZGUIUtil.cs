// Part of the EZ GUI stand-in: small helpers the controls and animations share (the container above a control, a container's hold on the controls of a child, colour sums).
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
