/*
 * Icon materials are served for every icon and variant pair, each addressed by the flat index icon
 * + variant * icons.Length. Names map to indices through a dictionary that Awake builds from the
 * uppercase icon name plus the variant suffix. GetIcon creates a pair's normal and grayscale
 * materials on first request and caches them. They are cloned from the variant's materials, with
 * the icon's texture, offset and tiling. The editing methods keep each icon's parameters array
 * parallel to variants and discard cached materials after every change.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class IgCharacterIconsSet : IgIconsSetAbstract {
	#region Classes, Enums, Structs

	[Serializable]
	public class IconParameters {
		#region Variables

		// --- inspector variables ---
		public float	scale = 1f;
		public Vector2	offset = new Vector2(0f, 0f);

		#endregion
		#region  Properties

		public Vector2	tileScale { get {
				// Example: scale 2 gives tiling 0.5, so the texture shows twice as large; a scale
				// of zero or below falls back to 1.
				float val = (scale > 0f ? 1f / scale : 1f);
				return new Vector2(val, val);
			}
		}

		#endregion
	}
	
	[Serializable]
	public class Icon {
		#region Variables

		// --- inspector variables ---
		public string name;
		public Texture2D texture;
		/// <summary>
		/// One entry per variant, indexed in parallel with variants.
		/// </summary>
		public IconParameters[] parameters;
		
		#endregion
	}

	[Serializable]
	public class Variant {
		#region Variables

		// --- inspector variables ---
		public string suffix;
		public Material normalMaterial;
		public Material grayscaleMaterial;
		
		#endregion
	}

	#endregion
	#region Constants

	#endregion
	#region Variables

	// --- inspector variables ---
	[HideInInspector]
	[SerializeField]
	public Icon[]	icons = new Icon[0];

	[HideInInspector]
	[SerializeField]
	public Variant[]	variants = new Variant[0];
	
	// --- private variables ---
	IgIconDesc[]			iconsDesc = new IgIconDesc[0];
	/// <summary>
	/// Keys are uppercase name plus suffix, and values are flat indices.
	/// </summary>
	readonly Dictionary<string, int>  iconsDictionary = new Dictionary<string, int>();

	#endregion
	#region  Properties

	//------------------- interface ---------------------
	public override int Prioritet { get {
			return 1;
		} 
	}

	#endregion
	#region  Methods

	//------------------- MonoBehaviour -------------------
	void Awake() {
		MakeIconsDictionary();
	}
	void OnDestroy() {
		variants = null;
		DestroyIconsDesc();
	}
	void DestroyIconsDesc() {
		for(int i = 0; i < iconsDesc.Length; ++i) {
			IgUtils.SafeDestroyImmediate<Material>(ref iconsDesc[i].material);
			IgUtils.SafeDestroyImmediate<Material>(ref iconsDesc[i].grayscaleMaterial);
		}
		iconsDesc = new IgIconDesc[0];
	}

	//------------------- IgIconsSetAbstract -------------------
	public override bool GetIcon(string name, out IgIconDesc icon, bool use4) {
		// use4 is not used; an unknown name yields -1, which GetIcon rejects.
		return GetIcon(FindIcon(name), out icon);
	}

	//------------------- IgCharacterIconsSet -------------------

	// ------------ public -----------
	public bool GetIcon(int idx, out IgIconDesc icon) {
		int size = icons.Length * variants.Length;
		if(icons == null || (idx < 0 || idx >= size)) {
			icon = new IgIconDesc();
			return false;
		}
		
		// Array.Resize keeps existing entries up to the new length, and new slots start with a
		// null material.
		if(iconsDesc.Length != size) {
			Array.Resize(ref iconsDesc, size);
		}
		
		if(iconsDesc[idx].material == null) {
			// A null material marks an uncreated entry. Example with 3 icons: idx 7 gives icon 7 %
			// 3 = 1 and variant 7 / 3 = 2.
			CreateIconDesc(icons[idx % icons.Length], idx / icons.Length, ref iconsDesc[idx]);
		}
		icon = iconsDesc[idx];
		
		return true;
	}
	public override bool CheckIcon(string name) {
		return FindIcon(name) >= 0;
	}

	// ------------ private -----------
	int FindIcon(string iconName) {
		int result;
		// Lookup is case-insensitive because both the keys and the query are uppercased.
		if(!iconsDictionary.TryGetValue(iconName.ToUpper(), out result)) { return -1; }
		return result;
	}
	void CreateIconDesc(Icon icon, int variant, ref IgIconDesc iconDesc) {
		Variant var = variants[variant];
		IconParameters p = icon.parameters[variant];
		iconDesc.material = (Material)Instantiate(var.normalMaterial);
		iconDesc.material.name = var.normalMaterial.name + icon.name;
		iconDesc.material.mainTexture = icon.texture;
		iconDesc.material.mainTextureOffset = p.offset;
		iconDesc.material.mainTextureScale = p.tileScale;
		iconDesc.grayscaleMaterial = (Material)Instantiate(var.grayscaleMaterial);
		iconDesc.grayscaleMaterial.mainTexture = icon.texture;
		iconDesc.grayscaleMaterial.mainTextureOffset = p.offset;
		iconDesc.grayscaleMaterial.mainTextureScale = p.tileScale;
		iconDesc.uv = new Rect(0f, 0f, 1f, 1f);
	}

	// ------------ edit -----------
	public Icon AddIcon() {
		Icon icon = new Icon();
		icon.name = "NEW ICON";
		icon.parameters = new IconParameters[variants.Length];
		for(int i = 0; i < icon.parameters.Length; ++i) {
			icon.parameters[i] = new IconParameters();
		}
		IgUtils.ArrayAppend<Icon>(ref icons, icon);
		// Flat indices shift when icons change, so the cached materials are destroyed and rebuilt
		// on the next request.
		DestroyIconsDesc();
		
		return icon;
	}
	public void RemoveIcon(Icon icon) {
		IgUtils.ArrayRemove<Icon>(ref icons, icon);
		DestroyIconsDesc();
	}
	public Variant AddVariant() {
		string sufix = "_NEW";
		// Tries "_NEW", then "_NEW1", "_NEW2" and so on, and takes the first suffix that no
		// variant already uses.
		for(int cnt = 0; ; ++cnt) {
			string newSuffix = sufix + (cnt > 0 ? cnt.ToString() : string.Empty);
			int i; for(i = 0; i < variants.Length; ++i) {
				if(variants[i].suffix == newSuffix) {
					break;
				}
			}
			if(i == variants.Length) {
				sufix = newSuffix;
				break;
			}
		}
		Variant variant = new Variant();
		variant.suffix = sufix;
		IgUtils.ArrayAppend<Variant>(ref variants, variant);
		
		for(int i = 0; i < icons.Length; ++i) {
			// Each icon gains default parameters for the new variant, so parameters stays the same
			// length as variants.
			IgUtils.ArrayAppend<IconParameters>(ref icons[i].parameters, new IconParameters());
		}
		
		DestroyIconsDesc();
		return variant;
	}
	public void DelVariant(int varId) {
		
		if(varId < 0 || varId >= variants.Length) { return; }
		
		IgUtils.ArrayRemoveAt<Variant>(ref variants, varId);
		for(int i = 0; i < icons.Length; ++i) {
			IgUtils.ArrayRemoveAt<IconParameters>(ref icons[i].parameters, varId);
		}
		DestroyIconsDesc();
	}
	
	void MakeIconsDictionary() {
		iconsDictionary.Clear();
		if(icons == null) {
			return;
		}
		for(int j = 0; j < variants.Length; ++j) {
			for(int i = 0; i < icons.Length; ++i) {
				string name = (icons[i].name + variants[j].suffix).ToUpper();
				// For duplicate names the first one added wins: the lower variant index, then the
				// lower icon index.
				if(!iconsDictionary.ContainsKey(name)) {
					iconsDictionary.Add(name, i + j * icons.Length);
				}
			}
		}
	}

	#endregion
}
