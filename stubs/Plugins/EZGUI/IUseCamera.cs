// Stand-in for IUseCamera (AnBSoft EZ GUI): an object that draws through a camera it can be given.
using UnityEngine;

public interface IUseCamera
{
	Camera RenderCamera { get; set; }
	void SetCamera(Camera c);
}
