// Stand-in for UnityEngine.ScriptableObject (Unity engine).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}
}
