// Stand-in for UnityEngine.Renderer (Unity engine): plain, holds its materials and flags and draws nothing; material and materials give this renderer's own copies as Unity does.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool isEnabled = true;
		Material[] materialList = new Material[0];
		[NonSerialized] bool[] instanced = new bool[0];
		ShadowCastingMode shadowMode = ShadowCastingMode.On;
		bool shadowsReceived = true;

		public bool enabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}

		public bool isVisible
		{
			get { return false; }
		}

		public bool castShadows
		{
			get { return shadowMode != ShadowCastingMode.Off; }
			set { shadowMode = value ? ShadowCastingMode.On : ShadowCastingMode.Off; }
		}

		public bool receiveShadows
		{
			get { return shadowsReceived; }
			set { shadowsReceived = value; }
		}

		public Material sharedMaterial
		{
			get { return materialList.Length > 0 ? materialList[0] : null; }
			set
			{
				if(materialList.Length == 0)
					SetMaterials(new Material[] { value });
				else
				{
					materialList[0] = value;
					MarkInstanced(0, false);
				}
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])materialList.Clone(); }
			set { SetMaterials(value != null ? (Material[])value.Clone() : new Material[0]); }
		}

		public Material material
		{
			get
			{
				if(materialList.Length == 0)
					return null;
				Instance(0);
				return materialList[0];
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for(int i = 0; i < materialList.Length; i++)
					Instance(i);
				return (Material[])materialList.Clone();
			}
			set { sharedMaterials = value; }
		}

		void SetMaterials(Material[] list)
		{
			materialList = list;
			instanced = new bool[list.Length];
		}

		void MarkInstanced(int index, bool value)
		{
			if(instanced == null || instanced.Length != materialList.Length)
				instanced = new bool[materialList.Length];
			instanced[index] = value;
		}

		// Gives this renderer its own copy of a shared material the first time it is asked for
		void Instance(int index)
		{
			if(instanced == null || instanced.Length != materialList.Length)
				instanced = new bool[materialList.Length];
			if(instanced[index] || materialList[index] == null)
				return;
			Material copy = new Material(materialList[index]);
			copy.name = materialList[index].name + " (Instance)";
			materialList[index] = copy;
			instanced[index] = true;
		}
	}
}
