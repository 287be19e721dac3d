// Stand-in for UnityEngine.AssetBundle (Unity engine): bundles are art and never shipped, so a bundle that loads holds nothing: Contains is false and Load gives null.
using System;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		internal AssetBundle()
		{
		}

		public bool Contains(string name)
		{
			return false;
		}

		public Object Load(string name)
		{
			return null;
		}

		public Object Load(string name, Type type)
		{
			return null;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}
}
