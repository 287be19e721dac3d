/*
 * Names screen aspect ratios as integer codes, with zero covering any other ratio.
 */
using UnityEngine;

public enum AspectRatio
{
	Aspect4by3 = 43,
	Aspect5by4 = 54,
	Aspect16by9 = 169,
	Aspect16by10 = 1610,
	Aspect3by2 = 32,
	//etc custom
	AspectCustom1024x600 = 1024600,
	AspectCustom800x480 = 800480,	

	//Others
	AspectOthers = 0
}
