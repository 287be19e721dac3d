// Stand-in for FadeSprite (AnBSoft EZ GUI): changes a sprite's colour (or only its alpha) over game time, then calls back.
public class FadeSprite : EZFadeAnimation<SpriteRoot, FadeSprite>
{
}
