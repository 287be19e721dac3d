// Stand-in for UnityEngine.GameObject (Unity engine).
using System;

namespace UnityEngine
{
	public class GameObject : Object
	{
	}
}
