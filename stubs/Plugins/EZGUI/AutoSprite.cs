// Stand-in for AutoSprite (AnBSoft SpriteManager 2): a sprite made of separate textures as named states (the caret of a text field is one).
public class AutoSprite : AutoSpriteBase
{
	public TextureAnim[] states = new TextureAnim[] { new TextureAnim("Default") };

	public override TextureAnim[] States
	{
		get { return states; }
		set { states = value; }
	}
}
