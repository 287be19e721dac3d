using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// For a game that uses only icons this set can be placed on S_EMPTY place folder.
/// So the load process will work faster and less resources will need to be decompressed.
/// </summary>
[RequireComponent(typeof(PackedSprite))]
public class IgIconsSet : IgIconsSetAbstract
{
	#region Resources links
	
	//material
	public Material material_4 = null;
	//grayscale material
	public Material grayscaleMaterial = null;
	//grayscale material with alpha cut
	public Material grayscaleMaterialAlpha = null;
	//materials with contour
	public Material contourMaterial = null;
	//materials with contour in grayscale mode
	public Material contourGrayScaleMaterial = null;

	public Material grayscaleMaterial_4 =null;
	public Material grayscaleMaterialAlpha_4 =null;
	public Material contourMaterial_4 = null;
	public Material contourGrayScaleMaterial_4 = null;
	
	#endregion
	
	// folders for files
	[HideInInspector]
	public string folder = string.Empty;
	
	private PackedSprite _icons;
	/// <summary>
	/// Icons set
	/// </summary>
	public PackedSprite icons
	{
		get
		{
			// The lookup dictionary is built only here, when the component is first found. Changes
			// to the animations made later are not reflected in name lookups.
			if(_icons == null)
			{
				_icons = GetComponent<PackedSprite>();
				
				if(_icons != null) MakeIconsDictionary();
			}
			
			return _icons;
		}
	}
	
	/// <summary>
	/// sharedMaterial is the material asset shared by every renderer that uses it, not a
	/// per-instance copy.
	/// </summary>
	public Material material { get { return renderer.sharedMaterial; } }
	
	#region IgIconsSetAbstract
	
	/// <summary>
	/// Get Icon data
	/// </summary>
	/// <param name="_name">Icon Name</param>
	/// <param name="_out">Data struct</param>
	/// <param name="use4">Flag whether material with 4 textures</param>
	/// <returns>True if the Icon was found</returns>
	public override bool GetIcon(string _name, out IgIconDesc _out, bool use4 = false)
	{
		// _out is always assigned, so on a false return the caller gets a default IgIconDesc.
		_out = new IgIconDesc();
		
		//Find icon
		UVAnimation findicon = FindIconByName(_name);
		if(findicon == null) return false;
		//Get uv frame
		if(findicon.GetFrameCount() == 0) return false;
		
		_out.uv = findicon.GetFrame(0).uvs;
		// With use4 set, each material falls back to its single-texture field whenever the
		// matching _4 field is null.
		_out.material = use4 && material_4 != null?material_4:material;
		_out.grayscaleMaterial = use4 && grayscaleMaterial_4 != null?grayscaleMaterial_4:grayscaleMaterial;
		_out.contourGrayScaleMaterial =  use4 && contourGrayScaleMaterial_4 != null?contourGrayScaleMaterial_4:contourGrayScaleMaterial;
		_out.contourMaterial = use4 && contourMaterial_4 != null ? contourMaterial_4 : contourMaterial;
		_out.grayscaleMaterialAlpha = use4 && grayscaleMaterialAlpha_4 != null ?grayscaleMaterialAlpha_4 : grayscaleMaterialAlpha;
		return true;
	}
	
	/// <summary>
	/// Get Icon data 
	/// </summary>
	/// <param name="_idx">Icon index</param>
	/// <param name="_out">Data struct</param>
	/// <param name="use4">Flag whether material with 4 textures</param>
	/// <returns>True if the Icon was found</returns>
	public bool GetIcon(int _idx, out IgIconDesc _out, bool use4 = false)
	{
		// This overload fills only uv, material and grayscaleMaterial. The contour and alpha
		// materials keep their defaults.
		_out = new IgIconDesc();
		
		//Find icon
		UVAnimation findicon = icons.animations[_idx];
		if(findicon == null) return false;
		//Get uv frame
		if(findicon.GetFrameCount() == 0) return false;
		
		_out.uv = findicon.GetFrame(0).uvs;
		_out.material = use4 && material_4 != null?material_4:material;
		_out.grayscaleMaterial = use4 && grayscaleMaterial_4 != null?grayscaleMaterial_4:grayscaleMaterial;
		return true;
	}
	
	public override bool CheckIcon(string _name) { return FindIconByName(_name) != null; }
	
	private UVAnimation FindIconByName(string iconName)
	{
		//Activate or find icons set
		if(icons == null) return null;
		
		UVAnimation frame;
		
		//Find
		if(!iconsDictionary.TryGetValue(iconName.ToUpper(), out frame))
			return null;
		
		return frame;
	}
	
	//Make icon quick find dictionary
	private void MakeIconsDictionary()
	{
		iconsDictionary.Clear();
		if(_icons == null) return;
		
		// Names differing only in case share one key. The first animation wins and later ones are
		// skipped rather than throwing on Add.
		foreach (UVAnimation atlasName in _icons.animations)
			if(!iconsDictionary.ContainsKey(atlasName.name.ToUpper()))
				iconsDictionary.Add(atlasName.name.ToUpper(), atlasName);
	}
	
	#endregion
	
	private readonly Dictionary<string, UVAnimation> iconsDictionary = new Dictionary<string, UVAnimation>();
	public void Awake()
	{
		IgIconsManager.AddSet(this);
	}
	
	private void OnDestroy()
	{
		// RemoveSet is called only if the manager instance still exists.
		if(IgSingletonMonoBehaviour<IgIconsManager>.isInstantiated)
			IgSingletonMonoBehaviour<IgIconsManager>.i.RemoveSet(this);
		
		//free materials
		grayscaleMaterial = null;
		grayscaleMaterialAlpha = null;
		contourMaterial = null;
		contourGrayScaleMaterial = null;
		
		material_4 = null;
		grayscaleMaterial_4 =null;
		grayscaleMaterialAlpha_4 =null;
		contourMaterial_4 = null;
		contourGrayScaleMaterial_4 = null;
	}
	
	
}
