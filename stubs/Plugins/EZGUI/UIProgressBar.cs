// Stand-in for UIProgressBar (AnBSoft EZ GUI): holds a value from 0 to 1 (the filled part is not drawn).
using UnityEngine;

public class UIProgressBar : AutoSpriteControlBase
{
	public TextureAnim[] states = new TextureAnim[] { new TextureAnim("Empty"), new TextureAnim("Filled") };
	[SerializeField] protected float m_value;

	public override TextureAnim[] States
	{
		get { return states; }
		set { states = value; }
	}

	public float Value
	{
		get { return m_value; }
		set { m_value = Mathf.Clamp01(value); }
	}
}
