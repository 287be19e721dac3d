// Stand-in for EZCameraSettings (AnBSoft EZ GUI): a camera UIManager takes input through, with its layer mask and ray depth.
using System;
using UnityEngine;

[Serializable]
public class EZCameraSettings
{
	public Camera camera;
	public LayerMask mask = -1;
	public float rayDepth = float.PositiveInfinity;
}
