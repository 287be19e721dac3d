// Stand-in for Sprite (AnBSoft SpriteManager 2, global namespace, not UnityEngine.Sprite): a plain animatable sprite; the game sizes and truncates it.
public class Sprite : SpriteBase
{
}
