// Stand-in for UnityEngine.Component (Unity engine).
using System;

namespace UnityEngine
{
	public class Component : Object
	{
	}
}
