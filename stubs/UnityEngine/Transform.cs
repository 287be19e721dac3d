// Stand-in for UnityEngine.Transform (Unity engine).
using System;

namespace UnityEngine
{
	public class Transform : Component
	{
	}
}
