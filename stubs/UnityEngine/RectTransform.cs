// Stand-in for UnityEngine.RectTransform (Unity engine): the Transform of a uGUI element.
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
	}
}
