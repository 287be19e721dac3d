// Stand-in for UnityEngine.Object (Unity engine): the base of every engine object.
using System;

namespace UnityEngine
{
	public class Object
	{
	}
}
