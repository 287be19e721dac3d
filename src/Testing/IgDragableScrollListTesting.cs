/*
 * A test list that, on Start, builds count items, makes only the visible buttons draggable and
 * gives each visible button the same fixed icon id. Its TestButton switches to an empty icon
 * whenever it is hidden.
 */
using UnityEngine;

public class IgDragableScrollListTesting : IgDragableScrollList<IgDragableScrollListTesting.TestButton>
{
	public int count;
	//----------------------
	public override void Start()
	{
		// base.Start sets wasStarted, so this check keeps the list from being resized and filled a
		// second time.
		if (wasStarted == true)
			return;
		//--------------------
		base.Start();
		//---------------------------
		ResizeList(count);
		SetDragable();
		SetInfo();
	}
	//-------------------------------
	protected override void SetDragable()
	{
		for (int i = 0; i < allButtons.Length; i++)
		{
			// Unlike the base version, hidden slots stay non-draggable.
			allButtons[i].SetDragable(!allButtons[i].IsHidden);
		}
	}
	//--------------------------
	private void SetInfo()
	{
		for (int i = 0; i < allButtons.Length; ++i)
		{
			if (allButtons[i].IsHidden)
				continue;
			//-----------------
			allButtons[i].SetInfo("i_medikit_1");
		}
	}
	//====================================================================
	[ComponentsAllToGet]
	public class TestButton : ButtonElement
	{
		public IgAutoSetupIcon icon;
		//-----------------------------------
		public override void SetVisibility(bool hide)
		{
			base.SetVisibility(hide);
			if (hide == false)
				return;
			// A hidden slot shows the empty icon rather than a leftover one.
			icon.SetupEmptyIcon();
		}
		//-----------------------------------
		public void SetInfo(string id)
		{
			// Hidden slots keep their empty icon.
			if (IsHidden == true)
				return;
			icon.SetupIcon(id);
		}
	}
}
