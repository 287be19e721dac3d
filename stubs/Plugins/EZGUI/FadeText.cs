// Stand-in for FadeText (AnBSoft EZ GUI): changes a SpriteText's colour (or only its alpha) over game time, then calls back.
public class FadeText : EZFadeAnimation<SpriteText, FadeText>
{
}
