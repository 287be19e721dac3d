/****************************************************************************/
/*! @file IgMessageBoxDialog.cs

\brief <b>Component which shows up a dialog/message box with two buttons.</b>

Only one dialog can be on the screen at the same time and the following
guidelines have to be followed:
- instantiate it in the scene
- position it on the GUI layer
- Add it to PopOut Animation object on the anchor MenuCanterPosition

% Specific requirements:
- Two buttons/objects for the main MessageBox
- Two buttons/objects for the additional MessageBox (doesn't not exist but can be added)

\version 1.1
*/
/****************************************************************************/
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public partial class IgMessageBoxDialog : IgSingletonMonoBehaviour<IgMessageBoxDialog>
{
	/*! \name Fields
\{ */
	// Inspector fields
	public UIPanel				panel = null;
	public Camera				cameraUI = null;		///< custom camera used to render the Message Box
	public IgLocalized			text = null;

	// private variables
	bool						activated = false;
	Action						onYes = null;		///< Called when Yes/OK button is pressed
	Action						onNo = null;        ///< Called when No button is pressed

	[Serializable]
	public class DialogButtons
	{
		public IgGUIInputHelper yesBtn = null;
		public IgGUIInputHelper noBtn = null;
		public IgLocalized      yesText = null;
		public IgLocalized      noText = null;
		public GameObject[]		objects = null;
		public bool				bigSize = false;
		public void Hide()
		{
			IgGUIManager.SetEnableEZGUI(yesBtn, false);
			IgGUIManager.SetEnableEZGUI(noBtn, false);
			IgGUIManager.SetEnableEZGUI(yesText, false);
			IgGUIManager.SetEnableEZGUI(noText, false);
			IgGUIManager.SetEnableEZGUI(objects, false);
		}
	}
	public DialogButtons[] dialogButons = null;

	public Sprite			listSprite = null;

	[Serializable]
	public class Information
	{
		public string              id = null;
		public UIListItemContainer[] conts = null;
	}

	public float    listSizeSmall = 200f;
	public float    listSizeBig = 300f;
	public Information[] informations = null;

	public UIScrollList     scrollList = null;
	public IgLocalized      informationTitle = null;
	public GameObject		nonTitleObject = null;
/*! \} */ // end of Fields-group

public bool DoNotDismissOnNo = false;

	/*! \name Accessors
	\{ */
	#region Accessors
	/// is Message Box shown?
	public bool IsShow { get { return activated; } }
	#endregion
/*! \} */ // end of Accessors-group

	/*! \name Methods
	\{ */
	#region Methods
	public void Show(IgLocalizationTag title, IgLocString tag, IgLocalizationTag yesTag, IgLocalizationTag noTag, Action _onYes, Action _onNo, bool backIsYes, int index)
	{
		// Only the first Show pauses the game, brings the panel in and shows the background. A
		// Show on a visible box just replaces the actions and content.
		bool wasActiaved = activated;
		
		activated = true;
		onYes = _onYes;
		onNo = _onNo;
		
		if (!wasActiaved)
		{
			if (IgGame.isInstantiated)
				IgGame.i.pause += this;
			
			panel.onBringIn += IntOnBringIn;
			panel.BringIn();
			
			if (IgBackground.isInstantiated)
				IgBackground.instance.Show(this, null, false);
		}
		
		SetDialogButtons(index, yesTag, noTag, backIsYes);
		
		SetTitle(title);

		if (string.IsNullOrEmpty(tag.text) || tag.text == IgLocalizationTag.space.tag)
			text.LocalizeSpace();
		else
			text.SetText(tag.text);
	}

    public void ShowInfoScroll(IgLocalizationTag title, IgLocalizationTag yesTag, Action onYes, List<UIListItemContainer> item)
	{
		// Show clears the scroll list, so items must be added after it.
		Show(title, new IgLocString(IgLocalizationTag.space), yesTag, IgLocalizationTag.space, onYes, null, true, 1);

        if (item != null)
        {
            for (int i = 0; i < item.Count; i++)
                scrollList.AddItem(item[i]);
        }
	}

	public void ShowYesNo(IgLocString tag, Action _onYes, Action _onNo)
	{
		// The labels and actions are swapped, so the yes slot shows No and runs _onNo. Since the
		// yes button takes the back key, back answers No.
		Show(IgLocalizationTag.space, tag, IgLocTag.GUI_DIALOG_NO, IgLocTag.GUI_DIALOG_YES, _onNo, _onYes, true, 0);
	}
	
	public void ShowInfoRegim(Action _onYes, string[] ids)
	{
		Show(IgLocTag.GUI_INFORM_UPD, new IgLocString(IgLocalizationTag.space), IgLocTag.GUI_CONTINUE, IgLocTag._TECHNICAL_SPACE, _onYes, null, true, 1);

		int index;
		GameObject objContainer;

		foreach (string id in ids)
		{
			// find index of dialog informations
			index = Array.FindIndex(informations, delegate(Information obj) { return obj.id == id; });
		
			if (index != -1)
			{
				for (int i = 0; i < informations[index].conts.Length; i++)
				{
					// Each container goes under this object and gets the dialog camera before it
					// enters the list.
					objContainer = Radical.AddChild(gameObject, informations[index].conts[i].gameObject.transform);

					// check & place renderers
					IgGUIManager.SetRenderCamera(objContainer, cameraUI);

					scrollList.AddItem(objContainer);
				}
			}
		}
	}

	public void Hide()
	{
		panel.onDismissed += IntOnDismissed;
		panel.Dismiss();
	}

	void ClearBackButton()
	{
		for (int i = 0; i < dialogButons.Length; ++i)
		{
			if (dialogButons[i].yesBtn == null)
				continue;

			dialogButons[i].yesBtn.SetBackButton(false);
		}
	}

	void IntOnBringIn()
	{
		// add our temporary UI camera
		UIManager.instance.AddCamera(cameraUI, (LayerMask)cameraUI.cullingMask, float.PositiveInfinity, 0);
		UIManager.instance.AddExplicitCamera(cameraUI);

		// check & place renderers
		IgGUIManager.SetRenderCamera(this.gameObject, cameraUI);
	}

	void IntOnDismissed()
	{
		// Cleanup waits 0.5 seconds. activated stays true until then, so IsShow and Wait cover the
		// delay.
		Invoke("OnDismissedImpl", 0.5f);
	}

	void OnDismissedImpl()
	{
		if (IgBackground.isInstantiated)
			IgBackground.instance.Hide(this);
		
		if (IgGame.isInstantiated)
			IgGame.i.pause -= this;
		
		// remove our temporary UI camera
		UIManager.instance.RemoveExplicitCamera(cameraUI);
		UIManager.instance.RemoveCamera(cameraUI);

		activated = false;
	}

	void SetDialogButtons(int ind, IgLocalizationTag yt, IgLocalizationTag nt, bool backIsYes)
	{
		// An out-of-range index falls back to layout 0.
		if (ind < 0 || ind >= dialogButons.Length)
			ind = 0;

		GameObject[] enableObjects = null;

		// Every layout's handlers are cleared and its parts hidden first, then only the chosen
		// layout is enabled. This way handlers from an earlier layout cannot fire.
		for (int i = 0; i < dialogButons.Length; ++i)
		{
			if (dialogButons[i].yesBtn != null)
			{
				dialogButons[i].yesBtn.SetClickedAction(null);
				dialogButons[i].yesBtn.SetBackButton(false);
			}
			if (dialogButons[i].noBtn != null)
				dialogButons[i].noBtn.SetClickedAction(null);

			// A button is shown only when its label is neither empty nor a space.
			if (i == ind && !yt.EmptyOrSpace() )
			{
				IgUtils.ArrayAppend(ref enableObjects, dialogButons[i].yesBtn.gameObject);
				IgUtils.ArrayAppend(ref enableObjects, dialogButons[i].yesText.gameObject);
			}
			if (i == ind && !nt.EmptyOrSpace() )
			{
				IgUtils.ArrayAppend(ref enableObjects, dialogButons[i].noBtn.gameObject);
				IgUtils.ArrayAppend(ref enableObjects, dialogButons[i].noText.gameObject);
			}
			if (i == ind)
			{
				IgUtils.ArrayAppend(ref enableObjects, dialogButons[i].objects);
			}

			dialogButons[i].Hide();
		}

		IgGUIManager.SetEnableEZGUI(enableObjects, true, true);
		
		if (dialogButons[ind].yesText != null)
			dialogButons[ind].yesText.Localize(yt);
		
		if (dialogButons[ind].noText != null)
			dialogButons[ind].noText.Localize(nt);
		
		if (dialogButons[ind].yesBtn != null)
		{
			dialogButons[ind].yesBtn.SetClickedAction(OnYes);
			// Only the chosen yes button answers the back key.
			dialogButons[ind].yesBtn.SetBackButton(true);
		}
		
		if (dialogButons[ind].noBtn != null)
			dialogButons[ind].noBtn.SetClickedAction(OnNo);

		// The list is emptied on every Show.
		scrollList.ClearList(true);

		// The list height depends on the chosen layout's bigSize flag.
		listSprite.SetSize(listSprite.width, dialogButons[ind].bigSize ? listSizeBig : listSizeSmall);
	}

	void SetTitle(IgLocalizationTag titlTag)
	{
		informationTitle.Localize(titlTag);
		// nonTitleObject is shown only when there is no title.
		IgGUIManager.SetEnableEZGUI(nonTitleObject, titlTag.EmptyOrSpace());
	}

	/// <summary>
	/// Yields until the dismissal cleanup has finished.
	/// </summary>
	public IEnumerator Wait()
	{
		while (IsShow)
			yield return null;
	}
	#endregion
/*! \} */ // end of Methods-group
}
