// Stand-in for UITextField (AnBSoft EZ GUI): a field holding the text typed into it (or set by code), with a caret that can be shown or hidden; no keyboard is opened.
using System;
using UnityEngine;

public class UITextField : AutoSpriteControlBase
{
	public TextureAnim[] states = new TextureAnim[] { new TextureAnim("Field"), new TextureAnim("Caret") };
	public int maxLength;
	public bool multiline;
	public bool password;
	public bool showCaretOnMobile;
	[SerializeField] protected AutoSprite caret;
	[NonSerialized] bool caretShown;

	public override TextureAnim[] States
	{
		get { return states; }
		set { states = value; }
	}

	public override string Text
	{
		get { return base.Text ?? ""; }
		set
		{
			string v = value ?? "";
			if(maxLength > 0 && v.Length > maxLength)
				v = v.Substring(0, maxLength);
			if(v == base.Text)
				return;
			base.Text = v;
			FireValueChanged();
		}
	}

	public AutoSprite GetCaret()
	{
		return caret;
	}

	public void ShowCaret()
	{
		caretShown = true;
		if(caret != null)
			caret.Hide(false);
	}

	public void HideCaret()
	{
		caretShown = false;
		if(caret != null)
			caret.Hide(true);
	}
}
