// Stand-in for UnityEngine.MonoBehaviour (Unity engine).
using System;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
	}
}
