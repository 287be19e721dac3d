/*
 * Declares localization tag modes, an icon descriptor bundling UV rectangle and material variants,
 * and a localize interface.
 */
using UnityEngine;

public enum IgLocalizationTagMode
{
	Normal,
	Dialog,
	DialogOne,
	Format,
	FormatSkill,
	FormatTable,
}

public struct IgIconDesc
{
	public Rect uv;
	public Material material;
	public Material grayscaleMaterial;
	public Material grayscaleMaterialAlpha;
	public Material contourMaterial;
	public Material contourGrayScaleMaterial;
}

interface IgLocalize 
{
	void Localize();
}
