// Stand-in for UnityEngine.Behaviour (Unity engine).
using System;

namespace UnityEngine
{
	public class Behaviour : Component
	{
	}
}
