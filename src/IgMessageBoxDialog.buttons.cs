public partial class IgMessageBoxDialog
{
	/*! \name Buttons
	\{ */
	#region Buttons
	void OnYes()
	{
		// The action is captured before Close clears onYes, so it still runs after the box hides.
		var action = onYes;
		Close();

		if (action != null)
			action();
	}

	void OnNo()
	{
		var action = onNo;
		// With DoNotDismissOnNo set, the box stays open and keeps its handlers.
		if (!DoNotDismissOnNo)
			Close();

		if (action != null)
			action();
	}

	// a button answers once: the box goes away and forgets its actions
	void Close()
	{
		onYes = null;
		onNo = null;

		for (int i = 0; i < dialogButons.Length; ++i)
		{
			if (dialogButons[i].yesBtn != null)
				dialogButons[i].yesBtn.SetClickedAction(null);
			if (dialogButons[i].noBtn != null)
				dialogButons[i].noBtn.SetClickedAction(null);
		}
		ClearBackButton();

		Hide();
	}
	#endregion
/*! \} */ // end of Buttons-group
}
