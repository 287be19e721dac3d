// Stand-in for UnityEngine.Rendering.ShadowCastingMode (Unity engine): how a renderer casts shadows, held by Renderer (its old castShadows flag maps onto it).
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
		TwoSided = 2,
		ShadowsOnly = 3
	}
}
