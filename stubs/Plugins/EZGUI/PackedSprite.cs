// Stand-in for PackedSprite (AnBSoft SpriteManager 2): an atlas sprite with named states (animations) it can show and play.
using UnityEngine;

public class PackedSprite : AutoSpriteBase
{
	[SerializeField] protected TextureAnim[] states = new TextureAnim[] { new TextureAnim("Default") };

	public override TextureAnim[] States
	{
		get { return states; }
		set { states = value; }
	}
}
