// Stand-in for UnityEngine.LayerMask (Unity engine): a bit mask of layers, with Unity's built-in layer names.
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		// Unity's built-in layers; the project defines no others.
		static readonly string[] builtInLayers = new string[]
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI",
		};

		int m_Mask;

		public int value
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask.m_Mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask;
			mask.m_Mask = intVal;
			return mask;
		}

		// The layer's number, or -1 when no layer has that name.
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			return Array.IndexOf(builtInLayers, layerName);
		}

		// The layer's name, or "" for an unnamed layer.
		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer >= builtInLayers.Length)
			{
				return "";
			}
			return builtInLayers[layer];
		}

		// The mask of the named layers; unknown names are left out.
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer != -1)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}
	}
}
